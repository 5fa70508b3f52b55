/*
 * Shows the player's best endless score for the named map, read once at Start.
 */
using UnityEngine;
using TMPro;

public class UIEndlessScoreDisplay : MonoBehaviour 
{
    public string TargetMapProtoName;
    public GameObject VisualRoot;
    public TextMeshPro ScoreText;

	void Start () 
    {
        var progressionKeeper = CGame.Instance.Player.ProgressionElement;
        if (progressionKeeper != null)
        {
            var mapProgress = progressionKeeper.GetMapProgress(TargetMapProtoName);
            if (mapProgress != null)
            {
                ScoreText.text = mapProgress.HighestEndlessScore.ToString("N0");
                // The text is always set, but the visuals show only when that score is above zero.
                VisualRoot.SetActive(mapProgress.HighestEndlessScore > 0);
            }
        }
	}
}
