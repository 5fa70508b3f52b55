using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// XML definition of an entity. Every entity file is read as this type, so each subclass is listed
/// here; the game creates the entity class that matches the proto class (CUnitProto makes a CUnit,
/// CPlayerProto a CPlayer, CProjectileProto a CProjectile, this class a plain CEntity). The
/// element protos stay null unless the XML gives them; an entity that is updated needs a stat and
/// an ability element.
/// </summary>
[Serializable]
[XmlInclude(typeof(CUnitProto))]
[XmlInclude(typeof(CPlayerProto))]
[XmlInclude(typeof(CProjectileProto))]
public class CEntityProto : CProtoData
{
    public CEntityProto()
    {
        EntityFlags = new List<eEntityFlag>();
        AttachEntityInfos = new List<CAttachEntityInfo>();
        PrefabMappings = new List<CPrefabMapping>();
    }

    public eEntityType EntityType { get; set; }
    public eEntityMoveType MoveType { get; set; }

    [XmlArrayItem("Flag")]
    public List<eEntityFlag> EntityFlags { get; set; }

    public string PrefabName { get; set; }
    public string BirthPrefabName { get; set; }
    public string DeathPrefabName { get; set; }
    public string LandedPrefabName { get; set; }
    public string ReachedGoalPrefabName { get; set; }

    /// <summary>
    /// Effect prefabs by mapping name, for abilities whose effects differ per entity.
    /// </summary>
    [XmlArrayItem("Mapping")]
    public List<CPrefabMapping> PrefabMappings { get; set; }

    [XmlArrayItem("Attach")]
    public List<CAttachEntityInfo> AttachEntityInfos { get; set; }

    /// <summary>
    /// Local offset of attached children on their attach transform.
    /// </summary>
    public Vector3 DummyAttach { get; set; }

    /// <summary>
    /// Offset from the entity's position, in its own space, where hits land when its object has no
    /// impact point.
    /// </summary>
    public Vector3 DummyImpact { get; set; }

    /// <summary>
    /// Seconds until the entity dies on its own; zero or less means never.
    /// </summary>
    public float Lifespan { get; set; }

    public string LootTable { get; set; }

    public float TurningDecelerationRate { get; set; }
    public float TurningDecelerationThreshold { get; set; }

    [XmlElement("StatElement")]
    public CStatElementProto StatElementProto { get; set; }

    [XmlElement("AbilityElement")]
    public CAbilityElementProto AbilityElementProto { get; set; }

    [XmlElement("ProgressionElement")]
    public CProgressionElementProto ProgressionElementProto { get; set; }

    /// <summary>
    /// Null when the proto has no mapping of that name.
    /// </summary>
    public string GetPrefabNameForMapping(string mappingName)
    {
        for (int i = 0; i < PrefabMappings.Count; ++i)
        {
            if (PrefabMappings[i].Name == mappingName)
            {
                return PrefabMappings[i].PrefabName;
            }
        }

        return null;
    }

    public override void Preload()
    {
        CResourceCache.Load(PrefabName);
        CResourceCache.Load(BirthPrefabName);
        CResourceCache.Load(DeathPrefabName);
        CResourceCache.Load(LandedPrefabName);
        CResourceCache.Load(ReachedGoalPrefabName);

        if (AbilityElementProto != null)
        {
            AbilityElementProto.Preload();
        }

        base.Preload();
    }
}
