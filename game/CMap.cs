/*
 * Runs one map session. It tracks the map state, feeds each wave's queued entries to creep
 * spawners over time, moves an optional hazard, and decides win or loss on each update from the
 * proto's conditions. Reset, through Cleanup, rescans the scene for spawners and goals, clears
 * counters and queues, and fills the HUD; OnUpdate does nothing unless State is Running. SetupWave
 * fills mRDSEntitiesToSpawn and SpawnNextWaveEntity drains it one entry at a time, paced by
 * mNextSpawnTime and mNextWaveTime against SimTime.time. In endless mode the wave list repeats in
 * rounds, and creep health grows with each round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniExtensions;
using rds;

public class CMap : IConditionQuery
{
    public delegate void OnMapChangeStateDelegate(CMap map, eMapState previousState);
    public delegate void OnEndlessRoundCompletedDelegate(CMap map);

    /// <summary>
    /// Both handlers start as empty lambdas, so they can be invoked without a null check;
    /// subscribers attach with +=.
    /// </summary>
    public OnMapChangeStateDelegate MapChangeStateHandler = ((map, previousState) => { });
    public OnEndlessRoundCompletedDelegate EndlessRoundCompletedHandler = ((map) => { });

    public CMapProto Proto { get; protected set; }
    public eMapState State { get; protected set; }
    /// <summary>
    /// Only Won and Lost count as finished; None and Running do not.
    /// </summary>
    public bool IsFinished { get { return State == eMapState.Won || State == eMapState.Lost; } }
    public List<CreepSpawner> Spawners { get { return mCachedSpawners; } }
    public List<CreepGoal> Goals { get { return mCachedGoals; } }
    public int CurrentWaveIndex { get { return mCurrentWaveIndex; } }
    public eRoadLane CurrentLane { get { return mCurrentLane; } }
    public eMapMode MapMode { get { return mMapMode; } }
    public bool Endless { get { return mMapMode == eMapMode.Endless; } }
    public int CurrentRoundIndex { get { return mCurrentRoundIndex; } }
    public float ElapsedTime { get { return mElapsedTime; } }
    public List<CUnitProto> TowerProtos { get { return mTowerProtos; } }

    private List<CreepSpawner> mCachedSpawners = new List<CreepSpawner>();
    private List<CreepGoal> mCachedGoals = new List<CreepGoal>();
    /// <summary>
    /// Creeps used for the living and defeated counts. When a spawned entity has attached children,
    /// only the children are added and the parent is not.
    /// </summary>
    private List<CEntity> mSpawnedEntities = new List<CEntity>();
    /// <summary>
    /// FIFO queue of the current wave's entries. SetupWave appends to it, SpawnNextWaveEntity
    /// removes from index 0, and when it is empty the wave has finished spawning.
    /// </summary>
    private List<CRDSEntity> mRDSEntitiesToSpawn = new List<CRDSEntity>();
    /// <summary>
    /// One offset per "VehicleAerialStandard" entry, in queue order, consumed in step with those
    /// entries as they spawn.
    /// </summary>
    private List<Vector3> mFormationOffsets = new List<Vector3>();
    private float mNextWaveTime;
    /// <summary>
    /// Cleanup sets this to infinity, so nothing spawns until SetupWave gives it a real time. Each
    /// spawn then adds the wave's SpawnInterval to it.
    /// </summary>
    private float mNextSpawnTime;
    private bool mDoneSpawning;
    /// <summary>
    /// A value of -1 means no wave has been set up yet; UpdateWaveIndex sets up wave 0 on its first
    /// running update.
    /// </summary>
    private int mCurrentWaveIndex = -1;
    private eRoadLane mCurrentLane = eRoadLane.Right;
    private eMapMode mMapMode;
    private int mCurrentRoundIndex = 0;
    private float mElapsedTime;
    /// <summary>
    /// Set by a boss wave or an endless round wrap after the playlist is faded out. The first
    /// entity spawned afterwards picks the new playlist and clears the flag.
    /// </summary>
    private bool mPlayNewMusicOnSpawn;
    private List<CUnitProto> mTowerProtos = new List<CUnitProto>();

    public CMap(CMapProto proto, eMapMode mapMode)
    {
        Proto = proto;
        mMapMode = mapMode;
    }

    /// <summary>
    /// Spawners and goals are reset from the old cached lists before Cleanup rescans the scene.
    /// Tower protos are then rebuilt from the proto's names and handed to the HUD, and ambient
    /// entities are spawned only on init.
    /// </summary>
    public void Reset(bool init)
    {
        for (int i = 0; i < mCachedSpawners.Count; ++i)
        {
            mCachedSpawners[i].OnMapReset();
        }

        for (int i = 0; i < mCachedGoals.Count; ++i)
        {
            mCachedGoals[i].OnMapReset();
        }

        Cleanup();

        // The "as" cast yields null for any named proto that is not a CUnitProto, and that null is
        // still added to the list.
        Proto.TowerProtos.ForEach(towerProto => mTowerProtos.Add(CGame.GameDB.GetProto<CEntityProto>(towerProto) as CUnitProto));
        UIHUDController.Instance.PopulateUI(mTowerProtos, this, init);
        UIHUDController.Instance.SetVRPower(CGame.GameDB.GetProto<CAbilityProto>(Proto.MapVRPowerName));

        if (init)
        {
            SpawnAmbientEntities();
        }
    }

    /// <summary>
    /// Returns the map to its pre-start state without touching Proto. The first wave is previewed
    /// and its spawner and goal are shown even though no wave is set up yet.
    /// </summary>
    public void Cleanup()
    {
        mCachedSpawners.Clear();
        mCachedSpawners.AddRange(GameObject.FindObjectsOfType<CreepSpawner>());

        mCachedGoals.Clear();
        mCachedGoals.AddRange(GameObject.FindObjectsOfType<CreepGoal>());

        mDoneSpawning = false;
        mCurrentWaveIndex = -1;
        mCurrentRoundIndex = 0;
        mNextSpawnTime = float.PositiveInfinity;
        // Zero means the first wave can start as soon as the map runs.
        mNextWaveTime = 0f;
        mElapsedTime = 0f;
        mPlayNewMusicOnSpawn = false;

        mSpawnedEntities.Clear();
        mRDSEntitiesToSpawn.Clear();
        mFormationOffsets.Clear();

        BroadcastUpcomingWave(0);
        ShowWaveVisuals(0);

        SetState(eMapState.None);

        mTowerProtos.Clear();
        mSpawnedHazards.Clear();

        UIHUDController.Instance.MapCleanup();
    }

    /// <summary>
    /// A repeated state is ignored, so the handler fires only on a real change and receives the
    /// previous state. Hazards are destroyed before the handler runs when the new state is Won or
    /// Lost.
    /// </summary>
    public void SetState(eMapState state)
    {
        if (State == state)
        {
            return;
        }

        eMapState prevState = State;
        State = state;

        if (IsFinished)
        {
            DestroyHazards();
        }
        MapChangeStateHandler(this, prevState);
    }

    /// <summary>
    /// Each frame while Running: advance the clock, spawn, move the hazard, then test conditions.
    /// </summary>
    public void OnUpdate()
    {
        if (State != eMapState.Running)
        {
            return;
        }

        mElapsedTime += SimTime.deltaTime;
        UpdateSpawning();
        TEMPUpdateHazards();

        bool allWinConditionsSatisfied = SatisfiesAllConditions(Proto.WinConditions);
        bool anyLossConditionsSatisfied = SatisfiesAnyCondition(Proto.LossConditions);

        // Loss is checked first, so if both loss and win hold in the same update the map is lost.
        // An empty win list counts as satisfied and an empty loss list never triggers.
        if (anyLossConditionsSatisfied)
        {
            SetState(eMapState.Lost);
        }
        else if (allWinConditionsSatisfied)
        {
            SetState(eMapState.Won);
        }
    }

    /// <summary>
    /// Spawns the proto's single ambient entity at the origin. If it carries a SplineWalker, the
    /// walker is bound to the first BezierSpline found in the scene.
    /// </summary>
    private void SpawnAmbientEntities()
    {
        if ( string.IsNullOrEmpty(Proto.AmbientEntityProto) )
        {
            return;
        }
        CEntity ambientEntity = CGame.Instance.SpawnEntity(Proto.AmbientEntityProto, Vector3.zero, Quaternion.identity, null);
        SplineWalker splineWalker = ambientEntity.ObjectLink.GetComponent<SplineWalker>();
        if ( splineWalker != null )
        {
            splineWalker.spline = MonoBehaviour.FindObjectOfType<BezierSpline>();
        }
    }

    /// <summary>
    /// Hazards spawned for this map; only element 0 is moved by MoveHazard.
    /// </summary>
    private List<CEntity> mSpawnedHazards = new List<CEntity>();

    /// <summary>
    /// Spawns hazards up to NumHazards, then moves the first one toward its destination. After it
    /// arrives and HazardDelayAtTarget has passed, a new destination is picked.
    /// </summary>
    private void TEMPUpdateHazards()
    {
        if (string.IsNullOrEmpty(Proto.HazardProto))
            return;

        // The bound is recomputed as the list grows, so with NumHazards 4 and none spawned, two
        // are added on this call, then one on each of the next two calls.
        for (int i = 0; i < Proto.NumHazards - mSpawnedHazards.Count; ++i)
        {
            CEntity hazard = CGame.Instance.SpawnEntity(Proto.HazardProto, Vector3.zero, Quaternion.identity, null);
            mSpawnedHazards.Add(hazard);

            mNextHazardDestination = GetRandomHazardDestination();
        }

        if (!mHazardArrived)
        {
            MoveHazard();
        }

        if (mHazardArrived && SimTime.time >= mNextHazardMoveTime)
        {
            mNextHazardDestination = GetRandomHazardDestination();
            mHazardArrived = false;
        }
    }

    private Vector3 mNextHazardDestination;
    private float mNextHazardMoveTime;
    private bool mHazardArrived = false;

    /// <summary>
    /// Steers the first hazard's Rigidbody. Far away, its velocity eases toward speed 1. Within
    /// 0.75 units, speed scales with distance, for example 0.5 at 0.375 units. Within 0.1 units it
    /// stops, fires all its abilities and starts the wait timer.
    /// </summary>
    private void MoveHazard()
    {
        Rigidbody rb = mSpawnedHazards[0].ObjectLink.GetComponent<Rigidbody>();
        Vector3 dir = mNextHazardDestination - rb.position;
        Vector3 dirNorm = dir.normalized;
        const float speed = 1f;

        // Whoo look at these constants.
        if (dir.sqrMagnitude < 0.5625f)
        {
            // 0.01 is 0.1 squared, so closer than 0.1 units counts as arrival.
            if (dir.sqrMagnitude < 0.01f)
            {
                mHazardArrived = true;
                rb.velocity = Vector3.zero;
                mSpawnedHazards[0].ActivateAllAbilities();
                mNextHazardMoveTime = SimTime.time + Proto.HazardDelayAtTarget;
            }
            else
            {
                // We are entering the destination deceleration zone
                // Apply a velocity magnitude such that we are at speed when we are at our destinatiob
                rb.velocity = dirNorm * speed * dir.magnitude / 0.75f;
            }
        }
        else
        {
            // Lerping by deltaTime each frame turns the velocity gradually toward the target
            // instead of snapping to it.
            rb.velocity = Vector3.Lerp( rb.velocity, dirNorm * speed, SimTime.deltaTime );
        }
    }

    /// <summary>
    /// With probability HazardPickTargetChance, tries a targeted spot. Otherwise, or when no valid
    /// target is found, returns a random XZ direction scaled per axis by HazardBounds.
    /// </summary>
    private Vector3 GetRandomHazardDestination()
    {
        if (UnityEngine.Random.Range(0f, 1f) < Proto.HazardPickTargetChance)
        {
            // Special case!
            // Check if there are sockets or creeps to get targets from and
            // have a chance to randomize a position around one
            if (Proto.HazardTargetType == eHazardTargetType.Sockets)
            {
                // Just a basic randomized position near a socket, will need to tweak values for better max distance and values etc
                TowerSocket[] sockets = Resources.FindObjectsOfTypeAll<TowerSocket>();
                // FindObjectsOfTypeAll also returns inactive sockets. The pick is uniform because
                // the int overload of Range excludes its upper bound.
                if (sockets.Length > 0)
                    return sockets[UnityEngine.Random.Range(0, sockets.Length)].transform.position;
            }
            else if (Proto.HazardTargetType == eHazardTargetType.Creeps)
            {
                // Pick a random creep to fly too. No other crap.
                CEntity randomTarget = mSpawnedEntities.GetRandom();
                if (randomTarget != null)
                {
                    // The creep is used only if it moves on land and lies within 10 units of the
                    // origin, where 100 is 10 squared.
                    if (randomTarget.GetMoveType() == eEntityMoveType.Land && randomTarget.GetPosition().sqrMagnitude < 100f)
                        return randomTarget.GetPosition();
                }
            }
            // And fallthrough randomize if no valid stuff found
        }

        Vector3 prelim = CUtility.RandomXZ();
        prelim.Scale(Proto.HazardBounds);

        return prelim;
    }

    /// <summary>
    /// Kills every hazard and forgets them. SetState calls this on entering Won or Lost.
    /// </summary>
    private void DestroyHazards()
    {
        for (int i = 0; i < mSpawnedHazards.Count; i++)
        {
            mSpawnedHazards[i].Die();
        }
        mSpawnedHazards.Clear();
    }

    private void UpdateSpawning()
    {
        UpdateWaveIndex();
    }

    public delegate void OnNextWaveProtoChangedDelegate(string nextWaveProto);
    /// <summary>
    /// These are static, so every map instance shares the same subscribers.
    /// </summary>
    public static OnNextWaveProtoChangedDelegate NextWaveProtoChangedHandler = ( (nextWaveProto) => { } );
    public delegate void OnWaveStartedDelegate();
    public static OnWaveStartedDelegate WaveStartedHandler = ( () => { } );

    /// <summary>
    /// Advances waves and spawns at most one entity per call. A new wave starts only after the
    /// queue is empty and mNextWaveTime has passed. Once the queue is set, an empty field of living
    /// enemies pulls the next spawn forward, then one entity spawns if its time has come.
    /// </summary>
    private void UpdateWaveIndex()
    {
        if (mDoneSpawning)
        {
            return;
        }

        if (mCurrentWaveIndex < 0)
        {
            SetupWave(0);
        }
        else if (mRDSEntitiesToSpawn.Count == 0)
        {
            if (SimTime.time < mNextWaveTime)
            {
                return;
            }

            // On the last endless wave, the next round waits until every living enemy is dead.
            if (Endless && mCurrentWaveIndex == Proto.Waves.Count - 1 && NumLivingSpawnedEnemies() > 0)
            {
                return;
            }

            SetupWave(mCurrentWaveIndex + 1);
        }

        if( !mDoneSpawning )
        {
            // With no enemies alive there is nothing to wait for. Normal waves spawn at once,
            // while boss waves wait at most 3 more seconds.
            if( NumLivingSpawnedEnemies() == 0 )
            {
                if( Proto.Waves[mCurrentWaveIndex].Boss )
                {
                    // For example, at time 10 with a boss SpawnDelay of 5, the spawn time of 15 is
                    // pulled in to 13; a delay of 2 would keep 12.
                    if (mNextSpawnTime > SimTime.time + 3f)
                    {
                        mNextSpawnTime = SimTime.time + 3f;
                    }
                }
                else
                {
                    mNextSpawnTime = SimTime.time;
                }
            }
        }
        else
        {
            return;
        }

        if (SimTime.time < mNextSpawnTime)
        {
            return;
        }

        SpawnNextWaveEntity();
    }

    /// <summary>
    /// Ends the previous wave on its spawner, wraps or stops past the last wave, then queues the
    /// new wave's entities and sets the first spawn time. Non-entity results are skipped.
    /// </summary>
    private void SetupWave(int newIndex, float additionalDelay = 0f)
    {
        if( mCurrentWaveIndex >= 0 )
        {
            CRDSWave waveData = Proto.Waves[mCurrentWaveIndex];
            if (waveData != null)
            {
                CreepSpawner spawner = GetCreepSpawner(waveData.MoveType, waveData.SpawnCategory);
                spawner.OnWaveEnded();
            }
        }

        // In endless mode, the step past the last wave starts a new round at wave 0. It adds 5
        // seconds to the start delay and fades the music out. Otherwise spawning is marked done
        // for good.
        if (newIndex >= Proto.Waves.Count)
        {
            if (Endless)
            {
                ++mCurrentRoundIndex;
                newIndex = 0;
                MasterAudio.FadePlaylistToVolume(0f, 3f);
                mPlayNewMusicOnSpawn = true;
                additionalDelay += 5f;

                EndlessRoundCompletedHandler(this);
            }
            else
            {
                mDoneSpawning = true;
                return;
            }
        }

        CRDSWave data = Proto.Waves[newIndex];
        mCurrentWaveIndex = newIndex;
        mCurrentLane = data.RoadLane;

        // For example, at time 20 with a SpawnDelay of 2 on an endless wrap, the first spawn is
        // due at 27.
        mNextSpawnTime = SimTime.time + data.SpawnDelay + additionalDelay;

        foreach (IRDSObject rdsObject in data.Result)
        {
            CRDSEntity rdsEntity = rdsObject as CRDSEntity;
            if (rdsEntity == null)
            {
                continue;
            }

            mRDSEntitiesToSpawn.Add(rdsEntity);
            
            // Each aerial entry gets a random unit direction in the XY plane, scaled to 0.7 units,
            // as its formation offset.
            if (rdsEntity.ProtoName.CompareTo("VehicleAerialStandard") == 0)
            {
                Vector2 circlePos = UnityEngine.Random.insideUnitCircle.normalized;
                Vector3 offsetDirection = new Vector3(circlePos.x, circlePos.y, 0);
                mFormationOffsets.Add(offsetDirection * 0.7f);
            }
        }

        if( data.Boss )
        {
            mPlayNewMusicOnSpawn = true;
            MasterAudio.FadePlaylistToVolume(0f, 3f);
        }

        // Wave 0 is shown by Cleanup, so it is skipped here, including when an endless round wraps
        // back to 0.
        if( newIndex != 0 )
        {
            ShowWaveVisuals(newIndex);
        }

        WaveStartedHandler();
    }

    /// <summary>
    /// Returns true on an empty list.
    /// </summary>
    private bool SatisfiesAllConditions(List<CConditionProto> conditions)
    {
        bool allSatisfied = true;
        for (int i = 0; i < conditions.Count; ++i)
        {
            if (!conditions[i].IsSatisfied(this, null))
            {
                allSatisfied = false;
                break;
            }
        }

        return allSatisfied;
    }

    /// <summary>
    /// Returns false on an empty list.
    /// </summary>
    private bool SatisfiesAnyCondition(List<CConditionProto> conditions)
    {
        bool anySatisfied = false;
        for (int i = 0; i < conditions.Count; ++i)
        {
            if (conditions[i].IsSatisfied(this, null))
            {
                anySatisfied = true;
                break;
            }
        }

        return anySatisfied;
    }

    /// <summary>
    /// Returns the first cached spawner matching both the move type and the category, or logs a
    /// warning and returns null.
    /// </summary>
    public CreepSpawner GetCreepSpawner(eEntityMoveType moveType, int category)
    {
        for (int i = 0; i < mCachedSpawners.Count; ++i)
        {
            if (mCachedSpawners[i].EntityMoveType == moveType && mCachedSpawners[i].SpawnCategory == category)
            {
                return mCachedSpawners[i];
            }
        }

        CLog.Warn("couldn't find spawner for moveType {0} and category {1}", moveType, category);
        return null;
    }

    public CreepGoal GetCreepGoal(eEntityMoveType moveType, int category)
    {
        for (int i = 0; i < mCachedGoals.Count; ++i)
        {
            if (mCachedGoals[i].EntityMoveType == moveType && mCachedGoals[i].GoalCategory == category)
            {
                return mCachedGoals[i];
            }
        }

        CLog.Warn("couldn't find goal for moveType {0} and category {1}", moveType, category);
        return null;
    }

    /// <summary>
    /// Removes the queue's first entry and spawns it at a random point around the matching spawner.
    /// If the proto, the spawner or the type lookup fails, the entry is already removed, so it is
    /// dropped without advancing mNextSpawnTime.
    /// </summary>
    private void SpawnNextWaveEntity()
    {
        if (mRDSEntitiesToSpawn.Count == 0)
        {
            return;
        }

        CRDSEntity rdsEntity = mRDSEntitiesToSpawn[0];
        mRDSEntitiesToSpawn.RemoveAt(0);

        Vector3 formationOffset = Vector3.zero;
        // The count check guards against a queue with more aerial entries than stored offsets.
        if (mFormationOffsets.Count > 0 && rdsEntity.ProtoName.CompareTo("VehicleAerialStandard") == 0)
        {
            formationOffset = mFormationOffsets[0];
            mFormationOffsets.RemoveAt(0);
        }

        CRDSWave waveData = Proto.Waves[mCurrentWaveIndex];

        CEntityProto proto = CGame.GameDB.GetProto<CEntityProto>(rdsEntity.ProtoName);
        if (proto == null)
        {
            return;
        }
        eEntityMoveType moveType = proto.MoveType;
        CreepSpawner spawner = GetCreepSpawner(moveType, waveData.SpawnCategory);
        if (spawner == null)
        {
            CLog.Error("no spawner for proto {0} with move type {1} and category {2}", rdsEntity.ProtoName, moveType, waveData.SpawnCategory);
            return;
        }

        GameObject spawnerObj = spawner.gameObject;

        Vector2 posInCircle = UnityEngine.Random.insideUnitCircle;
        // Flattens the random point to the XZ plane and normalizes it. The spawn lands exactly
        // spawnDistance away, between DistanceMin and DistanceMax, in a random horizontal
        // direction.
        Vector3 spawnerOffsetVec = new Vector3(posInCircle.x, 0, posInCircle.y).normalized;
        float spawnDistance = UnityEngine.Random.Range(rdsEntity.DistanceMin, rdsEntity.DistanceMax);
        Vector3 actualSpawnPos = spawner.WorldSpawnPos + spawnerOffsetVec * spawnDistance;

        Type protoType = null;
        try
        {
            // Type.GetType returns null for an unknown name instead of throwing. That case falls
            // through to the not-spawned error below.
            protoType = Type.GetType(rdsEntity.ProtoType);
        }
        catch( Exception e )
        {
            CLog.Error("{0} is not a valid proto type ({1})", rdsEntity.ProtoType, e);
            return;
        }

        CEntity entity = null;
        CreepGoal goal = GetCreepGoal(moveType, waveData.GoalCategory);

        // Only unit protos are spawned; any other type leaves entity null.
        if (protoType == typeof(CUnitProto))
        {
            entity = CGame.Instance.SpawnEntity(rdsEntity.ProtoName, actualSpawnPos, spawnerObj.transform.rotation, null, 0);
            entity.Controller.FormationOffset = formationOffset;
            if (entity.Controller is CCreepController)
            {
                (entity.Controller as CCreepController).Init(spawner, goal);
                entity.DiedHandler += OnCreepDied;
            }

            // A shielded parent with children is not charged itself; its children are charged
            // below instead.
            if (rdsEntity.Shielded && entity.AttachedChildren.Count == 0 )
            {
                entity.ChargeShieldsToFull();
            }

            if (Endless)
            {
                UpgradeForEndless(entity);
            }

            spawner.OnSpawned();
        }

        if (entity == null)
        {
            CLog.Error("{0} of type {1} was not spawned", rdsEntity.ProtoName, rdsEntity.ProtoType);
            return;
        }

        if (entity.AttachedChildren.Count > 0)
        {
            mSpawnedEntities.AddRange(entity.AttachedChildren);

            // Init the guys who are AI-controlled that are attached.
            for (int i = 0; i < entity.AttachedChildren.Count; ++i)
            {
                CEntity child = entity.AttachedChildren[i];
                // Attached AI children use category 0 for their spawner but the wave's goal
                // category.
                if (child.Controller is CCreepController)
                {
                    (child.Controller as CCreepController).Init(GetCreepSpawner(child.GetProto().MoveType, 0), GetCreepGoal(child.GetProto().MoveType, waveData.GoalCategory));
                }

                if (rdsEntity.Shielded)
                {
                    child.ChargeShieldsToFull();
                }
            }
        }
        else
        {
            mSpawnedEntities.Add(entity);
        }

        // Added to the previous due time rather than to now, so pacing keeps to a fixed schedule.
        mNextSpawnTime += waveData.SpawnInterval;

        // The last entry of the wave has spawned. This starts the gap before the next wave and
        // previews the next wave's first entity.
        if (mRDSEntitiesToSpawn.Count == 0 )
        {
            mNextWaveTime = SimTime.time + Proto.WaveInterval;
            BroadcastUpcomingWave(mCurrentWaveIndex + 1);
        }

        if( mPlayNewMusicOnSpawn )
        {
            // The "boss" playlist is picked only when the entity that triggered the change carries
            // the Boss flag.
            MasterAudio.ChangePlaylistByName(entity.IsFlagSet(eEntityFlag.Boss) ? "boss" : "music", true);
            MasterAudio.FadePlaylistToVolume(1f, 0f);
            mPlayNewMusicOnSpawn = false;
        }
    }

    /// <summary>
    /// Tells the dead creep's original goal that its wave ended. It is subscribed only for parent
    /// entities with a creep controller.
    /// </summary>
    private void OnCreepDied(CEntity entity)
    {
        if (entity == null)
            return;

        CCreepController controller = entity.Controller as CCreepController ;
        if (controller == null)
            return;

        if (controller.OriginalGoal != null)
            controller.OriginalGoal.OnWaveEnded();
    }

    /// <summary>
    /// Never true in endless mode. Otherwise it needs no living enemies, an empty queue and no
    /// waves left to start.
    /// </summary>
    public bool AllEnemiesDefeated()
    {
        if (Endless)
        {
            return false;
        }

        if (NumLivingSpawnedEnemies() > 0)
        {
            return false;
        }

        if (NumWaveEnemiesLeftToSpawn() > 0)
        {
            return false;
        }

        if (NumUnstartedWaves() > 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counts dead tracked entities with team ID 1.
    /// </summary>
    public int NumEnemiesDefeated()
    {
        int numDead = 0;
        for (int i = 0; i < mSpawnedEntities.Count; ++i)
        {
            CEntity entity = mSpawnedEntities[i];
            if (entity.Dead && entity.TeamID == 1)
            {
                ++numDead;
            }
        }

        return numDead;
    }

    public int NumLivingSpawnedEnemies()
    {
        int numAlive = 0;
        for (int i = 0; i < mSpawnedEntities.Count; ++i)
        {
            CEntity entity = mSpawnedEntities[i];
            if (!entity.Dead && entity.TeamID == 1)
            {
                ++numAlive;
            }
        }

        return numAlive;
    }

    public int NumWaveEnemiesLeftToSpawn()
    {
        return mRDSEntitiesToSpawn.Count;
    }

    /// <summary>
    /// For example, with 5 waves, round 2 and index 1, endless mode reports wave 1 + 1 + 10 = 12.
    /// </summary>
    public int GetCurrentWave()
    {
        if (Endless)
        {
            return CurrentWaveIndex + 1 + (CurrentRoundIndex * Proto.Waves.Count);
        }

        return CurrentWaveIndex + 1;
    }

    /// <summary>
    /// In endless mode this grows by one wave list per completed round, for example 5 waves in
    /// round 2 gives 15.
    /// </summary>
    public int NumTotalWaves()
    {
        if (Endless)
        {
            return Proto.Waves.Count * (1 + CurrentRoundIndex);
        }

        return Proto.Waves.Count;
    }

    /// <summary>
    /// Before any wave starts, the index is -1, so this equals the wave count. With 5 waves at
    /// index 2 it is 2.
    /// </summary>
    public int NumUnstartedWaves()
    {
        return Proto.Waves.Count - mCurrentWaveIndex - 1;
    }

    public string GetName() { return Proto.Name; }
    /// <summary>
    /// The map reports the player's team for condition checks.
    /// </summary>
    public int GetTeamID() { return CGame.Instance.Player.GetTeamID(); }

    public bool IsFlagSet(eMapFlag flag)
    {
        return Proto.MapFlags.Contains(flag);
    }

    /// <summary>
    /// In endless mode the index wraps, so the wave after the last one previews wave 0. In normal
    /// mode an index past the end sends nothing.
    /// </summary>
    private void BroadcastUpcomingWave( int waveIndex )
    {
        if (Endless)
        {
            waveIndex = waveIndex % Proto.Waves.Count;
        }

        if (waveIndex < Proto.Waves.Count)
        {
            CRDSWave nextWave = Proto.Waves[waveIndex];
            List<IRDSObject> rdsObjects = nextWave.Result as List<IRDSObject>;
            if (rdsObjects.Count > 0)
            {
                NextWaveProtoChangedHandler((rdsObjects[0] as CRDSEntity).ProtoName);
            }
        }
    }

    /// <summary>
    /// Activates the wave's spawner with 1 and its goal with the wave's Count. Indices outside the
    /// wave list are ignored.
    /// </summary>
    private void ShowWaveVisuals(int waveIndex)
    {
        if (waveIndex >= Proto.Waves.Count || waveIndex < 0)
        {
            return;
        }

        CRDSWave nextWaveData = Proto.Waves[waveIndex];
        CreepSpawner spawner = GetCreepSpawner(nextWaveData.MoveType, nextWaveData.SpawnCategory);
        spawner.OnActivatedByWave(1);

        CreepGoal goal = GetCreepGoal(nextWaveData.MoveType, nextWaveData.GoalCategory);
        goal.OnActivatedByWave(nextWaveData.Count);
    }

    /// <summary>
    /// Health is multiplied by 3, or 1.7 for bosses, raised to round^0.9. Round 1 gives 3x, or 1.7x
    /// for a boss. Round 2 gives about 7.8x, or about 2.7x for a boss. Round 0 is left unchanged.
    /// </summary>
    private void UpgradeForEndless(CEntity entity)
    {
        if (!Endless)
        {
            return;
        }

        if (CurrentRoundIndex == 0)
        {
            return;
        }

        if (entity == null)
        {
            return;
        }

        float health = entity.GetMaxHealth();
        health *= Mathf.Pow(entity.IsFlagSet(eEntityFlag.Boss) ? 1.7f : 3f, Mathf.Pow(CurrentRoundIndex, 0.9f));

        entity.StatElement.GetStat<CStatHealth>().SetValue(health, true);
    }

    /// <summary>
    /// Endless and normal play take their drone count and intro prefab from separate proto fields.
    /// </summary>
    public int GetDroneCount()
    {
        if (Endless)
        {
            return Proto.EndlessMapDroneCount;
        }

        return Proto.MapDroneCount;
    }

    public string GetIntroPrefabName()
    {
        if (Endless)
        {
            return Proto.EndlessIntroPrefab;
        }

        return Proto.IntroPrefab;
    }
}
