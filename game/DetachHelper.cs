/*
 * Lets an object outlive its parent being disabled, as AutoDetachChildren drives it.
 * OnParentDisabling unparents it and stops particle emission, so existing particles remain but no
 * new ones start. OnParentEnabled puts it back at the parent's origin with no local rotation,
 * restarts its particles from empty and briefly hides its trail.
 */
using UnityEngine;
using System.Collections;

public class DetachHelper : MonoBehaviour
{
    protected TrailRenderer mTrail;
    /// <summary>
    /// Trail length saved in Awake and restored by ResetTrails.
    /// </summary>
    protected float mTrailTime;
    protected Coroutine mResetTrailCoroutine;

    private void Awake()
    {
        mTrail = gameObject.GetComponent<TrailRenderer>();
        if (mTrail != null)
        {
            mTrailTime = mTrail.time;
        }
    }
    public void OnParentDisabling()
    {
        if (transform != null)
        {
            transform.parent = null;
        }
        else
        {
            CLog.Error("ERTJ: transform is null on DetachHelper");
        }

        if (GetComponent<ParticleSystem>() != null)
        {
            GetComponent<ParticleSystem>().enableEmission = false;
        }
    }

    public void OnParentEnabled(Transform parent)
    {
        transform.parent = parent;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        if (GetComponent<ParticleSystem>() != null)
        {
            GetComponent<ParticleSystem>().Clear(true);
            GetComponent<ParticleSystem>().enableEmission = true;
            GetComponent<ParticleSystem>().Simulate(0.0f, true, true);
            GetComponent<ParticleSystem>().Play();
        }

        //reset the trails but at the end of the frame.  we don't want 2 trails going at the same time trailing from the furthest points of the map
        if (mTrail != null)
        {
            // Stopping an earlier reset first keeps its late restore from interleaving with this
            // one.
            if (mResetTrailCoroutine != null)
            {
                StopCoroutine(mResetTrailCoroutine);
            }

            mResetTrailCoroutine = StartCoroutine(ResetTrails());
        }
    }

    /// <summary>
    /// Zero time drops the old trail points; the saved length returns at the end of the frame.
    /// </summary>
    private IEnumerator ResetTrails()
    {
        mTrail.time = 0.0f;
        yield return new WaitForEndOfFrame();
        mTrail.time = mTrailTime;
    }
}
