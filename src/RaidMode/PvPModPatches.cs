/*
 * Harmony patches that run player-versus-player targeting through PvPMode and RaidModeConfig, plus
 * several game-wide changes: skill use, effect conditions, sub-effect targeting, projectiles,
 * blasts, traps and effect sync. Most patches widen a faction list or gate a hit with
 * PvPMode.CanAttack and log through PvPMode.Trace. Projectile hits are split across Explode's
 * prefix and postfix and OnProjectileHit, so PvPMode holds state between those calls. The other
 * patches replace or extend quest event stacking, blacksmith repairs, resting cursors, room name
 * entry, item split sync and bed capacity.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using NodeCanvas.Tasks.Actions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RaidMode
{

    /// <summary>
    /// Logs player-owned skill uses only; other items, unowned items and items whose owner has
    /// PlayerType None return at once, after the original OnUse has run.
    /// </summary>
    [HarmonyPatch(typeof(Item), "OnUse", new Type[] { typeof(Character) })]
    static class Item_OnUse_PvPTrace
    {
        static void Postfix(Item __instance, Character _targetChar)
        {
            if (!(__instance is Skill) || __instance.OwnerCharacter == null || __instance.OwnerCharacter.PlayerType == PlayerSystem.PlayerTypes.None) return;
            Effect[] effects = __instance.GetComponentsInChildren<Effect>(true);
            List<string> found = new List<string>();
            // Child effects, inactive ones included, are reduced to distinct type names in
            // first-seen order, so children of types A, A, B are logged as "A,B".
            for (int index = 0; index < effects.Length; index++) if (effects[index] != null && !found.Contains(effects[index].GetType().Name)) found.Add(effects[index].GetType().Name);
            PvPMode.Trace("Habilidade usada", __instance.OwnerCharacter, _targetChar, "ID=" + __instance.ItemID + " " + __instance.Name + " | efeitos=" + string.Join(",", found.ToArray()));
        }
    }

    [HarmonyPatch(typeof(Effect), "TryTriggerConditions", new Type[] { typeof(Character), typeof(bool) })]
    static class Effect_TryTriggerConditions_PvP
    {
        // When TryPvpConditionsWithoutPriority returns true it has already written __result, and
        // returning false skips the original TryTriggerConditions; when it returns false the
        // game's own check runs.
        static bool Prefix(Effect __instance, Character _affectedCharacter, ref bool __result)
        {
            return !PvPMode.TryPvpConditionsWithoutPriority(__instance, _affectedCharacter, ref __result);
        }

        // The postfix sees the final __result, whether the prefix or the original set it, and only
        // traces for a player target paired with the effect's source.
        static void Postfix(Effect __instance, Character _affectedCharacter, bool __result)
        {
            Character source = __instance == null ? null : __instance.SourceCharacter;
            if (_affectedCharacter != null && _affectedCharacter.PlayerType != PlayerSystem.PlayerTypes.None && PvPMode.IsPvpPair(source, _affectedCharacter))
            {
                PvPMode.Trace("Efeito pronto", source, _affectedCharacter, (__instance == null ? "desconhecido" : __instance.GetType().Name) + "=" + (__result ? "ativo" : "recusado"));
            }
        }
    }

    [HarmonyPatch(typeof(SubEffect), "IsTargetable", new Type[] { typeof(Character) })]
    static class SubEffect_IsTargetable_PvP
    {
        // The game's answer is kept unless this sub-effect uses PvP targeting and the target is
        // either the owner or a PvP partner; in those cases CanAttack alone decides, so
        // self-targeting also goes through CanAttack.
        static void Postfix(SubEffect __instance, Character _character, ref bool __result)
        {
            if (!PvPMode.UsesPvpTargeting(__instance) || _character == null) return;

            Character attacker = __instance.OwnerCharacter;
            if (PvPMode.IsPvpPair(attacker, _character) || attacker == _character) __result = PvPMode.CanAttack(attacker, _character);
        }
    }

    [HarmonyPatch(typeof(SubEffect), "Setup", new Type[] { typeof(Effect), typeof(int), typeof(Character.Factions[]), typeof(Transform) })]
    static class SubEffect_Setup_PvP
    {
        // The faction array is replaced before the original Setup receives it; the owner falls
        // back to SourceCharacter when OwnerCharacter is null, and a null parent effect passes a
        // null owner.
        static void Prefix(Effect _parentEffect, ref Character.Factions[] _targetFactions)
        {
            Character owner = _parentEffect == null ? null : _parentEffect.OwnerCharacter ?? _parentEffect.SourceCharacter;
            _targetFactions = PvPMode.IncludePlayersForOwner(owner, _targetFactions);
        }

        // Runs after Setup so IncludePlayersForPvp works on the sub-effect as the original
        // configured it.
        static void Postfix(SubEffect __instance)
        {
            PvPMode.IncludePlayersForPvp(__instance);
        }
    }

    [HarmonyPatch(typeof(ShootProjectile), "Setup", new Type[] { typeof(Character.Factions[]), typeof(Transform) })]
    static class ShootProjectile_Setup_PvP
    {
        // Same two-step widening as sub-effect setup, with the owner taken through GetEffectOwner.
        static void Prefix(ShootProjectile __instance, ref Character.Factions[] _targetFactions)
        {
            _targetFactions = PvPMode.IncludePlayersForOwner(PvPMode.GetEffectOwner(__instance), _targetFactions);
        }

        static void Postfix(ShootProjectile __instance)
        {
            PvPMode.IncludePlayersForPvp(__instance);
        }
    }

    [HarmonyPatch(typeof(Shooter), "Setup", new Type[] { typeof(TargetingSystem), typeof(Transform) })]
    static class Shooter_Setup_PvP
    {
        // TargetableFactions is rewritten on the targeting system before the original Setup
        // receives it; with a null targeting system nothing is changed or traced, though the owner
        // lookup still runs.
        static void Prefix(Shooter __instance, TargetingSystem _targetSystem)
        {
            Character owner = PvPMode.GetTargetingOwner(_targetSystem);
            if (_targetSystem != null)
            {
                _targetSystem.TargetableFactions = PvPMode.IncludePlayersForOwner(owner, _targetSystem.TargetableFactions);
                PvPMode.Trace("Atirador preparado", owner, null, __instance == null ? "desconhecido" : __instance.GetType().Name);
            }
        }
    }

    [HarmonyPatch(typeof(Blast), "Hit")]
    static class Blast_Hit_PvP
    {
        /// <summary>
        /// Runs before each hit, so the player faction is added at the moment of impact rather than
        /// only at setup.
        /// </summary>
        static void Prefix(Blast __instance)
        {
            PvPMode.IncludePlayersForPvp(__instance);
        }
    }

    [HarmonyPatch(typeof(ConeBlast), "Hit")]
    static class ConeBlast_Hit_PvP
    {
        static void Prefix(ConeBlast __instance)
        {
            PvPMode.IncludePlayersForPvp(__instance);
        }
    }

    [HarmonyPatch(typeof(Blast), "AffectHit", new Type[] { typeof(List<Hitbox>) })]
    static class Blast_AffectHit_PvP
    {
        // The same list instance is then used by the original AffectHit, so any change
        // FilterPvpBlastTargets makes to it decides which hitboxes are affected.
        static void Prefix(Blast __instance, List<Hitbox> _hitTargets)
        {
            PvPMode.FilterPvpBlastTargets(__instance, _hitTargets);
        }
    }

    [HarmonyPatch(typeof(Projectile), "Explode", new Type[] { typeof(Collider), typeof(Vector3), typeof(Vector3), typeof(bool) })]
    static class Projectile_Explode_PvP
    {
        // BeginProjectileHit and ApplyProjectileHitIfNeeded bracket the original Explode; the
        // fourth bool argument is not passed to either.
        static void Prefix(Projectile __instance)
        {
            PvPMode.BeginProjectileHit(__instance);
        }

        static void Postfix(Projectile __instance, Collider _collider, Vector3 _hitPoint, Vector3 _hitDir)
        {
            PvPMode.ApplyProjectileHitIfNeeded(__instance, _collider, _hitPoint, _hitDir);
        }
    }

    [HarmonyPatch(typeof(Projectile), "OnProjectileHit", new Type[] { typeof(Character), typeof(Vector3), typeof(Vector3), typeof(bool) })]
    static class Projectile_OnProjectileHit_PvP
    {
        // Reports the character the game's own hit logic struck to PvPMode.
        static void Postfix(Projectile __instance, Character _affectedCharacter)
        {
            PvPMode.NoteNativeProjectileHit(__instance, _affectedCharacter);
        }
    }

    [HarmonyPatch(typeof(DeployableTrap), "get_TargetFactions")]
    static class DeployableTrap_TargetFactions_PvP
    {
        /// <summary>
        /// Patches the TargetFactions property getter, so every read of it by any caller gets the
        /// player faction added while the trap's source has personal PvP enabled.
        /// </summary>
        static void Postfix(DeployableTrap __instance, ref Character.Factions[] __result)
        {
            if (RaidModeConfig.HasPersonalPvpEnabled(__instance == null ? null : __instance.SourceCharacter)) __result = PvPMode.IncludePlayerFaction(__result);
        }
    }

    [HarmonyPatch(typeof(DeployableTrap), "OnReceiveArmTrap", new Type[] { typeof(string), typeof(int), typeof(bool) })]
    static class DeployableTrap_OnReceiveArmTrap_PvP
    {
        static void Postfix(DeployableTrap __instance)
        {
            // Null traps and traps whose source lacks personal PvP keep the game's arming result.
            if (__instance == null || !RaidModeConfig.HasPersonalPvpEnabled(__instance.SourceCharacter)) return;
            TrapTrigger trigger = __instance.GetComponentInChildren<TrapTrigger>(true);
            // The child trigger gets the widened factions, including inactive children, and
            // ReprocessEffects is then called so the trap's effects are processed again after the
            // change.
            if (trigger != null) trigger.SetTargetableFactions(PvPMode.IncludePlayerFaction(__instance.TargetFactions));
            __instance.ReprocessEffects();
        }
    }

    [HarmonyPatch(typeof(TrapTrigger), "OnTriggerEnter", new Type[] { typeof(Collider) })]
    static class TrapTrigger_OnTriggerEnter_PvP
    {
        // Returning false skips the original OnTriggerEnter for this collider; colliders without a
        // Character and non-player characters always pass, as do traps whose source is null or not
        // a player.
        static bool Prefix(TrapTrigger __instance, Collider _other)
        {
            Character target = _other == null ? null : _other.GetComponent<Character>();
            if (target == null || target.PlayerType == PlayerSystem.PlayerTypes.None) return true;

            Character connectedSource = PvPMode.GetTrapSource(__instance);
            bool allowed = connectedSource == null || connectedSource.PlayerType == PlayerSystem.PlayerTypes.None || PvPMode.CanAttack(connectedSource, target);
            PvPMode.Trace("Gatilho de armadilha", connectedSource, target, allowed ? "permitido" : "bloqueado");
            return allowed;
        }
    }

    [HarmonyPatch(typeof(EffectSynchronizer), "SynchronizeEffects", new Type[] { typeof(EffectSynchronizer.EffectCategories), typeof(Character), typeof(Vector3), typeof(Vector3) })]
    static class EffectSynchronizer_SynchronizeEffects_PvP
    {
        // Two paths: a PvP-targeting sub-effect aimed at its owner or a PvP partner is gated by
        // CanAttack; otherwise only PvP pairs are gated and everything else passes, including
        // self-targets of non-PvP effects.
        static bool Prefix(EffectSynchronizer __instance, Character _affectedCharacter)
        {
            Character owner = PvPMode.GetEffectOwner(__instance);
            // The as-cast yields null for synchronizers that are not SubEffects, and that null is
            // what UsesPvpTargeting receives.
            if (PvPMode.UsesPvpTargeting(__instance as SubEffect) && (owner == _affectedCharacter || PvPMode.IsPvpPair(owner, _affectedCharacter)))
            {
                bool allowedTarget = PvPMode.CanAttack(owner, _affectedCharacter);
                PvPMode.Trace("Efeito sincronizado", owner, _affectedCharacter, (__instance == null ? "desconhecido" : __instance.GetType().Name) + "=" + (allowedTarget ? "permitido" : "bloqueado"));
                return allowedTarget;
            }

            bool allowed = !PvPMode.IsPvpPair(owner, _affectedCharacter) || PvPMode.CanAttack(owner, _affectedCharacter);
            if (PvPMode.IsPvpPair(owner, _affectedCharacter)) PvPMode.Trace("Efeito sincronizado", owner, _affectedCharacter, (__instance == null ? "desconhecido" : __instance.GetType().Name) + "=" + (allowed ? "permitido" : "bloqueado"));
            return allowed;
        }
    }

    [HarmonyPatch(typeof(QuestEventManager), "SetQuestEventStack")]
    public class QuestEventManager_SetQuestEventStack
    {
        /// <summary>
        /// Fully replaces SetQuestEventStack and always returns false: an unknown UID is handed to
        /// AddEvent, whose result becomes __result; a known event has its time reset, its stack set
        /// and listeners notified, and __result is true.
        /// </summary>
        public static bool Prefix(QuestEventManager __instance, string _eventUID, int _stackAmount, bool _sendEvent, ref bool __result)
        {
            QuestEventData questEventData;
            if (!QuestEventManager.m_questEvents.TryGetValue(_eventUID, out questEventData))
            {
                __result = __instance.AddEvent(_eventUID, _stackAmount, _sendEvent);
                return false;
            }
            questEventData.ResetTime();
            questEventData.SetStack(_stackAmount);
            __instance.NotifyOnQEAddedListeners(questEventData);
            if (_sendEvent)
            {
                // isNonMasterClientInRoom is false for the master client and when not in a room,
                // so those send the whole event data; other room members send only the UID and the
                // new stack amount.
                if (!PhotonNetwork.isNonMasterClientInRoom)
                {
                    __instance.photonView.RPC("SendSyncQuestEventAdd", PhotonTargets.Others, new object[]
                    {
                            _eventUID,
                            questEventData.ToNetworkData()
                    });
                }
                else
                {
                    __instance.photonView.RPC("SendSetQuestEventStack", PhotonTargets.Others, new object[]
                    {
                            _eventUID,
                            _stackAmount
                    });
                }
            }
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(RepairEquipmentNodeAction), "OnExecute")]
    public class RepairEquipmentNodeAction_OnExecute
    {
        /// <summary>
        /// Repairs run before the original node action, which still executes because the prefix
        /// returns true, so the talking player's repair follows as normal.
        /// </summary>
        public static bool Prefix()
        {
            if (RaidModeConfig.LiveSettings.ShareBlacksmithRepairs)
            {
                for (int i = 0; i < CharacterManager.Instance.PlayerCharacters.Count; i++)
                {
                    // PlayerCharacters.Values holds UIDs that GetCharacter turns into Character
                    // objects; the Unity bool checks skip missing or destroyed characters and
                    // inventories.
                    Character target = CharacterManager.Instance.GetCharacter(CharacterManager.Instance.PlayerCharacters.Values[i]);
                    if (target && target.Inventory) target.Inventory.RepairEverything(false);
                }
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(RestingMenu), "StartInit")]
    public class RestingMenu_StartInit
    {
        public static void Postfix(RestingMenu __instance)
        {
            // Without a cursor template nothing is rebuilt and the menu keeps the original
            // cursors.
            if (__instance.m_sldOtherPlayerCursorTemplate)
            {
                // Each existing cursor object is destroyed before the array is replaced; the loop
                // dereferences every entry, so each slot must be filled at this point.
                for (int i = 0; i < __instance.m_sldOtherPlayerCursors.Length; i++)
                {
                    UnityEngine.Object.Destroy(__instance.m_sldOtherPlayerCursors[i].gameObject);
                    __instance.m_sldOtherPlayerCursors[i] = null;
                }
                __instance.m_sldOtherPlayerCursors = new Slider[19];

                // The template is active only while cloning, so the clones are created active and
                // the template itself ends hidden.
                __instance.m_sldOtherPlayerCursorTemplate.gameObject.SetActive(true);
                for (int i = 0; i < __instance.m_sldOtherPlayerCursors.Length; i++)
                {
                    __instance.m_sldOtherPlayerCursors[i] = UnityEngine.Object.Instantiate<Slider>(__instance.m_sldOtherPlayerCursorTemplate);
                    __instance.m_sldOtherPlayerCursors[i].transform.SetParent(__instance.m_sldOtherPlayerCursorTemplate.transform.parent);
                    __instance.m_sldOtherPlayerCursors[i].transform.ResetRectTrans();
                    // Clone i is moved i + 1 units up on y from its reset position, so the 19
                    // clones sit 1 to 19 units apart.
                    __instance.m_sldOtherPlayerCursors[i].transform.Translate(0f, i + 1, 0f);
                }
                __instance.m_sldOtherPlayerCursorTemplate.gameObject.SetActive(false);
                // ResetMenu runs after the array is rebuilt so it works with the new cursors.
                __instance.ResetMenu();
            }
        }

    }

    [HarmonyPatch(typeof(RoomCreationPanel), "Show", new Type[] { typeof(string), typeof(UnityAction<string>), typeof(UnityAction) })]
    public class RoomCreationPanel_Show
    {
        public static bool Prefix(RoomCreationPanel __instance)
        {
            // Password input type masks the typed room name on screen; both branches set the type,
            // so the setting is reapplied on every Show.
            if (RaidModeConfig.LiveSettings.HideRoomName) __instance.m_txtRoomName.inputType = InputField.InputType.Password;
            else __instance.m_txtRoomName.inputType = InputField.InputType.Standard;
            return true;
        }
    }

    [HarmonyPatch(typeof(RPCManager), "SendItemSplitSyncToMaster")]
    public class RPCManager_SendItemSplitSyncToMaster
    {
        public static bool Prefix(RPCManager __instance, string _itemInfos)
        {
            // Always replaces the original by sending SendItemSyncRPC to all other clients with
            // the item data and true.
            __instance.photonView.RPC("SendItemSyncRPC", PhotonTargets.Others, new object[]
            {
                _itemInfos,
                true
            });
            return false;
        }
    }

    [HarmonyPatch(typeof(Sleepable), "CheckProximity")]
    public class Sleepable_CheckProximity
    {
        public static bool Prefix(Sleepable __instance, ref int __result, Character _character)
        {
            // Capacity is written on every proximity check, so toggling CozyBeds takes effect on
            // the next check: 2 for inn beds with the setting on, otherwise 1.
            if (RaidModeConfig.LiveSettings.CozyBeds && __instance.IsInnsBed)
            {
                __instance.Capacity = 2;
            }
            else
            {
                __instance.Capacity = 1;
            }
            int result = 0;
            // Result 1 means the character is more than 40 units from the rest leader; with no
            // rest leader the distance test is skipped.
            if (CharacterManager.Instance.RestLeader != null && Vector3.Distance(CharacterManager.Instance.RestLeader.transform.position, _character.transform.position) > 40f)
            {
                result = 1;
            }
            if (result == 0)
            {
                // Otherwise 0 means a free place and 2 means full; for example a cozy inn bed with
                // one occupant gives 1 < 2, so 0, and with two occupants gives 2.
                if (__instance.m_occupants.Count < __instance.Capacity)
                {
                    result = 0;
                }
                else
                {
                    result = 2;
                }
            }
            __result = result;
            // Returning false skips the original CheckProximity, so the code computed here is the
            // only answer the caller gets.
            return false;
        }
    }
}
