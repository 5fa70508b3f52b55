/*
 * Polls the player's health stat every frame and redraws the text only when the value changes. On
 * any drop it pops the text's scale, shakes it and fades its color back to white, and plays a
 * sound.
 */
using UnityEngine;
using Holoville.HOTween;

public class UIHealthDisplay : MonoBehaviour
{
	public TMPro.TextMeshPro Text;
	public Vector3 DamagedScale = new Vector3(1.25f, 1.25f, 1.25f);
	public Color DamagedColor = Color.red;
	public float DamageShakeStrength = 0.1f;
	public float DamagedShakeDuration = 0.3f;
	public float DamagedScaleDuration = 0.3f;
	public float DamagedColorFadeDuration = 0.5f;
	
	// state
	private float mLastHealth = -1;

	void Update()
	{
		if (CGame.Instance.Player == null)
		{
			return;
		}
		
		var health = (float)CGame.Instance.Player.StatElement.GetStat<CStatHealth>();
		// mLastHealth starts at -1, so for any health of 0 or more the first reading never counts
		// as damage but still sets the text.
		if (health < mLastHealth)
		{
			DoDamagedVisuals();
			PlayDamagedSound();
		}

		if (!Mathf.Approximately(mLastHealth, health)) 
		{
			Text.text = health.ToString();
		}
		
		// The value is stored even when unchanged, so the next frame always compares against the
		// latest reading.
		mLastHealth = health;
	}
	
	private void DoDamagedVisuals()
	{
		// kill previous
		HOTween.Kill(Text);
		// Killing the tweens on both targets stops an earlier hit's animations from fighting the
		// new ones when hits land within the durations.
		HOTween.Kill(Text.transform);
		
		// set visuals
		Text.transform.localScale = DamagedScale;
		Text.color = DamagedColor;
		
		// animate
		var shakeVector = (Vector3)(Random.insideUnitCircle.normalized * DamageShakeStrength);
		// The shake offsets localPosition relative to its current value, along a random direction
		// scaled by DamageShakeStrength, for example 0.1 units.
		HOTween.Shake(Text.transform, DamagedShakeDuration, new TweenParms().Prop("localPosition", shakeVector, true), 0.1f, 0.01f);
		HOTween.To(Text.transform, DamagedScaleDuration, "localScale", Vector3.one);
		HOTween.To(Text, DamagedColorFadeDuration, "color", new Color32(255, 255, 255, 255));
	}
	
	private void PlayDamagedSound()
	{
		MasterAudio.PlaySoundAndForget("UI health lost");
	}
}
