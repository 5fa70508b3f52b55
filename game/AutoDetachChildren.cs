using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lets child effects such as particles and trails survive their parent being disabled, then puts
/// them back when it is re-enabled.
/// </summary>
public class AutoDetachChildren : MonoBehaviour
{
    private List<DetachHelper> mDetachHelpers = new List<DetachHelper>();

    public void Awake()
    {
        // Collected once, inactive children included; helpers added later are not tracked.
        mDetachHelpers.AddRange(GetComponentsInChildren<DetachHelper>(true));
    }

    /// <summary>
    /// Has to be called before the parent is disabled, because detaching at that point keeps the
    /// children active.
    /// </summary>
    public void PreDisable()
    {
        for (int i = 0; i < mDetachHelpers.Count; i++)
        {
            if (mDetachHelpers[i] == null)
            {
                CLog.Error("ERTJ: mDetachHelpers[{0}] is null for {1}", i, gameObject.name);
            }
            else
            {
                mDetachHelpers[i].OnParentDisabling();
            }
        }
    }
    public void OnEnable()
    {
        for (int i = 0; i < mDetachHelpers.Count; i++)
        {
            // A helper destroyed while it was detached has nothing left to put back.
            if (mDetachHelpers[i] == null)
            {
                continue;
            }
            mDetachHelpers[i].OnParentEnabled(transform);
            //particles can get instantly destroyed because they can be still simulating when the object is being set to true.
            mDetachHelpers[i].gameObject.SetActive(true);
        }
    }
    public void OnDestroy()
    {
        for (int i = 0; i < mDetachHelpers.Count; i++)
        {
            if (mDetachHelpers[i] != null)
            {
                // Detached children are no longer destroyed with the parent, so they are removed
                // here.
                Destroy(mDetachHelpers[i].gameObject);
            }
        }
        mDetachHelpers.Clear();
    }
}
