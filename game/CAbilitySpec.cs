/*
 * Names an ability as element text, with a CreateOnTarget attribute; Preload looks the named proto
 * up in the game database, preloads it when found, then runs the inherited preload.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class CAbilitySpec : CProtoData
{
    public CAbilitySpec()
    {
    }

    [XmlText]
    public string AbilityName
    {
        get;
        set;
    }

    [XmlAttribute]
    public bool CreateOnTarget
    {
        get;
        set;
    }

    public override void Preload()
    {
        CAbilityProto proto = CGame.GameDB.GetProto<CAbilityProto>(AbilityName);

        if (proto != null)
        {
            proto.Preload();
        }

        base.Preload();
    }
}
