/*
 * Exposes one colour property of this renderer's material, named by PropertyName, as
 * PropertyColor. Setting it writes the colour through a cached property ID, and Awake reads the
 * material's starting colour into both PropertyColor and InitialColor.
 */
using UnityEngine;

// I2_Localize - Preserve
public class MaterialColorPropertyUpdater : MonoBehaviour
{
    // I2_Localize - Preserve "PropertyName"
    public string PropertyName;
    public Color PropertyColor
    {
        get { return mPropertyColor; }
        set
        {
            mPropertyColor = value;

            // I2_Localize - Preserve "PropertyColor"
            GetComponent<Renderer>().material.SetColor(mCachedPropertyID, mPropertyColor);
        }
    }
    public Color InitialColor
    {
        get;
        protected set;
    }

    private Color mPropertyColor;
    private int mCachedPropertyID;

    private void Awake()
    {
        mCachedPropertyID = Shader.PropertyToID(PropertyName);
        // I2_Localize - Preserve "PropertyColor"
        InitialColor = PropertyColor = GetComponent<Renderer>().material.GetColor(mCachedPropertyID);
    }
}
