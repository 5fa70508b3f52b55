using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anything that can take part in a combat: its stats feed the combat as a source, and it is told
/// of the damage as a target.
/// </summary>
public interface ICombatParticipant
{
    CStatElement GetStatElement();
    void OnDamaged(CCombat combat, float healthDamage, float shieldDamage);
}

public interface ICurrencyOwner
{
    bool CanAfford(CCostCurrencyProto cost);
}

/// <summary>
/// Written to and read from the saved profile; Load gets the version the profile was saved with.
/// </summary>
public interface ISaveable
{
    void Save(ES2Writer writer);
    void Load(ES2Reader reader, int version);
}

/// <summary>
/// Something towers, abilities and powers can aim at.
/// </summary>
public interface ISimTargetable
{
    bool CanBeTargeted();
    Vector3 GetPosition();
    Vector3 GetImpactPoint();
    GameObject GetGameObject();
    float GetReticleScaleMultiplier();
}

/// <summary>
/// Something that looks for targets through target finders: an entity or one of its abilities.
/// </summary>
public interface ISimTargeter
{
    Vector3 GetPosition();
    float GetRange();
    int GetTeamID();
    ISimTargetable GetOwner();
    bool IsTower();
    void AddCurrentTargets(ref List<ISimTargetable> targets);
}
