// Stand-in for the game's items, enchantments, merchants and item managers (the game is not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static System.Runtime.CompilerServices.MethodImplOptions;

public partial class Item : MonoBehaviour
{
    public int ItemID, Value, RemainingAmount = 1;
    public string Name, Description;
    public float Durability = 100f, MaxDurability = 100f;
    public Character OwnerCharacter;
    public Transform VisualPrefab;
    public bool IsInWorld => transform.parent == null;
    public Transform GetItemVisual() => VisualPrefab;
    public void ForceStartInit() { }
    public void ForceUpdateParentChange() { }

    public void ChangeParent(Transform _newParent, Vector3 _position)
    {
        transform.SetParent(_newParent);
        transform.position = _position;
        OwnerCharacter = _newParent ? _newParent.GetComponentInParent<Character>() : null;
    }

    public void RemoveQuantity(int _quantity)
    {
        if ((RemainingAmount -= _quantity) <= 0) Destroy(gameObject);
    }

    [MethodImpl(NoInlining)]
    public void OnUse(Character _targetChar)
    {
        foreach (var effect in GetComponentsInChildren<Effect>()) effect.ActivateLocally(_targetChar, null);
    }

    [MethodImpl(NoInlining)] public virtual void QuickSlotUse() => OnUse(OwnerCharacter);
}

public partial class Skill : Item
{
    [MethodImpl(NoInlining)] public override void QuickSlotUse() => base.QuickSlotUse();
}

public partial class Weapon : Item
{
    public float Impact = 10f;
    [MethodImpl(NoInlining)] public float GetKnockback(int _attackID, bool _special) => Impact;
    [MethodImpl(NoInlining)] public bool ElligibleFaction(Hitbox _box) => _box && ElligibleFaction(_box.OwnerChar);
    [MethodImpl(NoInlining)]
    public bool ElligibleFaction(Character _character) =>
        _character && OwnerCharacter && OwnerCharacter.TargetingSystem.IsTargetable(_character);
}

public partial class EnchantmentRecipeItem : Item { public EnchantmentRecipe[] Recipes; }
public partial class EnchantmentRecipe { public int RecipeID; }

public partial class DamageType
{
    public enum Types { Physical, Ethereal, Decay, Electric, Frost, Fire, Raw }
    public float Damage;
    public Types Type;
}

public partial class DamageList : List<DamageType> { }
public partial class AdditionalDamage { public float ConversionRatio; public DamageType.Types SourceDamageType, BonusDamageType; }

public partial class Enchantment
{
    public enum Stat { Protection, Barrier, ImpactResistance, MovementSpeed, StaminaCost, ManaCost, CooldownReduction }
    public enum ModificationType { Bonus, Modifier }
    public partial class StatModification { public Stat Name; public ModificationType Type; public float Value; }
    public int PresetID;
    public string Name;
    public DamageList DamageBonus, DamageModifier, ElementalResistances;
    public AdditionalDamage[] AdditionalDamages;
    public List<StatModification> StatModifications;
    public float GlobalStatusResistance, HealthAbsorbRatio, ManaAbsorbRatio, StaminaAbsorbRatio;
    public bool Indestructible;
}

// Prefab registry, keyed by ItemID and Enchantment.PresetID.
public partial class ResourcesPrefabManager
{
    public static ResourcesPrefabManager Instance = new ResourcesPrefabManager();
    readonly Dictionary<int, Item> m_items = new Dictionary<int, Item>();
    readonly Dictionary<int, Enchantment> m_enchantments = new Dictionary<int, Enchantment>();
    public void RegisterItemPrefab(Item _item) => m_items[_item.ItemID] = _item;
    public void RegisterEnchantment(Enchantment _enchantment) => m_enchantments[_enchantment.PresetID] = _enchantment;
    public Item GetItemPrefab(int _itemID) => m_items.TryGetValue(_itemID, out var item) ? item : null;
    public Enchantment GetEnchantmentPrefab(int _enchantmentID) => m_enchantments.TryGetValue(_enchantmentID, out var e) ? e : null;
}

public partial class ItemManager : MonoBehaviour
{
    public static ItemManager Instance;
    void Awake() => Instance = this;

    public Item GenerateItemNetwork(int _itemID)
    {
        var prefab = ResourcesPrefabManager.Instance.GetItemPrefab(_itemID);
        if (!prefab) return null;
        var item = Instantiate(prefab);
        item.gameObject.SetActive(true);
        return item;
    }
}

public partial class Merchant : MonoBehaviour { public string ShopName; }
public partial class Dropable : MonoBehaviour { public int[] ItemIDs = new int[0]; }

public partial class MerchantPouch : MonoBehaviour
{
    public Merchant Merchant;
    public List<Item> m_items = new List<Item>();

    // The old stock is destroyed and the drop table's items are generated anew.
    [MethodImpl(NoInlining)]
    public void RefreshInventory(Dropable _dropable)
    {
        foreach (var old in m_items) if (old) Destroy(old.gameObject);
        m_items.Clear();
        if (!_dropable) return;
        foreach (int id in _dropable.ItemIDs)
        {
            var item = ItemManager.Instance.GenerateItemNetwork(id);
            if (item) AddItem(item, false);
        }
    }

    public List<Item> GetItemsFromID(int _itemID) => m_items.FindAll(i => i && i.ItemID == _itemID);

    public void AddItem(Item _item, bool _sync)
    {
        m_items.Add(_item);
        _item.ChangeParent(transform, transform.position);
    }
}

public partial class EnchantmentTable : MonoBehaviour
{
    public float PillarMinRange = 2f, PillarDetectionRange = 6f;
    void Start() => StartInit();
    [MethodImpl(NoInlining)] public void StartInit() { }
}
