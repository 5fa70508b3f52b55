/*
 * Shows a signed amount tinted with the gain or loss color. Setup restarts every tween generated
 * under the object. When a tween reports completion, the object is handed back to TrashMan.
 */
using UnityEngine;

public class UIFlyout : MonoBehaviour
{
	public TMPro.TextMeshPro AmountTextLabel;
	public Color GainColor;
	public Color LossColor;
	
	// cached components
	private HOTweenComponent mTweenComponent;
	
	void Awake()
	{
		// cache some components
		mTweenComponent = GetComponentInChildren<HOTweenComponent>();
	}

	public void Setup(int amount, bool gained)
	{
		if (AmountTextLabel != null)
		{
			// The sign comes only from gained, so amount 5 with gained false reads "-5".
			var sign = gained ? "+" : "-";
			var text = string.Format("{0}{1}", sign, amount.ToString("F0"));
			AmountTextLabel.text = text;
			AmountTextLabel.color = gained ? GainColor : LossColor;
		}
		
		// mTweenComponent is cached in Awake, so Setup has to be called after Awake has run.
		for (int i = 0; i < mTweenComponent.generatedTweeners.Count; ++i)
		{
			mTweenComponent.generatedTweeners[i].Restart();
		}
	}

	void OnTweenCompleted()
	{
		TrashMan.despawn(gameObject);
	}
}
