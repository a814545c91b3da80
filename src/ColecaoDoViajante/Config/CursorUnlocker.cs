/*
 * Keeps the mouse cursor unlocked and visible while ForceUnlock is on. It does this by adding
 * Harmony prefixes to Unity's Cursor.lockState and Cursor.visible setters, so later game writes
 * are overridden. The prefixes record the last values the game asked for, and switching
 * ForceUnlock off writes those values back. Tick reapplies the unlocked state on each call while
 * the flag is on.
 */
using HarmonyLib;
using UnityEngine;

namespace ColecaoDoViajante.Config
{
    internal static class CursorUnlocker
    {
        private static bool _forceUnlock;
        private static bool _patched;
        /// <summary>
        /// True only during ApplyNow's own writes, so the prefixes neither record those writes as
        /// the game's request nor alter them.
        /// </summary>
        private static bool _settingCursor;
        /// <summary>
        /// Stays at None and visible until the game sets the cursor after patching, so turning off
        /// before any game write restores a free cursor.
        /// </summary>
        private static CursorLockMode _lastLock = CursorLockMode.None;
        private static bool _lastVisible = true;

        public static bool ForceUnlock
        {
            get => _forceUnlock;
            set
            {
                if (_forceUnlock == value) return;
                _forceUnlock = value;
                EnsurePatched();
                ApplyNow();
            }
        }

        public static void Tick()
        {
            if (!_forceUnlock) return;
            EnsurePatched();
            ApplyNow();
        }

        /// <summary>
        /// Patches at most once successfully. If an exception escapes, _patched stays false, a
        /// warning is logged, and the next toggle or Tick tries again.
        /// </summary>
        private static void EnsurePatched()
        {
            if (_patched) return;

            try
            {
                var harmony = new Harmony("com.colecaodoviajante.core.cursor");
                var cursorType = typeof(Cursor);
                var lockSetter = AccessTools.PropertySetter(cursorType, "lockState");
                var visibleSetter = AccessTools.PropertySetter(cursorType, "visible");
                // A setter that cannot be found is skipped, and the class still counts as patched.
                if (lockSetter != null) harmony.Patch(lockSetter, prefix: new HarmonyMethod(typeof(CursorUnlocker), nameof(Prefix_set_lockState)));
                if (visibleSetter != null) harmony.Patch(visibleSetter, prefix: new HarmonyMethod(typeof(CursorUnlocker), nameof(Prefix_set_visible)));
                _patched = true;
            }
            catch (System.Exception ex) { Plugin.LogWarning("Falha ao patchar Cursor: " + ex.Message); }
        }

        private static void ApplyNow()
        {
            try
            {
                _settingCursor = true;
                if (_forceUnlock)
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
                else
                {
                    Cursor.lockState = _lastLock;
                    Cursor.visible = _lastVisible;
                }
            }
            catch { }
            finally { _settingCursor = false; }
        }

        /// <summary>
        /// The value is taken by ref, so changing it here alters what the original setter receives.
        /// </summary>
        private static void Prefix_set_lockState(ref CursorLockMode value)
        {
            if (_settingCursor) return;
            _lastLock = value;
            if (_forceUnlock) value = CursorLockMode.None;
        }

        private static void Prefix_set_visible(ref bool value)
        {
            if (_settingCursor) return;
            _lastVisible = value;
            if (_forceUnlock) value = true;
        }
    }
}
