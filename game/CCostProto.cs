/*
 * An abstract cost. Subclasses say whether an owner can afford it and report an amount; XmlInclude
 * lets the XML serializer read a CCostCurrencyProto where this type is declared.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlInclude(typeof(CCostCurrencyProto))]
public abstract class CCostProto : CProtoData
{
    public abstract bool CanAfford(ICurrencyOwner currencyOwner);
    public abstract uint GetAmount();

    public CCostProto()
    {
    }

    public override string ToString()
    {
        return base.ToString();
    }
}
