/*
 * Reward that adds its currency amount to the player; a null player gets nothing.
 */
using System;

[Serializable]
public class CRewardCurrencyProto : CRewardProto
{    
    public CCurrency Reward { get; set; }

    public override void Apply( CPlayer player )
    {
        if (player == null)
            return;

        player.AddCurrencyAmount(Reward);
    }
}
