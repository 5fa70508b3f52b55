/*
 * A per-map progress record that is written to and read from an ES2 save stream field by field.
 * Load must read in exactly the order Save writes. HighestEndlessScore is read only for save
 * version 3 or later, so loading older saves leaves it unchanged.
 */
using System.Xml.Serialization;
using UnityEngine;

public class CMapProgress
{
    public string MapProtoName;
    public bool Unlocked;
    public bool SawUnlockMapHubVisuals;
    public eMedal Medal; //medal being dispalyed on the medals board
    public bool SawMedalHubVisuals;
    public int HighestEndlessScore;

    public void Save(ES2Writer writer)
    {
        writer.Write(MapProtoName);
        writer.Write(Unlocked);
        writer.Write(SawUnlockMapHubVisuals);
        // The medal enum is stored as an int and cast back on load.
        writer.Write((int)Medal);
        writer.Write(SawMedalHubVisuals);
        writer.Write(HighestEndlessScore);
    }

    public void Load(ES2Reader reader, int version)
    {
        MapProtoName = reader.Read<string>();
        Unlocked = reader.Read<bool>();
        SawUnlockMapHubVisuals = reader.Read<bool>();
        Medal = (eMedal)(reader.Read<int>());
        SawMedalHubVisuals = reader.Read<bool>();
        if (version >= 3)
        {
            HighestEndlessScore = reader.Read<int>();
        }
    }
}
