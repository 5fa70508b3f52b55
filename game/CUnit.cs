using System.Collections.Generic;

/// <summary>
/// A tower or a vehicle. Creeps are driven along the roads by a CCreepController and towers aim
/// through a CTowerController; the unit adds what the player trades in: the upgrade cost, the sell
/// value and whether a drone can hack it.
/// </summary>
public class CUnit : CEntity
{
    public CUnit(CUnitProto proto)
        : base(proto)
    {
    }

    public new CUnitProto GetProto()
    {
        return mProto as CUnitProto;
    }

    public override void CreateEntityController()
    {
        switch (GetProto().EntityType)
        {
            case eEntityType.Creep:
                mController = new CCreepController(this);
                break;
            case eEntityType.Tower:
                mController = new CTowerController(this);
                break;
            default:
                base.CreateEntityController();
                break;
        }
    }

    /// <summary>
    /// Half of what was paid: the placement cost plus the upgrades bought so far.
    /// </summary>
    public uint GetSellCostAmount()
    {
        uint paid = GetProto().Cost != null ? GetProto().Cost.GetAmount() : 0;
        if (ProgressionElement != null)
        {
            paid += ProgressionElement.GetCostOfCurrentUpgrades();
        }

        return paid / 2;
    }

    /// <summary>
    /// 0 once no upgrade is left.
    /// </summary>
    public uint GetUpgradeCostAmount()
    {
        CCostCurrencyProto cost = GetUpgradeCost();
        return cost != null ? cost.GetAmount() : 0;
    }

    /// <summary>
    /// Only vehicles on the road can be hacked: the hacked debuff drives them through their creep
    /// controller.
    /// </summary>
    public override bool CanBeHacked()
    {
        return mController is CCreepController && base.CanBeHacked();
    }

    /// <summary>
    /// A tower's target is the one its turret has picked, kept on its tower link.
    /// </summary>
    public override void AddCurrentTargets(ref List<ISimTargetable> targets)
    {
        TowerEntityLink towerLink = ObjectLink as TowerEntityLink;
        if (towerLink == null)
        {
            base.AddCurrentTargets(ref targets);
        }
        else if (towerLink.CurrentTarget != null)
        {
            targets.Add(towerLink.CurrentTarget);
        }
    }

    /// <summary>
    /// An enemy vehicle that reaches its goal costs the player one health; a carrier still holding
    /// cargo costs nothing itself, since the cargo it drops there goes on to the goal.
    /// </summary>
    public override void OnReachedGoal()
    {
        if (GetTeamID() != CGame.Instance.Player.GetTeamID() && AttachedChildren.Count == 0)
        {
            CGame.Instance.Player.AdjustHealth(-1f);
        }

        base.OnReachedGoal();
    }

    public override uint GetWaypointsToGoal()
    {
        CCreepController creepController = mController as CCreepController;
        return creepController != null ? creepController.WaypointsToGoal() : base.GetWaypointsToGoal();
    }

    public override float GetRealDistanceToGoalSquared()
    {
        CCreepController creepController = mController as CCreepController;
        return creepController != null ? creepController.GetRealDistanceToGoalSquared() : base.GetRealDistanceToGoalSquared();
    }
}
