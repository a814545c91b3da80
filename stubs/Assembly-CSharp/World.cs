// Stand-in for the game's areas, travel, quest events, store and shared globals (the game is not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace OTWStoreAPI
{
    public enum DLCs { None, SoleilR }
}

namespace NodeCanvas.Tasks.Actions
{
    public partial class RepairEquipmentNodeAction
    {
        public Character Target;
        [MethodImpl(NoInlining)]
        public void OnExecute()
        {
            if (Target && Target.Inventory) Target.Inventory.RepairEverything(false);
        }
    }
}

public partial class Area
{
    public int ID;
    public string SceneName;
    public float ResetTime = 168f;
}

public partial class TravelData { public AreaManager.AreaEnum From, To; }

public partial class AreaManager : MonoBehaviour
{
    // The hundreds give the region: 1xx Cierzo, 2xx Monsoon, 3xx Levant, 4xx Harmattan, 5xx Berg, 6xx New Sirocco.
    public enum AreaEnum { Tutorial_Camp = 0, CierzoNewbieCamp = 100, Monsoon = 200, Levant = 300, Harmattan = 400, Berg = 500, NewSirocco = 601 }
    static readonly AreaEnum[] s_cities = { AreaEnum.CierzoNewbieCamp, AreaEnum.Monsoon, AreaEnum.Levant, AreaEnum.Harmattan, AreaEnum.Berg, AreaEnum.NewSirocco };
    public static AreaManager Instance;
    public static string[] WindAltarQuestEventUIDs = { "WindAltar_1", "WindAltar_2", "WindAltar_3", "WindAltar_4" };
    public Area[] Areas = Array.ConvertAll((AreaEnum[])Enum.GetValues(typeof(AreaEnum)), e => new Area { ID = (int)e, SceneName = e.ToString() });
    public AreaEnum[] PermenantAreas = new AreaEnum[0];
    public Area CurrentArea;

    void Awake() => Instance = this;
    public Area GetAreaFromSceneName(string _sceneName) => Array.Find(Areas, a => a.SceneName == _sceneName);

    // _diff is the negative number of hours since the last visit.
    [MethodImpl(NoInlining)]
    public bool IsAreaExpired(string _areaName, float _diff)
    {
        Area area = GetAreaFromSceneName(_areaName);
        return area != null && (PermenantAreas == null || Array.IndexOf(PermenantAreas, (AreaEnum)area.ID) < 0) && -_diff >= area.ResetTime;
    }

    public TravelData GetMerchantTravelData(AreaEnum _from, AreaEnum _to) =>
        _from != _to && Array.IndexOf(s_cities, _from) >= 0 && Array.IndexOf(s_cities, _to) >= 0 ? new TravelData { From = _from, To = _to } : null;
}

public partial class MerchantFastTravel : MonoBehaviour
{
    List<TravelData> tmpCurrentTravelData = new List<TravelData>();
    List<int> m_travelToRegion = new List<int>();
    AreaManager.AreaEnum m_currentAreaAssociatedCity;

    bool InRegion(Area _area, int _region) => _area != null && _area.ID / 100 == _region;
    bool InCierzoArea(Area _area) => InRegion(_area, 1);
    bool InMonsoonArea(Area _area) => InRegion(_area, 2);
    bool InLevantArea(Area _area) => InRegion(_area, 3);
    bool InHarmattanArea(Area _area) => InRegion(_area, 4);
    bool InBergArea(Area _area) => InRegion(_area, 5);
    bool InNewSiroccoArea(Area _area) => InRegion(_area, 6);
    // The game works this out from the story; a test sets it.
    public bool LevantBlocked;
    bool CheckIfLevantBlocked() => LevantBlocked;
    // The other players get the destination regions.
    public static void SyncTravelDestinations() => Global.RPCManager.photonView.RPC("SyncMerchantTravelDestinations", PhotonTargets.Others,
        FindObjectOfType<MerchantFastTravel>().tmpCurrentTravelData.ConvertAll(d => (int)d.To).ToArray());

    // The game offers the four original cities, minus the one the caravan is in.
    [MethodImpl(NoInlining)]
    public void RefreshTravelDestinations(bool _forceRefresh)
    {
        tmpCurrentTravelData.Clear();
        if (PhotonNetwork.isNonMasterClientInRoom && !_forceRefresh) return;
        m_travelToRegion.Clear();
        Area area = AreaManager.Instance.CurrentArea;
        m_currentAreaAssociatedCity = InCierzoArea(area) ? AreaManager.AreaEnum.CierzoNewbieCamp : InBergArea(area) ? AreaManager.AreaEnum.Berg
            : InLevantArea(area) ? AreaManager.AreaEnum.Levant : InMonsoonArea(area) ? AreaManager.AreaEnum.Monsoon : AreaManager.AreaEnum.Tutorial_Camp;
        foreach (int region in new[] { 100, 500, 300, 200 })
            if (region != (int)m_currentAreaAssociatedCity && (region != 300 || !CheckIfLevantBlocked())) m_travelToRegion.Add(region);
        foreach (int region in m_travelToRegion)
        {
            TravelData data = AreaManager.Instance.GetMerchantTravelData(m_currentAreaAssociatedCity, (AreaManager.AreaEnum)region);
            if (data != null) tmpCurrentTravelData.Add(data);
        }
        SyncTravelDestinations();
    }
}

public partial class Global
{
    public static RPCManager RPCManager;
    public static int WeaponHittingMask = ~0;
    public static Vector3[,] CardinalPointDirs = { { Vector3.forward }, { Vector3.right }, { -Vector3.forward }, { -Vector3.right } };
}

public partial class RPCManager : Photon.MonoBehaviour
{
    void Awake() => Global.RPCManager = this;
    public void RequestMerchantFastTravelDestinations() { }
    [MethodImpl(NoInlining)]
    public void SendItemSplitSyncToMaster(string _itemInfos) => photonView.RPC("SendItemSyncRPC", PhotonTargets.MasterClient, _itemInfos, false);
}

public partial class QuestEventData
{
    public string EventUID;
    public int StackCount;
    public float LastUpdateTime;
    public void ResetTime() => LastUpdateTime = Time.time;
    public void SetStack(int _stack) => StackCount = _stack;
    public string ToNetworkData() => EventUID + "|" + StackCount;
}

public partial class QuestEventManager : Photon.MonoBehaviour
{
    public static QuestEventManager Instance;
    public static Dictionary<string, QuestEventData> m_questEvents = new Dictionary<string, QuestEventData>();
    void Awake() => Instance = this;
    public bool HasQuestEvent(string _eventUID) => m_questEvents.ContainsKey(_eventUID);
    public int GetEventCurrentStack(string _eventUID) => m_questEvents.TryGetValue(_eventUID, out var data) ? data.StackCount : 0;
    /// <summary>
    /// Empty in this stub, so adding or setting a quest event notifies no listeners; the game's
    /// version passes the event on to its registered listeners.
    /// </summary>
    public void NotifyOnQEAddedListeners(QuestEventData _eventData) { }

    public bool AddEvent(string _eventUID, int _stackAmount = 1, bool _sendEvent = true)
    {
        if (!m_questEvents.TryGetValue(_eventUID, out var data)) m_questEvents[_eventUID] = data = new QuestEventData { EventUID = _eventUID };
        data.SetStack(data.StackCount + _stackAmount);
        data.ResetTime();
        NotifyOnQEAddedListeners(data);
        if (_sendEvent) photonView.RPC("SendSyncQuestEventAdd", PhotonTargets.Others, _eventUID, data.ToNetworkData());
        return true;
    }

    // A client in someone else's room only asks the master to set the stack.
    [MethodImpl(NoInlining)]
    public bool SetQuestEventStack(string _eventUID, int _stackAmount, bool _sendEvent = true)
    {
        if (!m_questEvents.TryGetValue(_eventUID, out var data)) return AddEvent(_eventUID, _stackAmount, _sendEvent);
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("SendSetQuestEventStack", PhotonTargets.MasterClient, _eventUID, _stackAmount);
            return false;
        }
        data.ResetTime();
        data.SetStack(_stackAmount);
        NotifyOnQEAddedListeners(data);
        if (_sendEvent) photonView.RPC("SendSyncQuestEventAdd", PhotonTargets.Others, _eventUID, data.ToNetworkData());
        return true;
    }
}

public partial class StoreManager
{
    public static StoreManager Instance = new StoreManager();
    public bool AllowOnlineFeatures = true;
    public List<OTWStoreAPI.DLCs> InstalledDLCs = new List<OTWStoreAPI.DLCs>();
    public bool IsDlcInstalled(OTWStoreAPI.DLCs _dlc) => InstalledDLCs.Contains(_dlc);
}

public partial class ConnectPhotonMaster
{
    public static ConnectPhotonMaster Instance = new ConnectPhotonMaster();
    public bool RequestingRooms;
}

public partial class LocalizationManager
{
    public static LocalizationManager Instance = new LocalizationManager();
    /// <summary>
    /// Returns the key unchanged in this stub; the game's manager looks the key up and returns the
    /// text for the current language.
    /// </summary>
    public string GetLoc(string _key) => _key;
}

public partial class Sleepable : MonoBehaviour
{
    public bool IsInnsBed;
    public int Capacity = 1;
    public List<Character> m_occupants = new List<Character>();

    // 0 free, 1 too far from the rest leader, 2 full.
    [MethodImpl(NoInlining)]
    public int CheckProximity(Character _character)
    {
        var leader = CharacterManager.Instance.RestLeader;
        if (leader && Vector3.Distance(leader.transform.position, _character.transform.position) > 20f) return 1;
        return m_occupants.Count < Capacity ? 0 : 2;
    }
}

public static partial class UnityEngineExtensions
{
    // Signed angle from _dir1 to _dir2 around _axis, in degrees.
    public static float AngleWithDir(Vector3 _dir1, Vector3 _dir2, Vector3 _axis) =>
        (float)Math.Atan2(Vector3.Dot(_axis, Vector3.Cross(_dir1, _dir2)), Vector3.Dot(_dir1, _dir2)) * (float)(180.0 / Math.PI);

    public static void ResetRectTrans(this Transform _transform)
    {
        _transform.localPosition = Vector3.zero;
        _transform.localRotation = Quaternion.identity;
        _transform.localScale = Vector3.one;
    }

    public static Character GetCharacterOwner(this Collider _collider) => _collider.GetComponentInParent<Character>();
}
