/*
 * Harmony prefix replaces the Photon peer's DisconnectTimeout getter so it always reports 60000
 * and the original getter is skipped.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using ExitGames.Client.Photon;
using HarmonyLib;
using UnityEngine;

namespace RaidMode
{
    [HarmonyPatch(typeof(PeerBase), "DisconnectTimeout", MethodType.Getter)]
    public class PeerBase_DisconnectTimeout
    {
        public static bool Prefix(PeerBase __instance, ref int __result)
        {
            __result = 60000;
            return false;
        }
    }
}
