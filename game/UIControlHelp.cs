/*
 * Shows or hides a control icon with its label, and sets the label text.
 */
using UnityEngine;

public class UIControlHelp : MonoBehaviour
{
    public eXboxControl Control;
    public GameObject IconObject;
    public TextMesh Label;

    
	public void SetVisible(bool visible)
	{
		IconObject.SetActive(visible);
		Label.gameObject.SetActive(visible);
	}


	public void SetControlText(string text)
	{
		Label.text = text;
	}
}
