/*
 * Serializable ability data whose Create builds a CAbilityAdjustStat bound to this proto; in XML
 * each StatsToAdjust entry is read from a Stat element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class CAbilityAdjustStatProto : CAbilityProto {
    [XmlArrayItem("Stat")]
    public List<CStatProto> StatsToAdjust { get; set; }
    public string AdjustFXPrefab { get; set; }
    public bool SafeMultiplyAdjust { get; set; }

    public override CAbility Create(CAbilityElement ownerElement) {
        return new CAbilityAdjustStat(this, ownerElement); 
    }

    /// <summary>
    /// Caches the FX prefab before the base preloading runs.
    /// </summary>
    public override void Preload() {
        CResourceCache.Load(AdjustFXPrefab);

        base.Preload();
    }
}
