/*
 * A cost made of currency amounts, read from repeated Currency elements. Affordability is left to
 * the owner's CanAfford overload for this type. GetAmount reports only the first currency, and 0
 * when the list is null or empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class CCostCurrencyProto : CCostProto
{
    public CCostCurrencyProto()
    {
    }

    [XmlElement("Currency")]
    public List<CCurrency> Currencies { get; set; }

    public override bool CanAfford(ICurrencyOwner currencyOwner)
    {
        if (currencyOwner == null)
        {
            return false;
        }
        return currencyOwner.CanAfford(this);
    }

    public override uint GetAmount()
    {
        if (Currencies == null || Currencies.Count == 0)
        {
            return 0;
        }
        return Currencies[0].Amount;
    }

    public override string ToString()
    {
        return Currencies[0].Amount.ToString("F0");
    }
}
