/*
 * Checks plugin loading and unloading. Loading logs each enabled module. A module switched off in
 * the cfg file must not be patched after a reload. Unloading must remove every Harmony patch owned
 * by the plugin's GUID, leave only the cursor's own id, and leave the cursor lock and visibility
 * as the game last set them.
 */
using System.IO;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class PluginLifecycleTests : PluginTest
    {
        /// <summary>
        /// GetPatchInfo returns null for a method that was never patched; the ?. and the == true
        /// turn that into false.
        /// </summary>
        static bool PatchedByPlugin(System.Reflection.MethodBase m) => Harmony.GetPatchInfo(m)?.Owners.Contains(Plugin.PluginGuid) == true;

        [Fact]
        public void LoadLogsTheModulesAndAModuleSwitchedOffInTheCfgIsNotPatchedAfterReload()
        {
            Load();
            Assert.Contains("Colecao do Viajante 0.39.29 carregado", LogText);
            Assert.Contains("Modulo Ressurgimento de areas ativo: 72 horas.", LogText);
            var expired = AccessTools.Method(typeof(AreaManager), "IsAreaExpired");
            Assert.True(PatchedByPlugin(expired));
            Unload();

            var cfg = Path.Combine(ConfigDir, Plugin.PluginGuid + ".cfg");
            // The cfg written by the first Load is edited in place; if the exact
            // "RessurgimentoDeAreas = true" text is not there, Replace changes nothing and the
            // final asserts fail.
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("RessurgimentoDeAreas = true", "RessurgimentoDeAreas = false"));
            // Clears the log so the assertions see only the second load.
            LogCapture.Lines.Clear();
            Load();
            Assert.DoesNotContain("Modulo Ressurgimento de areas", LogText);
            Assert.Contains("Modulo Viagem Soroboreana sem limites ativo.", LogText);
            Assert.False(PatchedByPlugin(expired));
        }

        [Fact]
        public void OnDestroyGivesTheCursorBackAndLeavesNoPatchOfThePlugin()
        {
            Load();
            OpenPanel();
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            Assert.True(Harmony.HasAnyPatches(Plugin.PluginGuid));

            Unload();
            // The cursor was locked and hidden after the panel opened; unloading must keep that
            // state rather than force its own.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
            Assert.False(Harmony.HasAnyPatches(Plugin.PluginGuid));
            // RaidMode and HostStash patch under ids of their own; only the cursor's passive prefixes may stay.
            var left = Harmony.GetAllPatchedMethods().SelectMany(m => Harmony.GetPatchInfo(m).Owners).Distinct();
            Assert.All(left, owner => Assert.Equal(Plugin.PluginGuid + ".cursor", owner));
        }
    }
}
