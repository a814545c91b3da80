using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ColecaoDoViajante.Modules.SharedPing
{
    /// <summary>
    /// A middle click marks a hostile character or a place for the whole group. Marks travel as a
    /// Photon event; each player has one mark at a time, and it lasts a fixed few seconds.
    /// </summary>
    internal static class SharedPingModule
    {
        internal const byte EventCode = 151;
        private const float Lifetime = 6f;
        private static readonly List<Mark> _marks = new List<Mark>();
        private static bool _enabled;

        private sealed class Mark
        {
            public int Player;
            public string Owner, Label;
            public Character Target;
            public Vector3 Point;
            public float Until;
        }

        internal static void Init(Harmony harmony, bool enabled)
        {
            _enabled = enabled;
            _marks.Clear();
            // Removed first, so loading the plugin again does not add the handler twice.
            PhotonNetwork.OnEventCall -= OnEvent;
            if (!enabled) return;
            PhotonNetwork.OnEventCall += OnEvent;
            Plugin.Log.LogInfo("Modulo Marcador compartilhado ativo.");
        }

        internal static void Tick()
        {
            if (!_enabled) return;
            _marks.RemoveAll(m => Time.time > m.Until);
            var cam = Camera.main;
            // A click meant for the F5 panel is not a game action.
            if (Plugin.ConfigPanelVisible || !Input.GetMouseButtonDown(2) || cam == null ||
                !Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit, 500f, -1)) return;
            var target = hit.collider.GetComponentInParent<Character>();
            var local = LocalCharacter();
            string uid = target != null && local != null && local.TargetingSystem.IsTargetable(target) ? target.UID.ToString() : "";
            Place(PhotonNetwork.player.ID, PhotonNetwork.player.NickName, uid, hit.point);
            // Outside a room there is nobody to tell.
            if (PhotonNetwork.inRoom)
                PhotonNetwork.RaiseEvent(EventCode, new object[] { uid, hit.point }, true, new RaiseEventOptions { Receivers = ReceiverGroup.Others });
        }

        private static void OnEvent(byte eventCode, object content, int senderId)
        {
            if (eventCode != EventCode || !(content is object[] data)) return;
            var sender = Array.Find(PhotonNetwork.playerList, p => p.ID == senderId);
            Place(senderId, sender == null ? "?" : sender.NickName, (string)data[0], (Vector3)data[1]);
        }

        /// <summary>
        /// An empty uid, or one no character has here, marks the point.
        /// </summary>
        private static void Place(int player, string owner, string uid, Vector3 point)
        {
            var target = CharacterManager.Instance.GetCharacter(uid);
            _marks.RemoveAll(m => m.Player == player);
            _marks.Add(new Mark { Player = player, Owner = owner, Target = target, Label = target != null ? target.Name : "Local", Point = point, Until = Time.time + Lifetime });
        }

        private static Character LocalCharacter() =>
            CharacterManager.Instance == null ? null : CharacterManager.Instance.GetFirstLocalCharacter();

        internal static void DrawOverlay()
        {
            var cam = Camera.main;
            var local = LocalCharacter();
            if (!_enabled || cam == null || local == null) return;
            foreach (var m in _marks)
            {
                // An enemy mark follows the enemy; once it is gone the mark stays where it was.
                if (m.Target != null) m.Point = m.Target.CenterPosition;
                var p = cam.WorldToScreenPoint(m.Point);
                if (p.z <= 0f) continue;
                GUI.Label(new Rect(p.x - 100f, Screen.height - p.y - 20f, 200f, 40f),
                    m.Owner + ": " + m.Label + " (" + Vector3.Distance(local.transform.position, m.Point).ToString("0") + " m)");
            }
        }
    }
}
