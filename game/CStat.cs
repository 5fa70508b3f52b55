using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// XML definition of one stat. BaseValue is the stat's starting base; Operator says how the stat is
/// applied to another of its kind (combining combats, adjusting stats, level-up bonuses). Each
/// stat kind has its own proto subclass, listed here so XmlSerializer can read it.
/// </summary>
[Serializable]
[XmlInclude(typeof(CStatHealthProto))]
[XmlInclude(typeof(CStatShieldsProto))]
[XmlInclude(typeof(CStatArmorProto))]
[XmlInclude(typeof(CStatArmorPiercingProto))]
[XmlInclude(typeof(CStatDamageReductionProto))]
[XmlInclude(typeof(CStatPowerProto))]
[XmlInclude(typeof(CStatRangeProto))]
[XmlInclude(typeof(CStatSpeedProto))]
[XmlInclude(typeof(CStatEnergyProto))]
[XmlInclude(typeof(CStatCooldownRateProto))]
[XmlInclude(typeof(CStatNumShotsProto))]
public class CStatProto
{
    public float BaseValue { get; set; }
    public eStatApplyOperator Operator { get; set; }

    public virtual CStat Create(CStatElement owner)
    {
        return new CStat(this, owner);
    }
}

/// <summary>
/// A stat's live value. The value that is read is the stored value times a multiplier, which the
/// handlers added through CStatElement.AddCalculateDelegate work out on every read, starting from
/// 1; removing a handler therefore restores the value at once. A stat converts to its Value
/// wherever a float is expected.
/// </summary>
public class CStat
{
    public delegate void OnStatCalculateMultiplierDelegate(Type statProtoType, ref float multiplier);

    public OnStatCalculateMultiplierDelegate StatCalculateMultiplierHandler = delegate(Type statProtoType, ref float multiplier) { };

    /// <summary>
    /// The owner may be null, as for stats built only to be combined into a combat.
    /// </summary>
    public CStat(CStatProto proto, CStatElement owner)
    {
        Proto = proto;
        mOwner = owner;
        mBaseValue = proto.BaseValue;
        Reset();
    }

    public CStatProto Proto { get; protected set; }

    public float BaseValue
    {
        get { return mBaseValue; }
    }

    public float Value
    {
        get
        {
            float multiplier = 1f;
            StatCalculateMultiplierHandler(Proto.GetType(), ref multiplier);
            return mValue * multiplier;
        }
    }

    /// <summary>
    /// Most stats start at their base value; stats that fill up during play start lower.
    /// </summary>
    public virtual void Reset()
    {
        mValue = mBaseValue;
    }

    public virtual void OnUpdate()
    {
    }

    public void SetBaseValue(float baseValue)
    {
        mBaseValue = baseValue;
    }

    /// <summary>
    /// Sets the stored value, and the base value too when setBaseValue is true.
    /// </summary>
    public virtual void SetValue(float value, bool setBaseValue)
    {
        if (setBaseValue)
        {
            mBaseValue = value;
        }

        mValue = value;
    }

    public void AdjustValue(float delta, bool adjustBaseValue)
    {
        if (adjustBaseValue)
        {
            mBaseValue += delta;
        }

        SetValue(mValue + delta, false);
    }

    /// <summary>
    /// The value as a fraction of the base, 0 when the base is 0.
    /// </summary>
    public float GetFraction()
    {
        return mBaseValue == 0f ? 0f : Value / mBaseValue;
    }

    /// <summary>
    /// Applies another stat of the same kind to this one by the other's operator; for example a
    /// Multiply stat of 1.5 raises a power of 10 to 15.
    /// </summary>
    public void ApplyOtherStat(CStat otherStat)
    {
        switch (otherStat.Proto.Operator)
        {
            case eStatApplyOperator.Set:
                SetValue(otherStat.Value, false);
                break;
            case eStatApplyOperator.Add:
                SetValue(mValue + otherStat.Value, false);
                break;
            case eStatApplyOperator.Multiply:
                SetValue(mValue * otherStat.Value, false);
                break;
        }
    }

    public static implicit operator float(CStat stat)
    {
        return stat.Value;
    }

    protected CStatElement mOwner;
    protected float mBaseValue;
    protected float mValue;
}
