/*
 * Abstract reward applied to a player; XmlInclude lets XML serialization handle the currency
 * subtype.
 */
using System.Xml.Serialization;

[XmlInclude(typeof(CRewardCurrencyProto))]
[System.Serializable]
public abstract class CRewardProto : CProtoData
{
    public abstract void Apply(CPlayer player);
}
