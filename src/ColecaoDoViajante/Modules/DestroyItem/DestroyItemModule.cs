using HarmonyLib;

namespace ColecaoDoViajante.Modules.DestroyItem
{
    /// <summary>
    /// Adds "Destruir" to the item's context menu. The item is destroyed only after the player
    /// says yes in the game's message box.
    /// </summary>
    internal static class DestroyItemModule
    {
        const string Entry = "Destruir";

        internal static void Init(Harmony harmony)
        {
            harmony.PatchAll(typeof(MenuShowPatch));
            harmony.PatchAll(typeof(MenuChosenPatch));
            Plugin.Log.LogInfo("Modulo Destruir item ativo.");
        }

        [HarmonyPatch(typeof(ItemContextMenu), nameof(ItemContextMenu.Show))]
        static class MenuShowPatch
        {
            static void Postfix(ItemContextMenu __instance) => __instance.Entries.Add(Entry);
        }

        [HarmonyPatch(typeof(ItemContextMenu), nameof(ItemContextMenu.OnEntryChosen))]
        static class MenuChosenPatch
        {
            static bool Prefix(ItemContextMenu __instance, string _entry)
            {
                if (_entry != Entry) return true;
                __instance.Hide();
                Item item = __instance.RefItem;
                // The local player who chose the entry is asked, also for an item in the host's
                // stash. Yes removes the whole stack, which takes it out of the owner's inventory
                // and destroys it; no leaves everything as it was.
                CharacterManager.Instance.GetFirstLocalCharacter().CharacterUI.MessageBox.Show(
                    "Destruir " + item.Name + "? Esta acao nao pode ser desfeita.",
                    () =>
                    {
                        if (item == null) return;
                        Plugin.Log.LogInfo("Item destruido: " + item.Name);
                        item.RemoveQuantity(item.RemainingAmount);
                    },
                    null);
                return false;
            }
        }
    }
}
