/*
 * Base controller for entities: it holds the controlled entity and its current target, and runs a
 * simple steering move toward a point, an entity, or an offset from a followed entity. MoveTo,
 * MoveToEntity and FollowEntity each reset the previous move and start a new one. OnFixedUpdate
 * advances that move every tick and reports through the optional callback. The other per-frame and
 * attach hooks are empty for subclasses to override.
 */
using System;
using UnityEngine;

public class CEntityController {
  // actions
  private bool mMovingToPosition;
  private bool mFollowEntity;
  private bool mReachedTarget;
  private Vector3 mTargetPosition;
  private Vector3 mFollowOffset;
  private CEntity mTargetEntity;
  private Action<bool> mMovementCallback;


  /// <summary>
  /// Set by subclasses when the entity drops; IsAirborne and Falling read it.
  /// </summary>
  protected bool mFalling;

  public CEntityController(CEntity controlTarget) {
    ControlTarget = controlTarget;
    CurrentTarget = null;
  }

  public CEntity ControlTarget { get; protected set; }
  public ISimTargetable CurrentTarget { get; protected set; }
  public Vector3 FormationOffset { get; set; }

  public bool Falling {
    get { return mFalling; }
  }

  protected virtual void Reset() {
    mMovingToPosition = false;
    mFollowEntity = false;
    mReachedTarget = false;
    mTargetPosition = Vector3.zero;
    mFollowOffset = Vector3.zero;
    mTargetEntity = null;
    mMovementCallback = null;
  }

  public virtual void Cleanup() {
  }

  public virtual void OnUpdate() {
  }

  /// <summary>
  /// Movement toward a point or entity; a dead target entity ends it with one false callback.
  /// </summary>
  public virtual void OnFixedUpdate() {
    if (mMovingToPosition) {
      // compute target position
      Vector3 targetPosition;
      if (mTargetEntity != null) {
        targetPosition = mTargetEntity.GetPosition();
        if (mFollowEntity) {
          targetPosition += mFollowOffset;
        }

        if (mTargetEntity.Dead) {
          mMovingToPosition = false;
          mTargetEntity = null;
          if (mMovementCallback != null) {
            mMovementCallback(false);
          }
          return;
        }
      }
      else {
        targetPosition = mTargetPosition;
      }

      Vector3 fromTarget = targetPosition - ControlTarget.GetPosition();

      float sqDistance = fromTarget.sqrMagnitude;
      if (sqDistance > 0.1f) {
        float speed = ControlTarget.StatElement.GetStatValue<CStatSpeed>();
        // Inside squared distance 3, speed scales down with it: at 1.5 the entity moves at half
        // speed, easing into the stop.
        if (sqDistance < 3f) {
          speed *= sqDistance / 3f;
        }

        // compute direction
        Vector3 direction = fromTarget.normalized;

        // update position
        Vector3 newPos = ControlTarget.GetPosition() + direction * SimTime.deltaFixedTime * speed;
        ControlTarget.SetPosition(newPos);

        // update rotation
        Vector3 prelimDirection = direction;
        prelimDirection.y = 0f;
        
        // A straight up or down move has no horizontal part, so the current forward is used
        // instead.
        if (Mathf.Approximately(prelimDirection.sqrMagnitude, 0f)) {
          prelimDirection = ControlTarget.GetForwardVector();
          prelimDirection.y = 0f;
        }

        // The normalized flat direction is the horizontal reference that the pitch clamp below
        // rotates from.
        prelimDirection.Normalize();

        // clamp deviation angle to 30 degrees from the horizontal. xy planar facings only right now
        direction = Vector3.RotateTowards(prelimDirection, direction, 0.5235988f, 0f);

        // update rotation
        ControlTarget.SetRotation(Quaternion.RotateTowards(ControlTarget.GetRotation(), Quaternion.LookRotation(direction), SimTime.deltaFixedTime * speed * 90f));
      }

      // Checked against the position after this tick's move.
      if (!mReachedTarget) {
        fromTarget = ControlTarget.GetPosition() - targetPosition;
        // Followers count as arrived within squared distance 3 and keep following, so the true
        // callback fires once. Point and entity moves stop within 0.1.
        if (fromTarget.sqrMagnitude < (mFollowEntity ? 3f : 0.1f)) {
          if (!mFollowEntity) {
            mMovingToPosition = false;
            mTargetEntity = null;
          }

          // Set before the callback, so a new move the callback starts is not marked reached.
          mReachedTarget = true;

          if (mMovementCallback != null) {
            mMovementCallback(true);
          }
        }
      }
    }
  }

  public virtual void OnLateUpdate() {
  }

  public virtual void OnOwnerAttached(CEntity attachedTo) {
  }

  public virtual void OnOwnerDetached() {
  }

  public virtual void OnOwnerThrown() {
  }

  public virtual void SetTarget(ISimTargetable target) {
    if (CurrentTarget == target) return;
    CurrentTarget = target;
  }

  public virtual void MoveTo(Vector3 targetPos, Action<bool> movementCallback = null) {
    Reset();
    mTargetPosition = targetPos;
    mMovingToPosition = true;
    mMovementCallback = movementCallback;
  }

  public virtual void MoveToEntity(CEntity targetEntity, Action<bool> movementCallback = null) {
    Reset();
    mTargetEntity = targetEntity;
    mMovingToPosition = true;
    mMovementCallback = movementCallback;
  }

  public virtual void FollowEntity(CEntity targetEntity, Vector3 offset, Action<bool> movementCallback = null) {
    Reset();
    mTargetEntity = targetEntity;
    mMovingToPosition = true;
    mFollowOffset = offset;
    mMovementCallback = movementCallback;
    mFollowEntity = true;
  }

  public virtual void StopFollowingEntity() {
    // Ends any move without invoking the callback.
    Reset();
  }

  public virtual bool IsAirborne() {
    return mFalling;
  }
}
