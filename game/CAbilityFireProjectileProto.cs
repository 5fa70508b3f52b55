[System.Serializable]
public class CAbilityFireProjectileProto : CAbilityProto {
    public string ProjectileName { get; set; }
    public string LaunchPrefabName { get; set; }
    // Whether the projectile object should use the rotation of the launch origin (just the Entity's rotation if
    // not using launch point) to initialize its rotation
    public bool UseLaunchRotation { get; set; }
    /// <summary>
    /// When set, the projectile is aimed at the ground rather than at a target.
    /// </summary>
    public bool TargetGround { get; set; }

    public override CAbility Create(CAbilityElement ownerElement) {
        return new CAbilityFireProjectile(this, ownerElement);
    }

    public override void Preload() {
        // A missing projectile proto is skipped silently. Only the launch prefab and the base
        // assets are loaded in that case.
        CEntityProto proto = CGame.GameDB.GetProto<CEntityProto>(ProjectileName);
        if (proto != null) {
            proto.Preload();
        }
        
        CResourceCache.Load(LaunchPrefabName);

        base.Preload();
    }
}
