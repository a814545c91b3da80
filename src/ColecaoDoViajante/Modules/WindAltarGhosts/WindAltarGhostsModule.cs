/*
 * Lets the player turn hostile creatures' deaths into soul spots, reveal them and summon them as
 * allied spectral creatures, with the number of summons capped by how many wind altar quest events
 * are lit. Init binds all settings and applies the Harmony patches only when the module is
 * enabled; the death postfix attaches a MonsterSoulMarker to each qualifying corpse's SoulSpot.
 * RevealNearbySouls spawns an item at each usable marker in range, TryGetRevealedSoul picks the
 * nearest revealed one, and SummonMonsterSoul either spawns the creature's prefab over the network
 * or resurrects the scene creature in place. SummonedGhostRegistry keeps live summons per summoner
 * in spawn order, so a summon beyond the altar-derived cap first kills the oldest.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using SideLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ColecaoDoViajante.Modules.WindAltarGhosts
{
    /// <summary>
    /// Holds the bound config entries and derives duration, health, cap and impact from them plus
    /// the lit altar count; the entries are null until Init runs, so reading any property here
    /// before that throws.
    /// </summary>
    internal static class WindAltarGhostsModule
    {
        static ConfigEntry<float> _durationSeconds;
        static ConfigEntry<float> _maxHealth;
        static ConfigEntry<float> _healthRegen;
        static ConfigEntry<float> _colorRed;
        static ConfigEntry<float> _colorGreen;
        static ConfigEntry<float> _colorBlue;
        static ConfigEntry<float> _colorAlpha;
        static ConfigEntry<bool> _allowMultiple;
        static ConfigEntry<bool> _altarBonus;
        static ConfigEntry<float> _impactReductionPerExtraGhost;
        static ConfigEntry<float> _minimumImpact;
        static ConfigEntry<bool> _allowMonsterSouls;

        internal static void Init(ConfigFile config, Harmony harmony, bool enabled)
        {
            // Settings are bound before the enabled check, so the properties below work even when
            // the module is off; the AcceptableValueRange limits make BepInEx clamp stored values
            // into those bounds.
            _durationSeconds = config.Bind("Fantasmas dos altares do vento", "Tempo ativo (segundos)", 120f,
                new ConfigDescription("Quanto tempo cada fantasma permanece ativo.",
                    new AcceptableValueRange<float>(10f, 1800f)));
            _maxHealth = config.Bind("Fantasmas dos altares do vento", "Vida maxima", 150f,
                new ConfigDescription("Vida maxima de cada fantasma invocado.",
                    new AcceptableValueRange<float>(1f, 5000f)));
            _healthRegen = config.Bind("Fantasmas dos altares do vento", "Regeneracao de vida por segundo", 2f,
                new ConfigDescription("Vida restaurada por segundo enquanto o fantasma estiver vivo. Use 0 para desativar.",
                    new AcceptableValueRange<float>(0f, 100f)));
            _colorRed = config.Bind("Fantasmas dos altares do vento", "Cor RGBA - Vermelho", 1f,
                new ConfigDescription("Intensidade do vermelho. 1 preserva a cor original.",
                    new AcceptableValueRange<float>(0f, 1f)));
            _colorGreen = config.Bind("Fantasmas dos altares do vento", "Cor RGBA - Verde", 1f,
                new ConfigDescription("Intensidade do verde. 1 preserva a cor original.",
                    new AcceptableValueRange<float>(0f, 1f)));
            _colorBlue = config.Bind("Fantasmas dos altares do vento", "Cor RGBA - Azul", 1f,
                new ConfigDescription("Intensidade do azul. 1 preserva a cor original.",
                    new AcceptableValueRange<float>(0f, 1f)));
            _colorAlpha = config.Bind("Fantasmas dos altares do vento", "Cor RGBA - Transparencia", 1f,
                new ConfigDescription("Opacidade do fantasma. 1 preserva a opacidade original.",
                    new AcceptableValueRange<float>(0f, 1f)));
            _allowMultiple = config.Bind("Fantasmas dos altares do vento", "Permitir varios fantasmas", true,
                "Permite manter um fantasma por vaga liberada pelos altares do vento. Reinicie ao alterar.");
            _altarBonus = config.Bind("Fantasmas dos altares do vento", "Bonus por altar ativado", true,
                "Cada altar do vento ativado acrescenta 10 de vida e 20 segundos a cada fantasma invocado.");
            _impactReductionPerExtraGhost = config.Bind("Fantasmas dos altares do vento", "Reducao de impacto por espirito extra (%)", 20f,
                new ConfigDescription("Quanto o impacto de cada espirito diminui para cada outra invocacao ativa.",
                    new AcceptableValueRange<float>(0f, 90f)));
            _minimumImpact = config.Bind("Fantasmas dos altares do vento", "Impacto minimo dos espiritos (%)", 30f,
                new ConfigDescription("Limite minimo de impacto mesmo quando muitos espiritos estiverem ativos.",
                    new AcceptableValueRange<float>(0f, 100f)));
            _allowMonsterSouls = config.Bind("Fantasmas dos altares do vento", "Almas de monstros", true,
                "Permite Revelar alma e Conjurar em criaturas hostis. A invocacao preserva a forma, vida e dano originais da criatura.");
            // When disabled nothing is patched, so the death postfix never creates soul spots.
            if (!enabled) return;

            harmony.PatchAll(typeof(SummonedGhostInstantiationPatch));
            harmony.PatchAll(typeof(SummonedGhostConfiguredPatch));
            harmony.PatchAll(typeof(SummonedGhostImpactPatch));
            harmony.PatchAll(typeof(SummonedGhostEnemyTargetPatch));
            harmony.PatchAll(typeof(MonsterSoulDeathPatch));
            harmony.PatchAll(typeof(MonsterSoulSummonPatch));
            harmony.PatchAll(typeof(MonsterSoulSkillPatch));
            harmony.PatchAll(typeof(MonsterSoulOnUsePatch));
            Plugin.Log.LogInfo("Modulo Fantasmas dos altares do vento ativo.");
        }

        internal static float DurationSeconds => _durationSeconds.Value;
        internal static float MaxHealth => _maxHealth.Value;
        internal static float HealthRegen => _healthRegen.Value;
        internal static Color ColorMultiplier => new Color(_colorRed.Value, _colorGreen.Value, _colorBlue.Value, _colorAlpha.Value);
        internal static bool AllowMultiple => _allowMultiple.Value;
        internal static bool AllowMonsterSouls => _allowMonsterSouls.Value;
        /// <summary>
        /// GetGhostCount is one plus the lit altars, so subtracting one recovers the lit count.
        /// Example: three lit altars give GetGhostCount 4 and ActiveAltarCount 3; with the managers
        /// missing it gives 1 and therefore 0.
        /// </summary>
        internal static int ActiveAltarCount => Mathf.Max(0, GetGhostCount() - 1);
        /// <summary>
        /// Example: base 120 s, three lit altars, bonus on gives 120 + 3 × 20 = 180 s; with the
        /// bonus off the altar count is ignored and the result is 120 s.
        /// </summary>
        internal static float ConfiguredDuration => DurationSeconds + (_altarBonus.Value ? ActiveAltarCount * 20f : 0f);
        /// <summary>
        /// Same scheme for health: base 150 with three lit altars and the bonus on gives 150 + 30 =
        /// 180.
        /// </summary>
        internal static float ConfiguredHealth => MaxHealth + (_altarBonus.Value ? ActiveAltarCount * 10f : 0f);

        /// <summary>
        /// Linear falloff per extra active ghost, floored at the minimum. With the defaults 20% and
        /// 30%: two ghosts give 0.8, three give 0.6, five give 1 − 0.8 = 0.2, which is raised to
        /// 0.3. Counts of 0 or 1 return full impact.
        /// </summary>
        internal static float GetImpactMultiplier(int activeGhostCount)
        {
            if (activeGhostCount <= 1) return 1f;
            float reduction = _impactReductionPerExtraGhost.Value / 100f * (activeGhostCount - 1);
            return Mathf.Max(_minimumImpact.Value / 100f, 1f - reduction);
        }

        /// <summary>
        /// Writes clamped components back into the config entries, so later reads of
        /// ColorMultiplier return the new values and stay inside the 0 to 1 range the entries
        /// declare.
        /// </summary>
        internal static void SetColor(Color color)
        {
            _colorRed.Value = Mathf.Clamp01(color.r);
            _colorGreen.Value = Mathf.Clamp01(color.g);
            _colorBlue.Value = Mathf.Clamp01(color.b);
            _colorAlpha.Value = Mathf.Clamp01(color.a);
        }

        /// <summary>
        /// Returns the summon cap: one base ghost plus one per wind altar whose quest event stack
        /// is above zero. Null or empty UIDs are skipped, and the result is 1 whenever the quest
        /// manager or the altar UID list is unavailable, so the cap never drops below one.
        /// </summary>
        internal static int GetGhostCount()
        {
            if (QuestEventManager.Instance == null || AreaManager.WindAltarQuestEventUIDs == null) return 1;

            int lit = 0;
            foreach (string eventUid in AreaManager.WindAltarQuestEventUIDs)
            {
                if (!string.IsNullOrEmpty(eventUid) && QuestEventManager.Instance.GetEventCurrentStack(eventUid) > 0) lit++;
            }

            return 1 + lit;
        }
    }

    /// <summary>
    /// Maps each summoner to its summons in spawn order, index 0 being the oldest. Every query
    /// first prunes entries that are destroyed, lack Stats or have zero health, so counts reflect
    /// living summons only; summoner keys are never removed.
    /// </summary>
    internal static class SummonedGhostRegistry
    {
        static readonly Dictionary<Character, List<Character>> GhostsBySummoner = new Dictionary<Character, List<Character>>();

        internal static int GetCount(Character summoner)
        {
            // A null or unknown summoner counts as zero.
            if (summoner == null || !GhostsBySummoner.TryGetValue(summoner, out List<Character> ghosts)) return 0;
            ghosts.RemoveAll(ghost => ghost == null || ghost.Stats == null || ghost.Stats.CurrentHealth <= 0f);
            return ghosts.Count;
        }

        internal static void Add(Character summoner, Character ghost)
        {
            if (summoner == null || ghost == null) return;
            // The list is created on first use; the Contains check below keeps a ghost from being
            // counted twice if it is added again.
            if (!GhostsBySummoner.TryGetValue(summoner, out List<Character> ghosts))
            {
                ghosts = new List<Character>();
                GhostsBySummoner.Add(summoner, ghosts);
            }
            ghosts.RemoveAll(entry => entry == null || entry.Stats == null || entry.Stats.CurrentHealth <= 0f);
            if (!ghosts.Contains(ghost)) ghosts.Add(ghost);
        }

        /// <summary>
        /// Frees one slot by dropping the first live entry and killing it with health 0; the summon
        /// paths call this when the count already reached GetGhostCount. Nothing happens when the
        /// list is empty after pruning.
        /// </summary>
        internal static void RemoveOldest(Character summoner)
        {
            if (summoner == null || !GhostsBySummoner.TryGetValue(summoner, out List<Character> ghosts)) return;
            ghosts.RemoveAll(entry => entry == null || entry.Stats == null || entry.Stats.CurrentHealth <= 0f);
            if (ghosts.Count == 0) return;
            Character oldest = ghosts[0];
            ghosts.RemoveAt(0);
            if (oldest != null && oldest.Stats != null) oldest.Stats.SetHealth(0f);
        }

        /// <summary>
        /// Returns the live size of the list that holds this ghost, pruning each list it visits on
        /// the way. A null or unregistered ghost yields 1, which GetImpactMultiplier maps to full
        /// impact.
        /// </summary>
        internal static int GetCountForGhost(Character ghost)
        {
            if (ghost == null) return 1;
            foreach (KeyValuePair<Character, List<Character>> pair in GhostsBySummoner)
            {
                pair.Value.RemoveAll(candidate => candidate == null || candidate.Stats == null || candidate.Stats.CurrentHealth <= 0f);
                if (pair.Value.Contains(ghost)) return Mathf.Max(1, pair.Value.Count);
            }
            return 1;
        }

        /// <summary>
        /// Pruning runs first, so a ghost that has died is reported as not contained.
        /// </summary>
        internal static bool Contains(Character ghost)
        {
            if (ghost == null) return false;
            foreach (KeyValuePair<Character, List<Character>> pair in GhostsBySummoner)
            {
                pair.Value.RemoveAll(candidate => candidate == null || candidate.Stats == null || candidate.Stats.CurrentHealth <= 0f);
                if (pair.Value.Contains(ghost)) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Sits on a corpse's SoulSpot object and links it to the creature that died; RevealedSoul
    /// holds the item spawned by revealing until a summon or Consume clears it, and Consumed is
    /// never reset here.
    /// </summary>
    internal sealed class MonsterSoulMarker : MonoBehaviour
    {
        internal Character Source { get; private set; }
        internal SoulSpot SoulSpot { get; private set; }
        internal Item RevealedSoul { get; private set; }
        internal bool Consumed { get; private set; }

        internal void Initialize(Character source, SoulSpot soulSpot)
        {
            Source = source;
            SoulSpot = soulSpot;
        }

        internal void SetRevealedSoul(Item item) => RevealedSoul = item;
        internal void ClearRevealedSoul() => RevealedSoul = null;
        internal void Consume()
        {
            Consumed = true;
            ClearRevealedSoul();
        }
    }

    /// <summary>
    /// Finds, reveals and summons monster souls by scanning live MonsterSoulMarker objects, and
    /// remembers which prefab each summoner is about to spawn so that spawn can be recognised as a
    /// monster soul.
    /// </summary>
    internal static class MonsterSoulRegistry
    {
        /// <summary>
        /// Keyed by the summoner UID string with one pending prefab per summoner; a newer
        /// PrepareSpawn overwrites the older one.
        /// </summary>
        static readonly Dictionary<string, string> PendingPrefabBySummoner = new Dictionary<string, string>();

        /// <summary>
        /// A spot counts as a monster soul only when it carries a marker whose source character
        /// still exists.
        /// </summary>
        internal static bool TryGetSoul(SoulSpot soulSpot, out MonsterSoulMarker marker)
        {
            marker = soulSpot == null ? null : soulSpot.GetComponent<MonsterSoulMarker>();
            return marker != null && marker.Source != null;
        }

        internal static void PrepareSpawn(Character summoner, string prefabPath)
        {
            if (summoner != null && !string.IsNullOrEmpty(prefabPath))
                PendingPrefabBySummoner[summoner.UID.ToString()] = prefabPath;
        }

        /// <summary>
        /// Removes the entry and returns true when the summoner's pending prefab matches exactly by
        /// ordinal comparison. Otherwise falls back to whether any marker has that prefab, which
        /// removes nothing. Example: pending "X" for "A"; ("A","X") returns true and clears it, and
        /// a repeat call is true only while some marker's source still uses "X".
        /// </summary>
        internal static bool ConsumePending(string summonerUid, string prefabPath)
        {
            if (!string.IsNullOrEmpty(summonerUid) && PendingPrefabBySummoner.TryGetValue(summonerUid, out string pending)
                && string.Equals(pending, prefabPath, StringComparison.Ordinal))
            {
                PendingPrefabBySummoner.Remove(summonerUid);
                return true;
            }
            return HasSoulForPrefab(prefabPath);
        }

        /// <summary>
        /// FindObjectsOfType skips inactive objects, so spots hidden after a summon no longer
        /// count; the default radius is 2 units.
        /// </summary>
        internal static bool HasSoulNear(Vector3 position, float range = 2f)
        {
            foreach (SoulSpot spot in Object.FindObjectsOfType<SoulSpot>())
            {
                if (TryGetSoul(spot, out _) && Vector3.Distance(position, spot.transform.position) <= range) return true;
            }
            return false;
        }

        /// <summary>
        /// Spawns a soul item at every unconsumed, unused marker within range (default 6) of the
        /// revealer's center and returns how many were created; returns 0 when the revealer or
        /// ItemManager is missing.
        /// </summary>
        internal static int RevealNearbySouls(Character revealer, float range = 6f)
        {
            if (revealer == null || ItemManager.Instance == null) return 0;
            int revealed = 0;
            MonsterSoulMarker[] markers = Object.FindObjectsOfType<MonsterSoulMarker>();

            foreach (MonsterSoulMarker marker in markers)
            {
                if (marker.Source == null || marker.SoulSpot == null || marker.Consumed || marker.SoulSpot.Used ||
                    Vector3.Distance(revealer.CenterPosition, marker.SoulSpot.transform.position) > range) continue;

                // Keeps a second reveal from stacking items on the same spot; once the earlier
                // item is no longer in the world, the spot can be revealed again.
                if (marker.RevealedSoul != null && marker.RevealedSoul.IsInWorld) continue;

                Item item = ItemManager.Instance.GenerateItemNetwork(8000000);
                if (item == null) continue;
                // Detaches the item into the world at the spot position, then forces its init and
                // parent update so it is set up there.
                item.ChangeParent(null, marker.SoulSpot.transform.position);
                item.ForceStartInit();
                item.ForceUpdateParentChange();
                marker.SetRevealedSoul(item);
                revealed++;
                Plugin.Log.LogInfo("Alma revelada: " + marker.Source.Name);
            }

            return revealed;
        }

        /// <summary>
        /// Picks the nearest revealed, in-world soul on an unused, unconsumed marker within 2 units
        /// of the summoner's center; the &gt;= test keeps the first one found when distances tie.
        /// </summary>
        internal static bool TryGetRevealedSoul(Character summoner, out MonsterSoulMarker result)
        {
            result = null;
            if (summoner == null) return false;

            float bestDistance = float.MaxValue;
            MonsterSoulMarker[] markers = Object.FindObjectsOfType<MonsterSoulMarker>();
            foreach (MonsterSoulMarker marker in markers)
            {
                Item soul = marker.RevealedSoul;
                if (marker.Source == null || marker.SoulSpot == null || marker.Consumed || marker.SoulSpot.Used ||
                    soul == null || !soul.IsInWorld) continue;

                float distance = Vector3.Distance(summoner.CenterPosition, soul.transform.position);
                if (distance > 2f || distance >= bestDistance) continue;
                bestDistance = distance;
                result = marker;
            }
            return result != null;
        }

        /// <summary>
        /// Creatures without a prefab path are resurrected in place; others get a new
        /// network-instantiated copy at the soul spot. The cap check runs before spawning, so the
        /// oldest summon dies and the new one fits.
        /// </summary>
        internal static bool SummonMonsterSoul(Character summoner, MonsterSoulMarker marker)
        {
            if (summoner == null || marker == null || marker.Source == null) return false;

            string prefabPath = marker.Source.PathToPrefab;
            if (string.IsNullOrEmpty(prefabPath)) return ReviveSceneMonster(summoner, marker);

            if (CharacterManager.Instance == null) return false;
            if (SummonedGhostRegistry.GetCount(summoner) >= WindAltarGhostsModule.GetGhostCount()) SummonedGhostRegistry.RemoveOldest(summoner);
            // Recorded before the instantiate call, so ConsumePending given this summoner UID and
            // path returns true and clears the entry.
            PrepareSpawn(summoner, prefabPath);
            CharacterManager.Instance.InstantiateNetworkCharacter(
                prefabPath,
                marker.SoulSpot.transform.position,
                summoner.transform.rotation,
                4,
                summoner.UID.ToString(),
                null,
                -1);

            // Uses up the revealed item, then marks the spot used and hides it, which removes it
            // from TryGetRevealedSoul (Used) and from the FindObjectsOfType scans (inactive).
            if (marker.RevealedSoul != null) marker.RevealedSoul.RemoveQuantity(1);
            marker.ClearRevealedSoul();
            marker.SoulSpot.Use();
            marker.SoulSpot.gameObject.SetActive(false);
            Plugin.Log.LogInfo("Invocada criatura espectral: " + marker.Source.Name);
            return true;
        }

        /// <summary>
        /// Works only while the source is still dead: the corpse becomes a Resurrect summon owned
        /// by the summoner, joins their faction, gets the configured lifetime and is moved to the
        /// soul spot before Resurrect so it comes back there.
        /// </summary>
        static bool ReviveSceneMonster(Character summoner, MonsterSoulMarker marker)
        {
            Character source = marker.Source;
            if (source == null || marker.SoulSpot == null || !source.IsDead) return false;

            if (SummonedGhostRegistry.GetCount(summoner) >= WindAltarGhostsModule.GetGhostCount()) SummonedGhostRegistry.RemoveOldest(summoner);

            source.SummonType = Character.SummonTypes.Resurrect;
            source.m_summonerUID = summoner.UID.ToString();
            source.ChangeFaction(summoner.Faction, false);
            source.Lifetime = WindAltarGhostsModule.ConfiguredDuration;
            source.transform.position = marker.SoulSpot.transform.position;
            source.transform.rotation = summoner.transform.rotation;
            source.Resurrect();
            // Registered in both the monster-summon set and the per-summoner list, so it counts
            // toward the cap and is reported by Contains.
            MonsterSummons.Add(source);
            SummonedGhostRegistry.Add(summoner, source);
            summoner.SetCurrentSummon(source);

            if (marker.RevealedSoul != null) marker.RevealedSoul.RemoveQuantity(1);
            marker.ClearRevealedSoul();
            marker.SoulSpot.Use();
            marker.SoulSpot.gameObject.SetActive(false);
            Plugin.Log.LogInfo("Criatura do cenario reanimada como espectro: " + source.Name);
            return true;
        }

        /// <summary>
        /// Matches any active marker whose source has the same prefab path, without checking
        /// Consumed or Used.
        /// </summary>
        static bool HasSoulForPrefab(string prefabPath)
        {
            if (string.IsNullOrEmpty(prefabPath)) return false;

            MonsterSoulMarker[] markers = Object.FindObjectsOfType<MonsterSoulMarker>();
            foreach (MonsterSoulMarker marker in markers)
            {
                if (marker.Source != null && string.Equals(marker.Source.PathToPrefab, prefabPath, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Characters revived from scene corpses; entries are never removed here, so Contains stays
        /// true for one as long as the character object exists.
        /// </summary>
        static readonly HashSet<Character> MonsterSummons = new HashSet<Character>();

        internal static void Add(Character summon) => MonsterSummons.Add(summon);
        internal static bool Contains(Character summon) => summon != null && MonsterSummons.Contains(summon);
    }

    /// <summary>
    /// After a character dies, gives qualifying deaths a marked SoulSpot: only with the setting on,
    /// and only for non-player, non-merchant characters that were not summoned themselves, so a
    /// killed summon leaves no new soul.
    /// </summary>
    [HarmonyPatch(typeof(Character), "Die", typeof(Vector3), typeof(bool))]
    internal static class MonsterSoulDeathPatch
    {
        [HarmonyPostfix]
        static void Postfix(Character __instance)
        {
            if (!WindAltarGhostsModule.AllowMonsterSouls || __instance == null ||
                __instance.PlayerType != PlayerSystem.PlayerTypes.NonPlayer || __instance.Faction == Character.Factions.Merchants ||
                __instance.SummonType != Character.SummonTypes.None || !string.IsNullOrEmpty(__instance.SummonerUID)) return;

            // Reuses an existing SoulSpot child, inactive ones included; otherwise builds a
            // trigger spot at half the center height, at least 0.5 up. Example: center height 1.6
            // puts it 0.8 above the root.
            SoulSpot spot = __instance.GetComponentInChildren<SoulSpot>(true);
            GameObject soulObject;
            if (spot != null)
            {
                soulObject = spot.gameObject;
            }
            else
            {
                soulObject = new GameObject("SoulSpot");
                soulObject.transform.SetParent(__instance.transform, false);
                soulObject.transform.localPosition = Vector3.up * Mathf.Max(0.5f, __instance.CenterHeight * 0.5f);
                soulObject.layer = LayerMask.NameToLayer("NoCollisions");
                SphereCollider trigger = soulObject.AddComponent<SphereCollider>();
                trigger.isTrigger = true;
                trigger.radius = 0.45f;
                spot = soulObject.AddComponent<SoulSpot>();
            }

            MonsterSoulMarker marker = soulObject.GetComponent<MonsterSoulMarker>();
            // An existing marker means this corpse was already registered, so a repeated Die call
            // neither adds a second marker nor re-inits the spot.
            if (marker != null) return;

            marker = soulObject.AddComponent<MonsterSoulMarker>();
            marker.Initialize(__instance, spot);
            // Init runs after the marker is attached, and activation covers a reused spot that was
            // inactive.
            spot.Init();
            soulObject.SetActive(true);
            Plugin.Log.LogInfo("Alma de monstro registrada: " + __instance.Name);
        }
    }
}
