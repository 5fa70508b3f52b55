/*
 * Builds a game unit from a CEntityProto, gives it a pooled GameObject and drives it each frame
 * until it dies or is cleaned up. The constructor creates whichever stat, ability and progression
 * elements the proto defines. Spawn links an EntityLink and a controller and can attach the unit
 * to a parent, and OnSpawned then spawns any child entities the proto lists. OnUpdate and
 * OnFixedUpdate pass work to the controller and the elements, and OnFixedUpdate also caches the
 * transform values that the position getters return. Targetability is cached and recomputed each
 * OnUpdate, and again whenever attach state or a dynamic flag counter passes through zero.
 */
using System.Xml.Serialization;
using System.Runtime.Versioning;
using System.Collections.Generic;
using System;using System.Xml;
using UnityEngine;

/// <summary>
/// One proto to spawn as a child in OnSpawned, with the attach slot index handed to the parent's
/// attach transforms.
/// </summary>
[Serializable]
public struct CAttachEntityInfo
{
  /// <summary>
  /// Read from the element's text, while AttachIndex is read from an XML attribute.
  /// </summary>
  [XmlText]
  public string ProtoName { get; set; }
  [XmlAttribute]
  public int AttachIndex { get; set; }
}

public class CEntity : ISimTargeter, ISimTargetable, ICombatParticipant, IConditionQuery
{
	/// <summary>
	/// Each element is created only when the proto supplies its proto, so any of the three may be
	/// null. The `as` casts also give null if Create returns another type.
	/// </summary>
	public CEntity(CEntityProto proto)
	{
    // Must be set before Reset, because SetDefaultTeamID reads GetProto().
    mProto = proto;

    if (proto.StatElementProto != null)
    {
      StatElement = proto.StatElementProto.Create(this) as CStatElement;
    }

    if (proto.AbilityElementProto != null)
    {
      AbilityElement = proto.AbilityElementProto.Create(this) as CAbilityElement;
    }

    if (proto.ProgressionElementProto != null)
    {
      ProgressionElement = proto.ProgressionElementProto.Create(this) as CProgressionElement;
    }

    AttachedChildren = new List<CEntity>();

		Reset();
	}

  /// <summary>
  /// Stays null until Spawn calls CreateEntityController.
  /// </summary>
  public CEntityController Controller
  {
    get { return mController; }
  }

  public CAbilityElement AbilityElement { get; protected set; }
  public CStatElement StatElement { get; protected set; }
  public CProgressionElement ProgressionElement { get; protected set; }

  public EntityLink ObjectLink
  {
    get { return mObjectLink; }
  }

  /// <summary>
  /// This is a separate chain from AttachedTo, and only GetRootParent walks it.
  /// </summary>
  public CEntity EquipParent
  {
    get; set;
  }

  /// <summary>
  /// Adds up SimTime.deltaTime in OnUpdate while the entity is alive, and is compared with the
  /// proto Lifespan.
  /// </summary>
  public float Elapsed { get; protected set; }
  /// <summary>
  /// Set from the shared static counter on every Spawn, so a respawned entity gets a new ID.
  /// </summary>
  public int ID { get; protected set; }

  public int TeamID { get; protected set; }
  public ICombatParticipant LastDamagedBy { get; protected set; }

  public bool Dead { get; private set; }
  public bool MarkedForDeath { get; set; }

  public CEntity AttachedTo { get; protected set; }

  public bool IsAttached
  {
    get { return AttachedTo != null; }
  }

  public List<CEntity> AttachedChildren { get; protected set; }

	/// <summary>
	/// Gives mDynamicFlags one counter per eEntityFlag value, each starting at -1 (not set).
	/// IsFlagSet and SetFlag index the list by (int)flag, so flag values must lie between 0 and the
	/// enum count minus 1.
	/// </summary>
	public virtual void Reset()
	{
    Dead = false;
    MarkedForDeath = false;
		SetDefaultTeamID();
    mDynamicFlags.Clear();
    for (int i = 0, iEnd = Enum.GetValues(typeof(eEntityFlag)).Length; i < iEnd; ++i)
    {
      mDynamicFlags.Add(-1);
    }
	}

  /// <summary>
  /// Creeps and hazards join team 1, and every other entity type joins team 0.
  /// </summary>
  void SetDefaultTeamID()
  {
    switch (GetProto().EntityType)
    {
      case eEntityType.Creep:
      case eEntityType.Hazard:
        TeamID = 1;
        break;
      default:
        TeamID = 0;
        break;
    }
  }

	/// <summary>
	/// Swaps the handlers for empty delegates, which drops all subscribers and still lets later
	/// invocations run without null checks. It then cleans up the elements and returns the
	/// GameObject to the pool.
	/// </summary>
	public virtual void Cleanup()
	{
    EntityDamagedHandler = delegate { };
    DiedHandler = delegate { };
    EntityStunStatusHandler = delegate(ref bool stunned) { return; };

    if (StatElement != null)
    {
      StatElement.Cleanup();
    }

    if (AbilityElement != null)
    {
      AbilityElement.Cleanup();
    }

    if (ProgressionElement != null)
    {
      ProgressionElement.Cleanup();
    }

		Despawn();
	}

  /// <summary>
  /// Returns early with an error if there is no prefab name or TrashMan gives back null. In that
  /// case ObjectLink and Controller stay null.
  /// </summary>
  public virtual void Spawn(Vector3 position, Quaternion rotation, CEntity attachParent = null, int attachIndex = 0)
  {
    if (string.IsNullOrEmpty(GetProto().PrefabName))
    {
      CLog.Error("no prefab specified for {0}", GetProto());
      return;
    }

    GameObject go = TrashMan.spawn(CResourceCache.Load(GetProto().PrefabName) as GameObject,
      position, rotation);

    if (go == null)
    {
      CLog.Error("couldn't instantiate game object for {0}", GetProto());
      return;
    }

    // Fills the cached transform values now, so the getters are valid before the first
    // OnFixedUpdate refreshes them.
    mLatestPosition = position;
    mLatestRotation = rotation;
    mLatestForward = go.transform.forward;
    mLatestRight = go.transform.right;
    mLatestUp = go.transform.up;

    // If a Rigidbody is present, SetPosition and SetRotation move through physics instead of
    // writing the transform directly.
    if (go.GetComponent<Rigidbody>() != null)
    {
      mRigidBody = go.GetComponent<Rigidbody>();
    }
    
    // Post-increment, so the first entity spawned gets ID 1 and the next gets 2.
    ID = mEntityNumber++;

    mObjectLink = go.GetComponent<EntityLink>();

    if (mObjectLink == null)
    {
      CLog.Warn("no entity link on prefab {0} for {1}, adding one automatically", 
        GetProto().PrefabName, GetProto().Name);

      mObjectLink = go.AddComponent<EntityLink>();
    }

    mCachedObjectLinkTransform = mObjectLink.transform;

    // The controller must exist before the Attach below, because Attach calls OnAttached, which
    // uses mController.
    CreateEntityController();

    mObjectLink.SetLink(this);

    // This checks both the proto flags and the dynamic flags.
    if (IsFlagSet(eEntityFlag.PersistSceneTransition))
    {
      GameObject.DontDestroyOnLoad(go);
    }

    if (attachParent != null)
    {
      attachParent.Attach(this, attachIndex);
    }

    OnSpawned();
  }

  /// <summary>
  /// Spawns each child listed in AttachEntityInfos at this entity's cached pose, passing this
  /// entity as the parent along with the listed slot index. The birth effect is spawned and not
  /// tracked afterwards.
  /// </summary>
  public virtual void OnSpawned()
  {
    if (GetProto().AttachEntityInfos != null)
    {
      for (int i = 0; i < GetProto().AttachEntityInfos.Count; ++i)
      {
        CGame.Instance.SpawnEntity(GetProto().AttachEntityInfos[i].ProtoName,
          GetPosition(), GetRotation(), this, GetProto().AttachEntityInfos[i].AttachIndex);
      }
    }

    if (!string.IsNullOrEmpty(GetProto().BirthPrefabName))
    {
      TrashMan.spawn((CResourceCache.Load(GetProto().BirthPrefabName) as GameObject), GetPosition(), GetRotation());
    }
  }

  /// <summary>
  /// Virtual, so an override can supply a derived controller. OnReachedGoal and the child-loss
  /// handlers test for CCreepController.
  /// </summary>
  public virtual void CreateEntityController()
  {
    mController = new CEntityController(this);
  }

  /// <summary>
  /// Immortal entities ignore Die entirely, so Dead stays false and no handlers run, unless they
  /// have reached the goal.
  /// </summary>
  public void Die()
  {
    // An Immortal flag from the proto can't be cleared through SetFlag, so mReachedGoal is what
    // lets a goal-reaching immortal entity die.
    if (IsFlagSet(eEntityFlag.Immortal) && !mReachedGoal)
    {
      return;
    }

    // Dead and untargetable are set before the handlers run, so listeners already see the entity
    // as dead. Despawn comes last because OnDied still needs the pose and the parent link.
    Dead = true;
	mCanBeTargetedThisUpdate = false;

    DiedHandler(this);

    OnDied();

    Despawn();
  }

  /// <summary>
  /// A goal-reaching entity shows the goal flyout and drops no loot. The parent is told to drop
  /// this child from its list, which can make an air creep parent fly away.
  /// </summary>
  protected virtual void OnDied()
  {
    if (mReachedGoal)
    {
      FlyoutManager.SpawnReachedGoalFlyout(CResourceCache.Load(GetProto().ReachedGoalPrefabName) as GameObject, GetPosition());
    }
    else
    {
      GenerateLoot();
    }

    if (!string.IsNullOrEmpty(GetProto().DeathPrefabName))
    {
      TrashMan.spawn((CResourceCache.Load(GetProto().DeathPrefabName) as GameObject), GetPosition(), GetRotation());
    }

    if (AttachedTo != null)
    {
      AttachedTo.OnAttachedEntityDied(this);
    }

    if (IsFlagSet(eEntityFlag.DetachChildrenOnDeath))
    {
      DetachAllChildren();
    }

    CGame.Instance.OnEntityDied(this);
  }

  /// <summary>
  /// Applies each CRDSReward in the loot table result to the player, and shows a flyout for
  /// currency rewards. It logs an error and does nothing if the named table has no proto.
  /// </summary>
  void GenerateLoot()
  {
    if (string.IsNullOrEmpty(GetProto().LootTable))
    {
      return;
    }

    CLootTableProto lootTableProto = CGame.GameDB.GetProto<CLootTableProto>(GetProto().LootTable);

    if (lootTableProto == null)
    {
      CLog.Error("no proto for loot table {0}", GetProto().LootTable);
      return;
    }

    foreach (var rdsObject in lootTableProto.RewardTable.Result)
    {
      if (rdsObject is CRDSReward)
      {
        (rdsObject as CRDSReward).RewardProto.Apply(CGame.Instance.Player);
        CRewardCurrencyProto currencyProto = (rdsObject as CRDSReward).RewardProto as CRewardCurrencyProto;

        if (currencyProto != null)
        {
          FlyoutManager.SpawnCurrencyFlyout(currencyProto.Reward, GetPosition(), true);
        }
      }
    }

    if (!string.IsNullOrEmpty(lootTableProto.FXPrefab))
    {
      TrashMan.spawn((CResourceCache.Load(lootTableProto.FXPrefab) as GameObject), GetPosition(), GetRotation());
    }

    // Close-call bonus: under 40 waypoints left and a squared distance under 100 (closer than 10
    // units) grant 10 energy. The base versions of both getters return 0, so the bonus applies
    // unless they are overridden.
    if (GetWaypointsToGoal() < 40 && GetRealDistanceToGoalSquared() < 100f)
    {
      CGame.Instance.Player.StatElement.GetStat<CStatEnergy>().AdjustValue(10f, false);

      FlyoutManager.SpawnCloseCallBonusFlyout(10, GetPosition());
    }
  }

	/// <summary>
	/// Does work only while ObjectLink is set, so the second call from Die followed by Cleanup does
	/// nothing.
	/// </summary>
	public virtual void Despawn()
	{
		if (ObjectLink != null)
		{
      ObjectLink.PreDespawn();

      TrashMan.despawn(ObjectLink.gameObject);

      mObjectLink = null;
		}
	}

  public CEntityProto GetProto()
  {
    return mProto;
  }

  /// <summary>
  /// Targetability is recomputed before the Dead check, so CanBeTargeted stays current after death.
  /// For example, with Lifespan 5 the entity dies on the first update where Elapsed reaches 5, and
  /// a Lifespan of 0 turns this off.
  /// </summary>
  public virtual void OnUpdate()
	{
    mCanBeTargetedThisUpdate = InternalCanBeTargeted();

    if (Dead)
    {
      return;
    }

    Elapsed += SimTime.deltaTime;

    if (GetProto().Lifespan > 0f &&
      Elapsed >= GetProto().Lifespan)
    {
      Die();
      return;
    }
    
    if (mController != null)
    {
      mController.OnUpdate();
    }

    AbilityElement.OnUpdate();
    StatElement.OnUpdate();
	}

  /// <summary>
  /// The cached pose is copied before the Dead check, so the getters keep following the transform
  /// after death for as long as the cached transform exists.
  /// </summary>
  public virtual void OnFixedUpdate()
  {
    if (mCachedObjectLinkTransform != null)
    {
      mLatestPosition = mCachedObjectLinkTransform.position;
      mLatestRotation = mCachedObjectLinkTransform.rotation;
      mLatestForward = GetRealForward();
      mLatestRight = mCachedObjectLinkTransform.right;
      mLatestUp = mCachedObjectLinkTransform.up;
    }
    
    if (Dead)
    {
      return;
    }

    if (mController != null)
    {
      mController.OnFixedUpdate();
    }

    AbilityElement.OnFixedUpdate();
    StatElement.OnFixedUpdate();
  }

  /// <summary>
  /// Unlike the other updates, this runs even when the entity is dead.
  /// </summary>
  public virtual void OnLateUpdate()
  {
    if (mController != null)
    {
      mController.OnLateUpdate();
    }
  }

  /// <summary>
  /// Returns world forward when there is no link.
  /// </summary>
  public virtual Vector3 GetRealForward()
  {
    if (mObjectLink != null)
    {
      return mCachedObjectLinkTransform.forward;
    }

    return Vector3.forward;
  }

	/// <summary>
	/// Air units drop their cargo and, with a creep controller, fly away without dying. Ground
	/// units clear the dynamic Immortal flag and die.
	/// </summary>
	public virtual void OnReachedGoal()
	{
    mReachedGoal = true;
    
    if (GetMoveType() == eEntityMoveType.Air)
    {
      DetachAllChildren();

      // hit the goal so let dropship fly away
      if (mController is CCreepController)
      {
        (mController as CCreepController).FlyAway();
      }
    }
    else
    {
      // in case this was an immortal creep still give him death
      if (IsFlagSet(eEntityFlag.Immortal))
      {
        SetFlag(eEntityFlag.Immortal, false);
      }

      Die();
    }
	}

    /// <summary>
    /// Writes the transform directly, bypassing any Rigidbody. mLatestRotation doesn't change until
    /// the next OnFixedUpdate.
    /// </summary>
    public void SetOrientation(Quaternion orientation)
    {
        mCachedObjectLinkTransform.rotation = orientation;
    }

  /// <summary>
  /// Returns the cached value, which OnFixedUpdate and SetPosition refresh.
  /// </summary>
  public Vector3 GetPosition()
  {
    return mLatestPosition;
  }

  /// <summary>
  /// The cache is updated at once, so GetPosition returns the requested position even before
  /// physics applies MovePosition.
  /// </summary>
  public void SetPosition(Vector3 position)
  {
    if (mRigidBody != null)
    {
      mRigidBody.MovePosition(position);
    }
    else
    {
      mCachedObjectLinkTransform.position = position;
    }

    mLatestPosition = position;
  }

  public Quaternion GetRotation()
  {
    return mLatestRotation;
  }

  public void SetRotation(Quaternion rotation)
  {
    if (mRigidBody != null)
    {
      mRigidBody.MoveRotation(rotation);
    }
    else
    {
      mCachedObjectLinkTransform.rotation = rotation;
    }

    mLatestRotation = rotation;
  }

  public Vector3 GetForwardVector()
  {
    return mLatestForward;
  }

  public Vector3 GetRightVector()
  {
    return mLatestRight;
  }

  public Vector3 GetUpVector()
  {
    return mLatestUp;
  }

  /// <summary>
  /// Returns null once the entity has despawned.
  /// </summary>
  public CLaunchPointInfo GetCurrentLaunchPoint()
  {
    if (mObjectLink != null)
    {
      return mObjectLink.GetCurrentLaunchPoint();
    }

    return null;
  }

  /// <summary>
  /// Requires a spawned entity, since there is no check for a null link.
  /// </summary>
  public void CycleLaunchPoint()
  {
    mObjectLink.CycleLaunchPoint();
  }

  /// <summary>
  /// Without an impact transform, DummyImpact is rotated by the cached rotation and added to the
  /// position. For example, at the origin with a 90° yaw, DummyImpact (0,1,1) gives (1,1,0).
  /// </summary>
  public  Vector3 GetImpactPoint()
  {
    if (mObjectLink == null || mObjectLink.ImpactPoint == null)
    {
      return mLatestPosition + (mLatestRotation * GetProto().DummyImpact);
    }
    else
    {
      return mObjectLink.ImpactPoint.position;
    }
  }

  /// <summary>
  /// Nothing changes if the slot or SetAttached fails. On success the child is reparented to the
  /// slot at this parent proto's DummyAttach offset, with identity local rotation.
  /// </summary>
  public bool Attach(CEntity entityToAttach, int attachIndex)
  {
    if (entityToAttach == null)
    {
      return false;
    }
    
    Transform attachTransform = GetAttachTransform(attachIndex);

    if (attachTransform == null)
    {
      CLog.Error("no valid attach transform found on {0} for attach index {1}", this, attachIndex);
      return false;
    }

    if (!entityToAttach.SetAttached(this))
    {
      return false;
    }

    AttachedChildren.Add(entityToAttach);

    entityToAttach.GetGameObject().transform.parent = attachTransform;
    entityToAttach.ObjectLink.transform.localPosition = GetProto().DummyAttach;
    entityToAttach.ObjectLink.transform.localRotation = Quaternion.identity;

    entityToAttach.OnAttached(this);
    
    return true;
  }

  /// <summary>
  /// Refuses a second parent. Targetability is recomputed because a ShieldedAttached parent hides
  /// its children.
  /// </summary>
  protected bool SetAttached(CEntity attachedTo)
  {
    if (AttachedTo != null)
    {
      CLog.Error("{0} is already attached to {1}", this, AttachedTo);
      return false;
    }

    AttachedTo = attachedTo;
	mCanBeTargetedThisUpdate = InternalCanBeTargeted();

    return true;
  }

  /// <summary>
  /// Walks backwards because each DetachFromParent removes the child from this list through
  /// OnAttachedEntityDetached. The last removal can also trigger FlyAway.
  /// </summary>
  public bool DetachAllChildren()
  {
    for (int i = AttachedChildren.Count - 1; i >= 0; --i)
    {
      AttachedChildren[i].DetachFromParent();
    }

    AttachedChildren.Clear();

    return true;
  }

  /// <summary>
  /// The parent is notified first so it can update its list. Scale is reset to one after
  /// unparenting, then targetability is recomputed and OnDetached informs the controller.
  /// </summary>
  public bool DetachFromParent()
  {
    if (AttachedTo == null)
    {
      CLog.Error("{0} not attached to anything, something went wrong", this);
      return false;
    }

    AttachedTo.OnAttachedEntityDetached(this);

    ObjectLink.transform.parent = null;
    ObjectLink.transform.localScale = Vector3.one;

    AttachedTo = null;
	mCanBeTargetedThisUpdate = InternalCanBeTargeted();

    MasterAudio.PlaySound3DAtTransformAndForget("cargo detach", ObjectLink.transform);

    OnDetached();

    return true;
  }

  /// <summary>
  /// An air creep that loses its last child flies away. The same rule applies when a child is
  /// detached.
  /// </summary>
  protected virtual void OnAttachedEntityDied(CEntity childEntity)
  {
    AttachedChildren.Remove(childEntity);

    // we're a tanker with all children lost and we're a creep, so we should fly away
    if (GetMoveType() == eEntityMoveType.Air && 
      AttachedChildren.Count == 0 && 
      mController is CCreepController)
    {
      (mController as CCreepController).FlyAway();
    }
  }

  protected virtual void OnAttachedEntityDetached(CEntity childEntity)
  {
    AttachedChildren.Remove(childEntity);

    // we're a tanker with all children lost and we're a creep, so we should fly away
    if (GetMoveType() == eEntityMoveType.Air && 
      AttachedChildren.Count == 0 &&
      mController is CCreepController)
    {
      (mController as CCreepController).FlyAway();
    }
  }

  /// <summary>
  /// Both this and OnDetached require a controller, which Spawn creates.
  /// </summary>
  protected virtual void OnAttached(CEntity attachedTo)
  {
    mController.OnOwnerAttached(attachedTo);
  }

  protected virtual void OnDetached()
  {
    mController.OnOwnerDetached();
  }

  /// <summary>
  /// Requires a spawned entity with a link.
  /// </summary>
  public Transform GetAttachTransform(int index)
  {
    return mObjectLink.GetAttachTransform(index);
  }

  /// <summary>
  /// Formats as the proto text, a space, then the ID.
  /// </summary>
  public override string ToString()
  {
    return string.Format("{0} {1}", GetProto().ToString(), ID);
  }

  public virtual void SetTeamID(int teamID)
  {
    TeamID = teamID;
  }

  /// <summary>
  /// The health stat is looked up lazily and cached. The method returns 0 when there is no such
  /// stat.
  /// </summary>
  public float GetHealth()
  {
    if (mHealthStat == null)
    {
      mHealthStat = StatElement.GetStat<CStatHealth>();
    }

    if (mHealthStat != null)
    {
      return mHealthStat.Value;
    }
    else
    {
      return 0f;
    }
  }

  /// <summary>
  /// BaseValue is taken as the maximum health.
  /// </summary>
  public float GetMaxHealth()
  {
    if (mHealthStat == null)
    {
      mHealthStat = StatElement.GetStat<CStatHealth>();
    }

    if (mHealthStat != null)
    {
      return mHealthStat.BaseValue;
    }
    else
    {
      return 0f;
    }
  }

  /// <summary>
  /// For example, 50 health out of 200 gives 0.25. A maximum of 0 returns 0 instead of dividing.
  /// </summary>
  public float GetHealthFraction()
  {
    float maxHealth = GetMaxHealth();
    return maxHealth == 0f ? 0f : GetHealth() / maxHealth;
  }

  public float GetHealthDeficit()
  {
    return GetMaxHealth() - GetHealth();
  }

  /// <summary>
  /// Refills shields to their BaseValue, and does nothing if the entity has no shield stat.
  /// </summary>
  public void ChargeShieldsToFull()
  {
    CStatShields statShields = StatElement.GetStat<CStatShields>();

    if (statShields != null)
    {
      statShields.SetValue(statShields.BaseValue, false);
    }
  }

  /// <summary>
  /// A flag counts as set if the proto lists it or its dynamic counter is at least 0.
  /// </summary>
  public bool IsFlagSet(eEntityFlag flag)
  {
    for (int i = 0; i < GetProto().EntityFlags.Count; ++i)
    {
      if (GetProto().EntityFlags[i] == flag)
      {
        return true;
      }
    }

    bool dynamicFlag = false;
    if (mDynamicFlags[(int)flag] >= 0)
    {
      dynamicFlag = true;
    }

    return dynamicFlag;
  }

  /// <summary>
  /// Works as a nesting counter: true, true, false moves it -1→0→1→0, and it is still set. Only a
  /// further false back to -1 clears it. Targetability is recomputed whenever either the old or new
  /// value is 0.
  /// </summary>
  public void SetFlag(eEntityFlag flag, bool value)
  {
    if (!value && mDynamicFlags[(int)flag] == -1)
    {
      CLog.Warn("trying to set dynamic flag to false when it has never been set to true");
      return;
    }

    int oldValue = mDynamicFlags[(int)flag];
    mDynamicFlags[(int)flag] += value ? 1 : -1;
    int newValue = mDynamicFlags[(int)flag];

    if (oldValue != newValue)
    {
      if (oldValue == 0 || newValue == 0)
      {
		mCanBeTargetedThisUpdate = InternalCanBeTargeted();
      }
    }
  }

	public virtual void ActivateAllAbilities()
	{
		AbilityElement.ActivateAllAbilities();
	}

	/// <summary>
	/// Follows EquipParent upward until it reaches an entity with none.
	/// </summary>
	public CEntity GetRootParent()
	{
		if (EquipParent == null)
		{
			return this;
		}

		return EquipParent.GetRootParent();
	}

  /// <summary>
  /// Both vectors are flattened onto the XZ plane, so height differences are ignored. Facing
  /// requires an angle strictly below maxAngle, which is 5° by default.
  /// </summary>
  public virtual bool IsFacingTarget(ISimTargetable target, float maxAngle = 5.0f)
  {
    Vector3 toTarget = target.GetPosition() - GetPosition();
    toTarget.y = 0f;

    toTarget.Normalize();

    Vector3 myForward = GetForwardVector();

    myForward.y = 0f;
    myForward.Normalize();

    return Vector3.Angle(myForward, toTarget) < maxAngle;
  }

  /// <summary>
  /// Starts false, and each subscriber may set the value through the ref. The result is whatever
  /// holds after all subscribers have run.
  /// </summary>
  public virtual bool IsStunned()
  {
    bool stunned = false;

    EntityStunStatusHandler(ref stunned);

    return stunned;
  }

  public virtual uint GetUpgradeLevel()
  {
    if (ProgressionElement == null)
    {
      return 0;
    }

    return ProgressionElement.Level;
  }

  public virtual bool HasUpgradesRemaining()
  {
    if (ProgressionElement == null)
    {
      return false;
    }

    if (!ProgressionElement.CanLevelUp())
    {
      return false;
    }

    return true;
  }

  public virtual CCostCurrencyProto GetUpgradeCost()
  {
    if (ProgressionElement == null)
    {
      return null;
    }

    return ProgressionElement.GetLevelUpCost();
  }

  /// <summary>
  /// Checks levels, then spends the cost, then levels up. If spending fails, the level is
  /// unchanged.
  /// </summary>
  public virtual bool Upgrade()
  {
    if (!HasUpgradesRemaining())
    {
      return false;
    }

    CCostCurrencyProto cost = GetUpgradeCost();

    if (!CGame.Instance.Player.SpendCost(cost))
    {
      return false;
    }

    return ProgressionElement.LevelUp();
  }

  public virtual bool CanThrow()
  {
    if (IsFlagSet(eEntityFlag.Unthrowable))
    {
      return false;
    }

    if (Dead)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Unless throwAirborneTargets is set, only kinematic bodies are thrown. The body then becomes
  /// dynamic with gravity, and gets a random spin with a magnitude below 10. A Rigidbody on the
  /// link is required.
  /// </summary>
  public void Throw(Vector3 throwVel, bool throwAirborneTargets = false)
  {
    if (!CanThrow())
    {
      return;
    }

    if (!throwAirborneTargets && !mObjectLink.GetComponent<Rigidbody>().isKinematic)
    {
      return;
    }

    mObjectLink.GetComponent<Rigidbody>().isKinematic = false;
    mObjectLink.GetComponent<Rigidbody>().useGravity = true;
    mObjectLink.GetComponent<Rigidbody>().velocity = throwVel;

    mObjectLink.GetComponent<Rigidbody>().angularVelocity = UnityEngine.Random.insideUnitSphere * 10f;
    mController.OnOwnerThrown();
  }

  public virtual bool IsAirborne()
  {
    if (Controller == null)
    {
      return false;
    }

    return Controller.Falling;
  }

  /// <summary>
  /// Adds the controller's CurrentTarget as it is, without checking it.
  /// </summary>
  public virtual void AddCurrentTargets(ref List<ISimTargetable> targets)
  {
    if (mController != null)
    {
      targets.Add(mController.CurrentTarget);
    }
  }

  public int GetTeamID()
  {
    return TeamID;
  }

  public string GetName() { return GetProto().Name; }
  public bool AllEnemiesDefeated() { return CGame.Instance.CurrentMap != null && CGame.Instance.CurrentMap.AllEnemiesDefeated(); }

  /// <summary>
  /// The range stat is cached on first use and is expected to exist.
  /// </summary>
  public float GetRange()
  {
    if (mRangeStat == null)
    {
      mRangeStat = StatElement.GetStat<CStatRange>();
    }

    return mRangeStat.Value;
  }

  /// <summary>
  /// Maps an element proto type to this entity's element. Any other type returns null.
  /// </summary>
  public CElement GetElement<T>() where T : CElementProto
  {
    Type t = typeof(T);
    if (t == typeof(CProgressionElementProto))
    {
      return ProgressionElement;
    }
    else if (t == typeof(CStatElementProto))
    {
      return StatElement;
    }
    else if (t == typeof(CAbilityElementProto))
    {
      return AbilityElement;
    }
    else
    {
      return null;
    }
  }

  public delegate void OnEntityDamagedDelegate(CCombat combat, float healthDamage, float shieldDamage);

  /// <summary>
  /// These handlers start as empty delegates, so they can be invoked without null checks.
  /// </summary>
  public OnEntityDamagedDelegate EntityDamagedHandler = delegate (CCombat combat, float healthDamage, float shieldDamage) { };

  public delegate void OnDiedDelegate(CEntity entity);

  public OnDiedDelegate DiedHandler = delegate (CEntity entity) { };

  public delegate void OnEntityStunStatusDelegate(ref bool stunned);

  public OnEntityStunStatusDelegate EntityStunStatusHandler = delegate(ref bool stunned) { return; };

  public ISimTargetable GetOwner()
  {
    return this;
  }

  public bool IsTower()
  {
    return GetProto().EntityType == eEntityType.Tower;
  }

  /// <summary>
  /// Returns the value cached by the last recompute, not a fresh evaluation.
  /// </summary>
  public bool CanBeTargeted()
  {
    return mCanBeTargetedThisUpdate;
  }

  public bool CanBeTargetedBy(ISimTargeter targeter)
  {
    if (!CanBeTargeted())
    {
      return false;
    }

    if (IsFlagSet(eEntityFlag.UntargetableByTowers) && targeter.IsTower())
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Dead or unlinked entities can't be targeted. Non-boss entities marked for hacking are hidden,
  /// as are children of a ShieldedAttached parent and entities whose abilities deny targeting.
  /// </summary>
  private bool InternalCanBeTargeted()
  {
    if (Dead)
    {
      return false;
    }

    if (IsFlagSet(eEntityFlag.Untargetable))
    {
      return false;
    }

    if (IsFlagSet(eEntityFlag.TargetedForHacking) && !IsFlagSet(eEntityFlag.Boss))
    {
      return false;
    }

    if (AttachedTo != null && AttachedTo.IsFlagSet(eEntityFlag.ShieldedAttached))
    {
      return false;
    }

    if (ObjectLink == null)
    {
      return false;
    }

    if (AbilityElement != null && !AbilityElement.IsOwnerTargetable())
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Only a free, targetable, grounded and unstunned entity not already marked for hacking can be
  /// hacked.
  /// </summary>
  public virtual bool CanBeHacked()
  {
    if (IsFlagSet(eEntityFlag.TargetedForHacking))
    {
      return false;
    }

    if (AttachedTo != null)
    {
      return false;
    }

    if (!CanBeTargeted())
    {
      return false;
    }

    if (IsAirborne())
    {
      return false;
    }

    if (IsStunned())
    {
      return false;
    }

    return true;
  }

  public GameObject GetGameObject()
  {
    if (ObjectLink == null)
    {
      return null;
    }
    return ObjectLink.gameObject;
  }

  /// <summary>
  /// The base returns 0, which GenerateLoot's close-call check treats as near the goal.
  /// </summary>
  public virtual uint GetWaypointsToGoal()
  {
    return 0;
  }

  public virtual float GetRealDistanceToGoalSquared()
  {
    return 0f;
  }

  /// <summary>
  /// An attached entity takes its move type from the chain of parents, so cargo under an air
  /// carrier counts as Air.
  /// </summary>
  public virtual eEntityMoveType GetMoveType()
  {
    if (AttachedTo != null)
    {
      return AttachedTo.GetMoveType();
    }
    else
    {
      return GetProto().MoveType;
    }
  }

  /// <summary>
  /// Returns 1 when the entity has no selectable component.
  /// </summary>
  public virtual float GetReticleScaleMultiplier()
  {
    if (mObjectLink != null && mObjectLink.SelectableComponent != null)
    {
      return mObjectLink.SelectableComponent.SelectedScale;
    }

    return 1f;
  }

  // IConditionQuery interface
  public CStatElement GetStatElement()
  {
    return StatElement;
  }

  /// <summary>
  /// The source is recorded before subscribers run, so they can read LastDamagedBy.
  /// </summary>
  public void OnDamaged(CCombat combat, float healthDamage, float shieldDamage)
  {
    LastDamagedBy = combat.Source;

    EntityDamagedHandler(combat, healthDamage, shieldDamage);
  }

	protected CEntityProto mProto;
  protected CEntityController mController;

  protected EntityLink mObjectLink;
  /// <summary>
  /// Cached in Spawn and read by the setters and by OnFixedUpdate.
  /// </summary>
  protected Transform mCachedObjectLinkTransform;

	/// <summary>
	/// Static, so every entity shares it and draws its ID from it.
	/// </summary>
	static int mEntityNumber = 1;

  /// <summary>
  /// This and the following fields are the pose cache that the getters return.
  /// </summary>
  Vector3 mLatestPosition = Vector3.zero;
  Quaternion mLatestRotation = Quaternion.identity;
  Vector3 mLatestForward = Vector3.forward;
  Vector3 mLatestRight = Vector3.right;
  Vector3 mLatestUp = Vector3.up;
  Rigidbody mRigidBody;

  CStatHealth mHealthStat;
  CStatRange mRangeStat;

  bool mReachedGoal;

  /// <summary>
  /// One counter per flag: -1 means not set, and 0 or more means set.
  /// </summary>
  List<int> mDynamicFlags = new List<int>();

	bool mCanBeTargetedThisUpdate = true;
}
