using System;

/// <summary>
/// XML definition of the player: a CEntityProto with the currency every map starts with.
/// </summary>
[Serializable]
public class CPlayerProto : CEntityProto
{
    public CCurrency StartingCurrency { get; set; }
}
