using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine.UI;

namespace ColecaoDoViajante.Modules.QuestItemGuide
{
    /// <summary>
    /// Tells where a quest item goes, from Data/QuestItemGuide.csv beside the plugin
    /// ("item_id;npc;area" after a header line, area being the area's scene name).
    /// </summary>
    internal static class QuestItemGuideModule
    {
        private sealed class Delivery { internal string Npc, Area; }

        private static readonly Dictionary<int, Delivery> _deliveries = new Dictionary<int, Delivery>();
        private static bool _enabled;
        private static Area _lastArea;

        internal static void Init(ConfigFile config, Harmony harmony, bool enabled)
        {
            _enabled = enabled;
            _lastArea = null;
            _deliveries.Clear();
            if (!enabled) return;
            string path = Path.Combine(Path.GetDirectoryName(typeof(QuestItemGuideModule).Assembly.Location), "Data", "QuestItemGuide.csv");
            if (File.Exists(path))
            {
                var lines = File.ReadAllLines(path);
                // Line 0 is the header. Rows a player typed wrong are skipped.
                for (int i = 1; i < lines.Length; i++)
                {
                    var cols = lines[i].Split(';');
                    if (cols.Length >= 3 && int.TryParse(cols[0].Trim(), out int id))
                        _deliveries[id] = new Delivery { Npc = cols[1].Trim(), Area = cols[2].Trim() };
                }
            }
            else Plugin.LogWarning("Guia de itens de missao: arquivo nao encontrado: " + path);
            harmony.PatchAll(typeof(QuestItemDetailsPatch));
            Plugin.Log.LogInfo("Modulo Guia de itens de missao ativo: " + _deliveries.Count + " itens.");
        }

        private static string Line(Delivery d) => "Entregar a " + d.Npc + " em " + d.Area + ".";

        [HarmonyPatch(typeof(ItemDetailsDisplay), "RefreshDetails")]
        private static class QuestItemDetailsPatch
        {
            [HarmonyPostfix]
            private static void Postfix(ItemDetailsDisplay __instance)
            {
                if (__instance == null || __instance.itemDisplay == null || __instance.itemDisplay.RefItem == null) return;
                if (!_deliveries.TryGetValue(__instance.itemDisplay.RefItem.ItemID, out var delivery)) return;
                var text = AccessTools.Field(typeof(ItemDetailsDisplay), "m_lblItemDesc").GetValue(__instance) as Text;
                // Text that already holds the line is left alone, so a repeated refresh adds it once.
                string line = Line(delivery);
                if (text == null || text.text.Contains(line)) return;
                text.text += "\n\n" + line;
            }
        }

        /// <summary>
        /// On each change of the current area, names every carried quest item that goes to an NPC
        /// there. The change waits until the local player exists.
        /// </summary>
        internal static void Tick()
        {
            if (!_enabled || AreaManager.Instance == null || CharacterManager.Instance == null) return;
            var area = AreaManager.Instance.CurrentArea;
            if (area == _lastArea) return;
            var player = CharacterManager.Instance.GetFirstLocalCharacter();
            if (player == null) return;
            _lastArea = area;
            if (area == null || player.CharacterUI == null) return;
            foreach (var item in player.Inventory.GetComponentsInChildren<Item>())
                if (_deliveries.TryGetValue(item.ItemID, out var delivery) && delivery.Area == area.SceneName)
                    player.CharacterUI.ShowInfoNotification(item.Name + ": " + Line(delivery));
        }
    }
}
