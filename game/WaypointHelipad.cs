/*
 * Pulses a light material between two colours while activated and snaps it back to the off colour
 * when deactivated.
 */
using UnityEngine;

public class WaypointHelipad : WaypointActiveIndicator
{
    public Renderer LightRenderer;
    public Color OffColor;
    public Color OnColor;

    public float Frequency = 4.0f;

    private Material mLightMaterial;

	// Use this for initialization
    
	void Start () 
    {
        // Renderer.material gives this renderer its own material instance, so only this light
        // changes.
        mLightMaterial = LightRenderer.material;
        Reset();
	}
	
	// Update is called once per frame
    
	void Update () 
    {
        if (mActivated)
        {
            // Maps the sine from -1..1 onto 0..1; real time is used, so the time scale doesn't
            // change the pulse.
            float pulse = Mathf.Clamp01(.5f * ( 1.0f + Mathf.Sin(Time.realtimeSinceStartup * Frequency) ));
            mLightMaterial.SetColor("_Color", Color.Lerp(OffColor, OnColor, pulse));
        }
	}

    private void Reset()
    {
        mLightMaterial.SetColor("_Color", OffColor);
    }

    public override void SetActivated( bool activated )
    {
        if(mActivated && !activated)
        {
            Reset();
        }
        base.SetActivated(activated);
    }
}
