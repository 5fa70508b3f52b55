/*
 * Pulses a light colour and a glow shader vector together while activated and simulation isn't
 * paused; deactivating resets both to their off values.
 */
using UnityEngine;

public class WaypointWarningLight : WaypointActiveIndicator
{
    public Renderer LightRenderer;
    public Renderer GlowRenderer;

    public Color OffColor;
    public Color OnColor;

    public Color GlowOffColor;
    public Color GlowOnColor;

    public float Frequency = 4.0f;

    private Material mLightMaterial;
    private Material mGlowMaterial;
	// Use this for initialization
	void Start () 
    {
        mLightMaterial = LightRenderer.material;
        // Each renderer gets its own material instance, so only this light's colours change.
        mGlowMaterial = GlowRenderer.material;
        Reset();
	}
	
	// Update is called once per frame
	void Update () 
    {
        // While paused, the last pulse colours stay on screen.
        if(mActivated && !SimTime.paused)
        {
            // 0.5 plus the sine spans -0.5 to 1.5, so after clamping the light sits fully on for a
            // third of each cycle and fully off for another third.
            float pulse = Mathf.Clamp01(.5f + Mathf.Sin(Time.realtimeSinceStartup * Frequency));
            mLightMaterial.SetColor("_Color", Color.Lerp(OffColor, OnColor, pulse));
            
            mGlowMaterial.SetVector("_echoRGBA", Color.Lerp(GlowOffColor, GlowOnColor, pulse).ToVector4());
            
        }
	}

    private void Reset()
    {
        mLightMaterial.SetColor("_Color", OffColor);
        mGlowMaterial.SetVector("_echoRGBA", GlowOffColor.ToVector4());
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
