/*
 * Replaces the pause menu's Update, extends Show and intercepts OnToggleNetwork, and adds a cloned
 * "PVP" toggle button above the chat button. Show creates or reuses that button, the replaced
 * Update refreshes its label every frame, and a click flips the local personal PvP setting through
 * RaidModeConfig. The Split button is enabled only offline or on the master client.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RaidMode
{
    [HarmonyPatch(typeof(PauseMenu), "Update", new System.Type[0])]
    public class PauseMenu_Update
    {
        /// <summary>
        /// Stands in for the whole Update method; returning false skips the original.
        /// </summary>
        public static bool Prefix(PauseMenu __instance)
        {
            // A pending hide takes effect only after MinActiveTime has passed since the last
            // toggle.
            if (__instance.m_hideWanted && __instance.IsDisplayed && Time.time - __instance.m_lastToggleTime >= __instance.MinActiveTime)
                __instance.OnHide();
            if (__instance.m_displayTarget != 0)
                __instance.UpdateShowHide();
            if (__instance.LocalCharacter)
            {
                // For example, an online non-master client that is alive with an interactable
                // Split button has interactable differing from offlineMode (false), so the button
                // is set to false. A dead non-master player also ends up with it disabled.
                if ((__instance.LocalCharacter.Alive && __instance.m_btnSplit.interactable != PhotonNetwork.offlineMode) || PhotonNetwork.isMasterClient)
                {
                    __instance.m_btnSplit.interactable = (PhotonNetwork.offlineMode || PhotonNetwork.isMasterClient);
                }
                else if (!__instance.LocalCharacter.Alive && __instance.m_btnSplit.interactable)
                {
                    __instance.m_btnSplit.interactable = false;
                }
                // Shift+Alt+U or the gamepad unstuck check sets the suicide flag once and reveals
                // the Die button.
                if (!__instance.m_suicide && ((Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.U)) || ControlsInput.GamepadUnstuckCheat(__instance.PlayerID)))
				{
                    __instance.m_suicide = true;
                    if (__instance.m_btnDie && !__instance.m_btnDie.gameObject.activeSelf)
                    {
                        __instance.m_btnDie.gameObject.SetActive(true);
                    }
                }
            }
            // Drains every queued action this frame; null entries are skipped.
            while (__instance.m_actionQueue.Count > 0)
            {
                __instance.m_actionQueue.Dequeue()?.Invoke();
            }
            PersonalPvpPauseButton.Refresh(__instance);
            return false;
        }
    }

    [HarmonyPatch(typeof(PauseMenu), "Show", new System.Type[0])]
    public class PauseMenu_Show
    {
        public static void Postfix(PauseMenu __instance)
        {
            // The network toggle is usable only when online features are allowed and no room
            // request is in progress.
            __instance.m_btnSplit.interactable = (PhotonNetwork.offlineMode || PhotonNetwork.isMasterClient);
            __instance.m_btnToggleNetwork.interactable = (StoreManager.Instance.AllowOnlineFeatures && !ConnectPhotonMaster.Instance.RequestingRooms);
            PersonalPvpPauseButton.Ensure(__instance);
        }
    }

    internal static class PersonalPvpPauseButton
    {
        private const string ButtonName = "ColecaoDoViajante_PvP";
        /// <summary>
        /// Lookup by name keeps this idempotent: repeated Show calls reuse the clone instead of
        /// adding another.
        /// </summary>
        internal static void Ensure(PauseMenu pauseMenu)
        {
            if (pauseMenu == null || pauseMenu.m_btnChat == null) return;
            var root = pauseMenu.m_btnChat.transform.parent;
            var existing = root.Find(ButtonName);
            Button button;
            if (existing == null)
            {
                var clone = Object.Instantiate(pauseMenu.m_btnChat.gameObject, root);
                clone.name = ButtonName;
                button = clone.GetComponent<Button>();
            }
            else button = existing.GetComponent<Button>();
            var source = pauseMenu.m_btnChat.GetComponent<RectTransform>();
            var rect = button.GetComponent<RectTransform>();
            if (source != null && rect != null)
            {
                rect.anchorMin = source.anchorMin;
                rect.anchorMax = source.anchorMax;
                rect.pivot = source.pivot;
                rect.sizeDelta = source.sizeDelta;
                // The button sits one chat-button height plus a gap above it; a height of 40 gives
                // a gap of max(5, 7.2) = 7.2, so 47.2 units up.
                var gap = Mathf.Max(5f, source.rect.height * 0.18f);
                rect.anchoredPosition = source.anchoredPosition
                    + Vector2.up * (source.rect.height + gap);
            }
            var chatIndex = pauseMenu.m_btnChat.transform.GetSiblingIndex();
            // If the button already sits before the chat button, moving it shifts chat's index
            // down by one; the adjustment keeps the button directly before chat in sibling order.
            if (button.transform.GetSiblingIndex() < chatIndex) chatIndex -= 1;
            button.transform.SetSiblingIndex(chatIndex);
            // A fresh event drops the chat listeners copied by the clone and any Toggle registered
            // by an earlier Ensure, so one click toggles PvP once.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(Toggle);
            button.interactable = true;
            UpdateLabel(button);
        }

        /// <summary>
        /// Only relabels an existing button and never creates one.
        /// </summary>
        internal static void Refresh(PauseMenu pauseMenu)
        {
            if (pauseMenu == null || pauseMenu.m_btnChat == null) return;
            var existing = pauseMenu.m_btnChat.transform.parent.Find(ButtonName);
            if (existing != null) UpdateLabel(existing.GetComponent<Button>());
        }

        private static void Toggle()
        {
            RaidModeConfig.TogglePersonalPvp();
            // After toggling, every button carrying this name is relabeled, not just the one
            // clicked.
            foreach (var button in Object.FindObjectsOfType<Button>())
                if (button.name == ButtonName) UpdateLabel(button);
        }

        private static void UpdateLabel(Button button)
        {
            if (button == null) return;
            // Inactive Text children are included when looking for the label.
            var label = button.GetComponentInChildren<Text>(true);
            if (label != null)
                label.text = RaidModeConfig.LocalPersonalPvpEnabled ? "PVP: ON" : "PVP: OFF";
        }
    }

    [HarmonyPatch(typeof(PauseMenu), "OnToggleNetwork", new System.Type[0])]
    public class PauseMenu_OnToggleNetwork
    {
        /// <summary>
        /// Offline, the room-naming window opens with OnConfirmRoomCreation and the original is
        /// skipped; online, the original handler runs.
        /// </summary>
        public static bool Prefix(PauseMenu __instance)
        {
            if (PhotonNetwork.offlineMode)
            {
                __instance.m_gameNamingWindow.Show(
                    LocalizationManager.Instance.GetLoc("MessageBox_Online_RoomNameCreate"),
                    new UnityAction<string>(__instance.OnConfirmRoomCreation));
                return false;
            }
            return true;
        }
    }
}
