/*
 * Forwards trigger hits to the linked projectile entity, treating a hit on anything without an
 * EntityLink, on itself or its parent, as hitting the ground. The entity's return value latches
 * mAlreadyCollided, and later hits are ignored until the object is enabled again.
 */
#region Using Statements
using UnityEngine;
#endregion

public class Projectile : MonoBehaviour
{
    #region Instance Variables
    EntityLink mObjectLink;
    bool mAlreadyCollided;
    #endregion

    #region Initialisation
    // Use this for initialisation
    void Start()
    {
        mObjectLink = GetComponent<EntityLink>();
    }
    #endregion
     
    #region Input signal methods
    void OnTriggerEnter(Collider hit)
    {

        if (mAlreadyCollided)
            return;

        if (mObjectLink == null)
            return;

        EntityLink entityLink = hit.gameObject.GetComponent<EntityLink>();
        // Colliders on child objects resolve to their parent's link.
        if (entityLink == null && hit.transform.parent != null)
            entityLink = hit.transform.parent.GetComponent<EntityLink>();

        if (entityLink == null)
        {
            mAlreadyCollided = (mObjectLink.Entity as CProjectile).OnCollidedWithGround();
        }
        else
        {
            mAlreadyCollided = (mObjectLink.Entity as CProjectile).OnCollidedWithEntity(entityLink.Entity);
        }
    }
    #endregion

    #region OnEnable/OnDisable methods
    void OnEnable()
    {
        mObjectLink = GetComponent<EntityLink>();
        // Reset here so a reused projectile can collide again after being enabled.
        mAlreadyCollided = false;
    }

    void OnDisable()
    {
        mObjectLink = null;
    }
    #endregion
}
