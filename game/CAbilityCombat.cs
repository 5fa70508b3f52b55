using System.Collections.Generic;

/// <summary>
/// Damages its targets NumTicks times while it executes: the first tick lands on the first update of the execution
/// and the rest are spread evenly over Duration.
/// </summary>
public class CAbilityCombat : CAbility
{
    private int mTicksApplied;
    private float mTickTime;

    public CAbilityCombat(CAbilityCombatProto proto, CAbilityElement ownerElement)
        : base(proto, ownerElement)
    {
    }

    public CAbilityCombatProto GetProto()
    {
        return mProto as CAbilityCombatProto;
    }

    protected override void OnStartExecute()
    {
        mTicksApplied = 0;
        mTickTime = 0f;

        base.OnStartExecute();
    }

    protected override void OnExecute()
    {
        float tickInterval = GetProto().Duration / GetProto().NumTicks;
        while (mTicksApplied < GetProto().NumTicks && mTickTime >= mTicksApplied * tickInterval)
        {
            ++mTicksApplied;
            ApplyCombat();
        }

        mTickTime += SimTime.deltaTime;

        base.OnExecute();
    }

    private void ApplyCombat()
    {
        List<ISimTargetable> targets = GetTargets(false);
        for (int i = 0; i < targets.Count; ++i)
        {
            ICombatParticipant target = targets[i] as ICombatParticipant;
            if (target != null && targets[i].CanBeTargeted())
            {
                mCombat.Apply(target);
            }
        }
    }
}
