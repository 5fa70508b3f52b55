/*
 * A typed amount of currency, serialized with the type as an attribute and the amount as element
 * text. Adjust changes the amount in place and refuses any change that would go below zero, while
 * the operators build new instances.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class CCurrency
{
    public CCurrency()
    { }
    public CCurrency(eCurrencyType type, uint amount)
    {
        CurrencyType = type;
        Amount = amount;
    }

    public CCurrency(CCurrency otherCurrency)
    {
        // Gives an independent copy, so adjusting it later leaves the source unchanged.
        CurrencyType = otherCurrency.CurrencyType;
        Amount = otherCurrency.Amount;
    }

    [XmlAttribute("type")]
    public eCurrencyType CurrencyType { get; set; }

    [XmlText]
    public uint Amount { get; set; }

    /// <summary>
    /// This overload does not override object.Equals, so == and the default comparers still compare
    /// references.
    /// </summary>
    public bool Equals(CCurrency other)
    {
        if (other == null)
        {
            return false;
        }
        return other.CurrencyType == CurrencyType && other.Amount == Amount;
    }

    public bool Adjust(int delta)
    {
        // Adding an int to a uint gives a long in C#, so the sum can be negative: Amount 3 with
        // delta -5 gives -2, returns false and leaves Amount at 3.
        if (Amount + delta < 0)
        {
            return false;
        }
        // The check above guarantees the sum is non-negative before it is cast back to uint.
        Amount = (uint)(Amount + delta);
        return true;
    }

    public override string ToString()
    {
        return string.Format("{0} {1}", Amount, CurrencyType);
    }

    /// <summary>
    /// The operators return a new instance, so neither operand is changed. On a type mismatch, or
    /// when subtracting more than the left operand holds, the left operand itself is returned.
    /// </summary>
    public static CCurrency operator +(CCurrency c1, CCurrency c2)
    {
        if (c1.CurrencyType != c2.CurrencyType)
        {
            CLog.Error("currencies have mismatched types: {0} and {1}", c1.CurrencyType, c2.CurrencyType);
            return c1;
        }
        return new CCurrency(c1.CurrencyType, c1.Amount + c2.Amount);
    }

    public static CCurrency operator -(CCurrency c1, CCurrency c2)
    {
        if (c1.CurrencyType != c2.CurrencyType)
        {
            CLog.Error("currencies have mismatched types: {0} and {1}", c1.CurrencyType, c2.CurrencyType);
            return c1;
        }
        if (c1.Amount < c2.Amount)
        {
            CLog.Error("can't subtract {0} from {1}", c2, c1);
            return c1;
        }
        return new CCurrency(c1.CurrencyType, c1.Amount - c2.Amount);
    }
}
