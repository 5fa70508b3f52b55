/*
 * Base for hub panels. Start turns on the full-version root and turns off the demo root, each only
 * if assigned. The back handler asks the hub to step back one panel. The remaining lifecycle
 * methods are empty virtual hooks for subclasses.
 */
using UnityEngine;
using Holoville.HOTween;
using InControl;

public class UIHubInfo : MonoBehaviour
{
	public GameObject DemoRoot;
	public GameObject FullVersionRoot;
	
	protected virtual void Awake()
	{
	}

	// Use this for initialization
	protected virtual void Start()
	{
		if (FullVersionRoot != null) {
			FullVersionRoot.SetActive(true);
		}
		if (DemoRoot != null) {
			DemoRoot.SetActive(false);
		}
	}
	
	protected virtual void OnEnable()
	{
	}
	
	protected virtual void OnDisable()
	{
	}

	private bool OnBackPressed()
	{
		UIHub.ShowInfoUI(null);
		return true;
	}
	
	// Update is called once per frame
	protected virtual void Update()
	{
	}
}
