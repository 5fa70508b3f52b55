/*
 * Runs a timed barrage power. After an initial delay, at random intervals, it spawns a randomly
 * chosen projectile at a random point in a rectangle centred on the camera and turned to its
 * horizontal heading. Each projectile drops straight down with random spin, and a reticle marks
 * the ground spot. mShotsFired and mNextShotTime carry state between frames, and the power
 * finishes once MaxShots shots have been fired. The HUD is bound from start until cleanup.
 */
using UnityEngine;

public class CAbilityVRPowerMassTransit : CAbilityVRPower {
    GameObject                  mReticlePrefab;

    int mShotsFired;
    float mNextShotTime;

    public CAbilityVRPowerMassTransit(CAbilityVRPowerProto proto, CAbilityElement ownerElement) : base(proto, ownerElement) {
        mReticlePrefab = CResourceCache.Load(GetProto().DropLocationReticlePrefab) as GameObject;
    }

    public CAbilityVRPowerMassTransitProto GetProto() {
        return mProto as CAbilityVRPowerMassTransitProto;
    }

    protected override void OnCleanup() {
        UIVRPowerMassTransitHUD.SetRunningVRPower(null);

        base.OnCleanup();
    }

    protected override void OnStartExecute() {
        mShotsFired = 0;
        // The first shot is due after InitialLaunchDelay plus one random interval. At time 10,
        // with a delay of 1 and intervals of 0.5 to 1.5, it fires between 11.5 and 12.5.
        CalculateNextShotTime(GetProto().InitialLaunchDelay);

        UIVRPowerMassTransitHUD.SetRunningVRPower(this);

        base.OnStartExecute();
    }

    protected override void OnExecute() {
        if (mShotsFired >= GetProto().MaxShots) {
            Finish();
            return;
        }

        // At most one shot fires per frame, so intervals shorter than a frame lower the real rate.
        if (SimTime.time >= mNextShotTime) {
            FireShot();
        }

        base.OnExecute();
    }

    void FireShot() {
        Transform cameraTransform = CameraManager.Instance.GetCameraTransform(eCameraType.Primary);
        Vector3 launchPoint = GetProto().LaunchAreaCenter;
        // Offsets of up to half the width on x and half the depth on z, in area-local space before
        // rotation.
        launchPoint.x += Random.Range(-1.0f, 1.0f) * GetProto().LaunchAreaWidth * 0.5f;
        launchPoint.z += Random.Range(-1.0f, 1.0f) * GetProto().LaunchAreaDepth * 0.5f;
            
        // Cast forward 'up' to the XZ plane
        Vector3 forward = cameraTransform.forward;
        forward.y = 0;
        forward.Normalize();

        // Rotate the launch area around the camera
        launchPoint = Quaternion.FromToRotation(Vector3.forward, forward) * launchPoint;

        // Translate
        launchPoint.x += cameraTransform.position.x;
        // Only x and z are moved, so the launch height stays at LaunchAreaCenter.y in world space.
        launchPoint.z += cameraTransform.position.z;

        // Snap to vertical height
        Vector3 groundPoint = launchPoint - Vector3.up * GetProto().LaunchAreaCenter.y;

        // The ground point is used only for these debug crosshairs.
        Debug.DrawLine(groundPoint - Vector3.right, groundPoint + Vector3.right, Color.red, 0.5f, false);
        Debug.DrawLine(groundPoint - Vector3.forward, groundPoint + Vector3.forward, Color.red, 0.5f, false);

        // Integer Random.Range excludes the upper bound, so each list entry is equally likely.
        string launchProjectile = GetProto().LaunchedProjectiles[Random.Range(0, GetProto().LaunchedProjectiles.Count)];
        Vector3 launchDirection = -Vector3.up;
        Quaternion projectileRotation = Quaternion.LookRotation(Random.onUnitSphere);
        CProjectile projectile = CGame.Instance.SpawnEntity(launchProjectile, launchPoint, projectileRotation) as CProjectile;
        // Team and source come from the owner's root parent, so hits count for the top-level
        // entity.
        projectile.SetTeamID(OwnerEntity.GetRootParent().TeamID);
        projectile.SetSource(OwnerEntity.GetRootParent());
        projectile.SetBaseCombat(mCombat);

        // Setup projectile's velocity
        Vector3 newVelocity = launchDirection.normalized * projectile.StatElement.GetStat<CStatSpeed>();
        projectile.SetVelocity(newVelocity);
        float angularVelocity = Random.Range(GetProto().LaunchAngularVelocityMin, GetProto().LaunchAngularVelocityMax);
        projectile.SetAngularVelocity(angularVelocity * Random.onUnitSphere);

        // Spawn a reticle at the ground impact point
        TrashMan.spawn(mReticlePrefab, new Vector3(launchPoint.x, 0.0f, launchPoint.z), new Quaternion());

        // Adjust post-fire vars
        ++mShotsFired;
        CalculateNextShotTime();
    }

    void CalculateNextShotTime(float delay = 0.0f) {
        // The delay is added only when passed; later shots use 0, giving just the random interval.
        mNextShotTime = delay + SimTime.time + Random.Range(GetProto().LaunchIntervalMin, GetProto().LaunchIntervalMax);
    }
}
