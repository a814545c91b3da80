/*
 * Harmony patches that connect the game's hit, targeting and damage checks to PvPMode. The
 * eligibility postfixes only ever change false to true, and only when CanAttack allows the pair.
 * The character targeting postfix can also change true to false for self targets, ghost pairs and
 * blocked player pairs. Targeting systems get Player added after init, before each update and
 * before area damage, while summon vitality hits and single-target damage are routed through
 * PvPMode checks.
 */
using System;
using System.Runtime.CompilerServices;
using ColecaoDoViajante.Modules.WindAltarGhosts;
using HarmonyLib;
using UnityEngine;

namespace RaidMode
{
    [HarmonyPatch(typeof(Weapon), "ElligibleFaction", new[] { typeof(Hitbox) })]
    internal static class WeaponHitbox_ElligibleFaction_PvP
    {
        // CanAttack resolves the weapon owner to its summoner, so summoned wielders count as their
        // player.
        private static void Postfix(Weapon __instance, Hitbox _box, ref bool __result)
        {
            if (!__result && _box != null && PvPMode.CanAttack(__instance.OwnerCharacter, _box.OwnerChar))
                __result = true;
        }
    }

    [HarmonyPatch(typeof(Weapon), "ElligibleFaction", new[] { typeof(Character) })]
    internal static class Weapon_ElligibleFaction_PvP
    {
        private static void Postfix(Weapon __instance, Character _character, ref bool __result)
        {
            if (!__result && PvPMode.CanAttack(__instance.OwnerCharacter, _character))
                __result = true;
        }
    }

    [HarmonyPatch(typeof(MeleeHitDetector), "ElligibleFaction", new[] { typeof(Character) })]
    internal static class MeleeHitDetector_ElligibleFaction_PvP
    {
        private static void Postfix(MeleeHitDetector __instance, Character _character, ref bool __result)
        {
            if (!__result && PvPMode.CanAttack(__instance.m_ownerCharacter, _character))
                __result = true;
        }
    }

    [HarmonyPatch(typeof(TargetingSystem), "IsTargetable", new[] { typeof(Character) })]
    internal static class TargetingSystem_IsTargetable_PvP
    {
        // The branches are tested in order and the first match wins; if none matches, the game's
        // own result stands.
        private static void Postfix(TargetingSystem __instance, Character _char, ref bool __result)
        {
            var rawOwner = PvPMode.GetTargetingOwner(__instance);
            // The resolved owner is used for comparisons, and the raw owner is kept to tell ghosts
            // and summons apart.
            var owner = PvPMode.ResolveCombatOwner(rawOwner);
            if (owner == null || _char == null) return;
            if (rawOwner != null && SummonedGhostRegistry.Contains(rawOwner)
                && (owner == _char || SummonedGhostRegistry.Contains(_char) && rawOwner.Faction == _char.Faction))
            {
                // A ghost never targets its resolved owner, nor another ghost of its own faction.
                __result = false;
            }
            else if (owner == _char)
            {
                // Nothing targets its resolved owner, so a summon skips its summoner and a player
                // skips itself.
                __result = false;
            }
            else if (rawOwner != null
                && rawOwner.PlayerType == PlayerSystem.PlayerTypes.NPC
                && !SummonedGhostRegistry.Contains(rawOwner)
                && rawOwner.SummonType == Character.SummonTypes.NONE
                && string.IsNullOrEmpty(rawOwner.SummonerUID)
                && SummonedGhostRegistry.Contains(_char))
            {
                // A plain NPC, neither ghost nor summon, may always target a ghost, even when the
                // game said no.
                __result = true;
            }
            else if (rawOwner != null && rawOwner.PlayerType == PlayerSystem.PlayerTypes.NPC
                && !string.IsNullOrEmpty(rawOwner.SummonerUID)
                && _char.PlayerType != PlayerSystem.PlayerTypes.NPC)
            {
                // A player's summon may target another player only when both players have PvP on.
                __result = PvPMode.CanAttack(owner, _char);
                PvPMode.Trace("Mira da invocacao", owner, _char,
                    __result ? "PvP bilateral permitido" : "PvP desligado em um dos jogadores");
            }
            else if (PvPMode.IsPvpPair(owner, _char))
            {
                // Player against player, including a player's summon resolved through the owner,
                // follows CanAttack in both directions.
                __result = PvPMode.CanAttack(owner, _char);
                PvPMode.Trace("Mira", owner, _char, "alvo de jogador=" + (__result ? "permitido" : "bloqueado"));
            }
        }
    }

    [HarmonyPatch(typeof(TargetingSystem), "IsTargetable", new[] { typeof(Character.Factions) })]
    internal static class TargetingSystem_IsTargetableFaction_PvP
    {
        // The Player faction counts as targetable whenever the resolved owner has PvP on; whether
        // the individual target opted in is left to the per-character check.
        private static void Postfix(TargetingSystem __instance, Character.Factions _faction, ref bool __result)
        {
            if (!__result && _faction == Character.Factions.Player
                && RaidModeConfig.HasPersonalPvpEnabled(PvPMode.ResolveCombatOwner(PvPMode.GetTargetingOwner(__instance))))
                __result = true;
        }
    }

    [HarmonyPatch(typeof(TargetingSystem), "InitTargetableFaction")]
    internal static class TargetingSystem_InitTargetableFaction_PvP
    {
        private static void Postfix(TargetingSystem __instance) => PvPMode.EnsurePlayerFaction(__instance);
    }

    [HarmonyPatch(typeof(TargetingSystem), "ProcessUpdate")]
    internal static class TargetingSystem_ProcessUpdate_PvP
    {
        /// <summary>
        /// Running this before every update makes a PvP toggle reach the faction list without
        /// waiting for re-initialization.
        /// </summary>
        private static void Prefix(TargetingSystem __instance) => PvPMode.EnsurePlayerFaction(__instance);
    }

    [HarmonyPatch(typeof(Character), "VitalityHit", new[] { typeof(Character), typeof(float), typeof(Vector3) })]
    internal static class Character_VitalityHit_SummonPvP
    {
        // Returning false skips the game's VitalityHit when ApplySummonPvpDamage handled or
        // dropped the hit.
        private static bool Prefix(Character __instance, Character _dealerChar, float _damage, Vector3 _hitVector)
        {
            return !PvPMode.ApplySummonPvpDamage(__instance, _dealerChar, _damage, _hitVector);
        }
    }

    [HarmonyPatch(typeof(PunctualDamage), "ActivateLocally", new[] { typeof(Character), typeof(object[]) })]
    internal static class PunctualDamage_ActivateLocally_PvP
    {
        private static bool Prefix(PunctualDamage __instance, Character _targetCharacter)
        {
            // Returning false cancels the damage; traces are written only for player targets.
            var source = __instance == null ? null : PvPMode.ResolveCombatOwner(__instance.OwnerCharacter ?? __instance.SourceCharacter);
            var allowed = PvPMode.CanApplyHostileEffect(source, _targetCharacter);
            if (_targetCharacter != null && _targetCharacter.PlayerType != PlayerSystem.PlayerTypes.NPC)
                PvPMode.Trace("Dano direto", source, _targetCharacter, (__instance == null ? "desconhecido" : __instance.GetType().Name) + "=" + (allowed ? "permitido" : "bloqueado"));
            return allowed;
        }
    }

    [HarmonyPatch(typeof(PunctualDamageAoE), "ActivateLocally", new[] { typeof(Character), typeof(object[]) })]
    internal static class PunctualDamageAoE_ActivateLocally_PvP
    {
        // Widens the source's targeting factions before the area damage picks its targets;
        // EnsurePlayerFaction resolves the owner itself.
        private static void Prefix(PunctualDamageAoE __instance)
        {
            var source = __instance == null ? null : __instance.SourceCharacter;
            if (source != null) PvPMode.EnsurePlayerFaction(source.TargetingSystem);
        }
    }
}
