/*
 * Hub panel for a won game whose MarkCompleted turns on every object in ObjectsToShowAfterText.
 */
using UnityEngine;

public class UIHubWonGameInfo : UIHubInfo
{
	public GameObject[] ObjectsToShowAfterText;
	
	private void MarkCompleted()
	{
		foreach (var obj in ObjectsToShowAfterText) 
		{
			obj.SetActive(true);
		}
	}
}
