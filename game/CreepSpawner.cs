using UnityEngine;

/// <summary>
/// Where the creeps of one move type and spawn category enter the map. Waves spawn on a ring
/// around WorldSpawnPos. Indicators under this object (helipad lights, incoming labels) are on
/// from the moment a wave is announced here until its first creep appears or the wave ends.
/// </summary>
public class CreepSpawner : MonoBehaviour
{
    public eEntityMoveType EntityMoveType;
    public int SpawnCategory;

    private WaypointActiveIndicator[] mIndicators;
    private int mPendingWaves;

    public Vector3 WorldSpawnPos
    {
        get { return transform.position; }
    }

    private void Awake()
    {
        mIndicators = GetComponentsInChildren<WaypointActiveIndicator>(true);
    }

    public void OnMapReset()
    {
        mPendingWaves = 0;
        SetIndicatorsActivated(false);
    }

    public void OnActivatedByWave(int count)
    {
        mPendingWaves += count;
        SetIndicatorsActivated(mPendingWaves > 0);
    }

    /// <summary>
    /// The first creep of an announced wave clears that announcement.
    /// </summary>
    public void OnSpawned()
    {
        if (mPendingWaves > 0)
        {
            --mPendingWaves;
            SetIndicatorsActivated(mPendingWaves > 0);
        }
    }

    public void OnWaveEnded()
    {
        OnSpawned();
    }

    private void SetIndicatorsActivated(bool activated)
    {
        for (int i = 0; i < mIndicators.Length; ++i)
        {
            mIndicators[i].SetActivated(activated);
        }
    }
}
