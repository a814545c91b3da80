/*
 * Tests the wind-altar ghost module. Start(n) loads the plugin and adds n wind-altar quest events.
 * It also creates a local Player with a UI, a registered grey ghost prefab holding a weapon, and a
 * skill whose Summon spawns that prefab on the character. The tests then conjure repeatedly
 * through the skill. They check the ghost cap, lifetime, health, faction and knockback, the soul
 * marks left by dead NPCs and their revival as allies, and the tint chosen in the F5 panel.
 */
using System.Linq;
using ColecaoDoViajante.Modules.WindAltarGhosts;
using UnityEngine;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class WindAltarGhostsTests : PluginTest
    {
        /// <summary>
        /// The colour of the prefab's material, which ghosts must have again after the panel is
        /// reset to "Original".
        /// </summary>
        static readonly Color Grey = new Color(0.5f, 0.5f, 0.5f);
        Character _player;
        Skill _conjure;

        void Start(int litAltars)
        {
            Load();
            // i indexes WindAltarQuestEventUIDs, so litAltars cannot exceed its length; the tests
            // use up to 4.
            for (int i = 0; i < litAltars; i++) QuestEventManager.Instance.AddEvent(AreaManager.WindAltarQuestEventUIDs[i]);
            _player = NewCharacter("Heroi", PlayerSystem.PlayerTypes.Local, Vector3.zero);
            _player.ChangeFaction(Character.Factions.Player);
            _player.CharacterUI = _player.gameObject.AddComponent<CharacterUI>();
            var ghost = Prefab("FantasmaAliado", Grey);
            ghost.SummonType = Character.SummonTypes.Ghost;
            var weapon = new GameObject("Arma").AddComponent<Weapon>();
            weapon.transform.SetParent(ghost.transform);
            // The weapon is what Knockback reads on each conjured ghost.
            weapon.OwnerCharacter = ghost;
            _conjure = NewSkill(8100150);
            var summon = new GameObject("Invocar").AddComponent<Summon>();
            summon.transform.SetParent(_conjure.transform);
            summon.PositionType = Summon.SummonPositionTypes.OnCharacter;
            // The path matches the name under which Prefab registered the ghost.
            summon.SummonPrefabPath = "FantasmaAliado";
        }

        // An inactive prefab with a character and a model of the given colour, registered under its name.
        static Character Prefab(string path, Color color)
        {
            var go = new GameObject(path);
            // Kept inactive like a prefab, which is why ModelColor looks up renderers with
            // includeInactive set to true.
            go.SetActive(false);
            var model = new GameObject("NewGhostOneHandedAlly_v");
            model.transform.SetParent(go.transform);
            var renderer = new GameObject("mdl_cha_GhostTwoHanded").AddComponent<SkinnedMeshRenderer>();
            renderer.transform.SetParent(model.transform);
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { color = color };
            CharacterManager.RegisterPrefab(path, go);
            return go.AddComponent<Character>();
        }

        Skill NewSkill(int id)
        {
            var skill = new GameObject("Skill" + id).AddComponent<Skill>();
            skill.ItemID = id;
            skill.OwnerCharacter = _player;
            return skill;
        }

        Character Conjure()
        {
            // The conjured character is read back from the player's CurrentSummon.
            _conjure.QuickSlotUse();
            return _player.CurrentSummon;
        }

        static Color ModelColor(Character c) => c.GetComponentInChildren<Renderer>(true).sharedMaterial.color;
        static float Knockback(Character ghost) => ghost.GetComponentInChildren<Weapon>().GetKnockback(0, false);

        [Fact]
        public void LitAltarsRaiseTheGhostCapAndStrengthenEachGhost()
        {
            Start(2);
            var ghosts = Enumerable.Range(0, 4).Select(_ => Conjure()).ToList();

            // With two lit altars, three ghosts may exist at once, so the fourth conjure kills the
            // first.
            Assert.True(ghosts[0].IsDead);
            Assert.All(ghosts.Skip(1), g =>
            {
                Assert.False(g.IsDead);
                Assert.Equal(160f, g.Lifetime);
                Assert.Equal(170f, g.Stats.CurrentHealth);
                Assert.Equal(Character.Factions.Player, g.Faction);
                // Two altars give a knockback of 6, while four altars in ImpactStopsAtTheFloor
                // give 3.
                Assert.Equal(6f, Knockback(g), 3);
            });
            Assert.Contains("Modulo Fantasmas dos altares do vento ativo.", LogText);

            ghosts[1].ChangeFaction(Character.Factions.Bandits);
            // Changes a ghost's faction and health, so the frames below show both being corrected.
            ghosts[1].Stats.SetHealth(100f);
            var enemy = NewCharacter("Bandido", PlayerSystem.PlayerTypes.NonPlayer, new Vector3(5f, 0f, 0f));
            enemy.ChangeFaction(Character.Factions.Bandits);
            enemy.gameObject.AddComponent<CharacterAI>();
            enemy.gameObject.AddComponent<AICEnemyDetection>();
            EngineHost.RunFrames(30);

            // After 30 frames the ghost is back in Player and has gained 2 health (100 → 102).
            Assert.Equal(Character.Factions.Player, ghosts[1].Faction);
            Assert.Equal(102f, ghosts[1].Stats.CurrentHealth);
            // The enemy's AI must lock onto one of the living ghosts.
            Assert.Contains(enemy.TargetingSystem.LockedCharacter, ghosts.Skip(1));
        }

        [Fact]
        public void NpcSoulIsRevealedAndConjuredBackAsAnAlly()
        {
            Start(0);
            var soulItem = new GameObject("Alma");
            soulItem.SetActive(false);
            soulItem.AddComponent<Item>().ItemID = 8000000;
            ResourcesPrefabManager.Instance.RegisterItemPrefab(soulItem.GetComponent<Item>());
            Prefab("Lobo", Color.black);
            // Each NPC is a Hyena that dies at once, optionally pointing at a registered prefab
            // path.
            Character Npc(string name, float x, string prefab = null)
            {
                var c = NewCharacter(name, PlayerSystem.PlayerTypes.NonPlayer, new Vector3(x, 0f, 0f));
                c.ChangeFaction(Character.Factions.Hyena);
                c.m_prefabPath = prefab;
                c.Die(default, false);
                return c;
            }
            var wolf = Npc("Lobo", 1f, "Lobo");
            var spot = wolf.GetComponentInChildren<SoulSpot>();
            // Death leaves a SoulSpot with a MonsterSoulMarker under the NPC.
            Assert.NotNull(spot.GetComponent<MonsterSoulMarker>());

            NewSkill(8200010).QuickSlotUse();
            // Only the wolf is dead at this point, so the skill reveals one soul.
            Assert.Equal("Alma de monstro revelada", _player.CharacterUI.LastNotification);

            var bandit = Npc("Bandido", 3f);
            Npc("Hiena", -3f);
            Npc("Distante", 10f);
            var revealItem = new GameObject("Revelar").AddComponent<Item>();
            revealItem.ItemID = 8200010;
            revealItem.OnUse(_player);
            // Using the item reveals the bandit and the hyena, 3 m away, but not the NPC 10 m
            // away. That gives 1 + 2 = 3 soul items in the world.
            Assert.Equal("2 almas de monstros reveladas", _player.CharacterUI.LastNotification);
            Assert.Equal(3, Object.FindObjectsOfType<Item>().Count(i => i.ItemID == 8000000 && i.IsInWorld));

            var creature = Conjure();
            // A wolf with a prefab is spawned anew from that prefab at the spot, not revived.
            Assert.NotSame(wolf, creature);
            Assert.Equal("Lobo", creature.PathToPrefab);
            Assert.Equal(spot.transform.position, creature.transform.position);
            Assert.Equal(Character.Factions.Player, creature.Faction);
            Assert.Equal(120f, creature.Lifetime);
            // The black prefab colour becomes an allied tint whose red channel is 0.55.
            Assert.Equal(0.55f, ModelColor(creature).r, 3);
            Assert.True(spot.Used);
            Assert.False(spot.gameObject.activeSelf);
            // Conjuring uses the spot up and removes one soul item, leaving 2.
            Assert.Equal(2, Object.FindObjectsOfType<Item>().Count(i => i.ItemID == 8000000 && i.IsInWorld));
            creature.Stats.SetHealth(50f);
            EngineHost.RunFrame();
            // One frame regenerates 2 health (50 → 52).
            Assert.Equal(52f, creature.Stats.CurrentHealth);

            // A scene creature without a prefab is revived; the cap of one kills the wolf.
            _player.transform.position = new Vector3(3f, 0f, 0f);
            Assert.Same(bandit, Conjure());
            Assert.False(bandit.IsDead);
            Assert.Equal(Character.Factions.Player, bandit.Faction);
            Assert.True(creature.IsDead);

            var merchant = NewCharacter("Mercador", PlayerSystem.PlayerTypes.NonPlayer, Vector3.zero);
            merchant.Faction = Character.Factions.Merchants;
            var other = NewCharacter("Outro", PlayerSystem.PlayerTypes.Remote, Vector3.zero);
            merchant.Die(default, false);
            other.Die(default, false);
            // None of these leaves a soul spot: a merchant, another player, or the creature killed
            // by the cap.
            Assert.All(new[] { creature, merchant, other }, c => Assert.Null(c.GetComponentInChildren<SoulSpot>(true)));
        }

        [Fact]
        public void ImpactStopsAtTheFloor()
        {
            Start(4);
            var ghosts = Enumerable.Range(0, 5).Select(_ => Conjure()).ToList();
            // With four altars, all five ghosts share the floor value 3, whichever are still
            // alive.
            Assert.All(ghosts, g => Assert.Equal(3f, Knockback(g), 3));
        }

        [Fact]
        public void PanelColourTintsTheNextGhosts()
        {
            Start(1);
            OpenPanel();
            EngineHost.ClickButton("Configuracoes");
            EngineHost.RunFrame();
            EngineHost.ClickButton(EngineHost.ScreenText.First(t => t.StartsWith("[+] Fantasmas dos altares do vento")));
            EngineHost.RunFrame();
            // Alpha 0.5 with green and blue at 0 leaves red at 1, so the next ghost should be (1,
            // 0, 0, 0.5).
            EngineHost.SetControlValue("A - Transparencia", "0.5");
            EngineHost.SetControlValue("G - Verde", "0");
            EngineHost.SetControlValue("B - Azul", "0");
            EngineHost.RunFrame();
            var red = Conjure();
            EngineHost.RunFrame();
            Assert.Equal(new Color(1f, 0f, 0f, 0.5f), ModelColor(red));

            EngineHost.ClickButton("Original");
            EngineHost.RunFrame();
            var plain = Conjure();
            EngineHost.RunFrame();
            Assert.Equal(Grey, ModelColor(plain));
            // "Original" affects only ghosts conjured afterwards; the red ghost keeps its tint.
            Assert.Equal(new Color(1f, 0f, 0f, 0.5f), ModelColor(red));
        }
    }
}
