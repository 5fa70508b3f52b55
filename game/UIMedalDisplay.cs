/*
 * Shows the medal earned on one map. At start it looks up that map's progress by
 * TargetMapProtoName and passes the medal to SetMedal, which can also be called directly. SetMedal
 * toggles the root and the per-medal object groups and picks the matching shared material.
 */
using UnityEngine;

public class UIMedalDisplay : MonoBehaviour
{
    public string TargetMapProtoName;

    public GameObject VisualRoot;
    public MeshRenderer MedalRenderer;

    public GameObject[] GoldMedalObjects;
    public GameObject[] SilverMedalObjects;
    public GameObject[] BronzeMedalObjects;

	// Use this for initialization
	private void Start ()
	{
        // Player is dereferenced without a check, so it must exist by Start; only a missing
        // progression or map entry is tolerated.
        CProgressionElement progression = CGame.Instance.Player.ProgressionElement;
        if (progression != null)
        {
            CMapProgress mapProgress = progression.GetMapProgress(TargetMapProtoName);
            if (mapProgress != null)
            {
                SetMedal(mapProgress.Medal);
            }
        }
	}

    public void SetMedal(eMedal medal)
    {
        // With no medal the whole visual is hidden, and the per-medal groups below are still
        // switched, all off in that case.
        VisualRoot.SetActive(medal != eMedal.None);

        foreach (GameObject go in GoldMedalObjects)
        {
            go.SetActive(medal == eMedal.Gold);
        }
        foreach (GameObject go in SilverMedalObjects)
        {
            go.SetActive(medal == eMedal.Silver);
        }
        foreach (GameObject go in BronzeMedalObjects)
        {
            go.SetActive(medal == eMedal.Bronze);
        }

        // None leaves whatever material the renderer already had.
        switch (medal)
        {
            case eMedal.None:
            break;

            case eMedal.Bronze:
            MedalRenderer.sharedMaterial = GameHook.Instance.BronzeMedalMat;
            break;

            case eMedal.Silver:
            MedalRenderer.sharedMaterial = GameHook.Instance.SilverMedalMat;
            break;

            case eMedal.Gold:
            MedalRenderer.sharedMaterial = GameHook.Instance.GoldMedalMat;
            break;
        }
    }
}
