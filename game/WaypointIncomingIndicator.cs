/*
 * Shows a visual root only while activated and fades the label's face colour from the on colour to
 * the off colour in a repeating sawtooth, Frequency times per second.
 */
using UnityEngine;

public class WaypointIncomingIndicator : WaypointActiveIndicator 
{
    public GameObject VisualRoot;
    public TMPro.TextMeshPro IncomingLabel;

    public Color OffColor;
    public Color OnColor;

    public float Frequency = 4.0f;

	// Use this for initialization
	void Start () 
    {
        Reset();
	}
	
	// Update is called once per frame
	void Update () 
    {

        if (mActivated)
        {

            // Example: at Frequency 4 the value falls from 1 to 0 every quarter second, then jumps
            // back to 1.
            float pulse = 1.0f - Mathf.Repeat(Time.realtimeSinceStartup * Frequency, 1.0f);


            IncomingLabel.faceColor = Color.Lerp(OffColor, OnColor, pulse);

        }
	}

    private void Reset()
    {
        
        // Keeps an activation made before Start shown.
        VisualRoot.SetActive(mActivated);
    }

    public override void SetActivated( bool activated )
    {
        if(mActivated != activated)
        {
            // Toggled only on a change; the base call then stores the flag.
            VisualRoot.SetActive(activated);
        }
        base.SetActivated(activated);
    }
}
