/*
 * Adds tower visuals to an EntityLink: a squash-in scale tween on enable, a short scale pulse on
 * upgrade, and a turret that turns toward CurrentTarget each frame before the base update runs.
 */
using UnityEngine;
using Holoville.HOTween;

public class TowerEntityLink : EntityLink
{
    public Transform TurretRootTransform;
    public float RotationSpeed = 270f;
    public ISimTargetable CurrentTarget { get; set; }

    protected override void OnEnable()
    {
        if (RootVisual != null)
        {

            // From tweens from a scale of (1,3,1) back to the current scale over a quarter second,
            // overshooting slightly as it lands.
            HOTween.From(RootVisual, .25f, new TweenParms()
                .Prop("localScale", new Vector3(1, 3, 1))
                .Ease(EaseType.EaseOutBack))
                    ;
        }

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        if (RootVisual != null)
        {
            // Puts the visual back at full scale in case disabling cut the enable tween short.
            RootVisual.localScale = Vector3.one;
        }
        base.OnDisable();
    }

    protected override void Update()
    {
        FaceCurrentTarget();
        base.Update();
    }

    private void FaceCurrentTarget()
    {
        // The turret holds still without an entity or turret, while stunned, or without a
        // targetable target.
        if (Entity == null || TurretRootTransform == null)
            return;

        if (Entity.IsStunned())
            return;

        if (CurrentTarget == null)
            return;

        if (!CurrentTarget.CanBeTargeted())
            return;

        Vector3 targetDir = CurrentTarget.GetPosition() - TurretRootTransform.position;
        // Flattened so the turret only yaws; each frame it turns at most RotationSpeed times
        // SimTime.deltaTime degrees.
        targetDir.y = 0;
        targetDir.Normalize();

        TurretRootTransform.rotation = Quaternion.RotateTowards(TurretRootTransform.rotation, Quaternion.LookRotation(targetDir), SimTime.deltaTime * RotationSpeed);
    }

    public Vector3 GetTurretForward()
    {
        return TurretRootTransform.forward;
    }

    public override void OnUpgraded()
    {
        if (RootVisual != null)
        {
            // Kills the enable tween and resets scale so the pulse starts from 1: 0.05 s out to
            // (1.1,1.3,1.1), then 0.15 s back.
            HOTween.Kill(RootVisual);
            RootVisual.localScale = Vector3.one;
            Sequence upgradeSequence = new Sequence();

            upgradeSequence.Append(HOTween.To(RootVisual.transform, .05f, new TweenParms()
                .Prop("localScale", new Vector3(1.1f,1.3f,1.1f))
                .Ease(EaseType.EaseOutQuad)));

            upgradeSequence.Append(HOTween.To(RootVisual.transform, .15f, new TweenParms()
                .Prop("localScale", Vector3.one)
                .Ease(EaseType.EaseInOutQuad)));

            upgradeSequence.Play();
        }
        
    }

}
