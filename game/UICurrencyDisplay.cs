using Holoville.HOTween;
using TMPro;
using UnityEngine;

/// <summary>
/// Currency counter that tweens to the player's amount over 0.5 s and plays a rising or falling
/// sound each frame while it moves.
/// </summary>
public class UICurrencyDisplay : MonoBehaviour
{
	public TextMeshPro CurrencyText;
	public eCurrencyType CurrencyType;

	public int ShownAmount;
	int mLastTargetAmount;
	int mTargetAmount;
	int mLastShownAmount;


	// Use this for initialization
	void Start()
	{
		CCurrency currency = CGame.Instance.Player.GetCurrency(CurrencyType);
		if (currency != null)
		{
			// Starting everything at the current amount avoids a tween and sounds on the first
			// frame; the label is written here, as Update only writes it on a change.
			ShownAmount = mLastShownAmount = mLastTargetAmount = mTargetAmount = (int)currency.Amount;
			CurrencyText.text = ShownAmount.ToString();
		}
    }


	void OnDisable()
	{
		mLastTargetAmount = 0;
		mLastTargetAmount = 0;
		mLastShownAmount = 0;
		ShownAmount = 0;
	}

	// Update is called once per frame
	void Update()
	{
		if (CGame.Instance.Player == null)
		{
			return;
		}

		CCurrency currency = CGame.Instance.Player.GetCurrency(CurrencyType);
		if (currency != null)
		{
			mTargetAmount = (int)currency.Amount;
		}

		if (mTargetAmount != mLastTargetAmount)
		{
			mLastTargetAmount = mTargetAmount;
			// Killing any running tween first stops two tweens fighting over ShownAmount when the
			// amount changes mid-animation.
			HOTween.Kill(this);
			HOTween.To(this, 0.5f, "ShownAmount", mTargetAmount);
		}
		if (ShownAmount != mLastShownAmount)
		{
			CurrencyText.text = ShownAmount.ToString();
		}
		// The sound plays on every frame the shown value changes, not once per transaction.
		if (mLastShownAmount < ShownAmount)
		{
			MasterAudio.PlaySoundAndForget("UI money increase");
		}
		else if ( mLastShownAmount > ShownAmount)
		{
			MasterAudio.PlaySoundAndForget("UI money decrease");
		}

		mLastShownAmount = ShownAmount;
	}
}
