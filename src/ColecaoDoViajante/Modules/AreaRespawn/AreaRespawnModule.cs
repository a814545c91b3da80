/*
 * Lets normal areas reset sooner by adjusting the result of AreaManager.IsAreaExpired. Init always
 * binds the two settings, so they exist even when the module is off, but installs the patch only
 * when enabled. The postfix reads both settings on every call, so changes to them apply to later
 * checks.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ColecaoDoViajante.Modules.AreaRespawn
{
    internal static class AreaRespawnModule
    {
        private static ConfigEntry<int> _hours;
        private static ConfigEntry<bool> _onlySevenDayAreas;
        internal static void Init(ConfigFile config, Harmony harmony, bool enabled)
        {
            _hours = config.Bind<int>("Ressurgimento de areas", "Horas entre ressurgimentos", 72,
                new ConfigDescription("Depois de quantas horas uma area normal pode ser reiniciada. O padrao do jogo e 168 horas (7 dias).",
                    new AcceptableValueRange<int>(24, 167)));
            _onlySevenDayAreas = config.Bind<bool>("Ressurgimento de areas", "Apenas areas com prazo padrao", true,
                "Afeta apenas areas cujo prazo original e de 7 dias. Areas especiais e permanentes continuam intactas.");
            if (!enabled) return;
            harmony.PatchAll(typeof(AreaExpiredPatch));
            Plugin.Log.LogInfo("Modulo Ressurgimento de areas ativo: " + _hours.Value + " horas.");
        }

        [HarmonyPatch(typeof(AreaManager), "IsAreaExpired",
            new Type[] { typeof(string), typeof(float) })]
        private static class AreaExpiredPatch
        {
            [HarmonyPostfix]
            private static void Postfix(AreaManager __instance, string _areaName, float _diff, ref bool __result)
            {
                // The postfix can only turn a false result into true. Areas the game already
                // counts as expired keep that result. Unknown areas, and areas listed in
                // PermenantAreas, keep the game's answer.
                if (__result || __instance == null) return;
                Area area = __instance.GetAreaFromSceneName(_areaName);
                if ((object)area == null || __instance.PermenantAreas == null ||
                    Array.IndexOf(__instance.PermenantAreas, (AreaManager.AreaEnum)area.ID) >= 0) return;
                if (_onlySevenDayAreas.Value && !Mathf.Approximately(area.ResetTime, 168f)) return;
                // The negated _diff is compared with the hour setting. With _hours at 72, a _diff
                // of -80 gives 80 > 72, so the area counts as expired. A _diff of -60 leaves the
                // game's answer in place.
                if (-_diff > _hours.Value) __result = true;
            }
        }
    }
}
