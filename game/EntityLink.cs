using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the root of an entity's prefab and ties the pooled object to its CEntity. It holds the
/// points that the entity's code asks for by role: where shots leave (cycled in turn), where
/// children attach (by index), where hits land, and the visual root that upgrade effects scale.
/// </summary>
public class EntityLink : MonoBehaviour
{
    public Transform RootVisual;
    public Transform ImpactPoint;
    // With none listed, the object itself is the only launch point and attach point 0.
    public Transform[] LaunchPoints = new Transform[0];
    public Transform[] AttachPoints = new Transform[0];
    public GameObject HighlightObject;

    public CEntity Entity { get; protected set; }
    public Selectable SelectableComponent { get; protected set; }

    protected List<CLaunchPointInfo> mLaunchPoints = new List<CLaunchPointInfo>();
    protected int mCurrentLaunchPoint;

    protected virtual void Awake()
    {
        for (int i = 0; i < LaunchPoints.Length; ++i)
        {
            mLaunchPoints.Add(new CLaunchPointInfo(LaunchPoints[i]));
        }

        if (mLaunchPoints.Count == 0)
        {
            mLaunchPoints.Add(new CLaunchPointInfo(transform));
        }
    }

    protected virtual void OnEnable()
    {
        mCurrentLaunchPoint = 0;
    }

    protected virtual void OnDisable()
    {
        SetHighlighted(false);
    }

    protected virtual void Update()
    {
    }

    /// <summary>
    /// Called by CEntity.Spawn once the entity owns this object. Components on the object and its
    /// children get OnEntityLinked(entity).
    /// </summary>
    public void SetLink(CEntity entity)
    {
        Entity = entity;

        SelectableComponent = GetComponentInChildren<Selectable>();
        if (SelectableComponent != null)
        {
            SelectableComponent.SelectableActivatedHandler -= OnSelectableActivated;
            SelectableComponent.SelectableActivatedHandler += OnSelectableActivated;
        }

        gameObject.BroadcastMessage("OnEntityLinked", entity, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Called by CEntity.Despawn just before the object goes back to the pool: effects that must
    /// outlive it are detached, and the object is freed from its entity and from any carrier it
    /// was attached to.
    /// </summary>
    public void PreDespawn()
    {
        AutoDetachChildren detacher = GetComponent<AutoDetachChildren>();
        if (detacher != null)
        {
            detacher.PreDisable();
        }

        if (SelectableComponent != null)
        {
            SelectableComponent.SelectableActivatedHandler -= OnSelectableActivated;
        }

        Entity = null;
        transform.parent = null;
    }

    public CLaunchPointInfo GetCurrentLaunchPoint()
    {
        return mLaunchPoints[mCurrentLaunchPoint];
    }

    public void CycleLaunchPoint()
    {
        mCurrentLaunchPoint = (mCurrentLaunchPoint + 1) % mLaunchPoints.Count;
    }

    /// <summary>
    /// Null when no attach point has that index.
    /// </summary>
    public Transform GetAttachTransform(int index)
    {
        if (index >= 0 && index < AttachPoints.Length)
        {
            return AttachPoints[index];
        }

        if (AttachPoints.Length == 0 && index == 0)
        {
            return transform;
        }

        return null;
    }

    /// <summary>
    /// Called when a shot leaves the given launch point; links with launch animations override it.
    /// </summary>
    public virtual void OnLaunched(CLaunchPointInfo launchPoint)
    {
    }

    /// <summary>
    /// Called when the entity levels up; tower links override it.
    /// </summary>
    public virtual void OnUpgraded()
    {
    }

    public void SetHighlighted(bool highlighted)
    {
        if (HighlightObject != null)
        {
            HighlightObject.SetActive(highlighted);
        }
    }

    /// <summary>
    /// A unit's selectable sends the player's drones with the HackUnit command.
    /// </summary>
    protected virtual bool OnSelectableActivated(Selectable selectable, string command)
    {
        if (string.Compare(command, "HackUnit") == 0)
        {
            CGame.Instance.Player.HackUnit(Entity as CUnit);
            return true;
        }

        return false;
    }
}
