/*
 * Holds the mass transit power's settings: the reticle prefab path, the initial delay, and the
 * launch rectangle (a centre offset from the camera, with width on x and depth on z). It also
 * holds the spin and interval ranges and the projectile entity names. Create builds the runtime
 * power, and Preload loads the reticle prefab.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class CAbilityVRPowerMassTransitProto : CAbilityVRPowerProto {
    public CAbilityVRPowerMassTransitProto() : base() {
    }

    public string DropLocationReticlePrefab { get; set; }
    public float InitialLaunchDelay { get; set; }
    public Vector3 LaunchAreaCenter { get; set; }
    public float LaunchAreaWidth { get; set; }
    public float LaunchAreaDepth { get; set; }
    public float LaunchSpeed { get; set; }
    public float LaunchAngularVelocityMin { get; set; }
    public float LaunchAngularVelocityMax { get; set; }
    public float LaunchIntervalMin { get; set; }
    public float LaunchIntervalMax { get; set; }
    /// <summary>
    /// Each list entry serializes as an XML element named "Projectile".
    /// </summary>
    [XmlArrayItem("Projectile")]
    public List<string> LaunchedProjectiles { get; set; }

    public override CAbility Create(CAbilityElement ownerElement) {
        return new CAbilityVRPowerMassTransit(this, ownerElement);
    }

    public override void Preload() {
        CResourceCache.Load(DropLocationReticlePrefab);

        base.Preload();
    }
}
