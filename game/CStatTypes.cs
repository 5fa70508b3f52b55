using System;
using UnityEngine;

// The stat kinds. Each proto creates its own stat class, so stats can be looked up by either type.

/// <summary>
/// Hit points; never below 0. Reaching 0 kills the owning entity (Immortal entities, such as the
/// player, stay alive at 0).
/// </summary>
public class CStatHealth : CStat
{
    public CStatHealth(CStatProto proto, CStatElement owner) : base(proto, owner) { }

    public override void SetValue(float value, bool setBaseValue)
    {
        base.SetValue(Mathf.Max(0f, value), setBaseValue);

        CEntity ownerEntity = mOwner != null ? mOwner.OwnerEntity : null;
        if (mValue <= 0f && ownerEntity != null && !ownerEntity.Dead)
        {
            ownerEntity.Die();
        }
    }
}

[Serializable]
public class CStatHealthProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatHealth(this, owner); }
}

/// <summary>
/// Shield charges, each of which absorbs one whole hit. They start empty: a spawn or ability
/// charges them to the base value.
/// </summary>
public class CStatShields : CStat
{
    public CStatShields(CStatProto proto, CStatElement owner) : base(proto, owner) { }

    public override void Reset()
    {
        mValue = 0f;
    }

    public override void SetValue(float value, bool setBaseValue)
    {
        base.SetValue(Mathf.Max(0f, value), setBaseValue);
    }
}

[Serializable]
public class CStatShieldsProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatShields(this, owner); }
}

/// <summary>
/// Fraction of incoming power that armor stops, before armor piercing.
/// </summary>
public class CStatArmor : CStat
{
    public CStatArmor(CStatProto proto, CStatElement owner) : base(proto, owner) { }
}

[Serializable]
public class CStatArmorProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatArmor(this, owner); }
}

/// <summary>
/// Fraction of the target's armor that an attack ignores.
/// </summary>
public class CStatArmorPiercing : CStat
{
    public CStatArmorPiercing(CStatProto proto, CStatElement owner) : base(proto, owner) { }
}

[Serializable]
public class CStatArmorPiercingProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatArmorPiercing(this, owner); }
}

/// <summary>
/// Fraction of incoming power removed before shields and armor.
/// </summary>
public class CStatDamageReduction : CStat
{
    public CStatDamageReduction(CStatProto proto, CStatElement owner) : base(proto, owner) { }
}

[Serializable]
public class CStatDamageReductionProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatDamageReduction(this, owner); }
}

/// <summary>
/// Damage an attack deals.
/// </summary>
public class CStatPower : CStat
{
    public CStatPower(CStatProto proto, CStatElement owner) : base(proto, owner) { }
}

[Serializable]
public class CStatPowerProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatPower(this, owner); }
}

/// <summary>
/// Distance within which a tower picks its targets.
/// </summary>
public class CStatRange : CStat
{
    public CStatRange(CStatProto proto, CStatElement owner) : base(proto, owner) { }
}

[Serializable]
public class CStatRangeProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatRange(this, owner); }
}

/// <summary>
/// Movement speed in units per second.
/// </summary>
public class CStatSpeed : CStat
{
    public CStatSpeed(CStatProto proto, CStatElement owner) : base(proto, owner) { }
}

[Serializable]
public class CStatSpeedProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatSpeed(this, owner); }
}

/// <summary>
/// The player's energy for the VR power: starts empty and stays between 0 and the base value.
/// </summary>
public class CStatEnergy : CStat
{
    public CStatEnergy(CStatProto proto, CStatElement owner) : base(proto, owner) { }

    public override void Reset()
    {
        mValue = 0f;
    }

    public override void SetValue(float value, bool setBaseValue)
    {
        base.SetValue(value, setBaseValue);
        mValue = Mathf.Clamp(mValue, 0f, mBaseValue);
    }
}

[Serializable]
public class CStatEnergyProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatEnergy(this, owner); }
}

/// <summary>
/// How fast ability cooldowns run down; 1 is normal speed.
/// </summary>
public class CStatCooldownRate : CStat
{
    public CStatCooldownRate(CStatProto proto, CStatElement owner) : base(proto, owner) { }
}

[Serializable]
public class CStatCooldownRateProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatCooldownRate(this, owner); }
}

/// <summary>
/// Shots fired at once, one per launch point.
/// </summary>
public class CStatNumShots : CStat
{
    public CStatNumShots(CStatProto proto, CStatElement owner) : base(proto, owner) { }
}

[Serializable]
public class CStatNumShotsProto : CStatProto
{
    public override CStat Create(CStatElement owner) { return new CStatNumShots(this, owner); }
}
