/*
 * Shows the current map's elapsed time as whole minutes and two-digit seconds, writing each label
 * only when its value changes.
 */
using UnityEngine;

public class UITimeDisplay : MonoBehaviour
{
    public TMPro.TextMeshPro TextSeconds;
    public TMPro.TextMeshPro TextMinutes;

    private int mPreviousSeconds = -1;
    private int mPreviousMinutes = -1;

    // Update is called once per frame
    private void Update()
    {
        if (CGame.Instance.CurrentMap == null)
        {
            return;
        }

        float elapsedTime = CGame.Instance.CurrentMap.ElapsedTime;
        int minutes = ((int)elapsedTime) / 60;
        // Fractions are truncated, so 125.7 seconds gives minutes 2 and seconds 5, shown as 05
        // through the D2 format.
        int seconds = ((int)elapsedTime) % 60;

        const int Padding = 2;

        if (seconds != mPreviousSeconds)
        {
            TextSeconds.text = seconds.ToString("D" + Padding.ToString());
        }

        if (minutes != mPreviousMinutes)
        {
            TextMinutes.text = minutes.ToString();
        }

        mPreviousSeconds = seconds;
        mPreviousMinutes = minutes;
    }
}
