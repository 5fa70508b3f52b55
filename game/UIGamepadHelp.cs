/*
 * Gathers every UIControlHelp beneath this object, including inactive ones, and hides them all on
 * Awake. SetControlHelp and SetVisible then act on the entry whose Control matches the given
 * eXboxControl. When no entry matches, they log a warning and change nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGamepadHelp : MonoBehaviour
{
	private List<UIControlHelp> mControlHelpList = new List<UIControlHelp>();
	
	void Awake()
	{
		// Passing true includes inactive children, so panels that start disabled can still be
		// found later.
		mControlHelpList.AddRange(gameObject.GetComponentsInChildren<UIControlHelp>(true));

		HideAll();
	}
	
	public void HideAll()
	{
		foreach (var item in mControlHelpList) 
		{
			item.SetVisible(false);
		}
	}

	public void SetControlHelp(eXboxControl type, string text)
	{
		// Find returns the first match, so if two entries share a Control, only the first is
		// updated.
		var panel = mControlHelpList.Find(item => item.Control == type);
		if (panel == null) 
		{
			CLog.Warn("no control specified for type {0}", type);
			return;
		}
		
		panel.SetControlText(text);
	}

	public void SetVisible(eXboxControl type, bool visible)
	{
		for (int i = 0; i < mControlHelpList.Count; i++) 
		{
			if (mControlHelpList[i].Control == type)
			{
				mControlHelpList[i].SetVisible(visible);
				return;
			}
		}
		
		CLog.Warn("no control specified for type {0}", type);
	}
}
