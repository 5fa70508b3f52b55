using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using rds;

/// <summary>
/// An rds table that can be read from XML: its Contents may hold the game's own drops, vehicles to
/// spawn and rewards to grant, each given with its xsi:type.
/// </summary>
[Serializable]
[XmlInclude(typeof(CRDSEntity))]
[XmlInclude(typeof(CRDSReward))]
public class CRDSSerializableTable : RDSTable
{
    public List<RDSObject> Contents { get; set; } = new List<RDSObject>();

    public override IEnumerable<IRDSObject> rdsContents { get { return Contents; } }
}

/// <summary>
/// A wave of a map: the vehicles its roll drops spawn one after another, from the spawner of
/// MoveType and SpawnCategory, SpawnDelay seconds after the wave starts and then every
/// SpawnInterval seconds, and head for the goal of GoalCategory in RoadLane.
/// </summary>
[Serializable]
public class CRDSWave : CRDSSerializableTable
{
    public eEntityMoveType MoveType { get; set; }
    public int SpawnCategory { get; set; }
    public int GoalCategory { get; set; }
    public eRoadLane RoadLane { get; set; }
    public float SpawnDelay { get; set; }
    public float SpawnInterval { get; set; }
    public bool Boss { get; set; }
}

/// <summary>
/// An entity a wave spawns: the proto by name and class name (for example CUnitProto), placed
/// between DistanceMin and DistanceMax from its spawner, and Shielded to start with full shields.
/// </summary>
[Serializable]
public class CRDSEntity : RDSObject
{
    public string ProtoName { get; set; }
    public string ProtoType { get; set; }
    public float DistanceMin { get; set; }
    public float DistanceMax { get; set; }
    public bool Shielded { get; set; }
}

/// <summary>
/// A reward a loot table grants.
/// </summary>
[Serializable]
public class CRDSReward : RDSObject
{
    public CRewardProto RewardProto { get; set; }
}
