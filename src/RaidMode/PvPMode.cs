/*
 * Decides whether one player may hit another and widens the game's faction filters so that such
 * hits can happen at all. Summons are first resolved to their summoner, and a pair may fight only
 * when both sides are distinct non-NPC characters with personal PvP enabled. Reflection adds the
 * Player faction to targeting systems, sub-effects and projectile shooters, and
 * RefreshCombatFactions gives each opted-in player a separate hostile faction once at least two
 * opt in. Weak tables record which sub-effects were widened and whether a projectile already
 * landed a native PvP hit, which lets the blast and projectile hooks add missed player targets.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace RaidMode
{
    internal static class PvPMode
    {
        /// <summary>
        /// Reflection handles to private members; any of them may be null if the member is not
        /// found, and every user checks for null before using it.
        /// </summary>
        private static readonly FieldInfo TargetingOwner =
            AccessTools.Field(typeof(TargetingSystem), "m_character");
        private static readonly FieldInfo TargetableFactions =
            AccessTools.Field(typeof(SubEffect), "m_targetableFactions");
        private static readonly FieldInfo ShootProjectileFactions =
            AccessTools.Field(typeof(ShootProjectile), "m_targetableFactions");
        private static readonly MethodInfo ReceiveDamageMethod = AccessTools.Method(
            typeof(Character), "ReceiveDamage",
            new[] { typeof(float), typeof(Vector3), typeof(bool) });
        /// <summary>
        /// Only the presence of a key matters here; the value is always the shared marker, and
        /// entries vanish when the effect object is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<SubEffect, object> PvpTargetEffects =
            new ConditionalWeakTable<SubEffect, object>();
        private static readonly ConditionalWeakTable<Projectile, ProjectileHitState> ProjectileHits =
            new ConditionalWeakTable<Projectile, ProjectileHitState>();
        private static readonly object PvpTargetMarker = new object();
        /// <summary>
        /// Reentrancy guard: while TryPvpConditionsWithoutPriority is inside TryTriggerConditions,
        /// a nested call on the same thread returns false instead of recursing.
        /// </summary>
        [ThreadStatic] private static bool m_checkingPvpCondition;
        /// <summary>
        /// Last log time per "route|detail" key, used to throttle Trace.
        /// </summary>
        private static readonly Dictionary<string, float> TraceTimes =
            new Dictionary<string, float>();

        /// <summary>
        /// Logs only when the resolved source is a player and a logger exists. The target is not
        /// part of the key, so calls with the same route and detail at times 10.0, 10.5 and 10.8
        /// log at 10.0 and 10.8 only, whatever the target.
        /// </summary>
        internal static void Trace(string route, Character source, Character target, string detail)
        {
            source = ResolveCombatOwner(source);
            if ((source == null || source.PlayerType == PlayerSystem.PlayerTypes.NPC)
                || ColecaoDoViajante.Plugin.Log == null) return;
            var key = route + "|" + detail;
            float last;
            if (TraceTimes.TryGetValue(key, out last) && Time.time - last < 0.75f) return;
            TraceTimes[key] = Time.time;
            var targetName = target == null ? "nenhum" : target.Name;
            ColecaoDoViajante.Plugin.Log.LogInfo("[PvP] " + route + " | " + detail
                + " | origem=" + source.Name + " | alvo=" + targetName);
        }

        /// <summary>
        /// Only the attacker is resolved to its summoner; the target is not, so an NPC target,
        /// summons included, always yields false.
        /// </summary>
        internal static bool CanAttack(Character attacker, Character target)
        {
            attacker = ResolveCombatOwner(attacker);
            return attacker != null && target != null && attacker != target
                && attacker.PlayerType != PlayerSystem.PlayerTypes.NPC
                && target.PlayerType != PlayerSystem.PlayerTypes.NPC
                && RaidModeConfig.HasPersonalPvpEnabled(attacker)
                && RaidModeConfig.HasPersonalPvpEnabled(target);
        }

        /// <summary>
        /// Returns true when the hit is considered handled, which makes the VitalityHit prefix skip
        /// the game's own damage. This applies only to a summoned NPC hitting a player; if PvP is
        /// not allowed for that pair the damage is simply dropped. It is applied through
        /// ReceiveDamage only on the master client or the target's own client.
        /// </summary>
        internal static bool ApplySummonPvpDamage(Character target, Character dealer, float damage, Vector3 hitVector)
        {
            if (target == null || dealer == null || target.PlayerType == PlayerSystem.PlayerTypes.NPC
                || dealer.PlayerType != PlayerSystem.PlayerTypes.NPC
                || string.IsNullOrEmpty(dealer.SummonerUID)) return false;
            if (!CanAttack(dealer, target)) return true;
            if ((PhotonNetwork.isMasterClient || target.IsLocalPlayer)
                && ReceiveDamageMethod != null)
                ReceiveDamageMethod.Invoke(target, new object[] { damage, hitVector, true });
            return true;
        }

        /// <summary>
        /// Widens the effect's private faction list for an opted-in player owner, then registers
        /// the effect once so that UsesPvpTargeting and FilterPvpBlastTargets treat it as a PvP
        /// effect. An effect whose list already contained Player is registered too.
        /// </summary>
        internal static void IncludePlayersForPvp(SubEffect effect)
        {
            var owner = GetEffectOwner(effect);
            if (effect == null || owner == null || owner.PlayerType == PlayerSystem.PlayerTypes.NPC
                || TargetableFactions == null) return;
            if (!RaidModeConfig.HasPersonalPvpEnabled(owner)) return;
            var current = TargetableFactions.GetValue(effect) as Character.Factions[];
            var expanded = IncludePlayerFactionForPvp(owner, current);
            // The field is written back only when a new array was built, because unchanged input
            // comes back as the same instance.
            if (!ReferenceEquals(expanded, current)) TargetableFactions.SetValue(effect, expanded);
            if (expanded == null || Array.IndexOf(expanded, Character.Factions.Player) < 0) return;
            object ignored;
            if (!PvpTargetEffects.TryGetValue(effect, out ignored))
            {
                PvpTargetEffects.Add(effect, PvpTargetMarker);
                Trace("SubEffect preparado", owner, null, effect.GetType().Name);
            }
        }

        /// <summary>
        /// Returns the input instance untouched when the owner cannot fight players, the array is
        /// null, or Player is already present. Otherwise it returns a copy with Player appended,
        /// e.g. [Bandits, Mercs] becomes [Bandits, Mercs, Player].
        /// </summary>
        internal static Character.Factions[] IncludePlayerFactionForPvp(Character owner, Character.Factions[] factions)
        {
            owner = ResolveCombatOwner(owner);
            if (owner == null || owner.PlayerType == PlayerSystem.PlayerTypes.NPC
                || !RaidModeConfig.HasPersonalPvpEnabled(owner) || factions == null
                || Array.IndexOf(factions, Character.Factions.Player) >= 0) return factions;
            var expanded = new Character.Factions[factions.Length + 1];
            Array.Copy(factions, expanded, factions.Length);
            expanded[expanded.Length - 1] = Character.Factions.Player;
            return expanded;
        }

        /// <summary>
        /// Same widening for projectile shooters; the owner and opt-in checks happen inside
        /// IncludePlayerFactionForPvp. Once Player is in the list, DontFindTargetSelf is switched
        /// on. This path traces on every call, relying on Trace throttling instead of a registry.
        /// </summary>
        internal static void IncludePlayersForPvp(ShootProjectile shooter)
        {
            if (shooter == null || ShootProjectileFactions == null) return;
            var owner = GetEffectOwner(shooter);
            var current = ShootProjectileFactions.GetValue(shooter) as Character.Factions[];
            var expanded = IncludePlayerFactionForPvp(owner, current);
            if (!ReferenceEquals(expanded, current)) ShootProjectileFactions.SetValue(shooter, expanded);
            if (expanded == null || Array.IndexOf(expanded, Character.Factions.Player) < 0) return;
            shooter.DontFindTargetSelf = true;
            Trace("Projetil preparado", owner, null, shooter.GetType().Name);
        }

        /// <summary>
        /// A true return means the decision is made and result is set to true; a false return
        /// leaves result alone and lets the caller continue with its normal logic. Only attackable
        /// player pairs whose conditions pass take this route.
        /// </summary>
        internal static bool TryPvpConditionsWithoutPriority(Effect effect, Character target, ref bool result)
        {
            if (m_checkingPvpCondition || effect == null || !IsPvpPair(effect.SourceCharacter, target)
                || !CanAttack(effect.SourceCharacter, target)) return false;
            m_checkingPvpCondition = true;
            try
            {
                if (!effect.TryTriggerConditions(target, true)) return false;
                result = true;
                Trace("Prioridade PvP ignorada", effect.SourceCharacter, target,
                    effect.GetType().Name);
                return true;
            }
            finally { m_checkingPvpCondition = false; }
        }

        /// <summary>
        /// True only for sub-effects that IncludePlayersForPvp registered.
        /// </summary>
        internal static bool UsesPvpTargeting(SubEffect effect)
        {
            object ignored;
            return effect != null && PvpTargetEffects.TryGetValue(effect, out ignored);
        }

        /// <summary>
        /// For registered blasts, repeats the overlap-sphere query at the blast's position and
        /// radius. It adds one non-block hitbox for each attackable character not yet listed, then
        /// removes player-owned hitboxes the source may not attack, including ones the game had
        /// already collected.
        /// </summary>
        internal static void FilterPvpBlastTargets(Blast blast, List<Hitbox> targets)
        {
            if (!UsesPvpTargeting(blast) || targets == null) return;
            var source = GetEffectOwner(blast);
            var hits = Physics.OverlapSphere(blast.transform.position, blast.Radius, Global.WeaponHittingMask);
            for (var i = 0; i < hits.Length; i++)
            {
                var box = hits[i] == null ? null : hits[i].GetComponent<Hitbox>();
                var owner = box == null ? null : box.OwnerChar;
                if (box == null || box.BlockBox || !CanAttack(source, owner)) continue;
                var exists = false;
                // Deduplication is by owning character, so a second collider of the same
                // character, seen later in the loop, finds the box just added and is skipped.
                for (int t = 0; t < targets.Count; t++)
                    if (targets[t] != null && targets[t].OwnerChar == owner) { exists = true; break; }
                if (!exists)
                {
                    targets.Add(box);
                    Trace("Alvo de explosao", source, owner, blast.GetType().Name + "=incluido");
                }
            }
            // Null boxes and NPC-owned boxes are kept; only player targets are filtered.
            targets.RemoveAll(delegate(Hitbox box)
            {
                var owner = box == null ? null : box.OwnerChar;
                return owner != null && owner.PlayerType != PlayerSystem.PlayerTypes.NPC && !CanAttack(source, owner);
            });
        }

        /// <summary>
        /// Clears the per-projectile flag, creating the state on first use, before a hit is
        /// processed.
        /// </summary>
        internal static void BeginProjectileHit(Projectile projectile)
        {
            if (projectile != null) ProjectileHits.GetValue(projectile, delegate { return new ProjectileHitState(); }).NativePvpHit = false;
        }

        /// <summary>
        /// The flag is set only when the projectile's owner may attack this target.
        /// </summary>
        internal static void NoteNativeProjectileHit(Projectile projectile, Character target)
        {
            if (projectile != null && CanAttack(GetEffectOwner(projectile), target))
                ProjectileHits.GetValue(projectile, delegate { return new ProjectileHitState(); }).NativePvpHit = true;
        }

        /// <summary>
        /// Runs after the native hit logic: if that path did not flag a PvP hit and the pair may
        /// fight, the projectile's conditional effects are synchronized onto the target directly.
        /// Call order per hit is BeginProjectileHit, then NoteNativeProjectileHit if any, then this
        /// method.
        /// </summary>
        internal static void ApplyProjectileHitIfNeeded(Projectile projectile, Collider collider,
            Vector3 hitPoint, Vector3 hitDirection)
        {
            if (projectile == null || collider == null) return;
            var target = collider.GetCharacterOwner();
            var owner = GetEffectOwner(projectile);
            var state = ProjectileHits.GetValue(projectile, delegate { return new ProjectileHitState(); });
            if (!state.NativePvpHit && CanAttack(owner, target))
            {
                projectile.SynchronizeEffects(EffectSynchronizer.EffectCategories.Conditional, target, hitPoint, hitDirection);
                Trace("Alvo de projetil", owner, target, projectile.GetType().Name + "=sincronizado");
            }
        }

        /// <summary>
        /// Walks up the trigger's parents to the DeployableTrap and returns its SourceCharacter.
        /// </summary>
        internal static Character GetTrapSource(TrapTrigger trigger)
        {
            var trap = trigger == null ? null : trigger.GetComponentInParent<DeployableTrap>();
            return trap == null ? null : trap.SourceCharacter;
        }

        /// <summary>
        /// Unconditional variant: appends Player without checking any owner.
        /// </summary>
        internal static Character.Factions[] IncludePlayerFaction(Character.Factions[] factions)
        {
            if (factions == null || Array.IndexOf(factions, Character.Factions.Player) >= 0) return factions;
            var expanded = new Character.Factions[factions.Length + 1];
            Array.Copy(factions, expanded, factions.Length);
            expanded[expanded.Length - 1] = Character.Factions.Player;
            return expanded;
        }

        internal static Character GetTargetingOwner(TargetingSystem targeting)
        {
            return targeting == null || TargetingOwner == null
                ? null : TargetingOwner.GetValue(targeting) as Character;
        }

        /// <summary>
        /// OwnerCharacter is preferred over SourceCharacter, and the result is then resolved from
        /// summon to summoner.
        /// </summary>
        internal static Character GetEffectOwner(EffectSynchronizer synchronizer)
        {
            if (synchronizer == null) return null;
            return ResolveCombatOwner(synchronizer.OwnerCharacter ?? synchronizer.SourceCharacter);
        }

        internal static Character GetEffectOwner(Effect effect)
        {
            if (effect == null) return null;
            return ResolveCombatOwner(effect.OwnerCharacter ?? effect.SourceCharacter);
        }

        /// <summary>
        /// Follows SummonerUID links recursively, so an NPC summoned by an NPC that a player
        /// summoned resolves to that player. It stops and returns the current character when there
        /// is no summoner UID, no manager, the lookup fails, or the lookup returns the character
        /// itself.
        /// </summary>
        internal static Character ResolveCombatOwner(Character character)
        {
            if (character == null || character.PlayerType != PlayerSystem.PlayerTypes.NPC) return character;
            if (!string.IsNullOrEmpty(character.SummonerUID) && CharacterManager.Instance != null)
            {
                var owner = CharacterManager.Instance.GetCharacter(character.SummonerUID);
                if (owner != null && owner != character) return ResolveCombatOwner(owner);
            }
            return character;
        }

        internal static void EnsurePlayerFaction(TargetingSystem targeting)
        {
            if (targeting == null) return;
            var owner = ResolveCombatOwner(GetTargetingOwner(targeting));
            targeting.TargetableFactions = IncludePlayerFactionForPvp(owner, targeting.TargetableFactions);
        }

        /// <summary>
        /// Reassigns combat factions first, then makes sure every character's targeting system
        /// includes Player where its owner is opted in.
        /// </summary>
        internal static void RefreshAllTargetingFactions()
        {
            if (CharacterManager.Instance == null || CharacterManager.Instance.Characters == null) return;
            RefreshCombatFactions();
            foreach (var character in CharacterManager.Instance.Characters.Values)
                if (character != null) EnsurePlayerFaction(character.TargetingSystem);
        }

        /// <summary>
        /// Eight factions handed out in turn; a ninth opted-in player gets index 8 % 8 = 0 and
        /// shares Bandits with the first.
        /// </summary>
        static readonly Character.Factions[] PvpFactions = new[]
        {
            Character.Factions.Bandits, Character.Factions.Mercs,
            Character.Factions.Tuanosaurs, Character.Factions.Deer,
            Character.Factions.Hyena, Character.Factions.Manticore,
            Character.Factions.Golden, Character.Factions.CorruptionSpirit
        };

        /// <summary>
        /// Opted-in players are sorted by UID string with an ordinal comparison, so the assignment
        /// does not depend on dictionary order. With three opted-in players they get Bandits, Mercs
        /// and Tuanosaurs by that order. Every other non-NPC player is set back to Player, and
        /// ChangeFaction runs only when the faction actually differs.
        /// </summary>
        internal static void RefreshCombatFactions()
        {
            if (CharacterManager.Instance == null || CharacterManager.Instance.Characters == null) return;
            var pvpOwners = new List<Character>();
            foreach (var character in CharacterManager.Instance.Characters.Values)
                if (character != null && character.PlayerType != PlayerSystem.PlayerTypes.NPC
                    && RaidModeConfig.HasPersonalPvpEnabled(character)) pvpOwners.Add(character);
            // A lone opted-in player has nobody to fight, so he keeps the Player faction too.
            if (pvpOwners.Count < 2) pvpOwners.Clear();
            pvpOwners.Sort(delegate(Character left, Character right)
            { return string.CompareOrdinal(left.UID.ToString(), right.UID.ToString()); });
            var assigned = new Dictionary<Character, Character.Factions>();
            for (var i = 0; i < pvpOwners.Count; i++) assigned[pvpOwners[i]] = PvpFactions[i % PvpFactions.Length];
            foreach (var character in CharacterManager.Instance.Characters.Values)
            {
                if (character == null || character.PlayerType == PlayerSystem.PlayerTypes.NPC) continue;
                Character.Factions faction;
                var desired = assigned.TryGetValue(character, out faction) ? faction : Character.Factions.Player;
                if (character.Faction == desired) continue;
                character.ChangeFaction(desired, false);
                Trace("Faccao PvP", character, null, desired.ToString());
            }
        }

        internal static Character.Factions[] IncludePlayersForOwner(Character owner, Character.Factions[] factions)
        {
            return IncludePlayerFactionForPvp(owner, factions);
        }

        /// <summary>
        /// A null or NPC target is always allowed, and a self target is always refused. A player
        /// target is refused only when the pair counts as PvP and CanAttack rejects it; a null
        /// source is therefore allowed, because IsPvpPair is false for it.
        /// </summary>
        internal static bool CanApplyHostileEffect(Character source, Character target)
        {
            source = ResolveCombatOwner(source);
            if (target == null || target.PlayerType == PlayerSystem.PlayerTypes.NPC) return true;
            if (source == target) return false;
            return !IsPvpPair(source, target) || CanAttack(source, target);
        }

        /// <summary>
        /// Tells whether PvP rules apply to the pair at all, without regard to anyone's opt-in.
        /// </summary>
        internal static bool IsPvpPair(Character source, Character target)
        {
            source = ResolveCombatOwner(source);
            return source != null && target != null && source != target
                && source.PlayerType != PlayerSystem.PlayerTypes.NPC
                && target.PlayerType != PlayerSystem.PlayerTypes.NPC;
        }

        /// <summary>
        /// Per-projectile record of whether the native hit path already struck an attackable
        /// player.
        /// </summary>
        private sealed class ProjectileHitState
        {
            internal bool NativePvpHit;
        }
    }
}
