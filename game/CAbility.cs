using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base ability state machine: Idle, then Casting when the proto has a cast time, then Executing,
/// then back to Idle. It also acts as the targeter its target finders query, forwarding most
/// queries to the owning entity.
/// </summary>
public class CAbility : ISimTargeter {
    //--------------------------------------------------------------------------------
    //----- Interface
    public CAbility (CAbilityProto proto, CAbilityElement ownerElement) {
		mProto = proto;
        mOwnerElement = ownerElement;
        // Registers with the owner element before any other setup, so the element already holds
        // this ability while the rest of the constructor runs.
        ownerElement.AddAbility(this);

		// Create Target Finders
		for (int ii = 0; ii < proto.TargetFinders.Count; ii++) {
			mTargetFinders.Add(proto.TargetFinders[ii].Create(this));
		}

        // Create Stat Element
        mStatElement = GetProto().StatElementProto.Create(OwnerEntity) as CStatElement;

        // Starts with the proto's initial cooldown rather than the regular one, so a fresh ability
        // can be held back or ready at once.
        CooldownRemaining = proto.InitialCooldown;

        // Hold onto the cooldown rate stat for quick access
        mCooldownStat = OwnerEntity.StatElement.GetStatByProto<CStatCooldownRateProto>() as CStatCooldownRate;

        // Bucket assignment must happen once per instance; every construction advances the shared
        // static counter.
        ConfigureForPerf();
        // Reset forces Idle through SetState. Since State already defaults to Idle, no exit or
        // entry callbacks fire here.
        Reset();
    }

    //----- Public Properties
    public CAbilityElement OwnerElement { get { return mOwnerElement; } }
    public CEntity OwnerEntity { get { return mOwnerElement.OwnerEntity; } }

    // Keep track of the specific combat instance.  Used by abilities that set
    // up combat based on another source  and triggered at specific points.  For example,
    // if abilities X and Y both have weapon W when ability Z kicks off, it's better
    // to use the same instance of W than to regenerate the data.
    public CCombat SourceCombat { get; set; }
    public eAbilityState State { get; protected set; }
    public bool IsRunning { get { return State == eAbilityState.Casting || State == eAbilityState.Executing; } }
    public float CooldownRemaining{ get; protected set; }
    public float CastTimeRemaining { get; protected set; }
    public bool Destroy { get; protected set; }

    //----- Public Methods
    public CAbilityProto GetProto() { return mProto; }
    
    public virtual void OnUpdate () { 
		// Clearing the flag first means the first focus query in each update rescans, and later
		// queries in the same update reuse that list.
		mCachedFocusTargetsThisUpdate = false;
        // Cooldown ticks every update in every state and may go below zero. CanActivate only
        // checks for a value greater than zero.
        UpdateCooldown();
        switch (State) {
            case eAbilityState.Idle:
                if (CanAutoActivate()) {
                    Activate();
                }

                break;
            case eAbilityState.Casting:
                OnCast();
                break;
            case eAbilityState.Executing:
                OnExecute();
                break;
        }
    }

    public virtual void OnFixedUpdate () { }

    // Whether this ability is capable of activating.
    // Do not put any state transitioning code in here or any of the Can.. methods as they are also called by the UI
    public bool CanActivate() {
        // Check if on cooldown
        if (CooldownRemaining > 0) {
            return false;
        }
        // Check if already active
        if (State != eAbilityState.Idle) {
            return false;
        }
        // Check if stunned
        if (mProto.AbilityType == eAbilityType.ACTIVE &&
            OwnerEntity.IsStunned()) {
            return false;
        }

        // Check if an ability already running which is higher priority (lower number is higher priority) 
        if (GetProto().Exclusive && OwnerElement.IsRunningHigherPriorityExclusiveAbility(GetProto().Priority)) {
            return false;
        }

        // This uses the per-update focus cache, so calling CanActivate several times in one
        // update, for example from the UI, scans only once.
        List<ISimTargetable> focusTargets = GetTargets(true);

        // Check if no targets and we need one
        if (GetProto().RequiresTarget && focusTargets.Count == 0) {
            return false;
        }
        // Check if we are facing a target and we need one
        if (GetProto().MustFaceTarget) {
            // The first focus target is the one checked for facing, with a 5.0 tolerance passed to
            // IsFacingTarget.
            if (focusTargets.Count == 0 || !OwnerEntity.IsFacingTarget(focusTargets[0], 5.0f)) {
                return false;
            }
        }
        return true;
    }

    public bool CanAutoActivate()
    {
        // Auto activation is only considered on this instance's bucket frame, roughly one update
        // in six, which spreads target scans across frames.
        if (!GameHook.Instance.ShouldBucketUpdate(mAutoActivateFrameInterval, mAutoActivateBucket))
        {
            return false;
        }
        if (!GetProto().Auto)
        {
            return false;
        }

        return CanActivate();
    }
    
    // Activates the ability, will fail to activate if CanActivate returns false
    // Returns whether it can activates
    public bool Activate() {
        if (!CanActivate()) {
            return false;
        }
        // If is exclusive, cancel all other exclusive abilities running
        if (GetProto().Exclusive) {
            // Other exclusive abilities are canceled only after CanActivate passed, so a failed
            // activation never interrupts them.
            OwnerElement.CancelExclusiveAbilities();
        }
        // A zero or negative cast time skips Casting and goes straight to execution on the same
        // update.
        if (GetProto().CastTime > 0) {
            return SetState(eAbilityState.Casting);
        }
        return SetState(eAbilityState.Executing);
    }

    // Finishes executing an ability, enters cooldown and returns to idle
    protected void Finish() {
        if (State == eAbilityState.Executing) {
            // Only a natural finish counts as an iteration. Cancel does not, so canceled runs
            // never move the ability toward MaxIterations.
            mIterations++;

            // A MaxIterations of zero or less means unlimited. Destroy is only a flag, and
            // removing the ability is left to whoever reads it.
            if ((GetProto().MaxIterations > 0) && (mIterations >= GetProto().MaxIterations)) {
                Destroy = true;
            }

            // The Idle transition runs the end-of-state callbacks, which stop the loops and
            // despawn the effects, before OnCleanup clears any derived data.
            SetState(eAbilityState.Idle);
            OnCleanup();
            Reset();
        }
    }

    // Stop the ability, entering a cooldown
    public virtual void Cancel() { 
        if (State != eAbilityState.Idle) {
            // mCanceled only lasts until the Idle entry just below resets it to false, so it is
            // only true while the exit callbacks run.
            mCanceled = true;
            SetState(eAbilityState.Idle);
            OnCleanup();
            Reset();
        }
    }


    //--------------------------------------------------------------------------------
    //----- Methods for derived classes to override
    // Reset stateful variables
    protected virtual void Reset() {
        SetState(eAbilityState.Idle);
        mElapsed = 0;
    }

    // Called when we stop executing, used to cleanup any data used during one execution
    protected virtual void OnCleanup() { }

    // When the ability begins to cast
    protected virtual void OnStartCast() {
        CastTimeRemaining = GetProto().CastTime;

        PlayAbilitySounds(eAbilityState.Casting, eAbilityStatePhase.Begin);
        // Only a Loop phase returns a handle. It is kept so the matching end callback can stop it.
        mCastingSoundLoop = PlayAbilitySounds(eAbilityState.Casting, eAbilityStatePhase.Loop);

        SpawnAbilityEffect(eAbilityState.Casting, eAbilityStatePhase.Begin);
        mCastingEffectObject = SpawnAbilityEffect(eAbilityState.Casting, eAbilityStatePhase.Loop);
    }

    // When the ability finishes casting (either naturally or canceled).
    protected virtual void OnEndCast() {
        StopAbilitySound(mCastingSoundLoop);
        PlayAbilitySounds(eAbilityState.Casting, eAbilityStatePhase.End);

        if (mCastingEffectObject != null) {
            TrashMan.despawn(mCastingEffectObject);
        }
        SpawnAbilityEffect(eAbilityState.Casting, eAbilityStatePhase.End);
    }

    // When the ability begins execution
    protected virtual void OnStartExecute() {
        // The cooldown starts when execution starts, not when it finishes, so a long Duration
        // overlaps the cooldown.
        CooldownRemaining = GetProto().Cooldown;

        PlayAbilitySounds(eAbilityState.Executing, eAbilityStatePhase.Begin);
        mExecutingSoundLoop = PlayAbilitySounds(eAbilityState.Executing, eAbilityStatePhase.Loop);

        SpawnAbilityEffect(eAbilityState.Executing, eAbilityStatePhase.Begin);
        mExecutingEffectObject = SpawnAbilityEffect(eAbilityState.Executing, eAbilityStatePhase.Loop);
    }

    // When the ability finishes execution (either naturally or canceled).
    protected virtual void OnEndExecute() {
        StopAbilitySound(mExecutingSoundLoop);
        PlayAbilitySounds(eAbilityState.Executing, eAbilityStatePhase.End);

        if (mExecutingEffectObject != null) {
            TrashMan.despawn(mExecutingEffectObject);
        }
        SpawnAbilityEffect(eAbilityState.Executing, eAbilityStatePhase.End);
    }

    // Called during casting
    protected virtual void OnCast() {
        CastTimeRemaining -= SimTime.deltaTime;

        if (CastTimeRemaining <= 0) {
            // Any leftover negative cast time is dropped, and execution starts at zero elapsed.
            SetState(eAbilityState.Executing);
        }
    }

    // Called during executing
    protected virtual void OnExecute() {
        mElapsed += SimTime.deltaTime;

        // A Duration of zero or less never ends on its own. It ends only through Finish from a
        // subclass or through Cancel.
        if (GetProto().Duration > 0 && mElapsed >= GetProto().Duration) {
            Finish();
        }
    }

    //--------------------------------------------------------------------------------
    //----- Public Methods
    // Used to setup a combat needed for the execute phase.
    // To be overridden by derived classes to customize the type and whether a combat object created.
    protected virtual CCombat SetupCombat() {
        CCombat combat;
        if (SourceCombat == null) {
            combat = new CCombat(OwnerEntity);
        } else {
            // Building from SourceCombat lets several abilities share the same source data instead
            // of rebuilding it from the owner.
            combat = new CCombat(SourceCombat);
        }

        // The ability's own stat element is combined on top, so its modifiers apply only to this
        // combat.
        combat.CombineStats(mStatElement);

        if (GetProto().SuppressDamageEffects) {
            combat.SuppressDamageEffects = true;
        }

        return combat;
    }

    // Duration that is left of the current Execute phase, can differ from the proto if it is interrupted
    public virtual float GetRemainingDuration() {
        // This can go negative once mElapsed passes Duration, and it is meaningless when Duration
        // is zero or less.
        return GetProto().Duration - mElapsed;
    }


    //============ HELPER FUNCTIONS

    //-------------------------------------------------------------------------------
    // Called to play the sounds for this ability at the specified game state and state phase.
    //-------------------------------------------------------------------------------
    private PlaySoundResult PlayAbilitySounds(eAbilityState state, eAbilityStatePhase phase) {
        // Get the appropriate list of sound effects to play for this state/phase and play them.
        List<CAbilitySoundInfo> soundInfos = GetProto().GetSoundInfos(state, phase);
        PlaySoundResult playResult = null;
        for (int i = 0; i < soundInfos.Count; ++i) {
            // An empty sound name stops the whole list, so later entries do not play and any loop
            // already started is not returned.
            if (string.IsNullOrEmpty(soundInfos[i].SoundName)) {
                return null;
            }

            if (phase == eAbilityStatePhase.Loop)
            {
                if (playResult != null)
                {
                    // Only the last looping sound is returned. Earlier loops keep playing without
                    // a handle to stop them.
                    CLog.Warn("NYI: tracking of multiple looping sounds for a given state + phase combo");
                }
                playResult = MasterAudio.PlaySound3DFollowTransform(soundInfos[i].SoundName,
                    OwnerEntity.ObjectLink.transform);
            } else {
                MasterAudio.PlaySound3DFollowTransformAndForget(soundInfos[i].SoundName,
                    OwnerEntity.ObjectLink.transform);
            }
        }
        return playResult;
    }

    //-------------------------------------------------------------------------------
    // Called to spawn the FX for this ability at the specified game state and state phase.
    //-------------------------------------------------------------------------------
    private GameObject SpawnAbilityEffect(eAbilityState state, eAbilityStatePhase phase) {
        if (OwnerEntity == null) {
            return null;
        }

        // Retrieve the appropriate effect info for the given phase and state.  
        CAbilityFXInfo effectInfo = GetProto().GetEffectInfo(state, phase);
        if (effectInfo == null) {
            return null;
        }
        
        // If a prefab mapping has been specified, look up the FX prefab to use based on the change.
        string effectName = string.Empty;
        if (!String.IsNullOrEmpty(effectInfo.PrefabMapping)) {
            // A prefab name from the entity's mapping takes precedence over EffectName, so each
            // entity type can use its own effect.
            effectName = OwnerEntity.GetProto().GetPrefabNameForMapping(effectInfo.PrefabMapping);
        }

        // If the prefab mapping is empty or not specified, the fall back to using the store EffectName from the info.
        if (string.IsNullOrEmpty(effectName)) {         
            effectName = effectInfo.EffectName;
        }

        // Bail if we don't have an effect to play.
        if (string.IsNullOrEmpty(effectName)) {
            return null;
        }

        // Try to load the prefab.
        GameObject effectPrefab = CResourceCache.Load(effectName) as GameObject;
        if (effectPrefab == null) {
            CLog.Error("couldn't load prefab for {0}", effectName);
            return null;
        }

        // Determine if we need to use the launch origin position or just the entity's position.
        Vector3 spawnPosition = OwnerEntity.GetPosition();
        // The prefab's own rotation is the default; a launch point, when used and present,
        // overrides both position and rotation.
        Quaternion spawnRotation = effectPrefab.transform.rotation;
        if (effectInfo.UseLaunchPoint) {
            CLaunchPointInfo launchPointInfo = OwnerEntity.GetCurrentLaunchPoint();
            if (launchPointInfo != null) {
                spawnPosition = launchPointInfo.LaunchOrigin.position;
                spawnRotation = launchPointInfo.LaunchOrigin.rotation;
            }
        }

        GameObject effectObject = TrashMan.spawn(effectPrefab, spawnPosition, spawnRotation);

        // Anything can be parented to the entity so it will move with it, including the launch origin
        if (!effectInfo.SpawnDetached) {
            if (effectInfo.UseLaunchPoint) {
                CLaunchPointInfo launchPointInfo = OwnerEntity.GetCurrentLaunchPoint();
                if (launchPointInfo != null) {
                    effectObject.transform.parent = launchPointInfo.LaunchOrigin;
                }
            } else {
                GameObject entityObject = OwnerEntity.GetGameObject();
                if (entityObject != null) {
                    effectObject.transform.parent = entityObject.transform;
                    // This resets the rotation only for entity parenting. The launch point branch
                    // keeps the rotation set at spawn.
                    effectObject.transform.localRotation = Quaternion.identity;
                }
            }
        }

        if (phase == eAbilityStatePhase.Loop) {
            // Only a loop effect is returned for later despawn. Begin and end effects are never
            // tracked after they spawn.
            return effectObject;
        }
        return null;
    }

    //-------------------------------------------------------------------------------
    // Logging
    //-------------------------------------------------------------------------------

    // Wrap the logging in a conditional so it doesn't execute in (full-speed) release builds. 
    [System.Diagnostics.Conditional("DEBUG")]
    protected void AbilityLog(string message) {
    }

	//--------------------------------------------------------------------------------
	//
	//----- ISimTargeter
	public virtual Vector3 GetPosition() {
		return OwnerEntity.GetPosition();
	}

	public virtual Vector3 GetForwardVector() {
		return OwnerEntity.GetForwardVector();
	}

	public virtual Vector3 GetUpVector() {
		return OwnerEntity.GetUpVector();
	}

	public float GetRange() {
		return OwnerEntity.GetRange();
	}

	public void AddCurrentTargets(ref List<ISimTargetable> targets) {
		OwnerEntity.AddCurrentTargets(ref targets);
	}
    
    public int GetTeamID() {
        return OwnerEntity.GetTeamID();
    }

	//--------------------------------------------------------------------------------
	public CElement GetElement<T>() where T : CElementProto {
		return OwnerEntity.GetElement<T>();
	}

	//--------------------------------------------------------------------------------
	//----- CTargeter
	public ISimTargetable GetOwner() { return OwnerEntity; }
    public bool IsTower()
    {
        return OwnerEntity.IsTower();
    }

	//--------------------------------------------------------------------------------
	
    //----- Protected Data
    protected CAbilityProto mProto;
    protected CAbilityElement mOwnerElement;
    protected CStatElement mStatElement;
    protected List<CTargetFinder> mTargetFinders = new List<CTargetFinder>();
    protected CCombat mCombat;
    protected int mIterations;
    private CStatCooldownRate mCooldownStat;

    //----- Protected and Private Data
    protected List<ISimTargetable> mTargets = new List<ISimTargetable>();
    // Adjust this value to change how many update buckets the AutoActivate
    // update steps are spread out over.  This is to share some relatively heavy
    // work in finding targets and seeing if likely to connect and connect on the
    // same frames that may conflict with other calculations a la pathfinding, etc.
    private static uint mAutoActivateFrameInterval = 6;
    private static uint mOverallAutoActivateBuckets = 0;
    private uint mAutoActivateBucket;
    private float mElapsed;
    private bool mCachedFocusTargetsThisUpdate = false;
    protected bool mCanceled = false;

    // Looping sound and FX effect for easier cleanup.
    private PlaySoundResult mCastingSoundLoop;
    private PlaySoundResult mExecutingSoundLoop;
    private GameObject mCastingEffectObject;
    private GameObject mExecutingEffectObject;

    //-------------------------------------------------------------------------------
    // Helpers for managing 3D sound playback.
    //-------------------------------------------------------------------------------
    private void StopAbilitySound(PlaySoundResult soundResult) {

        if (soundResult != null)
        {
            soundResult.ActingVariation.Stop(false);
            // This only clears the local parameter. The caller's field still holds the stopped
            // result.
            soundResult = null;
        }
    }

    //--------------------------------------------------------------------------------
    // Update this instance with respect to which update 'bucket' that it has been assigned 
    //    to and the ability itself is keeping track of its own update bucket cycle so that
    //    all abilities don't have to tick overy 6 ticks but can be sliced over 6
    //--------------------------------------------------------------------------------
    private void ConfigureForPerf()
    {
        mOverallAutoActivateBuckets++;
        // This cycles through 1, 2, 3, 4, 5, 0. For example, the sixth ability created lands in
        // bucket 0 and the seventh in bucket 1.
        mOverallAutoActivateBuckets %= mAutoActivateFrameInterval;
        mAutoActivateBucket = mOverallAutoActivateBuckets;
    }

    protected List<ISimTargetable> GetTargets(bool focus = false)
    {
        // Only focus queries use the cache. A non-focus query always rescans and overwrites
        // mTargets, which is the same list object the cache returns.
        if (focus && mCachedFocusTargetsThisUpdate)
        {
            return mTargets;
        }

        // Call Target Finders
        mTargets.Clear();
        bool foundMatchingFinder = false;

        for (int ii = 0; ii < mTargetFinders.Count; ii++)
        {
        
            if (mTargetFinders[ii].Proto.Focus == focus)
            {
                // This flag is set by any finder whose Focus value matches the
                // query, for focus and non-focus queries alike.
                foundMatchingFinder = true;
                mTargetFinders[ii].AddTargets(ref mTargets);
            }
        }

        if (focus && !foundMatchingFinder)
        {
            // When no focus finder exists, a focus query falls back to the non-focus finders.
            // Their results fill the same shared mTargets list.
            GetTargets(false);
        }

        if (focus)
        {
            mCachedFocusTargetsThisUpdate = true;
        }

        return mTargets;
    }

    //--------------------------------------------------------------------------------

    private void UpdateCooldown() {
        // Update cooldowns based on time elapsed and the modifier on the owner's cooldown stat.
        CooldownRemaining -= SimTime.deltaTime * GetCooldownRate();
    }

    private float GetCooldownRate() {
        float cooldownRate = 1.0f;

        if (mCooldownStat != null) {
            // The stat converts implicitly to a float. When the owner has no cooldown rate stat,
            // the rate is 1.0.
            cooldownRate = mCooldownStat;
        }

        return cooldownRate;
    }

    //-------------------------------------------------------------------------------

    // Sets the state to newState, calling exit and entry callbacks if the state changes.
    private bool SetState(eAbilityState newState) {
        // Nop if new state is the same as current
        if (State == newState) {
            // Returning false for the same state lets Activate report failure instead of running
            // the entry callbacks again.
            return false;
        }

        // Exit the current state.
        switch (State) {
            case eAbilityState.Casting:
                OnEndCast();
                break;
            case eAbilityState.Executing:
                OnEndExecute();
                break;
        }

        // Enter the new state
        State = newState;
        switch (State) {
            case eAbilityState.Idle:
                // Reaching Idle always clears mCanceled, after the exit callbacks have seen it.
                mCanceled = false;
                break;
            case eAbilityState.Casting:
                OnStartCast();
                break;
            case eAbilityState.Executing:
                // The combat is built before OnStartExecute so that overrides and their targets
                // already have mCombat available.
                mCombat = SetupCombat();
                OnStartExecute();
                break;
        }
        return true;
    }

}
