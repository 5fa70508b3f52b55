using System;

/// <summary>
/// Base of the player's VR powers, which the full energy meter unlocks: a power fires at most
/// MaxShots shots while it executes, and HUDPrefab is the HUD shown while it runs.
/// </summary>
public class CAbilityVRPower : CAbility
{
    public CAbilityVRPower(CAbilityVRPowerProto proto, CAbilityElement ownerElement)
        : base(proto, ownerElement)
    {
    }

    /// <summary>
    /// Shots are counted by the targets fired at, which the power keeps in mTargets.
    /// </summary>
    public int GetRemainingShots()
    {
        return (mProto as CAbilityVRPowerProto).MaxShots - mTargets.Count;
    }
}

[Serializable]
public class CAbilityVRPowerProto : CAbilityProto
{
    public int MaxShots { get; set; }
    public string HUDPrefab { get; set; }

    public override CAbility Create(CAbilityElement ownerElement)
    {
        return new CAbilityVRPower(this, ownerElement);
    }

    public override void Preload()
    {
        CResourceCache.Load(HUDPrefab);

        base.Preload();
    }
}
