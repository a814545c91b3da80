using BepInEx.Configuration;
using HarmonyLib;
using SideLoader;
using UnityEngine;

namespace ColecaoDoViajante.Modules.ExtraQuickSlots
{
    /// <summary>
    /// Adds ExtraCount quick slots after the game's 8, each with its own display on the keyboard
    /// panel and its own key in the game's keyboard settings.
    /// </summary>
    internal static class ExtraQuickSlotsModule
    {
        static ConfigEntry<int> _extraCount;
        static ConfigEntry<int> _columns;
        internal static ConfigEntry<bool> Center;
        // Read once in Init: the slots and displays are built with it, so a change needs a restart.
        internal static int ExtraCount;
        internal static int Columns => _columns.Value;

        internal static void Init(ConfigFile config, Harmony harmony, bool enabled)
        {
            _extraCount = config.Bind("Extra QuickSlots", "Quantidade de atalhos", 4,
                new ConfigDescription("Atalhos alem dos 8 do jogo. As teclas ficam nas configuracoes de teclado do jogo, em Quick Slots. Reinicie ao alterar.",
                    new AcceptableValueRange<int>(1, 16)));
            _columns = config.Bind("Extra QuickSlots", "Colunas", 6,
                new ConfigDescription("Atalhos por linha na barra.", new AcceptableValueRange<int>(1, 24)));
            Center = config.Bind("Extra QuickSlots", "Centralizar", true, "Centraliza as linhas de atalhos na tela.");
            if (!enabled) return;

            ExtraCount = _extraCount.Value;
            for (int i = 0; i < ExtraCount; i++)
                CustomKeybindings.AddAction(ActionName(i), KeybindingsCategory.QuickSlot, ControlType.Keyboard);
            harmony.PatchAll(typeof(SlotManagerPatch));
            harmony.PatchAll(typeof(PanelPatch));
            harmony.PatchAll(typeof(InputPatch));
            Plugin.Log.LogInfo("Modulo Atalhos extras ativo: " + ExtraCount + " atalhos.");
        }

        // Extra slot 0 is the game's slot 9.
        static string ActionName(int extra) => "Atalho rapido " + (9 + extra);

        [HarmonyPatch(typeof(CharacterQuickSlotManager), "Awake")]
        static class SlotManagerPatch
        {
            static void Postfix(CharacterQuickSlotManager __instance)
            {
                for (int i = __instance.QuickSlotCount; i < 8 + ExtraCount; i++)
                    new GameObject("QuickSlot" + (i + 1), typeof(QuickSlot)).transform.SetParent(__instance.m_quickslotTrans, false);
                __instance.m_quickSlots = __instance.m_quickslotTrans.GetComponentsInChildren<QuickSlot>(true);
            }
        }

        /// <summary>
        /// Before the panel collects its displays, the last slot's frame is copied once per extra
        /// slot, so the copies land in the frames' background after the game's 8.
        /// </summary>
        [HarmonyPatch(typeof(QuickSlotPanel), "Start")]
        static class PanelPatch
        {
            static void Prefix(QuickSlotPanel __instance)
            {
                if (!(__instance is KeyboardQuickSlotPanel panel)) return;
                var displays = panel.GetComponentsInChildren<QuickSlotDisplay>(true);
                if (displays.Length == 0) return;
                Transform frame = displays[displays.Length - 1].transform.parent;
                for (int i = displays.Length; i < 8 + ExtraCount; i++)
                    Object.Instantiate(frame.gameObject, frame.parent).name = "QuickSlot" + (i + 1);
                panel.gameObject.AddComponent<QuickSlotRows>().Panel = panel;
            }
        }

        [HarmonyPatch(typeof(LocalCharacterControl), nameof(LocalCharacterControl.UpdateQuickSlots))]
        static class InputPatch
        {
            static void Postfix(LocalCharacterControl __instance)
            {
                // Keys typed into the F5 panel are not game actions.
                if (Plugin.ConfigPanelVisible) return;
                for (int i = 0; i < ExtraCount; i++)
                    if (CustomKeybindings.GetKeyDown(ActionName(i))) __instance.Character.QuickSlotMngr.QuickSlotInput(8 + i);
            }
        }
    }
}
