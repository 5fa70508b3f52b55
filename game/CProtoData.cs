using System;
using System.Xml.Serialization;

/// <summary>
/// Base of every definition read from XML. Name is the key the game DB files it under; Folder, ID
/// and FileName are filled in by the game DB as the file loads.
/// </summary>
[Serializable]
public class CProtoData
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }

    [XmlIgnore]
    public string FileName { get; set; }
    [XmlIgnore]
    public string Folder { get; set; }
    [XmlIgnore]
    public int ID { get; set; }

    /// <summary>
    /// Falls back to Name when the XML gives no DisplayName.
    /// </summary>
    public string GetDisplayName()
    {
        return string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;
    }

    /// <summary>
    /// Loads the resources the proto uses ahead of time; the base has none.
    /// </summary>
    public virtual void Preload()
    {
    }

    public override string ToString()
    {
        return Name;
    }
}
