using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class UIHUDController : MonoBehaviour
{
	public GameObject TowerButtonPrefab;
	public Transform TowerButtonCenterAnchor;
	public float TowerButtonSpacing = 5;
	public TMPro.TextMeshPro VRPowerHelpText;
	public TMPro.TextMeshPro MapNameText;
	public TMPro.TextMeshPro PlayerHealthText;
	public GameObject[] MapEndHideObjects;
	public GameObject[] MapIntroHideObjects;
	public GameObject IntroContinueButton;
	public GameObject nextMapButton;
	public float EndMapSequenceDelay;

	public static UIHUDController Instance { get; protected set; }
	public int SelectedTowerIndex { get; protected set; }

	// prefab support
	private List<UITowerSelectButton> mTowerButtons = new List<UITowerSelectButton>();
	
	// cache off fsm stuff
	private FsmBool mCachedFsmBoolFastForwarding;

	// frequnetly spawned objects
	private GameObject mSpawnedMedalObject;
	private GameObject mSpawnedEndlessScoreObject;
	
	// intro controls
	private bool mShowingIntro;
	private UIMapIntro mMapIntroComponent;
	private Selectable mIntroContinueSelectable;
	
	// end map flow
	private GameObject mLevelEndGO;

	void Awake()
	{
		// Keeps a single instance; a later copy destroys itself at once, leaving the first as
		// Instance.
		if (Instance != null)
		{
			DestroyImmediate(gameObject);
		}
		else
		{
			Instance = this;
		}
	}

	private bool OnBackButtonShortPress()
	{
		return true;
	}

	void OnDestroy()
	{
		// Only the live HUD clears Instance; a duplicate destroying itself in Awake leaves it.
		if (Instance == this)
		{
			Instance = null;
		}
	}
	
	void Start()
	{
		// Looked up in Start, so Update assumes this global FSM bool exists; a missing one throws
		// every frame.
		mCachedFsmBoolFastForwarding = FsmVariables.GlobalVariables.FindFsmBool("gFastForwardEnabled");
	}
	
	void Update()
	{
		// kinda hacky a little but some objects need to know about fast forwarding
		mCachedFsmBoolFastForwarding.Value = SimTime.fastForward;

		// wait on intro completion to show start button
		if (mShowingIntro)
		{
			// The activeSelf check makes this run once per intro, so the handler is not added
			// twice.
			if (!IntroContinueButton.activeSelf && mMapIntroComponent.IsCompleted())
			{
				IntroContinueButton.SetActive(true);
				mIntroContinueSelectable = IntroContinueButton.GetComponentInChildren<Selectable>();
				mIntroContinueSelectable.SelectableActivatedHandler += OnIntroContinuePressed;
			}
		}
	}
	
	// called when player exits the game (iapp changes cause this)
	public void MapCleanup()
	{
		// kill dynamics	
		if (mSpawnedMedalObject != null) 
		{
			DestroyImmediate(mSpawnedMedalObject);
			mSpawnedMedalObject = null;
		}
		
		if (mSpawnedEndlessScoreObject != null)
		{
			DestroyImmediate(mSpawnedEndlessScoreObject);
			mSpawnedEndlessScoreObject = null;
		}

		if (mLevelEndGO != null) 
		{
			DestroyImmediate(mLevelEndGO);
			mLevelEndGO = null;
		}
	}

	public void PopulateUI(List<CUnitProto> towerProtos, CMap mapInstance, bool showIntro)
	{
		// kill old tower select buttons
		mTowerButtons.ForEach(button => Destroy(button.gameObject));
		mTowerButtons.Clear();

		// create new tower select buttons
		var numButtons = towerProtos.Count;
		for (int i = 0; i < numButtons; i++) 
		{
			var obj = GameObject.Instantiate(TowerButtonPrefab);
			obj.transform.parent = TowerButtonCenterAnchor;
			// Centres the row on the anchor. Example: 3 buttons at spacing 5 sit at x = -5, 0, 5;
			// 4 buttons at -7.5, -2.5, 2.5, 7.5.
			obj.transform.localPosition = new Vector3((i - 0.5f*(numButtons - 1)) * TowerButtonSpacing, 0, 0);
			
			var button = obj.GetComponent<UITowerSelectButton>();
			button.SetTowerProto(towerProtos[i]);
			
			mTowerButtons.Add(button);
		}
		
		// select 1st by default
		SelectedTowerIndex = 0;

		// set name
		var localized = mapInstance.Proto.GetDisplayName();
		var endless = mapInstance.Endless;
		// Any language other than "en" gets the Chinese suffix.
		var endlessSuffix = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ? " endless" : " 无尽关卡";
		if (endless)
		{
			MapNameText.text = localized + endlessSuffix;
		}
		else
		{
			MapNameText.text = localized;
		}
		
		// set color
		PlayerHealthText.color = Color.white;
		
		// show intro
		if (showIntro)
		{
			SetupIntro(mapInstance.GetIntroPrefabName());
		}
	}
	
	private void SetupIntro(string prefabName)
	{
		if (!string.IsNullOrEmpty(prefabName))
		{
			// intro
			mShowingIntro = true;
			// Resources.Load returns null for a bad name, so Instantiate fails here rather than
			// later.
			var go = Instantiate(Resources.Load(prefabName)) as GameObject;
			mMapIntroComponent = go.GetComponent<UIMapIntro>();
		}
		else
		{
			mShowingIntro = false;
		}
		
		// show hide objects based on whether intro is playing
		for (var i = 0; i < MapIntroHideObjects.Length; i++)
		{
			// Objects are hidden while the intro plays and shown again when it is dismissed.
			MapIntroHideObjects[i].SetActive(!mShowingIntro);
		}
		
		// if no intro sequence, don't show the continue button
		if (!mShowingIntro)
		{
			IntroContinueButton.SetActive(false);
		}
	}
	
	/// <summary>
	/// Also called from OnStartPressed, which may come before the continue button exists and so
	/// before there is a handler to unhook.
	/// </summary>
	private bool OnIntroContinuePressed(Selectable selectable, string command)
	{
		// unhook
		if (mIntroContinueSelectable != null)
			mIntroContinueSelectable.SelectableActivatedHandler -= OnIntroContinuePressed;
		
		// show objects
		for (var i = 0; i < MapIntroHideObjects.Length; i++)
		{
			MapIntroHideObjects[i].SetActive(true);
		}
		
		// hide button
		IntroContinueButton.SetActive(false);
		
		// go away intro
		Destroy(mMapIntroComponent.gameObject);
		mMapIntroComponent = null;
		mShowingIntro = false;

		return true;
	}
	
	public void SetVRPower(CAbilityProto abilityProto)
	{
		if (abilityProto != null && abilityProto is CAbilityVRPowerProto)
		{
			VRPowerHelpText.text = abilityProto.GetDisplayName().ToUpper();
			var vrpower = abilityProto as CAbilityVRPowerProto;
			
			// object?
			if (!string.IsNullOrEmpty(vrpower.HUDPrefab))
			{
				// attach to primary camera
				var cameraTransform = CameraManager.Instance.GetCameraTransform(eCameraType.Primary);
				// Parented to the camera after being placed at its pose, so the prefab follows the
				// head.
				var go = GameObject.Instantiate(CResourceCache.Load(vrpower.HUDPrefab), cameraTransform.position, cameraTransform.rotation) as GameObject;
				go.transform.parent = cameraTransform;
			}
		}
	}
	
	public void CycleTowerType(bool right)
	{
		// Adding Count before the modulo keeps it non-negative. Example: Count 4, index 0, left
		// gives (-1 + 4) % 4 = 3. An empty list divides by zero.
		var targetIndex = ((right ? SelectedTowerIndex + 1 : SelectedTowerIndex - 1) + mTowerButtons.Count)%mTowerButtons.Count;
		SelectTowerIndex(targetIndex);
	}
	
	public void SelectTowerIndex(int index)
	{
		if (index < 0 || index >= mTowerButtons.Count) 
		{
			CLog.Error("invalid tower index");
			return;
		}
		
		// Reselecting the current tower plays no sound.
		if (index == SelectedTowerIndex)
		{
			// nothing to do
			return;
		}
		
		SelectedTowerIndex = index;

		MasterAudio.PlaySound3DAndForget("UI tower select");
	}

	public void SelectTowerProto(CEntityProto proto)
	{
		var button = mTowerButtons.Find(item => item.TowerProto == proto);
		// A proto with no button gives index -1, which logs an error and changes nothing.
		SelectTowerIndex(mTowerButtons.FindIndex(item => item == button));
	}

	public CEntityProto GetSelectedTowerProto()
	{
		// Throws if no buttons exist, since SelectedTowerIndex is 0 even for an empty list.
		return mTowerButtons[SelectedTowerIndex].TowerProto;
	}
	
	public void OnMedalAwarded(eMedal medal, bool newlyAwarded)
	{
		// clean up previous
		if (mSpawnedMedalObject != null)
		{
			// DestroyImmediate so the old medal is gone before the new one spawns after the delay.
			DestroyImmediate(mSpawnedMedalObject);
		}
		
		StartCoroutine(SpawnMedalSequence(medal, newlyAwarded));
	}
	
	private IEnumerator SpawnMedalSequence(eMedal medal, bool newlyAwarded)
	{
		// wait a bit to let the map obj do its thing
		yield return new WaitForSeconds(EndMapSequenceDelay);
		
		// spawn object
		mSpawnedMedalObject = Instantiate(GameHook.Instance.IngameMedalAwardPrefab);

		// release
		if (mSpawnedMedalObject != null)
		{
			var medalComponent = mSpawnedMedalObject.GetComponent<UIIngameMedalAward>();
			if (medalComponent != null)
			{
				medalComponent.SetMedal(medal, newlyAwarded);
			}
		}
		
		// The next map button appears even if the medal prefab failed to spawn.
		nextMapButton.SetActive(true);
	}
	
	public void OnEndlessCompleted(int score, bool newRecord)
	{
		// clean up previous
		if (mSpawnedEndlessScoreObject != null)
		{
			DestroyImmediate(mSpawnedEndlessScoreObject);
		}
		
		// spawn thing
		mSpawnedEndlessScoreObject = Instantiate(CResourceCache.Load("Prefabs/FX/FX completed endless map")) as GameObject;
		
		// set properties
		if (mSpawnedEndlessScoreObject != null)
		{
			var comp = mSpawnedEndlessScoreObject.GetComponent<UICompletedEndlessMap>();
			if (comp != null)
			{
				comp.OnScoreShown(score, newRecord);
			}
		}
	}
	
	public bool OnStartPressed()
	{
		// attempt to skip intro
		if (mShowingIntro)
		{
			OnIntroContinuePressed(null, string.Empty);
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void ShowMapWonSequence()
	{
		StartCoroutine(MapWonSequence());
	}
	
	private IEnumerator MapWonSequence()
	{
		// Fades the music to 0 over half a second while the delay runs.
		MasterAudio.FadePlaylistToVolume(0.0f, 0.5f);

		yield return new WaitForSeconds(EndMapSequenceDelay);
		
		// show win game
		mLevelEndGO = Instantiate(CResourceCache.Load("Prefabs/FX/FX won map")) as GameObject;
	}
	
	public void ShowMapLostSequence()
	{
		// Endless maps skip the loss effect.
		if (CGame.Instance.CurrentMap == null || !CGame.Instance.CurrentMap.Endless)
		{
			// show lost game
			mLevelEndGO = Instantiate(CResourceCache.Load("Prefabs/FX/FX lost map")) as GameObject;
		}
	}
}
