/*
 * Sets up a medal award display. SetMedal turns on the standard object and turns off the demo
 * object. It shows only the object group for the given medal and swaps the mesh material to the
 * bronze, silver or gold one from GameHook. It also toggles the newly-awarded objects. Awake first
 * applies a gold, newly-awarded state.
 */
using UnityEngine;

public class UIIngameMedalAward : MonoBehaviour
{
	public GameObject StandardObject;
	public GameObject DemoObject;
	public GameObject[] GoldMedalObjects;
	public GameObject[] SilverMedalObjects;
	public GameObject[] BronzeMedalObjects;
	public GameObject[] NewMedalAwardedObjects;

	public Color MedalColorBronze = new Color(0.5f, 0.25f, 0f, 1);
	public Color MedalSpecColorBronze = new Color(0.5f, 0.25f, 0f, 1);
	public Color MedalColorSilver = new Color(0.8f, 0.8f, 0.8f, 1);
	public Color MedalSpecColorSilver = new Color(0.5f, 0.5f, 0.5f, 1);
	public Color MedalColorGold = new Color(0.5f, 0.5f, 0f, 1);
	public Color MedalSpecColorGold = new Color(0.5f, 0.5f, 0f, 1);

	// Use this for initialization
	private void Awake()
	{
		// Awake runs during Instantiate, so the HUD's later SetMedal call replaces this gold
		// default.
		SetMedal(eMedal.Gold, true);
	}

	public void SetMedal(eMedal medal, bool newMedal)
	{
		var medalObj = StandardObject;
		StandardObject.SetActive(true);
		// The standard object is always used here, so the demo object stays off whatever medal is
		// passed.
		DemoObject.SetActive(false);
			
		foreach (var obj in GoldMedalObjects)
		{
			obj.SetActive(medal == eMedal.Gold);
		}
		
		foreach (var obj in SilverMedalObjects)
		{
			obj.SetActive(medal == eMedal.Silver);
		}
		
		foreach (var obj in BronzeMedalObjects)
		{
			obj.SetActive(medal == eMedal.Bronze);
		}
		
		// Searches StandardObject and its children; the first MeshRenderer found receives the
		// medal material.
		var renderer = medalObj.GetComponentInChildren<MeshRenderer>();
		switch (medal)
		{
			// For None every medal group above was switched off and the material is left as it
			// was.
			case eMedal.None:
				break;

			case eMedal.Bronze:
				// sharedMaterial assigns the shared asset directly rather than creating a
				// per-renderer material copy.
				renderer.sharedMaterial = GameHook.Instance.BronzeMedalMat;
				break;

			case eMedal.Silver:
				renderer.sharedMaterial = GameHook.Instance.SilverMedalMat;
				break;

			case eMedal.Gold:
				renderer.sharedMaterial = GameHook.Instance.GoldMedalMat;
				break;
		}
		
		foreach (var obj in NewMedalAwardedObjects)
		{
			// Newly-awarded objects follow newMedal alone, independent of which medal is shown.
			obj.SetActive(newMedal);
		}
	}
}
