/*
 * Tests the personal PvP switch between a local player and a remote one. The constructor loads the
 * plugin and then puts the session online with both players. Each character starts in the Player
 * faction. The local side is switched through the pause-menu button or
 * RaidModeConfig.TogglePersonalPvp. The remote side is switched by replaying the properties and
 * last event this client sent, as if player 2 had sent them. The tests expect harm between players
 * (targeting, weapon faction checks, damage, summons, traps) only while both sides are on, and a
 * personal faction per opted-in player.
 */
using System.Linq;
using ExitGames.Client.Photon;
using RaidMode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class PersonalPvpTests : PluginTest
    {
        /// <summary>
        /// Text the tests expect in EngineHost.ScreenText while the local switch is on, and never
        /// while it is off.
        /// </summary>
        const string Indicator = "PvP pessoal: LIGADO";
        /// <summary>
        /// ID 2 differs from the local player's ID 1 set by the base class; RemoteSwitches delivers
        /// everything as coming from this player.
        /// </summary>
        readonly PhotonPlayer _remote = new PhotonPlayer { ID = 2, NickName = "Outro" };
        readonly Character _me, _other;

        public PersonalPvpTests()
        {
            Load();
            // Load has already run in the base class's offline, single-player state; only after
            // that does the session become online with both players listed.
            PhotonNetwork.offlineMode = false;
            PhotonNetwork.playerList = new[] { PhotonNetwork.player, _remote };
            _me = NewCharacter("Eu", PlayerSystem.PlayerTypes.Local, Vector3.zero);
            _other = NewCharacter("Outro", PlayerSystem.PlayerTypes.Remote, Vector3.right);
            // A PhotonView owned by _remote marks _other as belonging to player 2 rather than to
            // the local client.
            _other.gameObject.AddComponent<PhotonView>().owner = _remote;
            // Both start in Player; the faction test expects them to leave it when both opt in and
            // return to it when either side is off.
            _me.Faction = _other.Faction = Character.Factions.Player;
            // One frame after setup, so each test starts from an already processed frame.
            EngineHost.RunFrame();
        }

        /// <summary>
        /// Builds a PauseMenu with three buttons, shows it for _me and returns the one button
        /// labelled "PVP: OFF". Single throws if there is no such button or more than one. Every
        /// button gets a child Text because the lookup reads
        /// GetComponentInChildren&lt;Text&gt;().text on each one; a button without text would
        /// throw.
        /// </summary>
        Button PvpButton()
        {
            var menu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
            Button NewButton(string name)
            {
                var go = new GameObject(name);
                go.AddComponent<RectTransform>();
                go.transform.SetParent(menu.transform);
                new GameObject("Text").AddComponent<Text>().transform.SetParent(go.transform);
                return go.AddComponent<Button>();
            }
            menu.m_btnSplit = NewButton("Dividir");
            menu.m_btnToggleNetwork = NewButton("Rede");
            menu.m_btnChat = NewButton("Chat");
            menu.LocalCharacter = _me;
            menu.Show();
            return menu.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>().text == "PVP: OFF");
        }

        // The other client clicked its own button: what this client sends on a toggle arrives here from that player.
        void RemoteSwitches(bool on)
        {
            var props = new Hashtable();
            // Copies every key of the local player's custom properties with the given value, so
            // the remote player publishes the same keys; if the local player has none, the table
            // is empty.
            foreach (var p in PhotonNetwork.player.CustomProperties) props[p.Key] = on;
            PhotonNetwork.DeliverPlayerProperties(_remote, props);
            // SentEvents.Last() throws when nothing has been sent, so every test switches the
            // local side before the first call.
            PhotonNetwork.DeliverEvent(PhotonNetwork.SentEvents.Last().Code, on, _remote.ID);
        }

        /// <summary>
        /// Health lost to one 10-point PunctualDamage: 100 before and 90 after gives 10, and 0
        /// means the hit was blocked.
        /// </summary>
        float Hit(Character source, Character target)
        {
            var hit = new GameObject("Golpe").AddComponent<PunctualDamage>();
            hit.SourceCharacter = source;
            hit.Damage = 10f;
            var before = target.Stats.CurrentHealth;
            hit.ActivateLocally(target, null);
            return before - target.Stats.CurrentHealth;
        }

        [Fact]
        public void BothOptedInThroughThePauseButtonHitEachOtherUntilOneSwitchesOff()
        {
            var button = PvpButton();
            var sword = new GameObject("Espada").AddComponent<Weapon>();
            sword.OwnerCharacter = _me;
            var claws = new GameObject("Garras").AddComponent<MeleeHitDetector>();
            claws.m_ownerCharacter = _other;
            EngineHost.RunFrame();
            // Before any click the indicator must be absent.
            Assert.DoesNotContain(Indicator, EngineHost.ScreenText);

            button.Click();
            RemoteSwitches(true);
            EngineHost.RunFrame();
            Assert.Equal("PVP: ON", button.GetComponentInChildren<Text>().text);
            Assert.Contains(Indicator, EngineHost.ScreenText);
            Assert.True(_me.TargetingSystem.IsTargetable(_other));
            // A character is never its own target, even with PvP on.
            Assert.False(_me.TargetingSystem.IsTargetable(_me));
            Assert.True(sword.ElligibleFaction(_other));
            Assert.True(claws.ElligibleFaction(_me));
            Assert.Equal(10f, Hit(_me, _other));

            // Only the remote side turns off while the local one stays on; every check must fail
            // in both directions, so one opted-in side alone allows nothing.
            RemoteSwitches(false);
            EngineHost.RunFrame();
            Assert.False(_me.TargetingSystem.IsTargetable(_other));
            Assert.False(_other.TargetingSystem.IsTargetable(_me));
            Assert.False(sword.ElligibleFaction(_other));
            Assert.False(claws.ElligibleFaction(_me));
            Assert.Equal(0f, Hit(_me, _other));
            Assert.Equal(0f, Hit(_other, _me));

            // The second click turns the local side off; the label and the indicator go back to
            // their initial state.
            button.Click();
            EngineHost.RunFrame();
            Assert.Equal("PVP: OFF", button.GetComponentInChildren<Text>().text);
            Assert.DoesNotContain(Indicator, EngineHost.ScreenText);
        }

        [Fact]
        public void SummonActsForItsOwnerAndNeverTurnsOnHim()
        {
            RaidModeConfig.TogglePersonalPvp();
            RemoteSwitches(true);
            var summon = NewCharacter("Invocacao", PlayerSystem.PlayerTypes.NPC, Vector3.forward);
            // The summon is tied to _me only by m_summonerUID, set to _me's UID string.
            summon.m_summonerUID = _me.UID.ToString();
            Assert.True(summon.TargetingSystem.IsTargetable(_other));
            Assert.False(summon.TargetingSystem.IsTargetable(_me));
            // With both sides on, the summon's 10-point hit is expected to take _other from 100 to
            // 90.
            _other.VitalityHit(summon, 10f, Vector3.zero);
            Assert.Equal(90f, _other.Stats.CurrentHealth);

            RemoteSwitches(false);
            Assert.False(summon.TargetingSystem.IsTargetable(_other));
            // With the remote side off, the same hit must leave health at 90.
            _other.VitalityHit(summon, 10f, Vector3.zero);
            Assert.Equal(90f, _other.Stats.CurrentHealth);
        }

        [Fact]
        public void EachOptedInPlayerHasHisOwnFactionAndReturnsToPlayerWhenOff()
        {
            RaidModeConfig.TogglePersonalPvp();
            RemoteSwitches(true);
            Assert.NotEqual(Character.Factions.Player, _me.Faction);
            Assert.NotEqual(Character.Factions.Player, _other.Faction);
            // Opted-in players must not share one faction, so each gets a personal one.
            Assert.NotEqual(_me.Faction, _other.Faction);

            RemoteSwitches(false);
            Assert.Equal(Character.Factions.Player, _other.Faction);
            Assert.Equal(Character.Factions.Player, _me.Faction);
        }

        // An effect the PvP patches do not look at, so only the trap trigger decides.
        class Spikes : Effect
        {
            /// <summary>
            /// Takes 10 straight off health with SetHealth, without any damage path.
            /// </summary>
            public override void ActivateLocally(Character _affectedCharacter, object[] _infos) =>
                _affectedCharacter.Stats.SetHealth(_affectedCharacter.Stats.CurrentHealth - 10f);
        }

        [Fact]
        public void TrapOfAPlayerWithoutPvpSparesAnOptedInPlayer()
        {
            RaidModeConfig.TogglePersonalPvp();
            var trap = new GameObject("Armadilha").AddComponent<DeployableTrap>();
            var trigger = new GameObject("Gatilho").AddComponent<TrapTrigger>();
            trigger.transform.SetParent(trap.transform);
            new GameObject("Espinhos").AddComponent<Spikes>().transform.SetParent(trap.transform);
            // The trap is armed with _other's UID, so it belongs to the remote player while only
            // the local side has PvP on.
            trap.OnReceiveArmTrap(_other.UID.ToString(), 0, true);
            var body = _me.gameObject.AddComponent<SphereCollider>();
            trigger.OnTriggerEnter(body);
            // The owner's side is off, so the opted-in _me stays at 100; after the remote side
            // opts in, the same trigger takes 10 (100 → 90).
            Assert.Equal(100f, _me.Stats.CurrentHealth);

            RemoteSwitches(true);
            trigger.OnTriggerEnter(body);
            Assert.Equal(90f, _me.Stats.CurrentHealth);
        }
    }
}
