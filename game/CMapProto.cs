using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// XML definition of a map. Its Name is also the name of the map's scene. It holds the waves, the
/// towers on offer, the win and loss conditions, the maps a win unlocks, the drones and VR power
/// the player gets, the endless-mode values, the roaming hazard and the road's incline rules.
/// </summary>
[Serializable]
public class CMapProto : CProtoData
{
    public CMapProto()
    {
        MapFlags = new List<eMapFlag>();
        UnlockMaps = new List<string>();
        TowerProtos = new List<string>();
        NewVehicleProtos = new List<string>();
        Waves = new List<CRDSWave>();
        WinConditions = new List<CConditionProto>();
        LossConditions = new List<CConditionProto>();
    }

    [XmlArrayItem("Flag")]
    public List<eMapFlag> MapFlags { get; set; }

    [XmlArrayItem("Map")]
    public List<string> UnlockMaps { get; set; }

    [XmlArrayItem("Tower")]
    public List<string> TowerProtos { get; set; }

    /// <summary>
    /// Vehicles this map introduces; the hub counts them as seen once the map is unlocked.
    /// </summary>
    [XmlArrayItem("Vehicle")]
    public List<string> NewVehicleProtos { get; set; }

    [XmlArrayItem("Wave")]
    public List<CRDSWave> Waves { get; set; }

    /// <summary>
    /// Seconds between the last spawn of a wave and the start of the next.
    /// </summary>
    public float WaveInterval { get; set; }

    [XmlArrayItem("Condition")]
    public List<CConditionProto> WinConditions { get; set; }

    [XmlArrayItem("Condition")]
    public List<CConditionProto> LossConditions { get; set; }

    public CCostCurrencyProto SocketUnlockCost { get; set; }

    public string IntroPrefab { get; set; }
    public string MapVRPowerName { get; set; }
    public int MapDroneCount { get; set; }

    public string EndlessIntroPrefab { get; set; }
    public int EndlessMapDroneCount { get; set; }
    public int EndlessRoundDroneReplenishCount { get; set; }
    /// <summary>
    /// Seconds per wave that an endless run is measured against for its score.
    /// </summary>
    public float EndlessWaveParTime { get; set; }

    public string AmbientEntityProto { get; set; }

    public string HazardProto { get; set; }
    public int NumHazards { get; set; }
    /// <summary>
    /// Half extents of the area, around the origin, where the hazard picks random destinations.
    /// </summary>
    public Vector3 HazardBounds { get; set; }
    public float HazardDelayAtTarget { get; set; }
    public float HazardPickTargetChance { get; set; }
    public eHazardTargetType HazardTargetType { get; set; }

    /// <summary>
    /// Slopes steeper than the threshold angle slow vehicles going up and speed them going down,
    /// by up to RoadInclineSpeedModifier at RoadInclineAngleMax; a threshold of 0 turns this off.
    /// </summary>
    public float RoadInclineAngleThreshold { get; set; }
    public float RoadInclineAngleMax { get; set; }
    public float RoadInclineSpeedModifier { get; set; }
}
