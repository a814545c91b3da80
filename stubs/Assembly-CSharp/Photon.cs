// Stand-in for Photon PUN and ExitGames.Client.Photon, run in one process (the networking library is not available here).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public partial class Hashtable : Dictionary<object, object>
    {
        public new object this[object key] { get => TryGetValue(key, out var v) ? v : null; set => base[key] = value; }
    }

    public partial class PeerBase
    {
        public int DisconnectTimeout { [MethodImpl(MethodImplOptions.NoInlining)] get => 10000; }
    }
}

namespace Photon
{
    public partial class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Adds a PhotonView when the object has none. In PUN this property returns what
        /// PhotonView.Get finds, which is null in that case.
        /// </summary>
        public PhotonView photonView { get { var v = GetComponent<PhotonView>(); return v != null ? v : gameObject.AddComponent<PhotonView>(); } }
    }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }
public enum ReceiverGroup { Others, All, MasterClient }
public partial class RaiseEventOptions { public ReceiverGroup Receivers; }
public partial class RoomOptions { public byte MaxPlayers; }
public partial class TypedLobby { }
public partial class Room { public string Name; public int MaxPlayers; public Hashtable CustomProperties = new Hashtable(); }
public partial class SentRpc { public string Method; public PhotonTargets Target; public object[] Args; public GameObject ViewOwner; }
public partial class SentEvent { public byte Code; public object Content; public RaiseEventOptions Options; }

public partial class PhotonPlayer
{
    public int ID;
    public string NickName;
    public Hashtable CustomProperties = new Hashtable();
    public bool IsLocal => this == PhotonNetwork.player;

    /// <summary>
    /// expectedValues and webForward are ignored here. In PUN, expectedValues make the server apply
    /// the change only if those values still match.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        foreach (var p in propertiesToSet)
            if (p.Value == null) CustomProperties.Remove(p.Key); else CustomProperties[p.Key] = p.Value;
        PhotonNetwork.OnPlayerPropertiesChanged?.Invoke(this, propertiesToSet);
    }
}

public partial class PhotonView : UnityEngine.MonoBehaviour
{
    // Every RPC is recorded; those meant for this client too also run here, on the view's object.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.SentRpcs.Add(new SentRpc { Method = methodName, Target = target, Args = parameters, ViewOwner = gameObject });
        // Calls any public or private method with that name, whereas PUN only calls methods marked
        // PunRPC.
        if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered || target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient)
            foreach (var c in GetComponents<UnityEngine.MonoBehaviour>())
                c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, parameters);
    }
}

public static partial class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static bool offlineMode = true, isMasterClient = true, isNonMasterClientInRoom, inRoom;
    public static PhotonPlayer player = new PhotonPlayer { ID = 1, NickName = "Jogador" };
    public static PhotonPlayer[] playerList = { player };
    public static PhotonPlayer[] otherPlayers => Array.FindAll(playerList, p => p != player);
    public static Room room;
    public static readonly List<SentRpc> SentRpcs = new List<SentRpc>();
    public static readonly List<SentEvent> SentEvents = new List<SentEvent>();
    public static EventCallback OnEventCall;
    public static Action<PhotonPlayer, Hashtable> OnPlayerPropertiesChanged;

    /// <summary>
    /// The room counts as joined at once here, whereas PUN only sends the request and joins when
    /// the server replies.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
    {
        room = new Room { Name = roomName, MaxPlayers = options == null ? 0 : options.MaxPlayers };
        inRoom = isMasterClient = true;
        isNonMasterClientInRoom = false;
        return true;
    }

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        SentEvents.Add(new SentEvent { Code = eventCode, Content = eventContent, Options = options });
        if (options != null && (options.Receivers == ReceiverGroup.All || options.Receivers == ReceiverGroup.MasterClient && isMasterClient))
            DeliverEvent(eventCode, eventContent, player.ID);
        return true;
    }

    // Host side: an event or a property change arriving from another player.
    public static void DeliverEvent(byte code, object content, int senderId) => OnEventCall?.Invoke(code, content, senderId);
    public static void DeliverPlayerProperties(PhotonPlayer player, Hashtable props) => player.SetCustomProperties(props);
}
