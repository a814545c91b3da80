/*
 * Extends ghost summons and adds summonable creature souls. Skill and item patches reveal souls
 * near the local player, and the conjure skill brings back a revealed soul instead of its usual
 * summon. The instantiation prefix takes over registration for ghosts and souls, binds them to
 * their summoner and evicts the oldest once a per-summoner count is reached. SetCurrentSummon
 * attaches components that keep faction, lifetime, health regeneration and tint in line with
 * module settings. Other patches let unsummoned AIs lock onto registered ghosts and scale ghost
 * knockback by how many ghosts the summoner has. Shared state lives in MonsterSoulRegistry,
 * SummonedGhostRegistry and the module's settings.
 */
using System.Collections.Generic;
using ColecaoDoViajante;
using HarmonyLib;
using UnityEngine;

namespace ColecaoDoViajante.Modules.WindAltarGhosts;

/// <summary>
/// One patch class holds both hooks: the prefix can replace the conjure skill, while the postfix
/// reacts to the reveal skill after it runs.
/// </summary>
[HarmonyPatch(typeof(Skill), nameof(Skill.QuickSlotUse))]
internal static class MonsterSoulSkillPatch
{
    private const int RevealSoulSkillId = 8200010;
    private const int ConjureSkillId = 8100150;

    [HarmonyPrefix]
    private static bool Prefix(Skill __instance)
    {
        // Any skill other than the conjure one, or a disabled module, runs the original unchanged.
        if (!WindAltarGhostsModule.AllowMonsterSouls || __instance == null || __instance.ItemID != ConjureSkillId)
        {
            return true;
        }

        Character owner = __instance.OwnerCharacter;
        // Near a revealed soul the creature comes back in place of the skill's own summon.
        if (owner != null && owner.IsLocalPlayer && MonsterSoulRegistry.TryGetRevealedSoul(owner, out MonsterSoulMarker marker) &&
            MonsterSoulRegistry.SummonMonsterSoul(owner, marker))
        {
            // Returning false skips the original QuickSlotUse; this happens only when
            // SummonMonsterSoul reports success, so a failed soul summon falls back to the normal
            // skill.
            return false;
        }

        return true;
    }

    [HarmonyPostfix]
    private static void Postfix(Skill __instance)
    {
        if (!WindAltarGhostsModule.AllowMonsterSouls || __instance == null || __instance.ItemID != RevealSoulSkillId)
        {
            return;
        }

        Character character = __instance.OwnerCharacter;
        if (character != null && character.IsLocalPlayer)
        {
            // Uses the same 6-unit radius as the item path below.
            MonsterSoulRegistry.RevealNearbySouls(character, 6f);
        }
    }
}

/// <summary>
/// Reveals souls when the reveal ID is used as an item on a local player, which can happen outside
/// the skill quick-slot path.
/// </summary>
[HarmonyPatch(typeof(Item), nameof(Item.OnUse), new[] { typeof(Character) })]
internal static class MonsterSoulOnUsePatch
{
    private const int RevealSoulSkillId = 8200010;

    [HarmonyPostfix]
    private static void Postfix(Item __instance, Character _targetChar)
    {
        if (!WindAltarGhostsModule.AllowMonsterSouls ||
            __instance == null ||
            __instance.ItemID != RevealSoulSkillId ||
            _targetChar == null ||
            !_targetChar.IsLocalPlayer)
        {
            return;
        }

        // The count picks the message: exactly 1 shows the singular text, 3 shows the count
        // followed by the plural text, and 0 shows nothing.
        int revealed = MonsterSoulRegistry.RevealNearbySouls(_targetChar, 6f);
        if (revealed > 0 && _targetChar.CharacterUI != null)
        {
            _targetChar.CharacterUI.ShowInfoNotification(revealed == 1
                ? "Alma de monstro revelada"
                : revealed + " almas de monstros reveladas");
        }
    }
}

/// <summary>
/// Only summons placed on the character are considered; other position types run normally.
/// </summary>
[HarmonyPatch(typeof(Summon), nameof(Summon.ActivateLocally), new[] { typeof(Character), typeof(object[]) })]
internal static class MonsterSoulSummonPatch
{
    [HarmonyPrefix]
    private static bool Prefix(Summon __instance, Character _affectedCharacter, object[] _infos)
    {
        if (!WindAltarGhostsModule.AllowMonsterSouls ||
            __instance == null ||
            _affectedCharacter == null ||
            __instance.PositionType != Summon.SummonPositionTypes.OnCharacter)
        {
            return true;
        }

        // A non-host client skips local activation when the first info entry is a Vector3 within 2
        // units of a known soul; otherwise the original runs.
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            return _infos == null || _infos.Length == 0 || !(_infos[0] is Vector3 soulSpot) ||
                   !MonsterSoulRegistry.HasSoulNear(soulSpot, 2f);
        }

        // On the host the soul is found through the spot held by the summon's proximity condition
        // and consumed, but the original activation still runs.
        var proximity = __instance.GetComponent<ProximitySoulSpotCondition>();
        if (proximity == null || !MonsterSoulRegistry.TryGetSoul(proximity.CloseSoulSpot, out MonsterSoulMarker marker))
        {
            return true;
        }

        marker.Consume();
        return true;
    }
}

[HarmonyPatch(typeof(Character), nameof(Character.SetIntantiationData))]
internal static class SummonedGhostInstantiationPatch
{
    [HarmonyPrefix]
    private static bool Prefix(Character __instance, object[] _data)
    {
        // _data is read as [0] instantiation type, [1] prefab path, [2] uid and [3] summoner uid;
        // shorter arrays go to the original method.
        if (!WindAltarGhostsModule.AllowMultiple || __instance == null || _data == null || _data.Length < 4)
        {
            return true;
        }

        CharacterManager.CharacterInstantiationTypes instantiationType = (CharacterManager.CharacterInstantiationTypes)_data[0];
        // Other instantiation types keep the game's handling.
        if (instantiationType != CharacterManager.CharacterInstantiationTypes.Instantiated &&
            instantiationType != CharacterManager.CharacterInstantiationTypes.PhotonSpawned)
        {
            return true;
        }

        string summonerUid = _data[3] as string;
        Character summoner = string.IsNullOrEmpty(summonerUid) || CharacterManager.Instance == null
            ? null
            : CharacterManager.Instance.GetCharacter(summonerUid);

        if (summoner == null)
        {
            return true;
        }

        // The pending entry for this summoner and prefab is consumed before the ghost check, so a
        // match counts as a soul even when SummonType is not Ghost.
        bool isMonsterSoul = MonsterSoulRegistry.ConsumePending(summonerUid, _data[1] as string);
        if (!isMonsterSoul && __instance.SummonType != Character.SummonTypes.Ghost)
        {
            return true;
        }

        // These fields are set from _data and the character is registered here because returning
        // false at the end skips the original method.
        __instance.m_instantiationType = instantiationType;
        __instance.m_prefabPath = _data[1] as string;
        __instance.m_uid = _data[2] as string;
        CharacterManager.Instance.AddCharacter(__instance);

        // With a limit of 3 and 3 registered ghosts, the oldest is removed before this one is
        // added, leaving 3.
        if (SummonedGhostRegistry.GetCount(summoner) >= WindAltarGhostsModule.GetGhostCount())
        {
            SummonedGhostRegistry.RemoveOldest(summoner);
        }

        __instance.m_summonerUID = summoner.UID.ToString();
        __instance.ChangeFaction(summoner.Faction, false);

        if (isMonsterSoul)
        {
            MonsterSoulRegistry.Add(__instance);
        }

        SummonedGhostRegistry.Add(summoner, __instance);
        // SetCurrentSummon also triggers SummonedGhostConfiguredPatch, which attaches the owner
        // link and settings components.
        summoner.SetCurrentSummon(__instance);

        StartingEquipment equipment = __instance.GetComponent<StartingEquipment>();
        if (equipment != null)
        {
            equipment.InitWanted();
        }

        return false;
    }
}

/// <summary>
/// Runs after each detection update to steer AIs that are not summons toward registered ghosts.
/// </summary>
[HarmonyPatch(typeof(AICEnemyDetection), "Update")]
internal static class SummonedGhostEnemyTargetPatch
{
    [HarmonyPostfix]
    private static void Postfix(AICEnemyDetection __instance)
    {
        CharacterAI ai = __instance == null ? null : __instance.GetComponent<CharacterAI>();
        Character ghost = ai == null ? null : ai.Character;
        // Only characters whose PlayerType equals the enum's default value and that have a
        // targeting system are handled.
        if (ghost == null || ghost.PlayerType != default(PlayerSystem.PlayerTypes) || ghost.TargetingSystem == null ||
            CharacterManager.Instance == null || CharacterManager.Instance.Characters == null)
        {
            return;
        }

        // Ghosts, souls and anything with a summon type or summoner never retarget.
        if (SummonedGhostRegistry.Contains(ghost) || MonsterSoulRegistry.Contains(ghost) ||
            ghost.SummonType != default(Character.SummonTypes) ||
            !string.IsNullOrEmpty(ghost.SummonerUID))
        {
            return;
        }

        var lockedCharacter = ghost.TargetingSystem.LockedCharacter;
        // Only the first living, lockable registered ghost within LongRange is examined; the loop
        // returns after it whether or not a lock was set.
        foreach (Character candidate in CharacterManager.Instance.Characters.Values)
        {
            if (!SummonedGhostRegistry.Contains(candidate) || candidate.Stats == null ||
                candidate.Stats.CurrentHealth <= 0f || candidate.LockingPoint == null)
            {
                continue;
            }

            if (Vector3.Distance(ghost.transform.position, candidate.transform.position) > ghost.TargetingSystem.LongRange)
            {
                continue;
            }

            Character candidateSummoner = string.IsNullOrEmpty(candidate.SummonerUID)
                ? null
                : CharacterManager.Instance.GetCharacter(candidate.SummonerUID);
            // A lock is taken only when nothing is locked or the current lock is that ghost's own
            // summoner.
            if (lockedCharacter == null || lockedCharacter == candidateSummoner)
            {
                ghost.TargetingSystem.SetLockingPoint(candidate.LockingPoint);
            }

            return;
        }
    }
}

[HarmonyPatch(typeof(Character), nameof(Character.SetCurrentSummon))]
internal static class SummonedGhostConfiguredPatch
{
    [HarmonyPostfix]
    private static void Postfix(Character __instance, Character _char)
    {
        // && binds tighter than ||, so the postfix exits on a null argument or when _char is
        // neither a Ghost nor a registered soul.
        if (__instance == null || _char == null ||
            _char.SummonType != Character.SummonTypes.Ghost &&
            !MonsterSoulRegistry.Contains(_char))
        {
            return;
        }

        _char.m_summonerUID = __instance.UID.ToString();
        SummonedGhostRegistry.Add(__instance, _char);

        // An existing component is reused so repeated calls don't stack duplicates.
        var ownerLink = _char.GetComponent<SummonOwnerLink>();
        if (ownerLink == null)
        {
            ownerLink = _char.gameObject.AddComponent<SummonOwnerLink>();
        }

        ownerLink.Configure(__instance);

        if (MonsterSoulRegistry.Contains(_char))
        {
            MonsterSoulSettings monsterSoulSettings = _char.GetComponent<MonsterSoulSettings>();
            if (monsterSoulSettings == null)
            {
                monsterSoulSettings = _char.gameObject.AddComponent<MonsterSoulSettings>();
            }

            monsterSoulSettings.Configure(__instance);
        }
        else
        {
            WindAltarGhostSettings settings = _char.GetComponent<WindAltarGhostSettings>();
            if (settings == null)
            {
                settings = _char.gameObject.AddComponent<WindAltarGhostSettings>();
            }

            settings.Configure();
        }
    }
}

/// <summary>
/// Keeps a summon in its owner's faction, checking twice per second and recovering the owner from
/// SummonerUID when the reference is lost.
/// </summary>
internal sealed class SummonOwnerLink : MonoBehaviour
{
    private Character _summon;
    private Character _owner;
    private float _nextCheck;

    internal void Configure(Character owner)
    {
        _summon = GetComponent<Character>();
        _owner = owner;
    }

    private void Update()
    {
        if (_summon == null || Time.time < _nextCheck)
        {
            return;
        }

        _nextCheck = Time.time + 0.5f;
        if (_owner == null && !string.IsNullOrEmpty(_summon.SummonerUID) && CharacterManager.Instance != null)
        {
            _owner = CharacterManager.Instance.GetCharacter(_summon.SummonerUID);
        }

        if (_owner == null || _summon.Faction == _owner.Faction)
        {
            return;
        }

        _summon.ChangeFaction(_owner.Faction, false);
    }
}

/// <summary>
/// Gives a summoned soul the configured lifetime, keeps it following its summoner, regenerates
/// health on the host and tints its renderers.
/// </summary>
internal sealed class MonsterSoulSettings : MonoBehaviour
{
    private Character _creature;
    private Character _summoner;
    private float _nextHealthTick;
    private bool _appearanceApplied;

    internal void Configure(Character summoner)
    {
        _creature = GetComponent<Character>();
        _summoner = summoner;
        if (_creature == null)
        {
            return;
        }

        _creature.Lifetime = WindAltarGhostsModule.ConfiguredDuration;
        // Lifetime alone leaves the private remaining lifespan unchanged, so it is set directly as
        // well.
        Traverse.Create(_creature).Field("m_remainingLifespan").SetValue(WindAltarGhostsModule.ConfiguredDuration);
        ApplySpectralAppearance();

        var ai = GetComponent<CharacterAI>();
        var wander = ai == null ? null : ai.CurrentAiState as AISWander;
        if (wander != null && _summoner != null)
        {
            wander.FollowTransform = _summoner.transform;
        }
    }

    private void Update()
    {
        if (_creature == null || _summoner == null)
        {
            return;
        }

        // The follow target is reapplied every frame because the AI may enter a new wander state
        // after Configure.
        var ai = GetComponent<CharacterAI>();
        var wander = ai == null ? null : ai.CurrentAiState as AISWander;
        if (wander != null)
        {
            wander.FollowTransform = _summoner.transform;
        }
        // The tint is retried until a renderer with a material is found, starting 0.2 seconds into
        // the game.
        if (_appearanceApplied || Time.time < 0.2f)
        {
            return;
        }

        ApplySpectralAppearance();
    }

    /// <summary>
    /// Host only, once per second; with regen 5 at 98 of 100 health the result is capped at 100,
    /// and a dead creature is not healed.
    /// </summary>
    private void FixedUpdate()
    {
        if (_creature == null || _creature.Stats == null || WindAltarGhostsModule.HealthRegen <= 0.0f ||
            !PhotonNetwork.isMasterClient || Time.time < _nextHealthTick)
        {
            return;
        }

        _nextHealthTick = Time.time + 1.0f;
        if (_creature.Stats.CurrentHealth > 0.0f)
        {
            _creature.Stats.SetHealth(Mathf.Min(_creature.Stats.MaxHealth, _creature.Stats.CurrentHealth + WindAltarGhostsModule.HealthRegen));
        }
    }

    private void ApplySpectralAppearance()
    {
        Color color = WindAltarGhostsModule.ColorMultiplier;
        bool foundRenderer = false;
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            if (renderer == null || renderer.sharedMaterial == null)
            {
                continue;
            }

            foundRenderer = true;
            // Reading materials gives per-renderer instances, so other users of the shared
            // material keep their colour.
            foreach (Material material in renderer.materials)
            {
                if (material == null)
                {
                    continue;
                }

                if (material.HasProperty("_Color"))
                {
                    // Blends 55% of the way toward the configured colour instead of replacing it.
                    material.SetColor("_Color", Color.Lerp(material.color, color, 0.55f));
                }

                if (material.HasProperty("_EmissionColor"))
                {
                    material.SetColor("_EmissionColor", color * 0.25f);
                }
            }
        }

        // Stays false when no renderer had a material, so Update tries again.
        _appearanceApplied = foundRenderer;
    }
}

/// <summary>
/// Applies the configured lifetime, health, regeneration and tint to a wind altar ghost.
/// </summary>
internal sealed class WindAltarGhostSettings : MonoBehaviour
{
    private Character _ghost;
    private float _healthRegen;
    private float _nextHealthTick;
    private bool _configured;
    private bool _appearanceApplied;
    private float _nextAppearanceAttempt;
    /// <summary>
    /// Keeps each particle system's first start colour so repeated tints scale from the original
    /// instead of an already tinted value.
    /// </summary>
    private readonly Dictionary<ParticleSystem, Color> _originalParticleColors = new Dictionary<ParticleSystem, Color>();

    internal void Configure()
    {
        _ghost = GetComponent<Character>();
        if (_ghost == null)
        {
            return;
        }

        // The regen value is captured once, so later changes to the setting don't affect a ghost
        // already configured.
        _healthRegen = WindAltarGhostsModule.HealthRegen;
        _configured = true;
        ApplySettings();
    }

    private void ApplySettings()
    {
        if (!_configured || _ghost == null)
        {
            return;
        }

        _ghost.Lifetime = WindAltarGhostsModule.ConfiguredDuration;
        Traverse.Create(_ghost).Field("m_remainingLifespan").SetValue(WindAltarGhostsModule.ConfiguredDuration);

        var stats = _ghost.Stats;
        if (stats != null)
        {
            stats.BaseMaxHealth = WindAltarGhostsModule.ConfiguredHealth;
            // Setting the base maximum and then health starts the ghost at full configured health.
            stats.SetHealth(WindAltarGhostsModule.ConfiguredHealth);
        }

        _appearanceApplied = false;
        _nextAppearanceAttempt = Time.time;
        Plugin.Log.LogInfo("Fantasma de altar configurado: " +
                           WindAltarGhostsModule.ConfiguredDuration + "s, " +
                           WindAltarGhostsModule.ConfiguredHealth + " vida.");
    }

    private void Update()
    {
        // ApplyTint is retried every 0.1 seconds until the model is found.
        if (!_appearanceApplied && _ghost != null && Time.time >= _nextAppearanceAttempt)
        {
            _appearanceApplied = ApplyTint(WindAltarGhostsModule.ColorMultiplier);
            _nextAppearanceAttempt = Time.time + 0.1f;
        }

        if (_ghost == null || _healthRegen <= 0.0f || !PhotonNetwork.isMasterClient || Time.time < _nextHealthTick)
        {
            return;
        }

        _nextHealthTick = Time.time + 1.0f;
        CharacterStats stats = _ghost.Stats;
        if (stats != null && stats.CurrentHealth > 0.0f)
        {
            stats.SetHealth(Mathf.Min(stats.MaxHealth, stats.CurrentHealth + _healthRegen));
        }
    }

    private bool ApplyTint(Color selectedColor)
    {
        // The mesh is looked up by a fixed child path; if it is absent, the tint reports failure
        // and is retried.
        var model = transform.Find("NewGhostOneHandedAlly_v/mdl_cha_GhostTwoHanded");
        var main = model == null ? null : model.GetComponent<SkinnedMeshRenderer>();
        if (main == null || main.sharedMaterial == null)
        {
            return false;
        }

        // Pure white counts as keeping the original look: the mesh is left untouched and true is
        // returned without changing particles.
        if (!IsOriginalColor(selectedColor) && main.material.HasProperty("_Color"))
        {
            main.material.SetColor("_Color", selectedColor);
        }

        if (IsOriginalColor(selectedColor))
        {
            return true;
        }

        foreach (var particle in GetComponentsInChildren<ParticleSystem>(true))
        {
            var mainModule = particle.main;
            if (!_originalParticleColors.TryGetValue(particle, out Color original))
            {
                original = mainModule.startColor.color;
                _originalParticleColors.Add(particle, original);
            }
            mainModule.startColor = ColorWithOriginalBrightness(selectedColor, original);
        }

        Plugin.Log.LogInfo("Cor aplicada ao fantasma invocado.");
        return true;
    }

    private static bool IsOriginalColor(Color color)
    {
        return Mathf.Approximately(color.r, 1.0f) && Mathf.Approximately(color.g, 1.0f) &&
               Mathf.Approximately(color.b, 1.0f) && Mathf.Approximately(color.a, 1.0f);
    }

    /// <summary>
    /// Scales the selected colour to the original's RGB length, so a selected (1,0,0) over an
    /// original (0.5,0.5,0.5) gives about (0.866,0,0); a near-black selection returns black, and
    /// alpha is the product of both alphas.
    /// </summary>
    private static Color ColorWithOriginalBrightness(Color selected, Color original)
    {
        float selectedBrightness = Mathf.Sqrt(selected.r * selected.r + selected.g * selected.g + selected.b * selected.b);
        if (selectedBrightness <= 0.0001f)
        {
            return new Color(0.0f, 0.0f, 0.0f, original.a * selected.a);
        }

        float originalBrightness = Mathf.Sqrt(original.r * original.r + original.g * original.g + original.b * original.b);
        float factor = originalBrightness / selectedBrightness;
        return new Color(selected.r * factor, selected.g * factor, selected.b * factor, original.a * selected.a);
    }
}

/// <summary>
/// Multiplies the knockback of weapons held by ghosts or souls by a factor derived from how many
/// ghosts are registered alongside that one.
/// </summary>
[HarmonyPatch(typeof(Weapon), nameof(Weapon.GetKnockback), new[] { typeof(int), typeof(bool) })]
internal static class SummonedGhostImpactPatch
{
    [HarmonyPostfix]
    private static void Postfix(Weapon __instance, ref float __result)
    {
        Character summoned = __instance == null ? null : __instance.OwnerCharacter;
        if (summoned == null ||
            summoned.SummonType != Character.SummonTypes.Ghost &&
            !MonsterSoulRegistry.Contains(summoned))
        {
            return;
        }

        __result *= WindAltarGhostsModule.GetImpactMultiplier(SummonedGhostRegistry.GetCountForGhost(summoned));
    }
}
