/*
 * Data for a throw ability holding an angle, a strength and whether airborne targets may be
 * thrown; Create builds a CAbilityThrow bound to this proto.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class CAbilityThrowProto : CAbilityProto
{
    public CAbilityThrowProto()
        : base()
    {
    }

    public float ThrowAngle
    {
        get;
        set;
    }

    public float ThrowStrength
    {
        get;
        set;
    }

    public bool ThrowAirborneTargets
    {
        get;
        set;
    }

    public override CAbility Create(CAbilityElement ownerElement) { return new CAbilityThrow(this, ownerElement); }
}
