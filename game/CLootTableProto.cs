/*
 * Preloads the loot effect prefab and reads the first currency reward out of a rolled reward
 * table. The table's Result is walked in order, and null is returned when no entry is a currency
 * reward.
 */
using rds;

public class CLootTableProto : CProtoData
{
    public CRDSSerializableTable RewardTable { get;  set; }
    public string FXPrefab { get; set; }

    public override void Preload()
    {
        CResourceCache.Load(FXPrefab);
        base.Preload();
    }

    public CCurrency GenerateFirstCurrencyReward()
    {
        foreach (IRDSObject iRDSObject in RewardTable.Result)
        {
            if (iRDSObject is CRDSReward && (iRDSObject as CRDSReward).RewardProto is CRewardCurrencyProto)
            {
                return ((iRDSObject as CRDSReward).RewardProto as CRewardCurrencyProto).Reward;
            }
        }

        return null;
    }
}
