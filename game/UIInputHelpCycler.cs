using UnityEngine;

/// <summary>
/// Cycles a set of help objects, keeping exactly one active; when a gamepad is attached and
/// ShowOnlyGamepadIfAvailable is set, it pins to the first gamepad entry instead of cycling.
/// </summary>
public class UIInputHelpCycler : MonoBehaviour {

	public float ShowDuration = 3;
    public bool ShowOnlyGamepadIfAvailable = true;
    public CInputHelpInfo[] HelpInfos;

    private int mCurrentIndex = 0;
    private float mNextSwitchTime = 0;

    private void Awake()
    {
        // Destroy only takes effect at the end of the frame, so ShowNextInfo below still runs
        // once for a single entry; with a null or empty array it returns first, as that call
        // would throw.
        if (HelpInfos == null || HelpInfos.Length <= 1)
        {
            // nothing to cycle, so destroy self
            Destroy(this);
            if (HelpInfos == null || HelpInfos.Length == 0)
            {
                return;
            }
        }

        ShowNextInfo();
    }

    void Update ()
    {
        ShowNextInfo();
    }

    private void ShowNextInfo()
    {
        bool gamepadInfoShown = false;

        if (ShowOnlyGamepadIfAvailable)
        {
            if (InControl.InputManager.NumAttachedJoysticks > 0)
            {
                // show the gamepad info only
                for (int i = 0; i < HelpInfos.Length; i++)
                {
                    // Search starts at the current index, so an already-shown gamepad entry is
                    // kept rather than jumping back to the first one.
                    int checkIndex = (i + mCurrentIndex) % HelpInfos.Length;
                    if (HelpInfos[checkIndex].RequiresGamepad)
                    {
                        gamepadInfoShown = true;

                        if (mCurrentIndex != checkIndex)
                        {
                            mCurrentIndex = checkIndex;
                            ShowInfoForIndex(mCurrentIndex);
                        }

                        break;
                    }
                }
            }
        }

        // The timer is on real time, so the hints keep cycling while the game is paused or
        // time-scaled.
        if (!gamepadInfoShown && Time.realtimeSinceStartup >= mNextSwitchTime)
        {
            int origIndex = mCurrentIndex;
            // Advances to the next entry, skipping gamepad-only ones when no joystick is attached;
            // if every entry is skipped it stops back at the starting index.
            do
            {
                mCurrentIndex = (mCurrentIndex+1) % HelpInfos.Length;
                if (HelpInfos[mCurrentIndex].RequiresGamepad && InControl.InputManager.NumAttachedJoysticks < 1)
                {
                    // skip this one
                    continue;
                }

                break;
            }
            while (mCurrentIndex != origIndex);

            ShowInfoForIndex(mCurrentIndex);
            ComputeNextSwitchTime();
        }
    }

    private void ShowInfoForIndex(int index)
    {
        for (int i = 0; i < HelpInfos.Length; i++)
        {
            HelpInfos[i].HelpObject.SetActive(i == index);
        }
    }

    private void ComputeNextSwitchTime()
    {
        // Counted from now: from the previous switch time, a cycler enabled or unpinned long after
        // startup would switch every frame until it caught up.
        mNextSwitchTime = Time.realtimeSinceStartup + ShowDuration;
    }
}
