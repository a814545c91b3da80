/*
 * Tests how the plugin changes area respawn timing, the merchant caravan's destination list, the
 * enchantment altar's helper visuals and the enchantment scroll items sold in shops. Each test
 * builds its game objects through small helpers, calls `Load()` from the base fixture, and then
 * checks game state, sent RPCs or child objects. Singletons are rebuilt in the constructor, and a
 * static flag is reset by reflection. Without that reset, static registration from one test would
 * leak into the next.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ColecaoDoViajante.Modules.EnchantmentScrolls;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class WorldTests : PluginTest
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// xUnit creates a new class instance for every test, so these singletons start empty each
        /// time and no item prefabs or installed DLCs carry over.
        /// </summary>
        public WorldTests()
        {
            ResourcesPrefabManager.Instance = new ResourcesPrefabManager();
            StoreManager.Instance = new StoreManager();
        }

        /// <summary>
        /// Passing a `System.Type` as the target writes a static field with a null instance; any
        /// other target writes that object's instance field. The `Any` flags let it reach private
        /// fields.
        /// </summary>
        static void Set(object target, string field, object value) =>
            (target as System.Type ?? target.GetType()).GetField(field, Any).SetValue(target is System.Type ? null : target, value);

        /// <summary>
        /// Registers the new component as a prefab so `GetItemPrefab` and `GenerateItemNetwork` can
        /// find it by id.
        /// </summary>
        static T NewItem<T>(int id) where T : Item
        {
            var item = new GameObject("Item" + id).AddComponent<T>();
            item.ItemID = id;
            ResourcesPrefabManager.Instance.RegisterItemPrefab(item);
            return item;
        }

        static AreaManager Areas => AreaManager.Instance;

        [Fact]
        public void OrdinaryAreaExpiresAfterTheConfiguredHours()
        {
            // With the default of 72 hours, -80 is past the limit and -70 is not.
            Load();
            Assert.True(Areas.IsAreaExpired("Berg", -80f));
            Assert.False(Areas.IsAreaExpired("Berg", -70f));
        }

        [Fact]
        public void PermanentAndNonSevenDayAreasKeepTheGameAnswerAndHoursAreReadLive()
        {
            var plugin = Load();
            // Marking Berg permanent and giving Monsoon a `ResetTime` of 336 should leave both
            // with the game's own answer and not the configured hours.
            Areas.PermenantAreas = new[] { AreaManager.AreaEnum.Berg };
            Areas.GetAreaFromSceneName("Monsoon").ResetTime = 336f;
            Assert.False(Areas.IsAreaExpired("Berg", -160f));
            Assert.False(Areas.IsAreaExpired("Monsoon", -160f));
            Assert.True(Areas.IsAreaExpired("Monsoon", -340f));
            // Binding the same section and key returns the plugin's live entry, so changing
            // `Value` later must change the result without reloading.
            var hours = plugin.Config.Bind("Ressurgimento de areas", "Horas entre ressurgimentos", 72);
            hours.Value = 100;
            Assert.False(Areas.IsAreaExpired("Levant", -80f));
            hours.Value = 10;
            Assert.True(Areas.IsAreaExpired("Levant", -25f));
            // With the setting at 10, -25 expires and -23 does not, so the effective threshold
            // here lies between those two values and not at 10.
            Assert.False(Areas.IsAreaExpired("Levant", -23f));
        }

        MerchantFastTravel Caravan(string area)
        {
            Areas.CurrentArea = Areas.GetAreaFromSceneName(area);
            return Game.AddComponent<MerchantFastTravel>();
        }

        /// <summary>
        /// Reads the id array from the most recent destination sync RPC, which is the order the
        /// caravan offers.
        /// </summary>
        static int[] Synced() => (int[])PhotonNetwork.SentRpcs.Last(r => r.Method == "SyncMerchantTravelDestinations").Args[0];

        [Fact]
        public void CaravanOffersEveryRegionAndSyncsIt()
        {
            Load();
            StoreManager.Instance.InstalledDLCs.Add(OTWStoreAPI.DLCs.SoleilR);
            QuestEventManager.Instance.AddEvent("eYmZGb_BJ0qAtpcwrndhTg");
            Caravan("Monsoon").RefreshTravelDestinations(false);
            // The expected list and its order come from Monsoon with the SoleilR DLC installed and
            // that quest event present.
            Assert.Equal(new[] { 100, 500, 300, 400, 601 }, Synced());
        }

        [Fact]
        public void CaravanSkipsBlockedRegionsAndANonMasterGetsNothing()
        {
            Load();
            StoreManager.Instance.InstalledDLCs.Add(OTWStoreAPI.DLCs.SoleilR);
            QuestEventManager.Instance.AddEvent("lDHL_XMS7kKEs0uOqrLQjw");
            var caravan = Caravan("Harmattan");
            // A blocked region must be left out of the synced list, leaving only the two shown.
            caravan.LevantBlocked = true;
            caravan.RefreshTravelDestinations(false);
            Assert.Equal(new[] { 500, 200 }, Synced());

            PhotonNetwork.isNonMasterClientInRoom = true;
            PhotonNetwork.SentRpcs.Clear();
            caravan.RefreshTravelDestinations(false);
            // A non-master refresh called with false must leave the private working list empty and
            // send no sync.
            Assert.Empty((List<TravelData>)typeof(MerchantFastTravel).GetField("tmpCurrentTravelData", Any).GetValue(caravan));
            Assert.DoesNotContain(PhotonNetwork.SentRpcs, r => r.Method == "SyncMerchantTravelDestinations");
            // Passing true makes even a non-master client rebuild the list and sync it.
            caravan.RefreshTravelDestinations(true);
            Assert.Equal(new[] { 500, 200 }, Synced());
        }

        /// <summary>
        /// Registers item 5000301 with a visual that holds a particle renderer. The altar copies
        /// its material for the mist effects, and the test returns that material so it can check
        /// the original is left unchanged.
        /// </summary>
        static Material GhostDrums()
        {
            var visual = new GameObject("Visual").transform;
            var fx = new GameObject("FX");
            fx.transform.SetParent(visual);
            var material = new Material(Shader.Find("Particles"));
            fx.AddComponent<ParticleSystemRenderer>().sharedMaterial = material;
            NewItem<Item>(5000301).VisualPrefab = visual;
            return material;
        }

        Transform Altar(Plugin plugin)
        {
            // The helper-sectors option is turned on before the table exists and before the frame
            // runs, so the plugin sees it as enabled when it builds the altar visuals.
            plugin.Config.Bind("Visualizador de encantamento", "Mostrar setores de ajuda", false).Value = true;
            var table = new GameObject("Altar").AddComponent<EnchantmentTable>();
            table.PillarMinRange = 2f;
            table.PillarDetectionRange = 8f;
            EngineHost.RunFrame();
            return table.transform;
        }

        static Transform[] Children(Transform t, string prefix) => t.Cast<Transform>().Where(c => c.name.StartsWith(prefix)).ToArray();

        [Fact]
        public void AltarGetsTintedMistsAndSectorsOnce()
        {
            var source = GhostDrums();
            var altar = Altar(Load());
            var holder = altar.Find("ColecaoDoViajante_EnchantmentSectors");
            var mists = Children(holder, "Nevoa_").Select(m => m.GetComponent<ParticleSystemRenderer>().sharedMaterial).ToArray();
            Assert.Equal(3, mists.Length);
            Assert.All(mists, m => Assert.NotSame(source, m));
            // Each mist receives its own material copy tinted with HDR values, while the source
            // material keeps white.
            Assert.Equal(new Color(0f, 3.5f, 1f, 1f), holder.Find("Nevoa_Perto").GetComponent<ParticleSystemRenderer>().sharedMaterial.color);
            Assert.Equal(Color.white, source.color);
            var sectors = Children(holder, "Setor_");
            Assert.Equal(8, sectors.Length);
            var near = holder.Find("Setor_0_Perto").GetComponent<MeshFilter>().mesh.vertices;
            // Near sectors run from `PillarMinRange` 2 out to 5, which is halfway between 2 and 8.
            // Far sectors reach out to `PillarDetectionRange` 8.
            Assert.Equal(2f, near[0].magnitude, 3);
            Assert.Equal(5f, near[1].magnitude, 3);
            Assert.Equal(8f, holder.Find("Setor_0_Longe").GetComponent<MeshFilter>().mesh.vertices[1].magnitude, 3);

            // Running init again must not add a second holder or new children; 11 is the 8 sectors
            // plus the 3 mists.
            altar.GetComponent<EnchantmentTable>().StartInit();
            Assert.Single(Children(altar, "ColecaoDoViajante_EnchantmentSectors"));
            Assert.Equal(11, holder.childCount);
        }

        [Fact]
        public void MissingEffectLogsAndStillBuildsSectors()
        {
            var holder = Altar(Load()).Find("ColecaoDoViajante_EnchantmentSectors");
            // Without the drums item no mist can be made, but the eight sectors are still built
            // and a message is logged.
            Assert.Contains("efeito visual nao encontrado", LogText);
            Assert.Equal(8, Children(holder, "Setor_").Length);
            Assert.Empty(Children(holder, "Nevoa_"));
        }

        /// <summary>
        /// Scroll item ids are -871101 through -871112. These are twelve negative ids, which the
        /// test treats as the cloned scroll items.
        /// </summary>
        static readonly int[] ScrollIds = Enumerable.Range(871101, 12).Select(i => -i).ToArray();

        void LoadWithScrolls()
        {
            // Item 5800058 acts as the scroll template, and enchantment 871001 supplies the first
            // recipe and the stats that the details text should list.
            NewItem<EnchantmentRecipeItem>(5800058).Name = "Pergaminho";
            ResourcesPrefabManager.Instance.RegisterEnchantment(new Enchantment { PresetID = 871001, Name = "Botas do Viajante",
                StatModifications = new List<Enchantment.StatModification> { new Enchantment.StatModification { Name = Enchantment.Stat.Protection, Value = 1f } },
                StaminaAbsorbRatio = 0.05f });
            // `_registered` is static, so it must be cleared or a registration from an earlier
            // test would make this `Load` skip creating the scrolls.
            Set(typeof(EnchantmentScrollModule), "_registered", false);
            Load();
        }

        static MerchantPouch Shop(string name, params int[] stock)
        {
            var go = new GameObject(name);
            var pouch = go.AddComponent<MerchantPouch>();
            pouch.Merchant = go.AddComponent<Merchant>();
            pouch.Merchant.ShopName = name;
            var drop = go.AddComponent<Dropable>();
            drop.ItemIDs = stock;
            // Running `RefreshInventory` lets the plugin add scrolls to this shop's stock.
            pouch.RefreshInventory(drop);
            return pouch;
        }

        static int Scrolls(MerchantPouch pouch) => pouch.m_items.Count(i => ScrollIds.Contains(i.ItemID));

        [Fact]
        public void ScrollsAreClonedItemsSoldByAlchemistsWithDetails()
        {
            LoadWithScrolls();
            var boots = Assert.IsType<EnchantmentRecipeItem>(ResourcesPrefabManager.Instance.GetItemPrefab(-871101));
            // The clone is named after the enchantment, priced at 300 and points its recipe at
            // 871001.
            Assert.Equal(("Receita: Botas do Viajante", 300, 871001), (boots.Name, boots.Value, boots.Recipes.Single().RecipeID));
            Assert.All(ScrollIds, id => Assert.NotNull(ResourcesPrefabManager.Instance.GetItemPrefab(id)));

            var pouch = Shop("Loja da Helmi", 5800058);
            Assert.Equal(3, Scrolls(pouch));
            // The three scrolls an alchemist gains must all be different items.
            Assert.Equal(3, pouch.m_items.Where(i => i.ItemID < 0).Select(i => i.ItemID).Distinct().Count());

            var ui = new GameObject("Detalhes");
            var details = ui.AddComponent<ItemDetailsDisplay>();
            var label = ui.AddComponent<Text>();
            Set(details, "m_lblItemDesc", label);
            details.itemDisplay = ui.AddComponent<ItemDisplay>();
            details.itemDisplay.RefItem = ItemManager.Instance.GenerateItemNetwork(-871101);
            details.RefreshDetails();
            // Refreshing twice checks that the attribute block is not appended again. The
            // protection value 1 becomes "+1" and the ratio 0.05 becomes "+5%".
            details.RefreshDetails();
            Assert.Equal(boots.Description + "\n\n<color=#E5C06E>ATRIBUTOS DO ENCANTAMENTO</color>\n<color=#D9B66F>Botas do Viajante</color>\n• +1 proteção\n• +5% de roubo de vigor", label.text);
        }

        [Fact]
        public void OtherShopsAndFullStockGetNoNewScrolls()
        {
            LoadWithScrolls();
            // A shop whose name doesn't mark it as an alchemist gets no scrolls.
            Assert.Equal(0, Scrolls(Shop("Ferreiro de Berg", 5800058)));
            var full = Shop("Tuan, o alquimista", ScrollIds);
            // A shop that already stocks all twelve scrolls gains no duplicates.
            Assert.Equal(12, full.m_items.Count);
            Assert.All(ScrollIds, id => Assert.Single(full.GetItemsFromID(id)));
        }
    }
}
