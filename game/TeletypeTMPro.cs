using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Reveals TextMeshPro text one character at a time, with pauses on line breaks and skipping on
/// input.
/// </summary>
[RequireComponent(typeof(TextMeshPro))]
public class TeletypeTMPro : MonoBehaviour
{
	public float InitialDelay;
	public float CharactersPerSecond = 20; // eg 20 will be 20 chars per second.
	public float NewLineDelay = 1;
	public bool AllowSkip = true;
	public int SkipCharsPerUpdate = 8;
	public GameObject CompletionNotifyTarget;

	TextMeshPro mTMProInstance;
	bool mSkipping = false;
	bool mAnyButtonTapped = false;


	void Awake()
	{
		mTMProInstance = GetComponent<TextMeshPro>();
		// Hidden from the start, so the full text never flashes before the reveal begins.
		mTMProInstance.maxVisibleCharacters = 0;
	}


	// Use this for initialization
	void Start()
	{
		StartCoroutine(TeletypeSequence());
	}


	void Update()
	{
		// A skip needs a full press and release; a button already held when the reveal starts only
		// counts once it is let go.
		if (AllowSkip && !mSkipping)
		{
			if (InControl.InputManager.ActiveDevice.AnyButton.IsPressed)
			{
				mAnyButtonTapped = true;
			}
			else if (mAnyButtonTapped)
			{
				mSkipping = true;
			}
		}
	}

	IEnumerator TeletypeSequence()
	{
		// Real time is used so the delay keeps running while the game is paused or time-scaled.
		float delayEndTime = Time.realtimeSinceStartup + InitialDelay;
		if (InitialDelay > 0)
		{
			while (!mSkipping && Time.realtimeSinceStartup < delayEndTime)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		// The text info is only filled when the text is laid out, which has not happened yet when
		// this runs from Start without a delay.
		mTMProInstance.ForceMeshUpdate();
		int currentVisible = 0;
		// Example: 20 characters per second gives a 0.05 s interval.
		float characterInterval = 1f / CharactersPerSecond;
		while (currentVisible < mTMProInstance.textInfo.characterCount)
		{
					// if the next character is on a new line
			short previousLineNumber = mTMProInstance.textInfo.characterInfo[currentVisible].lineNumber;
			// While skipping, SkipCharsPerUpdate characters are revealed each frame, capped at the
			// character count.
			currentVisible = Math.Min(currentVisible + (mSkipping ? SkipCharsPerUpdate : 1), mTMProInstance.textInfo.characterCount);
			mTMProInstance.maxVisibleCharacters = currentVisible; // How many characters should TextMeshPro display?

			//play sound with intervals as it changes lines.
			MasterAudio.PlaySound3DAndForget("teletype", transform);

			bool trueNewLine = false;
			short newLineNumber;
			// The characterInfo array can be longer than characterCount, so this bound check alone
			// does not guarantee a rendered character.
			if (currentVisible < mTMProInstance.textInfo.characterInfo.Length)
			{
				newLineNumber = mTMProInstance.textInfo.characterInfo[currentVisible].lineNumber;
				// Only an explicit '\n' earns the long pause; word-wrapped lines use the normal
				// interval.
				if (newLineNumber != previousLineNumber && mTMProInstance.textInfo.characterInfo[currentVisible].character == '\n')
				{
					trueNewLine = true;
				}
			}
			else
			{
				newLineNumber = previousLineNumber;
			}

			if (mSkipping)
			{
				yield return new WaitForEndOfFrame();
			}
			else if (previousLineNumber == newLineNumber || !trueNewLine)
			{
				yield return new WaitForSeconds(characterInterval); // Wait for a little bit before revealing the next character
			}
			else
			{
				delayEndTime = Time.realtimeSinceStartup + NewLineDelay;
				while (!mSkipping && Time.realtimeSinceStartup < delayEndTime)
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

		Finish();
	}


	void Finish()
	{
		if (CompletionNotifyTarget != null)
		{
			CompletionNotifyTarget.BroadcastMessage("MarkCompleted");
		}

		// Disabling stops further skip input from being read.
		enabled = false;
	}
}
