/*
 * Pairs a tower type with its placement hologram and cached renderers.
 */
using UnityEngine;

[System.Serializable]
public class CPlacementLink
{
	public eTowerType TowerType;
	public GameObject HoloObject;

	// filled at runtime
	public Renderer[] HoloRenderers { get; set; }
}
