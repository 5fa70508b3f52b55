/*
 * Shows the placement preview for the tower type currently selected in the HUD: its hologram, a
 * name and cost panel that appears after a delay, and a rotating range indicator. OnEnable resets
 * the delay timer, hides both indicators and caches each hologram's renderers. Then, every frame
 * while a tower proto is selected, Update tints the holograms, text and indicators by whether the
 * player can afford the tower. Anti-air towers use the aerial indicator object and all others use
 * the ground projector; both are sized by the tower's base range stat.
 */
using Holoville.HOTween;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class TowerPlacementVisual : MonoBehaviour
{
	public CPlacementLink[] PlacementLinks;
	[FormerlySerializedAs("RangeIndicatorObject")] public GameObject AerialRangeIndicatorObject;
	public Renderer AerialRangeIndicatorRenderer;
	public Color AerialRangeIndicatorColor = new Color(0f, 1f, 1f, 0.5f);
	public Color AerialRangeIndicatorColorCannotAfford = new Color(1f, 0f, 0f, 0.7f);
	public float RangeIndicatorRotationSpeed = 5f;
	public Projector RangeIndicatorProjector;
	public Material RangeIndicatorMaterial;
	public Material RangeIndicatorMaterialCannotAfford;
	public Material MatHoloStandard;
	public Material MatHoloCannotAfford;
	public GameObject TowerInfoObject;
	public GameObject GamepadHelpObject;
	public TextMeshPro TowerNameText;
	public TextMeshPro TowerCostText;
	public float ShowInfoDelay = 1;

	Color mDefaultCostTextColor;
	Vector3 mDefaultNameTextPosition;
	float mElapsedWhileEnabled;
	int mAerialMaterialPropertyID;


	void Awake()
	{
		// Captured once so the cost text can return to its normal colour after the red
		// cannot-afford tint.
		mDefaultCostTextColor = TowerCostText.color;
		mDefaultNameTextPosition = TowerNameText.transform.localPosition;
		TowerInfoObject.SetActive(false);
	}


	void OnEnable()
	{
		mElapsedWhileEnabled = 0;

		RangeIndicatorProjector.gameObject.SetActive(false);
		AerialRangeIndicatorObject.SetActive(false);

		// cache renderers for building holos
		for (int i = 0; i < PlacementLinks.Length; ++i)
		{
			CPlacementLink link = PlacementLinks[i];
			// Renderers are cached once per link; passing true includes inactive children, since
			// holograms are switched off while their type is not selected.
			if (link.HoloRenderers == null || link.HoloRenderers.Length == 0)
			{
				link.HoloRenderers = link.HoloObject.GetComponentsInChildren<Renderer>(true);
			}
		}

		// The tint property ID is resolved once here and reused by each Update.
		mAerialMaterialPropertyID = Shader.PropertyToID("_TintColor");
	}

	void OnDisable()
	{
		TowerInfoObject.SetActive(false);
	}


	void Update()
	{
		// Accumulates time since enabling, for the ShowInfoDelay check below.
		mElapsedWhileEnabled += SimTime.deltaRealtime;

		// With no tower proto selected, nothing is changed and the last shown state stays.
		if (UIHUDController.Instance.GetSelectedTowerProto() != null)
		{
			CUnitProto uProto = UIHUDController.Instance.GetSelectedTowerProto() as CUnitProto;

			eTowerType currentType = uProto.TowerType;

			bool playeraffordTower = CGame.Instance.Player.CanAfford(uProto.Cost as CCostCurrencyProto);
			// show/hide tower variations
			for (int i = 0; i < PlacementLinks.Length; ++i)
			{
				CPlacementLink link = PlacementLinks[i];


				// Only holograms whose type matches the selection stay active; choosing AntiAir,
				// for example, hides every other link's hologram.
				bool shouldBeActive = link.TowerType == currentType;
				link.HoloObject.SetActive(shouldBeActive);

				// show appropriate holo when active
				if (shouldBeActive)
				{
					if (link.HoloRenderers != null)
					{
						for (int j = 0; j < link.HoloRenderers.Length; ++j)
						{
							Renderer renderer = link.HoloRenderers[j];
							renderer.sharedMaterial = playeraffordTower ? MatHoloStandard : MatHoloCannotAfford;
						}
					}

					// With ShowInfoDelay at 1, the panel stays hidden for the first second after
					// enabling and then refreshes its name and cost every frame.
					bool timeToShowTower = mElapsedWhileEnabled >= ShowInfoDelay;
					// display extended ui
					if (timeToShowTower)
					{
						if (!TowerInfoObject.activeSelf)
						{
							TowerInfoObject.SetActive(true);
						}

						TowerNameText.text = uProto.GetDisplayName();
						TowerCostText.text = uProto.Cost.GetAmount().ToString();

						// The gamepad help appears only when the tower is affordable.
						GamepadHelpObject.SetActive(playeraffordTower);

						TowerCostText.color = playeraffordTower ? mDefaultCostTextColor : Color.red;
					}
					else
					{
						TowerInfoObject.SetActive(false);
					}
				}
			}

			// The base range drives both indicators: a range of 10 gives the aerial object a
			// uniform scale of 10 and the projector an orthographic size of 10.
			float range = uProto.StatElementProto.GetStatProtoBaseValue(typeof(CStatRangeProto));
			SetRange(range);

			if (currentType == eTowerType.AntiAir)
			{

				AerialRangeIndicatorObject.SetActive(true);
				// Reading .material gives this renderer its own material instance, whose
				// _TintColor is then set to the affordable or unaffordable colour.
				AerialRangeIndicatorRenderer.material.SetVector(mAerialMaterialPropertyID, playeraffordTower ? AerialRangeIndicatorColor.ToVector4() : AerialRangeIndicatorColorCannotAfford.ToVector4());
				AerialRangeIndicatorObject.transform.Rotate(Vector3.up, SimTime.deltaRealtime * RangeIndicatorRotationSpeed);
				RangeIndicatorProjector.gameObject.SetActive(false);
			}
			else
			{
				RangeIndicatorProjector.gameObject.SetActive(true);
				RangeIndicatorProjector.material = playeraffordTower ? RangeIndicatorMaterial : RangeIndicatorMaterialCannotAfford;
				RangeIndicatorProjector.transform.Rotate(Vector3.up, SimTime.deltaRealtime * RangeIndicatorRotationSpeed);
				AerialRangeIndicatorObject.SetActive(false);
			}

		}
	}

	void SetRange(float range)
	{
		AerialRangeIndicatorObject.transform.localScale = range * Vector3.one;

		// An orthographic projector's size is half the height it covers, so the ground ring spans
		// twice the range across.
		RangeIndicatorProjector.orthographicSize = range;
	}
}
