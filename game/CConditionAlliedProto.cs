/*
 * Treats two queried objects as allied when their team IDs match, then applies Compare; without a
 * second object it returns false.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class CConditionAlliedProto : CConditionProto {
    public override bool IsSatisfied( IConditionQuery queryInterface, IConditionQuery compareInterface ) {
        if ( compareInterface == null ) return false;

        bool alliance = queryInterface.GetTeamID() == compareInterface.GetTeamID();
        return Compare( alliance );
    }
}
