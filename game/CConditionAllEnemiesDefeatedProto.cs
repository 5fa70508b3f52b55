/*
 * Reports whether every enemy of the queried object is defeated, passed through Compare; a null
 * query yields false.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class CConditionAllEnemiesDefeatedProto : CConditionProto {
    public override bool IsSatisfied( IConditionQuery queryInterface, IConditionQuery compareInterface = null ) {
        if ( queryInterface == null ) return false;
        return Compare( queryInterface.AllEnemiesDefeated() );
    }
}
