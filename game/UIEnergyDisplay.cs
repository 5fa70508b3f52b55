/*
 * Mirrors the player's energy stat every frame as a vertical bar and an icon. At full energy the
 * icon pulses, the power name takes its active colours, and activation help shows unless the VR
 * power is in use; below full, all of these return to inactive. The full-energy sounds start only
 * on the frame energy reaches full. The looping idle sound is faded out when energy drops or the
 * map is gone or finished.
 */
using Holoville.HOTween;
using TMPro;
using UnityEngine;

public class UIEnergyDisplay : MonoBehaviour
{
	// assigned in inspector
	public Transform BarScaleRoot;
	public SpriteRenderer EnergyIconSpriteRenderer;
	public float IconPulseStrengthMin = 0.5f;
	public float IconPulseStrengthMax = 1f;
	public float IconPulseFrequency = 4f;
	public GameObject EnergyFullFX;
	public GameObject ActivationHelp;
    public GameObject UsageHelpText;
    public TextMeshPro PowerNameText;
	public Color TextColorActive;
	public Color TextColorInactive;
	public Color TextOutlineColorActive;
	public Color TextOutlineColorInactive;
	

	Color mIconColor;
	float mPreviousEnergyFraction;
	PlaySoundResult mEnergyFullIdleSound;
	

	void Start()
	{
        UsageHelpText.SetActive(false);
	}


	void Update()
	{
		if (CGame.Instance.Player == null)
		{
			return;
		}

		bool gameIsOver = CGame.Instance.CurrentMap == null || CGame.Instance.CurrentMap.IsFinished;
		if (gameIsOver)
		{
			StopEnergyFullIdleSound();
		}

		CStatEnergy energyStat = CGame.Instance.Player.StatElement.GetStat<CStatEnergy>();
		float energyFraction = energyStat.GetFraction();

		//update the energy bar
		BarScaleRoot.localScale = new Vector3(1.0f, energyFraction, 1.0f);
		// An empty bar is hidden rather than drawn at zero height.
		BarScaleRoot.gameObject.SetActive(energyFraction > 0);

		// make sure the visuals of the icon are right
		if (energyFraction >= 1)
		{
			// The grey level swings between the min and max with a sine: with 0.5 and 1 it ranges
			// from 0.5 to 1, advancing 4 radians per second at a frequency of 4.
			mIconColor.r = mIconColor.g = mIconColor.b = IconPulseStrengthMin + (IconPulseStrengthMax - IconPulseStrengthMin) * 0.5f * (1f + Mathf.Sin(Time.realtimeSinceStartup * IconPulseFrequency));
			ActivationHelp.SetActive(!CGame.Instance.Player.UsingVRPower);
			PowerNameText.color = TextColorActive;
			PowerNameText.outlineColor = TextOutlineColorActive;

			// Comparing with last frame's fraction starts the sounds once, on the rise to full,
			// not on every frame at full.
			if (mPreviousEnergyFraction < 1f && !gameIsOver)
			{
				// only play these sounds if the game didn't JUST end (missiles hit after we won or lost).
				MasterAudio.PlaySound3DAndForget("UI energy full", transform);
				mEnergyFullIdleSound = MasterAudio.PlaySound("UI energy full idle");
			}
		}
		else
		{
			mIconColor = Color.gray;
			ActivationHelp.SetActive(false);
			EnergyFullFX.SetActive(false);
			PowerNameText.color = TextColorInactive;
			PowerNameText.outlineColor = TextOutlineColorInactive;

			StopEnergyFullIdleSound();
		}

		EnergyIconSpriteRenderer.color = mIconColor;
		mPreviousEnergyFraction = energyFraction;
	}


	void StopEnergyFullIdleSound()
	{
		if (mEnergyFullIdleSound != null)
		{
			mEnergyFullIdleSound.ActingVariation.FadeOutNow();
			// Cleared so later stop calls do nothing until a new idle sound starts.
			mEnergyFullIdleSound = null;
		}
	}
}
