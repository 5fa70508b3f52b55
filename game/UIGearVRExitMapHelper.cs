/*
 * Implements a two-press exit from the map. A first short back press shows the prompt for
 * MessageDuration seconds of real time. A second press while the prompt shows exits to the hub.
 * Update hides the prompt when it times out or any button is pressed.
 */
using UnityEngine;
using InControl;

public class UIGearVRExitMapHelper : MonoBehaviour
{
	// set in editor
	public GameObject VisualRoot;
	public float MessageDuration = 1.5f;
	
	// key state
	private bool mShowingMessage;
	private float mMessageTimeout;

	void Awake()
	{
		VisualRoot.SetActive(false);
	}
	
	private bool OnBackButtonShortPress()
	{
		if (mShowingMessage)
		{
			// exit to hub
			CGame.Instance.ExitToHub();
		}
		else
		{
			// show prompt
			VisualRoot.SetActive(true);
			// realtimeSinceStartup ignores timeScale, so the prompt still times out in slow
			// motion; a press at 10.0 with duration 1.5 hides it at 11.5.
			mMessageTimeout = Time.realtimeSinceStartup + MessageDuration;
			mShowingMessage = true;
		}

		return true;
	}

	void OnDestroy()
	{
	}

	void Update()
	{
		if (mShowingMessage)
		{
			if (Time.realtimeSinceStartup >= mMessageTimeout ||
				InputManager.ActiveDevice.AnyButton.WasPressed)
			{
				// cancel
				VisualRoot.SetActive(false);
				mShowingMessage = false;
			}
		}
	}
}
