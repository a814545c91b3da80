// Stand-in for SideLoader: its plugin, the pack-loading event and the enchantment recipe item template (the mod is not available here).
using System;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace SideLoader
{
    [BepInPlugin("com.sinai.SideLoader", "SideLoader", "3.8.4")]
    public class SLPlugin : BaseUnityPlugin
    {
        void Start() => SL.LoadPacks();
        void OnDestroy() => SL.Unload();
    }

    public static class SL
    {
        public static bool PacksLoaded { get; private set; }
        public static event Action BeforePacksLoaded;

        internal static void LoadPacks()
        {
            if (PacksLoaded) return;
            BeforePacksLoaded?.Invoke();
            PacksLoaded = true;
        }

        internal static void Unload() { PacksLoaded = false; BeforePacksLoaded = null; }
    }

    public class SL_ItemStats { public int BaseValue; }

    public class SL_EnchantmentRecipeItem
    {
        static readonly ManualLogSource Log = new ManualLogSource("SideLoader");
        static GameObject _holder;
        public int Target_ItemID, New_ItemID;
        public string Name, Description;
        public SL_ItemStats StatsHolder;
        public int[] Recipes;

        public void ApplyTemplate()
        {
            var template = ResourcesPrefabManager.Instance.GetItemPrefab(Target_ItemID);
            if (!template) { Log.LogError("Could not find template item " + Target_ItemID + " for " + New_ItemID); return; }
            if (!_holder) { _holder = new GameObject("SL_Items"); _holder.SetActive(false); }
            var item = UnityEngine.Object.Instantiate(template, _holder.transform);
            item.ItemID = New_ItemID;
            item.Name = Name ?? item.Name;
            item.Description = Description ?? item.Description;
            item.gameObject.name = New_ItemID + "_" + item.Name;
            if (StatsHolder != null) item.Value = StatsHolder.BaseValue;
            if (item is EnchantmentRecipeItem recipeItem && Recipes != null)
                recipeItem.Recipes = Recipes.Select(id => new EnchantmentRecipe { RecipeID = id }).ToArray();
            ResourcesPrefabManager.Instance.RegisterItemPrefab(item);
        }
    }
}
