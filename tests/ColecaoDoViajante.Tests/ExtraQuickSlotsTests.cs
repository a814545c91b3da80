/*
 * Tests the extra quick slots module. With it on, the local player has 12 quick slots, and slot 10
 * is used by its own key binding in the Quick Slots category, but not while the F5 panel is open.
 * The slot displays are set out in two centred rows of six. A config file that turns the module
 * off before Load leaves the game's eight slots. Player builds the local character and puts an
 * item that counts its uses in slot 10.
 */
using System.IO;
using System.Linq;
using ColecaoDoViajante.Modules.ExtraQuickSlots;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class ExtraQuickSlotsTests : PluginTest
    {
        /// <summary>
        /// Counts activations, so a use of the item carrying it shows as a rise in Uses.
        /// </summary>
        sealed class UseProbe : Effect
        {
            public int Uses;
            public override void ActivateLocally(Character _affectedCharacter, object[] _infos) => Uses++;
        }

        // The local player as the game spawns it, with an item in quick slot 10 (index 9).
        (CharacterQuickSlotManager slots, UseProbe probe) Player()
        {
            var player = NewCharacter("Heroi", PlayerSystem.PlayerTypes.Local, Vector3.zero);
            var slots = player.gameObject.AddComponent<CharacterQuickSlotManager>();
            player.gameObject.AddComponent<LocalCharacterControl>();
            var potion = new GameObject("Pocao").AddComponent<Item>();
            potion.ChangeParent(player.transform, Vector3.zero);
            var probe = potion.gameObject.AddComponent<UseProbe>();
            // The guard skips slotting when the module is off and only eight slots exist.
            if (slots.QuickSlotCount > 9) slots.GetQuickSlot(9).SetQuickSlot(potion);
            EngineHost.RunFrame();
            return (slots, probe);
        }

        [Fact]
        public void ExtraSlotIsUsedByItsKey()
        {
            Load();
            var (slots, probe) = Player();
            Assert.Equal(12, slots.QuickSlotCount);
            var binding = KeyboardSettings.Find("Atalho rapido 10");
            Assert.Equal("Quick Slots", binding.Category);
            // Rebinding before the press shows that the module reads the binding's current key.
            binding.Key = KeyCode.F9;

            EngineHost.PressKey(KeyCode.F9);
            EngineHost.RunFrame();
            Assert.Equal(1, probe.Uses);

            // Keys go to the F5 panel while it is open.
            OpenPanel();
            EngineHost.PressKey(KeyCode.F9);
            EngineHost.RunFrame();
            Assert.Equal(1, probe.Uses);
        }

        [Fact]
        public void DisabledKeepsTheGamesEightSlots()
        {
            Directory.CreateDirectory(ConfigDir);
            // Written before Load, so the module reads ExtraQuickSlots = false from the Modulos
            // section when it starts.
            File.WriteAllText(Path.Combine(ConfigDir, Plugin.PluginGuid + ".cfg"), "[Modulos]\nExtraQuickSlots = false\n");
            Load();
            var (slots, _) = Player();
            Assert.Equal(8, slots.QuickSlotCount);
            Assert.DoesNotContain("Atalhos extras ativo", LogText);
        }

        [Fact]
        public void ExtraDisplaysAreLaidOutInRows()
        {
            Load();
            var canvas = new GameObject("Canvas");
            ((RectTransform)canvas.AddComponent(typeof(RectTransform))).sizeDelta = new Vector2(1920f, 1080f);
            canvas.AddComponent<Canvas>();
            var panel = new GameObject("QuickSlots").AddComponent<KeyboardQuickSlotPanel>();
            panel.transform.SetParent(canvas.transform, false);
            var background = new GameObject("Background");
            background.AddComponent(typeof(RectTransform));
            var layout = background.AddComponent<HorizontalLayoutGroup>();
            background.transform.SetParent(panel.transform, false);
            // The game's eight frames as its layout placed them, 55 apart from x = 400.
            for (int i = 0; i < 8; i++)
            {
                var frame = (RectTransform)new GameObject("Frame").AddComponent(typeof(RectTransform));
                frame.sizeDelta = new Vector2(50f, 50f);
                frame.localPosition = new Vector3(400f + 55f * i, -500f, 0f);
                frame.SetParent(background.transform, false);
                // Each display sits on its own frame, and the positions checked below are the
                // frames'.
                new GameObject("Display", typeof(QuickSlotDisplay)).transform.SetParent(frame, false);
            }
            EngineHost.RunFrames(2);

            var displays = panel.GetComponentsInChildren<QuickSlotDisplay>();
            Assert.Equal(12, displays.Length);
            Assert.Same(panel, panel.GetComponent<QuickSlotRows>().Panel);
            // The game's layout group is turned off, so it no longer places the frames in one row.
            Assert.False(layout.enabled);
            // Centred on the canvas: 6 columns 55 apart start at -137.5; the second row sits one
            // frame height plus 28 above the first.
            var frames = displays.Select(d => d.transform.parent.localPosition).ToArray();
            Assert.Equal(new Vector3(-137.5f, -500f, 0f), frames[0]);
            // Five steps of 55 after -137.5 give 137.5 for the sixth display.
            Assert.Equal(new Vector3(137.5f, -500f, 0f), frames[5]);
            Assert.Equal(new Vector3(-137.5f, -422f, 0f), frames[6]);
            Assert.Equal(new Vector3(137.5f, -422f, 0f), frames[11]);

            ExtraQuickSlotsModule.Center.Value = false;
            EngineHost.RunFrame();
            // Without centring, the rows start at the first frame's x: displays[7] is row two,
            // column two, so x = 400 + 55 = 455 and y stays at -422.
            Assert.Equal(new Vector3(455f, -422f, 0f), displays[7].transform.parent.localPosition);
        }
    }
}
