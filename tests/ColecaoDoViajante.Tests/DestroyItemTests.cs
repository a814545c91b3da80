/*
 * Tests that choosing Destruir in an item's context menu first asks the local player through the
 * message box, and that the item is destroyed only after a yes. The whole stack goes at once, even
 * when the item lies in a remote host's stash. Setup builds a local character whose UI has a
 * message box that starts inactive, a context menu, a sword of one and a stack of five potions
 * parented to the player; each test calls it first.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class DestroyItemTests : PluginTest
    {
        Character _player;
        ItemContextMenu _menu;
        Item _sword, _potion;

        void Setup()
        {
            Load();
            _player = NewCharacter("Heroi", PlayerSystem.PlayerTypes.Local, Vector3.zero);
            _player.CharacterUI = new GameObject("CharacterUI").AddComponent<CharacterUI>();
            var box = new GameObject("MessageBox");
            box.SetActive(false);
            _player.CharacterUI.MessageBox = box.AddComponent<MessageBoxPanel>();
            _menu = new GameObject("ContextMenu").AddComponent<ItemContextMenu>();
            _sword = NewItem("Espada", 1);
            _potion = NewItem("Pocao de vida", 5);
        }

        Item NewItem(string name, int amount)
        {
            var item = new GameObject(name).AddComponent<Item>();
            item.Name = name;
            item.RemainingAmount = amount;
            item.ChangeParent(_player.transform, Vector3.zero);
            return item;
        }

        /// <summary>
        /// Passes true so items on inactive objects count as well.
        /// </summary>
        Item[] Inventory => _player.Inventory.GetComponentsInChildren<Item>(true);

        // Opens the menu on the item and chooses "Destruir"; returns the question asked.
        string ChooseDestroy(Item item)
        {
            _menu.Show(item);
            Assert.Equal(new[] { "Use", "Destruir" }, _menu.Entries);
            _menu.OnEntryChosen("Destruir");
            Assert.False(_menu.gameObject.activeSelf);
            // Both items are still here at this point, so nothing is destroyed before the answer;
            // in the host-stash test these two are still the sword and the potion.
            Assert.Equal(2, Inventory.Length);
            return _player.CharacterUI.MessageBox.Message;
        }

        [Fact]
        public void ConfirmedDestroyRemovesTheWholeStack()
        {
            Setup();
            Assert.Contains("Pocao de vida", ChooseDestroy(_potion));
            _player.CharacterUI.MessageBox.Answer(true);
            // Unity-style equality makes a destroyed object compare equal to null, so this checks
            // that the potion itself was destroyed.
            Assert.True(_potion == null);
            Assert.Equal(new[] { _sword }, Inventory);
            Assert.Contains("Item destruido: Pocao de vida", LogText);
        }

        [Fact]
        public void RefusedDestroyKeepsTheItem()
        {
            Setup();
            ChooseDestroy(_sword);
            _player.CharacterUI.MessageBox.Answer(false);
            Assert.False(_player.CharacterUI.MessageBox.gameObject.activeSelf);
            Assert.Equal(new[] { _sword, _potion }, Inventory);
            Assert.Equal(5, _potion.RemainingAmount);
        }

        [Fact]
        public void GuestIsAskedBeforeDestroyingAnItemInTheHostStash()
        {
            Setup();
            // The remote host has no UI on this machine.
            var host = NewCharacter("Anfitriao", PlayerSystem.PlayerTypes.Remote, Vector3.zero);
            var gem = new GameObject("Gema").AddComponent<Item>();
            gem.Name = "Gema";
            host.Inventory.Stash.AddItem(gem);

            Assert.Contains("Gema", ChooseDestroy(gem));
            _player.CharacterUI.MessageBox.Answer(false);
            // A no leaves the gem in the host's stash, so the same item can be offered again just
            // below.
            Assert.Equal(new[] { gem }, host.Inventory.Stash.GetContainedItems());

            ChooseDestroy(gem);
            _player.CharacterUI.MessageBox.Answer(true);
            Assert.Empty(host.Inventory.Stash.GetContainedItems());
        }
    }
}
