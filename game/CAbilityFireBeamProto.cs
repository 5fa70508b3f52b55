/// <summary>
/// Serializable data for the beam ability: cast, beam and end prefab names plus the seconds between
/// damage ticks; Create builds a CAbilityFireBeam and Preload caches all three prefabs before the
/// base preloading.
/// </summary>
[System.Serializable]
public class CAbilityFireBeamProto : CAbilityProto {
    public string CastPrefabName { get; set; }
    public string BeamPrefabName { get; set; }
    public string EndPrefabName { get; set; }
    public float DamageInterval { get; set; }

    public override CAbility Create(CAbilityElement ownerElement) {
        return new CAbilityFireBeam(this, ownerElement); 
    }

    public override void Preload() {
        CResourceCache.Load(CastPrefabName);
        CResourceCache.Load(BeamPrefabName);
        CResourceCache.Load(EndPrefabName);

        base.Preload();
    }
}
