// Stand-in for the game's effects, blasts, projectiles, traps, summons and soul spots (the game is not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static System.Runtime.CompilerServices.MethodImplOptions;

public partial class Effect : MonoBehaviour
{
    public Character SourceCharacter, OwnerCharacter;
    public virtual void ActivateLocally(Character _affectedCharacter, object[] _infos) { }
    [MethodImpl(NoInlining)]
    public bool TryTriggerConditions(Character _affectedCharacter, bool _ignorePriority) => _affectedCharacter && _affectedCharacter.Alive;
}

public partial class EffectSynchronizer : MonoBehaviour
{
    public enum EffectCategories { Normal, Conditional }
    public Character SourceCharacter, OwnerCharacter;

    // Runs the child effects whose conditions pass on the affected character.
    [MethodImpl(NoInlining)]
    public void SynchronizeEffects(EffectCategories _categories, Character _affectedCharacter, Vector3 _pos, Vector3 _dir)
    {
        foreach (var effect in GetComponentsInChildren<Effect>())
            if (effect.TryTriggerConditions(_affectedCharacter, false)) effect.ActivateLocally(_affectedCharacter, new object[] { _pos, _dir });
    }
}

public partial class SubEffect : EffectSynchronizer
{
    Character.Factions[] m_targetableFactions = new Character.Factions[0];

    [MethodImpl(NoInlining)]
    public bool IsTargetable(Character _character) => _character && Array.IndexOf(m_targetableFactions, _character.Faction) >= 0;

    [MethodImpl(NoInlining)]
    public void Setup(Effect _parentEffect, int _index, Character.Factions[] _targetFactions, Transform _parent)
    {
        m_targetableFactions = _targetFactions;
        if (_parentEffect) { SourceCharacter = _parentEffect.SourceCharacter; OwnerCharacter = _parentEffect.OwnerCharacter; }
    }
}

public partial class Blast : SubEffect
{
    public float Radius = 2f;

    // One hitbox per targetable character inside the radius.
    [MethodImpl(NoInlining)]
    public virtual void Hit()
    {
        var targets = new List<Hitbox>();
        foreach (var col in Physics.OverlapSphere(transform.position, Radius, Global.WeaponHittingMask))
        {
            var box = col.GetComponent<Hitbox>();
            if (box && !box.BlockBox && IsTargetable(box.OwnerChar) && !targets.Exists(b => b.OwnerChar == box.OwnerChar)) targets.Add(box);
        }
        AffectHit(targets);
    }

    [MethodImpl(NoInlining)]
    public void AffectHit(List<Hitbox> _hitTargets)
    {
        foreach (var box in _hitTargets)
            if (box) SynchronizeEffects(EffectCategories.Normal, box.OwnerChar, box.transform.position, box.transform.position - transform.position);
    }
}

public partial class ConeBlast : Blast
{
    [MethodImpl(NoInlining)] public override void Hit() => base.Hit();
}

public partial class Projectile : SubEffect
{
    [MethodImpl(NoInlining)]
    public void Explode(Collider _collider, Vector3 _hitPoint, Vector3 _hitDir, bool _blocked)
    {
        var target = _collider ? _collider.GetCharacterOwner() : null;
        if (IsTargetable(target)) OnProjectileHit(target, _hitPoint, _hitDir, _blocked);
    }

    [MethodImpl(NoInlining)]
    public void OnProjectileHit(Character _affectedCharacter, Vector3 _hitPoint, Vector3 _hitDir, bool _blocked) =>
        SynchronizeEffects(EffectCategories.Conditional, _affectedCharacter, _hitPoint, _hitDir);
}

public partial class Shooter : Effect
{
    public TargetingSystem m_targetingSystem;
    [MethodImpl(NoInlining)] public void Setup(TargetingSystem _targetSystem, Transform _parent) => m_targetingSystem = _targetSystem;
}

public partial class ShootProjectile : Shooter
{
    Character.Factions[] m_targetableFactions;
    public bool DontFindTargetSelf;
    [MethodImpl(NoInlining)] public void Setup(Character.Factions[] _targetFactions, Transform _parent) => m_targetableFactions = _targetFactions;
}

public partial class PunctualDamage : Effect
{
    public float Damage;
    [MethodImpl(NoInlining)]
    public override void ActivateLocally(Character _targetCharacter, object[] _infos)
    {
        if (_targetCharacter) _targetCharacter.ReceiveDamage(Damage, default, true);
    }
}

// Hits every character around the target that the caster's targeting accepts.
public partial class PunctualDamageAoE : PunctualDamage
{
    public float Radius = 3f;
    [MethodImpl(NoInlining)]
    public override void ActivateLocally(Character _targetCharacter, object[] _infos)
    {
        foreach (var c in CharacterManager.Instance.Characters.Values)
            if (c && Vector3.Distance(c.transform.position, _targetCharacter.transform.position) <= Radius
                && (!SourceCharacter || SourceCharacter.TargetingSystem.IsTargetable(c)))
                base.ActivateLocally(c, _infos);
    }
}

public partial class DeployableTrap : MonoBehaviour
{
    public Character SourceCharacter;
    // A trap goes off on what its owner targets.
    public Character.Factions[] TargetFactions
    {
        [MethodImpl(NoInlining)] get => SourceCharacter ? SourceCharacter.TargetingSystem.TargetableFactions : new Character.Factions[0];
    }

    [MethodImpl(NoInlining)]
    public void OnReceiveArmTrap(string _sourceUID, int _effectIndex, bool _armed)
    {
        SourceCharacter = CharacterManager.Instance.GetCharacter(_sourceUID);
        var trigger = GetComponentInChildren<TrapTrigger>(true);
        if (trigger) trigger.SetTargetableFactions(TargetFactions);
        ReprocessEffects();
    }

    public void ReprocessEffects()
    {
        foreach (var effect in GetComponentsInChildren<Effect>(true)) effect.SourceCharacter = SourceCharacter;
    }
}

public partial class TrapTrigger : MonoBehaviour
{
    Character.Factions[] m_targetableFactions = new Character.Factions[0];
    public void SetTargetableFactions(Character.Factions[] _factions) => m_targetableFactions = _factions;

    [MethodImpl(NoInlining)]
    public void OnTriggerEnter(Collider _other)
    {
        var target = _other ? _other.GetComponent<Character>() : null;
        var trap = GetComponentInParent<DeployableTrap>();
        if (!target || !trap || Array.IndexOf(m_targetableFactions, target.Faction) < 0) return;
        foreach (var effect in trap.GetComponentsInChildren<Effect>()) effect.ActivateLocally(target, null);
    }
}

// Spawns the prefab at _infos[0] when it is a position, otherwise on the character, as its summon.
public partial class Summon : Effect
{
    public enum SummonPositionTypes { InFront, OnCharacter }
    public SummonPositionTypes PositionType;
    public string SummonPrefabPath;

    [MethodImpl(NoInlining)]
    public override void ActivateLocally(Character _affectedCharacter, object[] _infos)
    {
        var pos = _infos != null && _infos.Length > 0 && _infos[0] is Vector3 p ? p : _affectedCharacter.transform.position;
        CharacterManager.Instance.InstantiateNetworkCharacter(SummonPrefabPath, pos, _affectedCharacter.transform.rotation, 4, _affectedCharacter.UID.ToString(), null, -1);
    }
}

public partial class SoulSpot : MonoBehaviour
{
    public bool Used;
    public void Init() => Used = false;
    public void Use() => Used = true;
}

public partial class ProximitySoulSpotCondition : MonoBehaviour { public SoulSpot CloseSoulSpot; }
