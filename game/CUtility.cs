using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Static math and Unity helpers with no shared state. The intercept solver takes its roots from
/// SolveQuadratic. ShakeTransform is a coroutine that must be driven by the caller, and it puts the
/// transform back at its starting local position when it ends.
/// </summary>
public static class CUtility
{
    public static Vector3 RandomXZ()
    {
        var circle = Random.insideUnitCircle;
        // The point lies inside the unit circle moved onto the XZ plane, so its length is at most
        // 1 and it is not normalized.
        return new Vector3(circle.x, 0, circle.y);
    }
    public static Vector3 CalculateParabolicLaunchVelocity(Vector3 launchPos, Vector3 targetPos, Vector3 launchDir)
    {
        var toTarget = targetPos - launchPos;
        var toTargetXz = toTarget;
        toTargetXz.y = 0;
        //the angle between the ground plane and the launch direction
        var theta = Vector3.Angle(launchDir, toTargetXz.normalized);
        //http://gamedev.stackexchange.com/questions/24941/how-to-calculate-potential-projectile-launch-velocity
        //https://en.wikipedia.org/wiki/Trajectory_of_a_projectile#Angle_required_to_hit_coordinate_.28x.2Cy.29
        var vSquared = 0.5f * -Physics.gravity.y * toTargetXz.sqrMagnitude / ((toTargetXz.magnitude * Mathf.Tan(theta * Mathf.Deg2Rad)) + launchPos.y - targetPos.y);
        // vSquared is the squared horizontal speed; dividing its root by cos(theta) gives the
        // speed along launchDir. If the denominator is zero or negative, the target is too high
        // for this angle and the result is infinite or NaN.
        var v = Mathf.Sqrt(vSquared) / Mathf.Cos(theta * Mathf.Deg2Rad);
        return launchDir * v;
    }

    //http://stackoverflow.com/questions/2248876/2d-game-fire-at-a-moving-target-by-predicting-intersection-of-projectile-and-u/2249237#2249237
    //note that this calculates the direction to intercept the target. we still need to determine if the target will be in
    //the path at the time the projectile gets there
    public static bool CalculateInterceptDirection(Vector3 startPos, float ourSpeed, Vector3 targetPos, Vector3 targetDir, float targetSpeed, ref Vector3 launchDir)
    {
        //Quadratic Equation Terms
        var targetVelocity = targetSpeed * targetDir;
        var a = Vector3.Dot(targetVelocity, targetVelocity) - ourSpeed * ourSpeed;
        // When the speeds are equal the equation becomes linear, and that case is not solved here.
        if (a == 0)
        {
            return false;
        }
        // These are the terms of |targetPos - startPos + targetVelocity·t|² = (ourSpeed·t)², solved
        // for the time t.
        var b = 2f * Vector3.Dot(targetVelocity, targetPos - startPos);
        var c = Vector3.Dot(targetPos - startPos, targetPos - startPos);

        float t1 = 0, t2 = 0;
        var numRoots = SolveQuadratic(a, b, c, ref t1, ref t2);
        if (numRoots == 0)
        {
            return false;
        }

        var t = 0f;
        // The smallest positive time is chosen: t1=3 and t2=1 give 1, t1=3 and t2=-1 give 3, and
        // if both are 0 or less there is no intercept.
        if (t1 > 0)
        {
            //if t2 is between 0 and t1, use that
            if (t2 < t1 && t2 > 0)
            {
                t = t2;
            }
            else
            {
                t = t1;
            }
        }
        else if (t2 > 0)
        {
            t = t2;
        }
        else
        {
            return false;
        }

        // The intercept point is where the target will be after time t.
        var interceptPoint = targetPos + targetSpeed * targetDir * t;
        launchDir = (interceptPoint - startPos).normalized;
        return true;
    }

    public static int SolveQuadratic(float a, float b, float c, ref float t1, ref float t2)
    {
        if (a == 0)
        {
            return 0;
        }
        var denom = 2 * a;
        // Example: a=1, b=-3, c=2 gives discriminant 1, so t1=2, t2=1, and the method returns 2.
        var discrim = b * b - 4 * a * c;

        if (discrim < 0)
        {
            return 0;
        }

        var root = Mathf.Sqrt(discrim);
        t1 = (-b + root) / denom;
        t2 = (-b - root) / denom;
        // The roots are equal only when the discriminant is exactly zero, and the floats are
        // compared exactly.
        if (t1 == t2)
        {
            return 1;
        }
        return 2;
    }

    public static GameObject InstantiateAsChild(GameObject prefab, Transform parent)
    {
        if (prefab == null || parent == null)
        {
            return null;
        }
        // The pooled spawn is placed at the parent's pose and then parented to it.
        var go = TrashMan.spawn(prefab, parent.position, parent.rotation);
        if (go != null)
        {
            go.transform.parent = parent;
        }
        return go;
    }

    public static IEnumerator ShakeTransform(Transform tx,
        float duration, float magnitude, float conservation = .5f,
        float damperStartFraction = .75f, bool inverseDamp = false)
    {
        var elapsed = 0f;
        var originalPos = tx.localPosition;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            var fractionComplete = elapsed / duration;
            // The damper stays at 1 until the fraction reaches damperStartFraction, then falls
            // almost linearly toward 0: with .75, a fraction of .875 gives 1 - .125/.26, about
            // .52. The 1.01 keeps the divisor nonzero when the start fraction is 1, and
            // inverseDamp flips the curve so the shake grows.
            var damper = 1f - Mathf.Clamp((fractionComplete - damperStartFraction) / (1.01f - Mathf.Clamp01(damperStartFraction)), 0f, 1f);
            if (inverseDamp)
            {
                damper = 1f - damper;
            }

            var x = (Random.value * 2f) - 1f;
            var y = (Random.value * 2f) - 1f;
            x *= magnitude * damper;
            y *= magnitude * damper;

            // Lerping toward the original by conservation pulls the offset back: .5 halves it. z
            // always keeps its original value.
            tx.localPosition = Vector3.Lerp(new Vector3(x, y, originalPos.z), originalPos, conservation);

            yield return null;
        }

        //force back to original position
        tx.localPosition = originalPos;
    }

    public static void TMProSetTextSafe(TextMeshPro textComponent, string text)
    {
        if (textComponent == null)
        {
            return;
        }
        // The log line names the parent too, when there is one.
        Debug.Log("<color=magenta>" + text + " on " + (textComponent.transform.parent != null ? textComponent.transform.parent.name + "/" : "") + textComponent.name + "</color>");
        textComponent.text = text;
    }
}
