/*
 * Holds one XML-bound entry that ties an ability state and phase to an effect name given as
 * element text, with attributes for detached spawning, launch-point use and a prefab mapping
 * string. CAbilityProto keeps a list of these and looks them up by state and phase.
 */
using UnityEngine;

using System.Xml.Serialization;

[System.Serializable]
public class CAbilityFXInfo
{
    public CAbilityFXInfo() { }

    [XmlAttribute("State")]
    public eAbilityState AbilityState
    {
        get;
        set;
    }

    [XmlAttribute("Phase")]
    public eAbilityStatePhase StatePhase
    {
        get;
        set;
    }

    [XmlText]
    public string EffectName
    {
        get;
        set;
    }

    [XmlAttribute("SpawnDetached")]
    public bool SpawnDetached
    {
        get;
        set;
    }

    [XmlAttribute("UseLaunchPoint")]
    public bool UseLaunchPoint
    {
        get;
        set;
    }

    [XmlAttribute("PrefabMapping")]
    public string PrefabMapping
    {
        get;
        set;
    }
}
