/*
 * Spawns pooled flyout popups through TrashMan at a world position and hands each one an amount
 * and a gained flag through its UIFlyout component, if the spawned object has one. The static
 * calls read prefabs from the single instance kept by Awake, so that instance must exist before
 * any of them runs.
 */
using UnityEngine;

public class FlyoutManager : MonoBehaviour
{
	public GameObject CurrencyFlyoutPrefab;
	public GameObject CloseCallBonusFlyoutPrefab;


	private static FlyoutManager mInstance;

	void Awake()
	{
		if (mInstance != null)
		{
			// A second manager removes only this component and leaves the first instance as the
			// one the static calls use.
			Destroy(this);
			return;
		}

		mInstance = this;
	}

	public static void SpawnCurrencyFlyout(CCurrency currency, Vector3 pos, bool gained = false)
	{
		GameObject clone = TrashMan.spawn(mInstance.CurrencyFlyoutPrefab, pos, Quaternion.identity);

		UIFlyout uiFlyout = clone.GetComponent<UIFlyout>();
		if (uiFlyout != null)
		{
			uiFlyout.Setup((int)currency.Amount, gained);
		}
	}

	public static void SpawnCloseCallBonusFlyout(int amount, Vector3 pos)
	{
		GameObject clone = TrashMan.spawn(mInstance.CloseCallBonusFlyoutPrefab, pos, Quaternion.identity);

		UIFlyout uiFlyout = clone.GetComponent<UIFlyout>();
		if (uiFlyout != null)
		{
			// A positive bonus counts as gained; zero or a negative amount does not.
			uiFlyout.Setup(amount, amount > 0);
		}
	}

	public static void SpawnReachedGoalFlyout(GameObject reachedGoalPrefab, Vector3 pos)
	{
		if (reachedGoalPrefab == null)
		{
			return;
		}

		GameObject clone = TrashMan.spawn(reachedGoalPrefab, pos, Quaternion.identity);

		UIFlyout uiFlyout = clone.GetComponent<UIFlyout>();
		if (uiFlyout != null)
		{
			uiFlyout.Setup(0, false);
		}
	}
}
