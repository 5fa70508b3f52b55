/*
 * Shows the cost to break a socket's ice and keeps the label coloured by affordability. Setup
 * stores the cost and writes the label. LateUpdate then hides the whole reticle once the map is
 * won or lost, and otherwise turns the cost red while the player cannot afford it.
 */
using TMPro;
using UnityEngine;

public class UIBreakIceReticle : MonoBehaviour
{
	// assigned in inspector
	public GameObject RootVisualObject;
	public TextMeshPro BreakCostLabel;

	Color mDefaultBreakTextFaceColor;

	CCostCurrencyProto mCost;
	

	// Use this for initialization
	void Start()
	{
		// Captured so the red tint can be reverted when the cost becomes affordable.
		mDefaultBreakTextFaceColor = BreakCostLabel.faceColor;
	}


	public void Setup(CCostCurrencyProto costProto)
	{
		// A null cost leaves any earlier cost and label as they were.
		if (costProto == null)
		{
			CLog.Error("no break ice cost proto but creating a break ice reticle");
			return;
		}

		mCost = costProto;

		UpdateAmounts();
	}


	void LateUpdate()
	{
		ShowHideReticleObjects();
	}


	void UpdateAmounts()
	{
		BreakCostLabel.text = mCost.ToString();
	}


	void ShowHideReticleObjects()
	{
		CMap map = CGame.Instance.CurrentMap;
		if (CGame.Instance.CurrentMap == null)
		{
			return;
		}

		bool isVisible = true;
		switch (map.State)
		{
			case eMapState.Lost:
			case eMapState.Won:
				isVisible = false;
				break;
			default:
				bool canAfford = CGame.Instance.Player.CanAfford(mCost);
				BreakCostLabel.faceColor = canAfford ? mDefaultBreakTextFaceColor : Color.red;
				break;
		}

		RootVisualObject.SetActive(isVisible);
	}
}
