/*
 * Drives a creep along a path from its spawner to its goal, one fixed tick at a time. Construction
 * caches the speed stat and lane and assigns load-balancing buckets. Init or SetGoalPosition asks
 * the Seeker for a path; once OnPathComplete stores it and builds left and right lane vertices,
 * OnFixedUpdate steers toward the current lane waypoint, adjusts speed, rotates, moves and
 * advances the waypoint index until it runs past the end. Falling after a drop or throw, and
 * flying away, are handled each tick before the path check, so they run without a path. Progress
 * to the goal is exposed for other code, and comes from the carrying entity while attached.
 */
using System;
using UnityEngine;
using InControl;
using Pathfinding;

public class CCreepController : CEntityController {
  private Animator mAnimator;

  private Vector3 mGoalPosition;

  // pathing
  private Seeker mSeeker;
  private Path mPath;
  private int mCurrentWaypoint;
  /// <summary>
  /// Waypoints left on the path, recomputed only when a waypoint is passed, so WaypointsToGoal
  /// reports this large start value until the first waypoint is reached.
  /// </summary>
  private uint mClosestWaypointDistanceToGoal = 1000000;
  /// <summary>
  /// Squared straight-line distance from the creep to the last path vertex, refreshed only when a
  /// waypoint is passed.
  /// </summary>
  private float mClosestRealDistanceToGoalSquared = float.PositiveInfinity;


  private int mGroundLayerMask;

  /// <summary>
  /// Holds the goal saved by OverrideGoalPosition; only one override level is kept, so a second
  /// override is refused rather than losing this value.
  /// </summary>
  private Vector3 mOriginalGoalPosition;
  /// <summary>
  /// While set, reaching the end of the path does not call OnReachedGoal; FlyAway also sets it.
  /// </summary>
  private bool mGoalOverridden;

  private CStatSpeed mCreepSpeedStat;

  private bool mFlyingAway;
  private Vector3 mFlyAwayPosition;

  private eRoadLane mLane;
  private Vector3[] mLeftLaneVertices;
  private Vector3[] mRightLaneVertices;

  private bool mUseFormation;

  // for load balancing
  private static uint mRotateFrameInterval = 2;
  /// <summary>
  /// Each new creep takes the next bucket modulo its interval, and both are passed to
  /// GameHook.ShouldFixedBucketUpdate; with interval 2 successive creeps alternate between buckets
  /// 1 and 0, while interval 1 puts every creep in bucket 0.
  /// </summary>
  private static uint mPositionFrameInterval = 1;
  private static uint mOverallRotateBucket = 0;
  private uint mRotateBucket;
  private static uint mOverallPositionBucket = 0;
  private uint mPositionBucket;
  
  
  public CCreepController(CEntity entity) : base(entity) {
    // Ground rays in HitGround hit only the Default and Road layers.
    mGroundLayerMask = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Road"));
    // The lane is read from the map at construction; SetLane can change it later.
    mLane = CGame.Instance.CurrentMap.CurrentLane;

    mCreepSpeedStat = ControlTarget.StatElement.GetStat<CStatSpeed>();

    ConfigureForPerf();
    SetupAnimation();
  }

  public Vector3 GoalPosition {
    get { return mGoalPosition; }
  }

  public CreepSpawner OriginalSpawner { get; protected set; }
  public CreepGoal OriginalGoal { get; protected set; }

  public eRoadLane Lane {
    get { return mLane; }
  }

  public bool OverrideTurningDeceleration { get; set; }

  private void ConfigureForPerf() {
    // The counters are shared by all creeps; incrementing before the modulo gives the first creep
    // bucket 1 when the interval is 2.
    mOverallRotateBucket++;
    mOverallRotateBucket %= mRotateFrameInterval;
    mRotateBucket = mOverallRotateBucket;

    mOverallPositionBucket++;
    mOverallPositionBucket %= mPositionFrameInterval;
    mPositionBucket = mOverallPositionBucket;
  }
  
  public void Init(CreepSpawner spawner, CreepGoal goal) {
    // On null input nothing is stored and no path is requested, so the creep never steers.
    if (spawner == null || goal == null) {
      CLog.Error("spawner or goal is null for creep controller on {0}", ControlTarget);
      return;
    }

    OriginalSpawner = spawner;
    OriginalGoal = goal;
    
    SetGoalPosition(goal.transform.position);
  }

  public void SetGoalPosition(Vector3 goalPosition) {
    // Clearing the path stops OnFixedUpdate steering until the new path arrives.
    mPath = null;
    mCurrentWaypoint = 0;

    mGoalPosition = goalPosition;

    // While carried by another entity no path is requested; after detachment, ProcessFall calls
    // SetupForMovement on landing.
    if (ControlTarget.AttachedTo == null) {
      SetupForMovement();
    }
  }

  public void OverrideGoalPosition(Vector3 overrideGoalPosition) {
    if (mGoalOverridden) {
      CLog.Warn("trying to override goal position when already overridden");
      return;
    }

    mGoalOverridden = true;
    mOriginalGoalPosition = mGoalPosition;
    SetGoalPosition(overrideGoalPosition);
  }

  public void ClearOverride() {
    if (!mGoalOverridden) {
      CLog.Warn("trying to clear override when not overridden");
      return;
    }

    mGoalOverridden = false;
    SetGoalPosition(mOriginalGoalPosition);
  }

  public void SetLane(eRoadLane lane) {
    mLane = lane;
  }

  private void SetupForMovement() {
    SetupPathing();
  }

  public override void OnOwnerDetached() {
    // if i'm a flier, just fall to the ground
    FallToGround();
  }

  public override void OnOwnerThrown() {
    // Dropping the path halts steering; ProcessFall then waits for ground contact before pathing
    // again.
    mPath = null;
    mFalling = true;
    
    base.OnOwnerThrown();
  }

  private void SetupPathing() {
    mSeeker = ControlTarget.ObjectLink.GetComponent<Seeker>();
    // The result arrives through the OnPathComplete callback; until it does, mPath stays null and
    // OnFixedUpdate returns early.
    mSeeker.StartPath(ControlTarget.GetPosition(), mGoalPosition, this.OnPathComplete);
  }

  private void OnPathComplete(Path path) {
    mPath = path;
    mCurrentWaypoint = 0;

    // Whether formation applies is decided once per path, from an offset longer than 0.1 units;
    // the offset itself is read afresh in GetTargetPosForLane.
    mUseFormation = FormationOffset.sqrMagnitude > 0.01f;

    // Lane vertices are rebuilt for each new path because GetTargetPosForLane indexes them by the
    // same waypoint index as vectorPath.
    RecomputeLaneVertices();
  }

  private void RecomputeLaneVertices() {
    // Each vertex gets a horizontal unit side vector, Cross(up, segment direction), averaged over
    // the incoming and outgoing segments. For a path heading +Z the side vector is (1,0,0), so the
    // right vertex sits 0.5 toward +X and the left 0.5 toward -X.
    Array.Resize(ref mLeftLaneVertices, mPath.vectorPath.Count);
    Array.Resize(ref mRightLaneVertices, mPath.vectorPath.Count);

    for (int i = 0; i < mPath.vectorPath.Count; i++) {
      Vector3 nextTangent = Vector3.up;
      if (i < mPath.vectorPath.Count - 1) {
        nextTangent = Vector3.Cross(Vector3.up, (mPath.vectorPath[i + 1] - mPath.vectorPath[i]).normalized);
      }

      Vector3 prevTangent = Vector3.up;
      if (i > 0) {
        prevTangent = Vector3.Cross(Vector3.up, (mPath.vectorPath[i] - mPath.vectorPath[i - 1]).normalized);

        // The last vertex has no outgoing segment, so it copies the incoming side vector.
        if (i == mPath.vectorPath.Count - 1) {
          nextTangent = prevTangent;
        }
      }

      // The first vertex has no incoming segment, so it copies the outgoing side vector.
      if (i == 0) {
        prevTangent = nextTangent;
      }

      Vector3 accumTangent = 0.5f * (prevTangent + nextTangent);

      // Normalizing the average keeps the offset at 0.5 at corners, where averaging two unit
      // vectors gives a shorter one.
      Vector3 outTangent = accumTangent.normalized;

      mLeftLaneVertices[i] = mPath.vectorPath[i] - outTangent * 0.5f;
      mRightLaneVertices[i] = mPath.vectorPath[i] + outTangent * 0.5f;
    }
  }

  private void SetupAnimation() {
    mAnimator = ControlTarget.ObjectLink.GetComponentInChildren<Animator>();
    if (mAnimator != null) {
      // Starting the current state at a random normalized time keeps creeps spawned together from
      // animating in step.
      mAnimator.Play(mAnimator.GetCurrentAnimatorStateInfo(0).nameHash, 0, UnityEngine.Random.Range(0f, 1f));
    }
  }

  public override void OnFixedUpdate() {
    // Base movement from MoveTo, MoveToEntity or FollowEntity runs first.
    base.OnFixedUpdate();

    // Air handling comes before the path check because falling and flying creeps have no path.
    ProcessAir();

    if (mPath == null) {
      return;
    }

    // A stunned creep keeps its waypoint index and resumes from it.
    if (ControlTarget.IsStunned()) {
      return;
    }

    if (ProcessedGoal()) {
      return;
    }

    // calc lane waypoint
    Vector3 laneTargetPos = GetTargetPosForLane(mLane);

    // calc dir
    Vector3 dir = ComputeNextDir(laneTargetPos);

    // Facing is sampled before this tick's move, so ProcessWaypointApproach can tell when the
    // creep has moved past the waypoint.
    bool initiallyFacingWaypoint = FacingWaypoint(dir, true);
      
    // final speed
    float finalSpeed = 0f;
    ApplySpeedModifiers(dir, ref finalSpeed);

    // rotation
    UpdateRotation(dir, finalSpeed);

    // position
    UpdatePosition(dir, finalSpeed);

    if (mAnimator != null) {
      mAnimator.SetFloat("Speed", finalSpeed / 75f);
    }

    // waypoint approach
    ProcessWaypointApproach(laneTargetPos, initiallyFacingWaypoint);
  }


  private void ProcessAir() {
    if (mFalling) {
      ProcessFall();
    }
    else if (mFlyingAway) {
      ProcessFly();
    }
  }

  private bool ProcessedGoal() {
    // An index past the last vertex means the path is done; the path is dropped, so this runs once
    // per path.
    if (mCurrentWaypoint >= mPath.vectorPath.Count) {
      mPath = null;

      if (mAnimator != null) {
        mAnimator.SetFloat("Speed", 0f);
      }

      // only guarded against pathing when this is real; otherwise we are using this controller to path
      // for spawning, and don't want to damage the real lives
      if (!mGoalOverridden) {
        ControlTarget.OnReachedGoal();
      }

      return true;
    }

    return false;
  }

  private Vector3 ComputeNextDir(Vector3 laneTargetPos) {
    Vector3 dir = laneTargetPos - ControlTarget.GetPosition();
    dir.Normalize();
    return dir;
  }

  private void ApplySpeedModifiers(Vector3 desiredDir, ref float finalSpeed) {
    // Only land creeps get turn and incline changes; others use the stat value unchanged.
    bool hasSpeedModifiers = ControlTarget.GetMoveType() == eEntityMoveType.Land;
    if (hasSpeedModifiers) {
      // Turn deceleration writes into the stat itself, so its effect carries across ticks, while
      // the incline change only touches the local copy.
      AdjustSpeedStatForTurn(desiredDir, mCreepSpeedStat);

      float finalSpeedValue = mCreepSpeedStat;

      AdjustSpeedForIncline(desiredDir, ref finalSpeedValue);

      finalSpeed = finalSpeedValue;
    }
    else {
      finalSpeed = mCreepSpeedStat;
    }
  }

  private void UpdateRotation(Vector3 dir, float speed) {
    // rotation
    if (!GameHook.Instance.ShouldFixedBucketUpdate(mRotateFrameInterval, mRotateBucket)) {
      return;
    }

    // The step is the remaining angle times 5·speed·interval·dt, so turning eases in. At speed 2,
    // interval 2 and dt 0.02 the factor is 0.4, covering 40% of the remaining angle per update; a
    // factor of 1 or more snaps straight to the target.
    float turnSpeedCancel = 5f * speed * mRotateFrameInterval;
    Quaternion currentRotation = ControlTarget.GetRotation();
    Quaternion desiredRotation = Quaternion.LookRotation(dir);
    float angleBetween = Quaternion.Angle(currentRotation, desiredRotation);

    ControlTarget.SetRotation(Quaternion.RotateTowards(currentRotation, desiredRotation, angleBetween * turnSpeedCancel * SimTime.deltaFixedTime));
  }

  private void UpdatePosition(Vector3 dir, float speed) {
    if (!GameHook.Instance.ShouldFixedBucketUpdate(mPositionFrameInterval, mPositionBucket)) {
      return;
    }

    // Scaled by the interval like rotation; with the interval at 1 the move is speed·dt per tick.
    Vector3 posDelta = dir * speed * mPositionFrameInterval;
    Vector3 newPos = ControlTarget.GetPosition() + posDelta * SimTime.deltaFixedTime;
    ControlTarget.SetPosition(newPos);
  }

  private void ProcessWaypointApproach(Vector3 laneTargetPos, bool initiallyFacingWaypoint) {
    // waypoint approach
    Vector3 dirToWaypoint = laneTargetPos - ControlTarget.GetPosition();
    // Land creeps ignore height, so a slope does not keep a waypoint from counting as reached.
    if (ControlTarget.GetMoveType() == eEntityMoveType.Land) {
      dirToWaypoint.y = 0f;
    }

    // Advances when within 0.1 units, or when the creep faced the target before moving but not
    // after, meaning it crossed past it.
    if (dirToWaypoint.sqrMagnitude < 0.01f || (initiallyFacingWaypoint && !FacingWaypoint(dirToWaypoint, false))) {
      mCurrentWaypoint++;

      // For example, with 10 vertices, moving on to index 3 leaves 7.
      mClosestWaypointDistanceToGoal = (uint)(mPath.vectorPath.Count - mCurrentWaypoint);
      mClosestRealDistanceToGoalSquared = (mPath.vectorPath[mPath.vectorPath.Count - 1] - ControlTarget.GetPosition()).sqrMagnitude;
    }
  }

  private Vector3 GetTargetPosForLane(eRoadLane lane) {
    Vector3 prelimPos;
    switch (lane) {
      case eRoadLane.Left:
        prelimPos = mLeftLaneVertices[mCurrentWaypoint];
        break;
      case eRoadLane.Center:
        prelimPos = mPath.vectorPath[mCurrentWaypoint];
        break;
      case eRoadLane.Right:
      // Any lane other than Left or Center uses the right-side vertices.
      default:
        prelimPos = mRightLaneVertices[mCurrentWaypoint];
        break;
    }

    if (mUseFormation) {
      // Formation skips the first and last vertex and ramps up with distance from either end. With
      // 20 vertices, waypoint 1 gets 0.25 of the offset, waypoint 2 gets 0.5, and waypoints 4 to
      // 15 get all of it.
      if (mCurrentWaypoint > 0 && mCurrentWaypoint < mPath.vectorPath.Count - 1) {
        float scalar = 1f;
        int waypointsFromEnd = Math.Min(mCurrentWaypoint, mPath.vectorPath.Count - mCurrentWaypoint - 1);
        scalar = Mathf.Min(1f, waypointsFromEnd / 4f);

        // The offset is rotated into the direction of the segment arriving at this waypoint, so it
        // stays relative to the path's direction.
        Quaternion rotation
          = Quaternion.LookRotation(mPath.vectorPath[mCurrentWaypoint] - mPath.vectorPath[mCurrentWaypoint - 1]);

        prelimPos += rotation * FormationOffset * scalar;
      }
    }

    return prelimPos;
  }

  private bool HitGround(ref Vector3 pos, float raycastLength = 1.7f, float raycastStartOffset = 1.5f) {
    RaycastHit hitInfo;
    // Only land move types (per proto) are snapped. The ray starts 1.5 above pos and reaches 1.7,
    // so it finds ground from 1.5 above to 0.2 below.
    if (ControlTarget.GetProto().MoveType == eEntityMoveType.Land && Physics.Raycast(pos + Vector3.up * raycastStartOffset, Vector3.down, out hitInfo, raycastLength, mGroundLayerMask)) {
      pos.y = hitInfo.point.y;
      return true;
    }

    return false;
  }

  private bool FacingWaypoint(Vector3 toWaypoint, bool alreadyNormalized) {
    // A dot of zero or more means the waypoint is within 90 degrees of forward; exactly sideways
    // counts as facing.
    return Vector3.Dot(ControlTarget.GetForwardVector(), alreadyNormalized ? toWaypoint : toWaypoint.normalized) >= 0f;
  }

  public uint WaypointsToGoal() {
    // While carried, the carrier's progress is reported instead of this creep's own.
    if (ControlTarget.AttachedTo != null) {
      return ControlTarget.AttachedTo.GetWaypointsToGoal();
    }

    return mClosestWaypointDistanceToGoal;
  }

  public float GetRealDistanceToGoalSquared() {
    if (ControlTarget.AttachedTo != null) {
      return ControlTarget.AttachedTo.GetRealDistanceToGoalSquared();
    }

    return mClosestRealDistanceToGoalSquared;
  }

  private void FallToGround() {
    mFalling = true;

    // Handing the body to physics with gravity lets it drop; ProcessFall takes it back once it
    // lands.
    ControlTarget.GetGameObject().GetComponent<Rigidbody>().isKinematic = false;
    ControlTarget.GetGameObject().GetComponent<Rigidbody>().useGravity = true;
  }

  private void ProcessFall() {
    if (!mFalling) {
      CLog.Error("ProcessFall but mFalling == false?");
      return;
    }

    // still moving upward
    if (ControlTarget.GetGameObject().GetComponent<Rigidbody>().velocity.y > 0f) return;

    // Ground is checked only once the body stops rising, so a thrown creep is not caught on the
    // way up.
    Vector3 pos = ControlTarget.GetPosition();
    if (HitGround(ref pos)) {
      ControlTarget.GetGameObject().GetComponent<Rigidbody>().isKinematic = true;
      ControlTarget.GetGameObject().GetComponent<Rigidbody>().useGravity = false;
      ControlTarget.SetPosition(pos);
      
      Vector3 dir = ControlTarget.GetForwardVector();
      dir.y = 0f;
      // Flattening the forward vector levels the rotation so the creep stands upright.
      ControlTarget.SetRotation(Quaternion.LookRotation(dir));

      mFalling = false;
      
      // Pathing again from the landing spot to the current goal resumes normal movement.
      SetupForMovement();
      
      if (!string.IsNullOrEmpty(ControlTarget.GetProto().LandedPrefabName)) {
        TrashMan.spawn(CResourceCache.Load(ControlTarget.GetProto().LandedPrefabName) as GameObject, pos, Quaternion.identity);
      }
    }
  }

  public void FlyAway() {
    // Repeat calls do nothing, and ground units are refused.
    if (mFlyingAway) return;

    if (ControlTarget.GetMoveType() != eEntityMoveType.Air) {
      CLog.Error("{0} not an air unit, can't fly away", ControlTarget);
      return;
    }

    mPath = null;
    mFlyingAway = true;
    // The target is 10 units up and 10 along world -Z from the start, whatever the creep's facing.
    mFlyAwayPosition = ControlTarget.GetPosition() + Vector3.up * 10f + Vector3.back * 10f;
    // Marking the goal overridden also makes later OverrideGoalPosition calls warn and return.
    mGoalOverridden = true;
  }

  private void ProcessFly() {
    if (!mFlyingAway) {
      CLog.Error("ProcessFly but mFlyingAway == false?");
      return;
    }

    Vector3 pos = ControlTarget.GetPosition();
    // Flies at three times the speed stat and dies once within 1 unit of the target.
    pos = Vector3.MoveTowards(pos, mFlyAwayPosition, SimTime.deltaFixedTime * mCreepSpeedStat * 3f);
    if ((pos - mFlyAwayPosition).sqrMagnitude < 1f) {
      ControlTarget.Die();
    }
    else {
      ControlTarget.SetPosition(pos);
    }
  }

  private void AdjustSpeedForIncline(Vector3 dir, ref float speed) {
    float angleThresh = CGame.Instance.CurrentMap.Proto.RoadInclineAngleThreshold;
    
    // A threshold of 0 or less turns incline scaling off.
    if (angleThresh > 0f) {
      Vector3 refDir = dir;
      refDir.y = 0f;
      refDir.Normalize();
      float inclineAngle = Vector3.Angle(dir, refDir);
      if (inclineAngle > angleThresh) {
        // With threshold 10, max 30, modifier 2 and a 20 degree slope, percent is 0.5: uphill
        // speed is divided by 1.5 and downhill speed multiplied by 1.5. Slopes past the max give a
        // percent above 1.
        float percent = (inclineAngle - angleThresh) / (CGame.Instance.CurrentMap.Proto.RoadInclineAngleMax - angleThresh);
        if (dir.y > 0) {
          speed = speed * (1f / (1f + percent * (CGame.Instance.CurrentMap.Proto.RoadInclineSpeedModifier - 1f)));
        }
        else {
          speed = speed * (1f + percent * (CGame.Instance.CurrentMap.Proto.RoadInclineSpeedModifier - 1f));
        }
      }
    }
  }

  private void AdjustSpeedStatForTurn(Vector3 desiredDir, CStatSpeed speedStat) {
    if (OverrideTurningDeceleration) {
      return;
    }

    // A rate of 0 turns deceleration off.
    if (ControlTarget.GetProto().TurningDecelerationRate == 0f) {
      return;
    }

    float angleBetween = Vector3.Angle(ControlTarget.GetForwardVector(), desiredDir);
    // Only the part above base decays, multiplied by 1 - min(1, dt·rate) each tick. With rate 5
    // and dt 0.02 the factor is 0.9, so 12 over base 10 becomes 11.8; a rate·dt of 1 or more drops
    // the value straight to base.
    if (angleBetween > ControlTarget.GetProto().TurningDecelerationThreshold && speedStat.Value > speedStat.BaseValue) {
      float speedReduction = 1f - Mathf.Min(1f, SimTime.deltaFixedTime * ControlTarget.GetProto().TurningDecelerationRate);
      speedStat.SetValue(speedStat.BaseValue + speedReduction * (speedStat.Value - speedStat.BaseValue), false);
    }
  }
}
