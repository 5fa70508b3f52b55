/*
 * A serializable proto base whose Create builds the matching element for an owner.
 */
using System.Xml.Serialization;

[System.Serializable]
abstract public class CElementProto : CProtoData
{
    abstract public CElement Create(CEntity owner);
}
