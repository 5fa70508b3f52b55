/*
 * Holds the bombard power's settings: the land and air explosion ability names, the reload time
 * and the reload sound. Create builds the runtime power, and Preload preloads the
 * ExplodeAbilityName ability when GameDB finds it, then defers to base.
 */
using System;
using UnityEngine;

[Serializable]
public class CAbilityVRPowerBombardProto : CAbilityVRPowerProto {
    public CAbilityVRPowerBombardProto() {
    }

    public string ExplodeAbilityName { get; set; }
    public string ExplodeAirAbilityName { get; set; }
    public float ReloadDuration { get; set; }
    public string ReloadSound { get; set; }
    
    public override CAbility Create(CAbilityElement ownerElement) {
        return new CAbilityVRPowerBombard(this, ownerElement);
    }

    public override void Preload() {
        CAbilityProto proto = CGame.GameDB.GetProto<CAbilityProto>(ExplodeAbilityName);
        if (proto != null) {
            proto.Preload();
        }

        base.Preload();
    }
}
