// Stand-in for the game's characters, their stats, targeting, AI and manager (the game is not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static System.Runtime.CompilerServices.MethodImplOptions;

public partial struct UID
{
    string m_value;
    public static implicit operator UID(string _value) => new UID { m_value = _value };
    public static UID Generate() => Guid.NewGuid().ToString("N");
    public override string ToString() => m_value;
}

public partial class PlayerSystem
{
    public enum PlayerTypes { NPC = 0, None = 0, NonPlayer = 0, Local, Remote }
}

public partial class Character : MonoBehaviour
{
    public enum Factions { NONE, Player, Bandits, Mercs, Tuanosaurs, Deer, Hyena, Manticore, Golden, CorruptionSpirit, Merchants }
    public enum SummonTypes { None = 0, NONE = 0, Ghost, Resurrect }
    public string Name, m_summonerUID, m_prefabPath;
    public PlayerSystem.PlayerTypes PlayerType;
    public Factions Faction;
    public SummonTypes SummonType;
    public UID m_uid;
    public CharacterManager.CharacterInstantiationTypes m_instantiationType;
    public float Lifetime, CenterHeight = 1f;
    float m_remainingLifespan;
    public bool IsDead;
    public CharacterUI CharacterUI;
    public Character CurrentSummon;

    public UID UID => m_uid;
    public string SummonerUID => m_summonerUID;
    public string PathToPrefab => m_prefabPath;
    public bool Alive => !IsDead;
    public bool IsLocalPlayer => PlayerType == PlayerSystem.PlayerTypes.Local;
    public Vector3 CenterPosition => transform.position + Vector3.up * CenterHeight;
    public CharacterStats Stats => GetComponent<CharacterStats>();
    public CharacterInventory Inventory => GetComponent<CharacterInventory>();
    public TargetingSystem TargetingSystem => GetComponent<TargetingSystem>();
    public LockingPoint LockingPoint => GetComponent<LockingPoint>();

    // A character always carries stats, inventory, targeting and a locking point.
    void Awake()
    {
        if (!Stats) gameObject.AddComponent<CharacterStats>();
        if (!Inventory) gameObject.AddComponent<CharacterInventory>();
        (LockingPoint ? LockingPoint : gameObject.AddComponent<LockingPoint>()).OwnerCharacter = this;
        (TargetingSystem ? TargetingSystem : gameObject.AddComponent<TargetingSystem>()).m_character = this;
        if (string.IsNullOrEmpty(m_uid.ToString())) m_uid = UID.Generate();
        m_remainingLifespan = Lifetime;
    }

    // A summon with a lifetime dies when it runs out.
    void Update()
    {
        if (Lifetime > 0f && !IsDead && (m_remainingLifespan -= Time.deltaTime) <= 0f) Die(default, false);
    }

    public void ChangeFaction(Factions _newFaction, bool _sync = true)
    {
        Faction = _newFaction;
        if (TargetingSystem) TargetingSystem.InitTargetableFaction();
    }

    [MethodImpl(NoInlining)]
    public void Die(Vector3 _hitVec, bool _loadedDead = false)
    {
        if (IsDead) return;
        IsDead = true;
        Stats.CurrentHealth = 0f;
    }

    public void Resurrect()
    {
        IsDead = false;
        Stats.CurrentHealth = Stats.MaxHealth;
        m_remainingLifespan = Lifetime;
    }

    [MethodImpl(NoInlining)] public void SetCurrentSummon(Character _char) => CurrentSummon = _char;
    [MethodImpl(NoInlining)] public void VitalityHit(Character _dealerChar, float _damage, Vector3 _hitVector) => ReceiveDamage(_damage, _hitVector, true);

    internal void ReceiveDamage(float _damage, Vector3 _hitVec, bool _syncIfClient)
    {
        if (!IsDead) Stats.SetHealth(Stats.CurrentHealth - _damage);
    }

    // _data: instantiation type, prefab path, uid, summoner uid. The game keeps one summon per summoner.
    public void SetIntantiationData(object[] _data)
    {
        m_instantiationType = (CharacterManager.CharacterInstantiationTypes)_data[0];
        m_prefabPath = _data[1] as string;
        m_uid = _data[2] as string;
        m_summonerUID = _data.Length > 3 ? _data[3] as string : null;
        CharacterManager.Instance.AddCharacter(this);
        var summoner = CharacterManager.Instance.GetCharacter(m_summonerUID);
        if (!summoner) return;
        if (summoner.CurrentSummon && summoner.CurrentSummon != this) summoner.CurrentSummon.Die(default, false);
        ChangeFaction(summoner.Faction, false);
        summoner.SetCurrentSummon(this);
    }
}

public partial class CharacterStats : MonoBehaviour
{
    public float BaseMaxHealth = 100f, CurrentHealth = 100f;
    public float MaxHealth => BaseMaxHealth;

    public void SetHealth(float _health)
    {
        CurrentHealth = Mathf.Clamp(_health, 0f, MaxHealth);
        var character = GetComponent<Character>();
        if (CurrentHealth <= 0f && character) character.Die(default, false);
    }
}

public partial class CharacterInventory : MonoBehaviour
{
    public void RepairEverything(bool _notify)
    {
        foreach (var item in GetComponentsInChildren<Item>(true)) item.Durability = item.MaxDurability;
    }
}

public partial class DictionaryExt<K, V>
{
    public List<K> Keys = new List<K>();
    public List<V> Values = new List<V>();
    public int Count => Keys.Count;
    public bool TryGetValue(K _key, out V _value)
    {
        int i = Keys.IndexOf(_key);
        _value = i < 0 ? default : Values[i];
        return i >= 0;
    }
    public void Add(K _key, V _value) { Remove(_key); Keys.Add(_key); Values.Add(_value); }
    public bool Remove(K _key)
    {
        int i = Keys.IndexOf(_key);
        if (i < 0) return false;
        Keys.RemoveAt(i);
        Values.RemoveAt(i);
        return true;
    }
}

public partial class CharacterManager : MonoBehaviour
{
    public enum CharacterInstantiationTypes { Scene, Instantiated, PhotonSpawned }
    static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
    public static CharacterManager Instance;
    public DictionaryExt<string, Character> Characters = new DictionaryExt<string, Character>();
    public DictionaryExt<string, string> PlayerCharacters = new DictionaryExt<string, string>();
    public Character RestLeader;

    void Awake() => Instance = this;
    public static void RegisterPrefab(string path, GameObject prefab) => s_prefabs[path] = prefab;

    public void AddCharacter(Character _char)
    {
        int i = Characters.Values.IndexOf(_char);
        if (i >= 0) Characters.Remove(Characters.Keys[i]);
        string uid = _char.UID.ToString();
        Characters.Add(uid, _char);
        if (_char.PlayerType != PlayerSystem.PlayerTypes.NPC) PlayerCharacters.Add(uid, uid);
    }

    public Character GetFirstLocalCharacter() => Characters.Values.Find(c => c != null && c.IsLocalPlayer);
    public Character GetCharacter(string _uid) => _uid != null && Characters.TryGetValue(_uid, out var c) ? c : null;

    public Character InstantiateNetworkCharacter(string _prefabPath, Vector3 _position, Quaternion _rotation, int _group, string _summonerUID, object[] _data, int _viewID)
    {
        if (_prefabPath == null || !s_prefabs.TryGetValue(_prefabPath, out var prefab)) return null;
        var go = Instantiate(prefab);
        go.SetActive(true);
        go.transform.position = _position;
        go.transform.rotation = _rotation;
        var character = go.GetComponent<Character>();
        character.SetIntantiationData(new object[] { CharacterInstantiationTypes.Instantiated, _prefabPath, UID.Generate().ToString(), _summonerUID });
        return character;
    }
}

public partial class LockingPoint : MonoBehaviour { public Character OwnerCharacter; }

public partial class TargetingSystem : MonoBehaviour
{
    internal Character m_character;
    LockingPoint m_lockingPoint;
    public Character.Factions[] TargetableFactions = new Character.Factions[0];
    public float LongRange = 30f;
    public Character LockedCharacter => m_lockingPoint ? m_lockingPoint.OwnerCharacter : null;

    void Start() => InitTargetableFaction();
    void Update() => ProcessUpdate();
    public void SetLockingPoint(LockingPoint _point) => m_lockingPoint = _point;

    [MethodImpl(NoInlining)]
    public bool IsTargetable(Character _char) => _char && _char != m_character && _char.Alive && IsTargetable(_char.Faction);
    [MethodImpl(NoInlining)]
    public bool IsTargetable(Character.Factions _faction) => Array.IndexOf(TargetableFactions, _faction) >= 0;

    // Every faction but the character's own.
    [MethodImpl(NoInlining)]
    public void InitTargetableFaction() => TargetableFactions =
        Array.FindAll((Character.Factions[])Enum.GetValues(typeof(Character.Factions)), f => !m_character || f != m_character.Faction);

    [MethodImpl(NoInlining)]
    public void ProcessUpdate()
    {
        if (LockedCharacter && !IsTargetable(LockedCharacter)) m_lockingPoint = null;
    }
}

public partial class AIState { }
public partial class AISWander : AIState { public Transform FollowTransform; }

public partial class CharacterAI : MonoBehaviour
{
    public AIState CurrentAiState;
    public Character Character => GetComponent<Character>();
}

public partial class AICEnemyDetection : MonoBehaviour
{
    // While nothing is locked, locks the first targetable character in range.
    [MethodImpl(NoInlining)]
    void Update()
    {
        var ai = GetComponent<CharacterAI>();
        var me = ai ? ai.Character : null;
        if (!me || !CharacterManager.Instance || me.TargetingSystem.LockedCharacter) return;
        foreach (var c in CharacterManager.Instance.Characters.Values)
            if (me.TargetingSystem.IsTargetable(c) && Vector3.Distance(me.transform.position, c.transform.position) <= me.TargetingSystem.LongRange)
            {
                me.TargetingSystem.SetLockingPoint(c.LockingPoint);
                return;
            }
    }
}

public partial class StartingEquipment : MonoBehaviour
{
    public bool m_initWanted;
    public void InitWanted() => m_initWanted = true;
}

public partial class Hitbox : MonoBehaviour
{
    public Character OwnerChar;
    public bool BlockBox;
    void Awake() => OwnerChar = GetComponentInParent<Character>();
}

public partial class MeleeHitDetector : MonoBehaviour
{
    public Character m_ownerCharacter;
    [MethodImpl(NoInlining)]
    public bool ElligibleFaction(Character _character) =>
        _character && m_ownerCharacter && m_ownerCharacter.TargetingSystem.IsTargetable(_character);
}
