/*
 * Gathers configuration entries into named groups for display, in a fixed order. Scan takes every
 * entry of Plugin.Instance's config, and each Add call picks out one group by section name. Two
 * helper steps find two other loaded plugins by GUID and add each one's whole config as a group,
 * but only when that plugin is present. Groups come back in the order the calls run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;

namespace ColecaoDoViajante.Config
{
    public sealed class PluginConfigGroup
    {
        public string PluginName { get; set; }
        public string Guid { get; set; }
        public List<ConfigEntryBase> Entries { get; set; } = new List<ConfigEntryBase>();
    }

    public sealed class ConfigScanner
    {
        /// <summary>
        /// Every Add call appends a group even when no entry matches, so those groups are always
        /// present, though they may be empty. Entries whose section matches no predicate are left
        /// out. Example: an entry in section "RaidMode - Geral" lands in "Grupo ampliado", while
        /// one in section "Outro" appears in no group.
        /// </summary>
        public List<PluginConfigGroup> Scan()
        {
            var entries = Plugin.Instance.Config.Select(kv => kv.Value).ToList();
            var groups = new List<PluginConfigGroup>();
            Add(groups, entries, "Modulos", s => s == "Modulos");
            Add(groups, entries, "Atalhos extras", s => s == "Extra QuickSlots");
            Add(groups, entries, "Bau do Anfitriao", s => s == "Bau do Anfitriao");
            Add(groups, entries, "Destruir item", s => s == "Destruir item");
            Add(groups, entries, "Ressurgimento de areas", s => s == "Ressurgimento de areas");
            Add(groups, entries, "Fantasmas dos altares do vento", s => s == "Fantasmas dos altares do vento");
            Add(groups, entries, "Visualizador de encantamento", s => s == "Visualizador de encantamento");
            // A prefix match pulls several sections into one group. Add then sorts by section name
            // first, so each section's keys stay together.
            Add(groups, entries, "Grupo ampliado", s => s.StartsWith("RaidMode - "));
            AddMoreMapDetails(groups);
            AddCombatHud(groups);
            Add(groups, entries, "Recuperacao de missoes", s => s == "Missoes");
            Add(groups, entries, "Painel F5", s => s == "Geral");
            return groups;
        }
        private static void AddMoreMapDetails(List<PluginConfigGroup> groups)
        {
            // If no loaded plugin has this GUID, or it has no instance, no group is added at all.
            var pluginInfo = BepInEx.Bootstrap.Chainloader.PluginInfos.Values
                .FirstOrDefault(info => info.Metadata != null && info.Metadata.GUID == "com.sinai.moremapdetails");
            var plugin = pluginInfo?.Instance;
            if (plugin == null) return;
            groups.Add(new PluginConfigGroup
            {
                PluginName = "Detalhes do mapa", Guid = "MoreMapDetails",
                Entries = plugin.Config.Select(pair => pair.Value).OrderBy(entry => entry.Definition.Key).ToList()
            });
        }
        private static void AddCombatHud(List<PluginConfigGroup> groups)
        {
            var pluginInfo = BepInEx.Bootstrap.Chainloader.PluginInfos.Values
                .FirstOrDefault(info => info.Metadata != null && info.Metadata.GUID == "com.sinai.combathud");
            var plugin = pluginInfo?.Instance;
            if (plugin == null) return;
            groups.Add(new PluginConfigGroup
            {
                PluginName = "HUD de combate", Guid = "CombatHUD",
                Entries = plugin.Config.Select(pair => pair.Value)
                    .OrderBy(entry => entry.Definition.Section).ThenBy(entry => entry.Definition.Key).ToList()
            });
        }
        /// <summary>
        /// The display name is used for both PluginName and Guid. The predicate receives only the
        /// entry's section name.
        /// </summary>
        private static void Add(List<PluginConfigGroup> groups, List<ConfigEntryBase> entries, string name, Func<string, bool> matches)
        {
            groups.Add(new PluginConfigGroup
            {
                PluginName = name, Guid = name,
                Entries = entries.Where(e => matches(e.Definition.Section))
                    .OrderBy(e => e.Definition.Section).ThenBy(e => e.Definition.Key).ToList()
            });
        }
    }
}
