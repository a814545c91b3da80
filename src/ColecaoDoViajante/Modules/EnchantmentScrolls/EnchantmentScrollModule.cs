/*
 * Adds twelve enchantment recipe items, puts some of them into matching merchants' stock, and
 * lists an enchantment's effects in the item details panel. Init registers the items through
 * SideLoader, either at once if packs are already loaded or from BeforePacksLoaded, and a flag
 * stops them being registered twice. A postfix on MerchantPouch.RefreshInventory adds up to three
 * randomly chosen recipes that the pouch doesn't already hold. A postfix on
 * ItemDetailsDisplay.RefreshDetails reads the private description label and, for any enchantment
 * recipe item, appends text built from each enchantment prefab's damage, stat, resistance and
 * leech fields; the header text doubles as a marker so the block is appended only once.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using SideLoader;
using UnityEngine;
using UnityEngine.UI;

namespace ColecaoDoViajante.Modules.EnchantmentScrolls
{
    internal static class EnchantmentScrollModule
    {
        /// <summary>
        /// Pairs a new item ID with the enchantment its recipe teaches, plus the name and
        /// description that item is given.
        /// </summary>
        internal sealed class ScrollDefinition
        {
            internal readonly int ItemId;
            internal readonly int EnchantmentId;
            internal readonly int IncenseItemId;
            internal readonly string Name;
            internal readonly string Description;

            internal ScrollDefinition(int itemId, int enchantmentId, int incenseItemId, string name, string description)
            {
                this.ItemId = itemId;
                this.EnchantmentId = enchantmentId;
                this.IncenseItemId = incenseItemId;
                this.Name = name;
                this.Description = description;
            }
        }

        /// <summary>
        /// ItemId becomes the new item's ID in RegisterScrolls, and EnchantmentId becomes the
        /// recipe's single enchantment.
        /// </summary>
        internal static readonly ScrollDefinition[] Scrolls =
        {
            new ScrollDefinition(-871101, 871001, 6000200, "Receita: Botas do Viajante", "+15% velocidade e custo de vigor reduzido; +1 protecao; +10% dano eletrico."),
            new ScrollDefinition(-871102, 871002, 6000220, "Receita: Peitoral do Viajante", "-10% custo de vigor e mana; +3 protecao; +10% dano de fogo, gelo e decadencia."),
            new ScrollDefinition(-871103, 871003, 6000210, "Receita: Elmo do Viajante", "-10% custo de mana e recarga; +1 protecao; +10% dano etereo."),
            new ScrollDefinition(-871104, 871004, 6000240, "Receita: Resiliencia do Viajante", "-15% custo de vigor e mana; +5 protecao; +10% dano de fogo, gelo e decadencia."),
            new ScrollDefinition(-871105, 871005, 6000250, "Receita: Engenhosidade do Viajante", "-20% custo de mana e recarga; +1 protecao; +1 mana por segundo; +10% dano etereo."),
            new ScrollDefinition(-871106, 871006, 6000180, "Receita: Determinacao do Viajante", "-20% custo de vigor; +20% velocidade; +12 resistencia a impacto; +10% dano eletrico."),
            new ScrollDefinition(-871107, 871201, 6000200, "Receita: Mochila do Explorador", "Para mochilas: +5% velocidade de movimento e -8% custo de vigor."),
            new ScrollDefinition(-871108, 871202, 6000190, "Receita: Mochila do Abrigo", "Para mochilas: +10 de protecao contra calor e frio."),
            new ScrollDefinition(-871109, 871203, 6000220, "Receita: Mochila do Bastiao", "Para mochilas: +1 protecao e +10 de resistencia a impacto."),
            new ScrollDefinition(-871110, 871204, 6000250, "Receita: Mochila do Arcanista", "Para mochilas: -8% custo de mana e -5% de recarga."),
            new ScrollDefinition(-871111, 871301, 6000180, "Receita: Lamina do Viajante", "Para armas: +10% dano de fogo, +10% dano eletrico e 5% de roubo de vigor."),
            new ScrollDefinition(-871112, 871302, 6000240, "Receita: Escudo do Viajante", "Para escudos: +2 protecao, +10 de resistencia a impacto e +10 de resistencia a efeitos de status.")
        };

        /// <summary>
        /// Target_ItemID for every registered recipe, so each new item is built from this existing
        /// item.
        /// </summary>
        private const int ScrollTemplateId = 5800058;
        /// <summary>
        /// Shown as the heading of the appended block and also searched for in the label text, so a
        /// label that already has it is left alone.
        /// </summary>
        private const string AttributesHeader = "ATRIBUTOS DO ENCANTAMENTO";
        /// <summary>
        /// Stays set after the first run, so a second call (for example, once directly and once
        /// from the event) registers nothing more.
        /// </summary>
        private static bool _registered;

        internal static void Init(ConfigFile config, Harmony harmony, bool enabled)
        {
            if (!enabled) return;
            // If packs are not yet loaded, registration waits for BeforePacksLoaded; the patches
            // are applied either way.
            if (SL.PacksLoaded) RegisterScrolls(); else SL.BeforePacksLoaded += RegisterScrolls;
            harmony.PatchAll(typeof(MerchantStockPatch));
            harmony.PatchAll(typeof(ScrollItemDetailsPatch));
        }

        private static void RegisterScrolls()
        {
            if (_registered) return;
            _registered = true;
            foreach (var scroll in Scrolls)
            {
                // Each recipe item copies the template and gets the definition's ID, name and
                // description, with a base value of 300.
                var recipe = new SL_EnchantmentRecipeItem { Target_ItemID = ScrollTemplateId, New_ItemID = scroll.ItemId,
                    Name = scroll.Name, Description = scroll.Description,
                    StatsHolder = new SL_ItemStats { BaseValue = 300 } };
                // Exactly one enchantment per recipe item.
                recipe.Recipes = new[] { scroll.EnchantmentId };
                recipe.ApplyTemplate();
            }
            Plugin.Log.LogInfo("Pergaminhos de encantamento registrados.");
        }

        [HarmonyPatch(typeof(MerchantPouch), "RefreshInventory", new[] { typeof(Dropable) })]
        private static class MerchantStockPatch
        {
            [HarmonyPostfix]
            private static void Postfix(MerchantPouch __instance)
            {
                // Runs only for merchants whose shop name passes IsAlchemyMerchant, and only while
                // an ItemManager instance exists.
                if (__instance == null || ItemManager.Instance == null || !IsAlchemyMerchant(__instance.Merchant)) return;
                try
                {
                    // A working copy, so picked entries can be removed without touching Scrolls;
                    // removal means no definition is tried twice in one refresh.
                    var roster = new List<ScrollDefinition>(Scrolls);
                    // At most three picks; a pick that the pouch already holds still uses up one,
                    // so a refresh may add fewer than three, for example only one when two of the
                    // picks are already stocked.
                    for (int added = 0; added < 3 && roster.Count > 0; added++)
                    {
                        int index = UnityEngine.Random.Range(0, roster.Count);
                        var scroll = roster[index];
                        roster.RemoveAt(index);
                        if (__instance.GetItemsFromID(scroll.ItemId).Count > 0) continue;
                        var stock = ItemManager.Instance.GenerateItemNetwork(scroll.ItemId);
                        if (stock != null) __instance.AddItem(stock, false);
                    }
                }
                catch (Exception ex) { Plugin.LogWarning("Nao foi possivel adicionar pergaminhos ao comerciante: " + ex.Message); }
            }
        }

        /// <summary>
        /// Case-insensitive substring match of the shop name against six fixed name fragments; a
        /// null merchant or an empty shop name returns false.
        /// </summary>
        private static bool IsAlchemyMerchant(Merchant merchant)
        {
            if (merchant == null || string.IsNullOrEmpty(merchant.ShopName)) return false;
            string name = merchant.ShopName;
            return name.IndexOf("Helmi", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Laine", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Tuan", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Vay", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Robyn", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Luc Salaberry", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        [HarmonyPatch(typeof(ItemDetailsDisplay), "RefreshDetails")]
        private static class ScrollItemDetailsPatch
        {
            [HarmonyPostfix]
            private static void Postfix(ItemDetailsDisplay __instance)
            {
                if (__instance == null || __instance.itemDisplay == null) return;
                var recipeItem = __instance.itemDisplay.RefItem as EnchantmentRecipeItem;
                // Items that are not enchantment recipes, or that have no recipes, leave the panel
                // unchanged.
                if (recipeItem == null || recipeItem.Recipes == null || recipeItem.Recipes.Length == 0) return;
                // The description label is private, so it is read by reflection on each refresh.
                var textField = AccessTools.Field(typeof(ItemDetailsDisplay), "m_lblItemDesc");
                var text = textField.GetValue(__instance) as Text;
                // Skips an empty label, and a label that already holds the header, so repeated
                // refreshes of the same text don't append the block again.
                if (text == null || string.IsNullOrEmpty(text.text) || text.text.Contains(AttributesHeader)) return;
                // Text builds on the game's own description, so it must run after the original
                // RefreshDetails.
                string details = GetAttributes(recipeItem);
                text.text += "\n\n<color=#E5C06E>" + AttributesHeader + "</color>\n" + details;
            }
        }

        /// <summary>
        /// For each recipe ID, the enchantment prefab is looked up and written as a coloured name
        /// line followed by bullet lines, or a generic sentence if it yields no lines. Unknown IDs
        /// are skipped, and if none resolve the method returns a fixed fallback message.
        /// </summary>
        private static string GetAttributes(EnchantmentRecipeItem recipeItem)
        {
            var builder = new System.Text.StringBuilder();
            foreach (var recipe in recipeItem.Recipes)
            {
                Enchantment enchantment = ResourcesPrefabManager.Instance.GetEnchantmentPrefab(recipe.RecipeID);
                if (enchantment == null) continue;
                var lines = GetAttributeLines(enchantment);
                builder.AppendLine("<color=#D9B66F>" + enchantment.Name + "</color>");
                if (lines.Count == 0) builder.AppendLine("Aplica um efeito especial a este item.");
                else foreach (var line in lines) builder.AppendLine("• " + line);
            }
            // TrimEnd drops the trailing newline from the last AppendLine.
            return builder.Length == 0 ? "Atributos indisponíveis para esta receita." : builder.ToString().TrimEnd();
        }

        /// <summary>
        /// Lines come in a fixed order: flat damage bonuses, damage modifiers, damage conversions,
        /// stat modifications, elemental resistances, global status resistance, health, mana and
        /// stamina leech, then indestructible.
        /// </summary>
        private static List<string> GetAttributeLines(Enchantment enchantment)
        {
            var lines = new List<string>();
            if (enchantment.DamageBonus != null)
                for (int i = 0; i < enchantment.DamageBonus.Count; i++)
                    AddSignedLine(lines, enchantment.DamageBonus[i].Damage, "dano " + TranslateDamage(enchantment.DamageBonus[i].Type));
            if (enchantment.DamageModifier != null)
                for (int i = 0; i < enchantment.DamageModifier.Count; i++)
                    AddSignedLine(lines, enchantment.DamageModifier[i].Damage, "% de dano " + TranslateDamage(enchantment.DamageModifier[i].Type));
            if (enchantment.AdditionalDamages != null)
                foreach (var conversion in enchantment.AdditionalDamages)
                    lines.Add("Converte " + Math.Round(conversion.ConversionRatio * 100f) + "% do dano " +
                              TranslateDamage(conversion.SourceDamageType) + " em " + TranslateDamage(conversion.BonusDamageType));
            if (enchantment.StatModifications != null)
                foreach (var modification in enchantment.StatModifications)
                    AddSignedLine(lines, modification.Value, TranslateStat(modification.Name.ToString(), modification.Type.ToString()));
            if (enchantment.ElementalResistances != null)
                for (int i = 0; i < enchantment.ElementalResistances.Count; i++)
                    AddSignedLine(lines, enchantment.ElementalResistances[i].Damage, "% de resistência " + TranslateDamage(enchantment.ElementalResistances[i].Type));
            AddSignedLine(lines, enchantment.GlobalStatusResistance, "% de resistência a efeitos de status");
            AddLeechLine(lines, enchantment.HealthAbsorbRatio, "roubo de vida");
            AddLeechLine(lines, enchantment.ManaAbsorbRatio, "roubo de mana");
            AddLeechLine(lines, enchantment.StaminaAbsorbRatio, "roubo de vigor");
            if (enchantment.Indestructible) lines.Add("Item indestrutível");
            return lines;
        }

        private static void AddSignedLine(List<string> lines, float value, string label)
        {
            // Values closer to zero than 0.001 are dropped; positives get an explicit plus, so 15
            // gives "+15 label" and -10 gives "-10 label".
            if (Math.Abs(value) < 0.001f) return;
            lines.Add((value > 0f ? "+" : string.Empty) + value + " " + label);
        }

        private static void AddLeechLine(List<string> lines, float value, string label)
        {
            // Only positive ratios are listed, scaled to a rounded percentage: 0.05 gives "+5% de
            // roubo de vigor".
            if (value > 0f) lines.Add("+" + Math.Round(value * 100f) + "% de " + label);
        }

        private static string TranslateDamage(DamageType.Types type)
        {
            switch (type)
            {
                case DamageType.Types.Fire: return "de fogo";
                case DamageType.Types.Decay: return "de decadência";
                case DamageType.Types.Frost: return "de gelo";
                case DamageType.Types.Electric: return "elétrico";
                case DamageType.Types.Ethereal: return "etéreo";
                case DamageType.Types.Physical: return "físico";
                // Any other type falls back to its enum name.
                default: return type.ToString();
            }
        }

        private static string TranslateStat(string name, string type)
        {
            switch (name)
            {
                case "Protection": return "proteção";
                case "Barrier": return "barreira";
                case "ImpactResistance": return "resistência a impacto";
                case "MovementSpeed": return "% de velocidade de movimento";
                case "StaminaCost": return "% de custo de vigor";
                case "ManaCost": return "% de custo de mana";
                case "CooldownReduction": return "% de recarga";
                // Unknown stats show their raw name, with " (%)" added when the modification type
                // is "Modifier".
                default: return name + (type == "Modifier" ? " (%)" : string.Empty);
            }
        }
    }
}
