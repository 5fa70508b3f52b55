/*
 * Binds one sound name, given as element text, to the ability state and phase in the State and
 * Phase attributes; CAbilityProto.GetSoundInfos filters on these.
 */
using System.Xml.Serialization;

[System.Serializable]
public class CAbilitySoundInfo
{
    public CAbilitySoundInfo()
    {
    }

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
    public string SoundName
    {
        get;
        set;
    }
}
