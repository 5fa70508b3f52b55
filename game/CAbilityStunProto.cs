/*
 * Data for a stun ability: Create builds a CAbilityStun, and Preload loads the StunFXPrefab
 * resource before the inherited preload of every listed effect.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class CAbilityStunProto : CAbilityProto
{
    public CAbilityStunProto()
        : base()
    {
    }

    public string StunFXPrefab
    {
        get;
        set;
    }

    public override CAbility Create(CAbilityElement ownerElement) { return new CAbilityStun(this, ownerElement); }

    public override void Preload()
    {
        CResourceCache.Load(StunFXPrefab);
        base.Preload();
    }
}
