/*
 * Treats the game's player as dead when its health fraction is zero or below, then applies
 * Compare.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class CConditionPlayerDiedProto : CConditionProto {
    public override bool IsSatisfied( IConditionQuery queryInterface, IConditionQuery compareInterface = null ) {
        return Compare( (CGame.Instance.Player.GetHealthFraction() <= 0.0f) );
    }
}
