using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class DebugFPS : MonoBehaviour
{
    // Attach this to a TextMeshPro to make a frames/second indicator.
    //
    // It calculates frames/second over each sampling interval,
    // so the display does not keep changing wildly.

    TextMeshPro mText;
	int mFrame = 0;
	double mFrameStartTime = 0;
    double mFPS = 0;

    public float SamplingRate = 2.0f;

    // Use this for initialization
    private void Start()
    {
        mText = GetComponent<TextMeshPro>();
        // Drawn as an overlay so scene geometry does not hide it.
        mText.isOverlay = true;
        mFrameStartTime = Time.realtimeSinceStartup;
    }

	// Update is called once per frame
	void Update ()
	{
        ++mFrame;
        double t = Time.realtimeSinceStartup - mFrameStartTime;
        // SamplingRate is samples per second; at 2.0 the value updates roughly every 0.5 s,
        // counted in real time.
        if ( t * SamplingRate > 1.0 )
        {
            // For example, 45 frames over 0.5 s gives 90.0 FPS.
            mFPS = mFrame / t; //seconds
            mFrame = 0;
            mFrameStartTime = Time.realtimeSinceStartup;
        }
        mText.text = mFPS.ToString("F1");
	}

}
