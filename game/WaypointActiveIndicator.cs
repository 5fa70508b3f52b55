/*
 * Base for waypoint indicators; SetActivated stores the flag that subclasses read in Update.
 */
using UnityEngine;

public class WaypointActiveIndicator : MonoBehaviour 
{
    protected bool mActivated;
    public virtual void SetActivated( bool activated )
    {
        if (activated == mActivated)
            return;
        mActivated = activated;

    }
	
}
