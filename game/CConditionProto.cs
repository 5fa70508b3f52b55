/*
 * Defines the interface conditions query and the serializable condition base; each subclass
 * computes one boolean fact and passes it through Compare. The XmlInclude attributes let
 * XmlSerializer handle the listed subclasses through the base type.
 */
using UnityEngine;
using System.Xml.Serialization;

public interface IConditionQuery {
    int GetTeamID();
    string GetName();
    bool AllEnemiesDefeated();
}

[System.Serializable]
[XmlInclude( typeof( CConditionAllEnemiesDefeatedProto ) )]
[XmlInclude(typeof(CConditionPlayerDiedProto))]
[XmlInclude( typeof( CConditionAlliedProto ) )]
public abstract class CConditionProto {
    /// <summary>
    /// New conditions keep the fact unchanged unless CompareType is set otherwise.
    /// </summary>
    public CConditionProto() {
        CompareType = eConditionCompareType.Equal;
    }

    public eConditionCompareType CompareType { get; set; }

    /// <summary>
    /// Step over this condition to see if it's match
    /// </summary>
    public abstract bool IsSatisfied( IConditionQuery queryInterface, IConditionQuery compareInterface = null );

    /// <summary>
    /// Equal returns the fact as is and NotEqual inverts it; any other compare type yields false.
    /// </summary>
    protected bool Compare( bool incoming ) {
        switch ( CompareType ) {
            case eConditionCompareType.Equal:       return incoming;
            case eConditionCompareType.NotEqual:    return !incoming;
        }

        return false;
    }
}
