/*
 * Draws an entity's health as a horizontally scaled bar, and Setup picks normal or armored visuals
 * by whether the armor stat is above zero. Start gives each bar a frame bucket, and LateUpdate
 * only works on frames that GameHook assigns to that bucket. The bar and its camera-facing sibling
 * are hidden at full health. Setup must run before a bucketed LateUpdate, which reads the cached
 * entity and sibling component.
 */
using Holoville.HOTween;
using UnityEngine;

public class UIEntityHealthBar : MonoBehaviour
{
	public GameObject VisualRoot;
	public GameObject HealthBarObjectNormal;
	public GameObject HealthBarObjectArmored;
	public GameObject HealthBarBackgroundObjectNormal;
	public GameObject HealthBarBackgroundObjectArmored;
	public Transform ScaleRoot;

	CEntity mCachedEntity;
	FacePrimaryCamera mSiblingFaceCameraComponent;

	static uint mHealthBarFrameInterval = 2;
	static uint mOverallHealthBarBucket;
	uint mHealthBarBucket;



	public void Start()
	{
		ConfigureForPerf();
	}


	public void Setup(CEntity entity)
	{
		if (entity == null)
		{
			return;
		}

		mCachedEntity = entity;
		bool armored = mCachedEntity.StatElement.GetStatValue<CStatArmor>() > 0;
		HealthBarObjectNormal.SetActive(!armored);
		HealthBarObjectArmored.SetActive(armored);
		HealthBarBackgroundObjectNormal.SetActive(!armored);
		HealthBarBackgroundObjectArmored.SetActive(armored);

		mSiblingFaceCameraComponent = gameObject.GetComponent<FacePrimaryCamera>();
	}

	void ConfigureForPerf()
	{
		//Okay so we of course need fewer expensive updates in here.
		//we want a round robin effect, to distribute them, since
		//they may spawning at different time.
		mOverallHealthBarBucket++;
		// With an interval of 2, successive bars take buckets 1, 0, 1, 0, spreading them across
		// both buckets.
		mOverallHealthBarBucket %= mHealthBarFrameInterval;
		mHealthBarBucket = mOverallHealthBarBucket;
	}

	public void LateUpdate()
	{
		if (!GameHook.Instance.ShouldBucketUpdate(mHealthBarFrameInterval, mHealthBarBucket))
			return;
		
		float healthFraction = mCachedEntity.GetHealthFraction();

		// hide the bar at 100%
		if (healthFraction < 1.0f)
		{
			VisualRoot.SetActive(true);
			mSiblingFaceCameraComponent.enabled = true;
			Vector3 scale = ScaleRoot.localScale;
			// At 40% health the scale root's x becomes 0.4, and y and z are kept.
			scale.x = healthFraction;
			ScaleRoot.localScale = scale;
		}
		else
		{
			VisualRoot.SetActive(false);
			mSiblingFaceCameraComponent.enabled = false;
		}
	}
}
