/*
 * Makes a unit selectable, with a health bar and an optional hack reticle built on it before the
 * base Awake runs. OnEnable finds the sibling EntityLink through the parent. LateUpdate then shows
 * the hack reticle only while the unit is selected and the player can hack it. Selection is
 * refused while the entity is attached to something flagged ShieldedAttached.
 */
using UnityEngine;

public class SelectableUnit : Selectable
{
	public GameObject HealthBarPrefab;
	public GameObject HackReticlePrefab;
	GameObject mHealthBarObject;
	GameObject mHackReticleObject;

	EntityLink mEntityLink;


	public CEntity OwnerEntity
	{
		get { return mEntityLink != null ? mEntityLink.Entity : null; }
	}


	public override void Awake()
	{
		// HealthBarPrefab is set up unconditionally, unlike the optional hack reticle prefab.
		mHealthBarObject = SetupOrientedObject(HealthBarPrefab);
		if (HackReticlePrefab != null)
		{
			mHackReticleObject = SetupOrientedObject(HackReticlePrefab);
		}

		base.Awake();
	}


	protected override void OnEnable()
	{
		base.OnEnable();

		if (transform.parent != null)
		{
			// locate the sibling entity link
			mEntityLink = transform.parent.GetComponentInChildren<EntityLink>();
		}

		if (mEntityLink == null)
		{
			CLog.Error("no entity link found on parent object of SelectableUnit component");
			return;
		}
	}


	/// <summary>
	/// Configures the health bar for the given entity and raises the hack reticle for the selected
	/// scale.
	/// </summary>
	void OnEntityLinked(CEntity entity)
	{
		SetupHealthBar(entity);
		SetupHackReticle();
	}


	protected override void OnDisable()
	{
		// Hiding the hack reticle here means a disabled unit leaves no hack reticle active.
		if (mHackReticleObject != null)
		{
			mHackReticleObject.SetActive(false);
		}

		base.OnDisable();
	}


	void SetupHealthBar(CEntity entity)
	{
		if (entity == null)
		{
			return;
		}

		if (mHealthBarObject != null)
		{
			UIEntityHealthBar entityBarComponent = mHealthBarObject.GetComponent<UIEntityHealthBar>();
			if (entityBarComponent != null)
			{
				entityBarComponent.Setup(entity);
			}

			// The bar follows the unit's selected scale; for example, a SelectedScale of 1.5 gives
			// a bar 1.5 times its size on every axis.
			mHealthBarObject.transform.localScale = Vector3.one * SelectedScale;
		}
	}


	void SetupHackReticle()
	{
		if (mHackReticleObject == null)
		{
			return;
		}

		// The reticle is raised by the scale's excess over one: a SelectedScale of 1.5 moves it up
		// 0.5 local units, and scales of 1 or less leave it in place.
		if (SelectedScale > 1f)
		{
			// bump it up a little with the unit so it doesn't intersect
			Vector3 pos = mHackReticleObject.transform.localPosition;
			pos.y += SelectedScale - 1f;
			mHackReticleObject.transform.localPosition = pos;
		}
	}


	public override void LateUpdate()
	{
		// With no linked entity, the whole update is skipped, including base.LateUpdate.
		if (mEntityLink.Entity == null)
		{
			return;
		}

		UpdateHackReticle();

		base.LateUpdate();
	}


	protected Vector3 GetOrientTargetPosition()
	{
		return CameraManager.Instance.GetCameraTransform(eCameraType.Primary).position;
	}


	void UpdateHackReticle()
	{
		if (mHackReticleObject != null)
		{
			if (mSelected && CGame.Instance.Player.CanHackUnit(mEntityLink.Entity as CUnit))
			{
				if (!mHackReticleObject.activeSelf)
				{
					mHackReticleObject.SetActive(true);
				}
			}
			else
			{
				mHackReticleObject.SetActive(false);
			}
		}
	}


	public override bool CanBeSelected()
	{
		// check if our entity is attached to something that blocks us
		if (mEntityLink.Entity.IsAttached && mEntityLink.Entity.AttachedTo != null && mEntityLink.Entity.AttachedTo.IsFlagSet(eEntityFlag.ShieldedAttached))
		{
			// A shielded attachment blocks selection before the base checks run.
			return false;
		}

		return base.CanBeSelected();
	}
}
