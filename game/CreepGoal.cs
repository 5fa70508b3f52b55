using UnityEngine;

/// <summary>
/// The end of the road for creeps of one move type and goal category: creeps path to this
/// transform's position, and CCreepController reports the arrival when the last waypoint is
/// passed. Indicators under this object (warning lights) stay on while creeps announced for this
/// goal are still alive.
/// </summary>
public class CreepGoal : MonoBehaviour
{
    public eEntityMoveType EntityMoveType;
    public int GoalCategory;

    private WaypointActiveIndicator[] mIndicators;
    private int mIncomingCreeps;

    private void Awake()
    {
        mIndicators = GetComponentsInChildren<WaypointActiveIndicator>(true);
    }

    public void OnMapReset()
    {
        mIncomingCreeps = 0;
        SetIndicatorsActivated(false);
    }

    /// <summary>
    /// Count is the number of creeps the wave sends here.
    /// </summary>
    public void OnActivatedByWave(int count)
    {
        mIncomingCreeps += count;
        SetIndicatorsActivated(mIncomingCreeps > 0);
    }

    /// <summary>
    /// Called once for each creep of the wave that is gone.
    /// </summary>
    public void OnWaveEnded()
    {
        if (mIncomingCreeps > 0)
        {
            --mIncomingCreeps;
            SetIndicatorsActivated(mIncomingCreeps > 0);
        }
    }

    private void SetIndicatorsActivated(bool activated)
    {
        for (int i = 0; i < mIndicators.Length; ++i)
        {
            mIndicators[i].SetActivated(activated);
        }
    }
}
