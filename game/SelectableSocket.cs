/*
 * Makes a tower socket selectable and drives two reticles built on it: a break-ice reticle while
 * the socket is frozen, and a sell/upgrade reticle once a tower stands on it. Awake finds the
 * socket through the parent. OnEnable and OnDisable tie the break-ice cost setup to the map-setup
 * event. LateUpdate keeps reticle visibility in step with the socket before handing on to the base
 * class. Selection, deselection and activation input move the sell/upgrade reticle through its
 * stages: hidden, shown, details, then sell confirmation.
 */
using UnityEngine;

public class SelectableSocket : Selectable
{
	public GameObject BreakIceReticlePrefab;
	public GameObject SellUpgradeReticlePrefab;
	public EchoGameObject[] IceEchoGameObjects;
	private TowerSocket mTowerSocket;
	private GameObject mBreakIceReticleObject;
	private GameObject mSellUpgradeReticleObject;
	private UISellUpgradeReticle mSellUpgradeReticleComponent;


	public TowerSocket Socket
	{
		get { return mTowerSocket; }
	}


	public override void Awake()
	{
		base.Awake();

		if (transform.parent != null)
		{
			// locate the tower socket on the parent object
			mTowerSocket = transform.parent.GetComponentInChildren<TowerSocket>();
		}

		if (mTowerSocket == null)
		{
			CLog.Error("no tower socket found on parent object of SelectableTower component");
		}

		if (BreakIceReticlePrefab != null)
		{
			mBreakIceReticleObject = SetupOrientedObject(BreakIceReticlePrefab);
		}
		// The sell/upgrade prefab is set up without a check, unlike the break-ice one, so
		// SellUpgradeReticlePrefab must be assigned; later methods use this object and its
		// UISellUpgradeReticle directly.
		mSellUpgradeReticleObject = SetupOrientedObject(SellUpgradeReticlePrefab);
		mSellUpgradeReticleComponent = mSellUpgradeReticleObject.GetComponent<UISellUpgradeReticle>();
	}


	// Subscribed in OnEnable, as it is removed in OnDisable, so a re-enabled socket still gets
	// the unlock cost.
	protected override void OnEnable()
	{
		base.OnEnable();
		CGame.Instance.MapSetupCompleteHandler += OnMapSetupComplete;
	}


	protected override void OnDisable()
	{
		CGame.Instance.MapSetupCompleteHandler -= OnMapSetupComplete;

		base.OnDisable();
	}


	void OnMapSetupComplete()
	{
		if (mBreakIceReticleObject != null)
		{
			UIBreakIceReticle reticleComponent = mBreakIceReticleObject.GetComponent<UIBreakIceReticle>();
			if (reticleComponent != null)
			{
				reticleComponent.Setup(CGame.Instance.CurrentMap.Proto.SocketUnlockCost);
			}
		}
	}


	public override void LateUpdate()
	{
		// Once the socket thaws, the break-ice visuals are hidden. While it stays frozen, the
		// reticle is turned each frame toward the primary camera, using the camera root's up
		// vector.
		if (mBreakIceReticleObject != null && mBreakIceReticleObject.activeSelf)
		{
			if (!mTowerSocket.Frozen)
			{
				ShowHideBreakIceHelperVisuals(false);
			}
			else
			{
				// bill to world
				mBreakIceReticleObject.transform.rotation = Quaternion.LookRotation((GetOrientTargetPosition() - transform.position).normalized, mCameraRootTransform.transform.up);
			}
		}

		// With no tower, the sell/upgrade reticle is reset and the default reticle is allowed
		// again. With a tower, the suppression flag is raised before base.LateUpdate runs.
		if (mTowerSocket.Tower == null)
		{
			mSuppressDefaultReticle = false;
			mSellUpgradeReticleObject.SetActive(false);
			mSellUpgradeReticleComponent.ShowDetails = false;
			mSellUpgradeReticleComponent.ShowSellConfirmation = false;

			// make sure reticle object is shown
			if (mSelected && mReticleObject != null && !mReticleObject.activeSelf)
			{
				// Restores the default reticle if a selected empty socket has it hidden.
				mReticleObject.SetActive(true);
			}
		}
		else
		{
			mSuppressDefaultReticle = true;
		}

		base.LateUpdate();
	}


	protected Vector3 GetOrientTargetPosition()
	{
		return CameraManager.Instance.GetCameraTransform(eCameraType.Primary).position;
	}


	public override void OnSelect()
	{
		// A frozen socket only shows the break-ice visuals and returns early, so base.OnSelect is
		// not called.
		if (mTowerSocket.Frozen)
		{
			ShowHideBreakIceHelperVisuals(true);
			return;
		}

		if (mTowerSocket.Tower != null)
		{
			// Setup runs only when the reticle turns on, so selecting again while it is shown does
			// not reset it.
			if (!mSellUpgradeReticleObject.activeSelf)
			{
				mSellUpgradeReticleObject.SetActive(true);
				mSellUpgradeReticleComponent.Setup(mTowerSocket.Tower as CUnit, false);
			}

			if (mTowerSocket.Tower.ObjectLink != null)
			{
				(mTowerSocket.Tower.ObjectLink as TowerEntityLink).SetHighlighted(true);
			}
		}

		base.OnSelect();
	}


	public override void OnDeselect()
	{
		// Deselection resets every stage of the sell/upgrade reticle and the tower highlight,
		// whichever branch OnSelect took.
		ShowHideBreakIceHelperVisuals(false);

		mSellUpgradeReticleObject.SetActive(false);
		mSellUpgradeReticleComponent.ShowDetails = false;
		mSellUpgradeReticleComponent.ShowSellConfirmation = false;
		mSuppressDefaultReticle = false;

		if (mTowerSocket.Tower != null && mTowerSocket.Tower.ObjectLink != null)
		{
			(mTowerSocket.Tower.ObjectLink as TowerEntityLink).SetHighlighted(false);
		}

		base.OnDeselect();
	}


	public override bool CanBeSelected()
	{
		// While the player blocks placement, no socket can be selected.
		if (CGame.Instance.Player.BlockPlacement)
		{
			return false;
		}

		return base.CanBeSelected();
	}


	public override bool OnActivate(int commandIndex, bool down)
	{
		// While the sell/upgrade reticle is up, input is consumed in stages. Until the details are
		// open, every command is swallowed, and only a ToggleSellUpgrade press opens them. After
		// that, the first ConfirmOption press raises the sell confirmation, and any other input
		// passes on to base.OnActivate, as it does when the reticle is hidden.
		if (mSellUpgradeReticleObject.activeSelf)
		{
			// handle sell display toggle with first ToggleSellUpgrade
			if (!mSellUpgradeReticleComponent.ShowDetails)
			{
				if (commandIndex == (int)eVRControl.ToggleSellUpgrade && down)
				{
					mSellUpgradeReticleComponent.ShowDetails = true;
				}

				return true;
			}

			// handle confirmation toggle with ConfirmOption
			if (commandIndex == (int)eVRControl.ConfirmOption && down && !mSellUpgradeReticleComponent.ShowSellConfirmation)
			{
				mSellUpgradeReticleComponent.ShowSellConfirmation = true;
				return true;
			}
		}

		return base.OnActivate(commandIndex, down);
	}


	void ShowHideBreakIceHelperVisuals(bool show)
	{
		// Without a break-ice reticle, the ice echo outlines are left unchanged as well.
		if (mBreakIceReticleObject == null)
		{
			return;
		}

		mBreakIceReticleObject.SetActive(show);

		// Each ice echo object has its outline switched together with the reticle.
		for (int i = 0; i < IceEchoGameObjects.Length; ++i)
		{
			IceEchoGameObjects[i].Outline(show);
		}
	}
}
