/*
 * Fills the endless-map end screen with the wave reached, the score and an optional new-record
 * marker.
 */
using I2.Loc;
using TMPro;
using UnityEngine;


public class UICompletedEndlessMap : MonoBehaviour
{
	public TextMeshPro RoundsWavesLabel;
	public TextMeshPro ScoreLabel;
	public GameObject NewRecordLabel;

	
	public void OnScoreShown(int score, bool newRecord)
	{
		CMap map = CGame.Instance.CurrentMap;
		int roundIndex = map.CurrentRoundIndex;
		int waveIndex = map.CurrentWaveIndex;
		int numWaves = map.Proto.Waves.Count;

		// Waves count on across rounds: round index 2 with 5 waves per round and wave index 3
		// gives 13, shown as wave 14.
		int wave = roundIndex * numWaves + waveIndex;

        // The "en" code gets one format; every other language code gets the second.
        RoundsWavesLabel.text = LocalizationManager.CurrentLanguageCode == "en" ? 
								string.Format("Wave {0}", wave + 1) : 
								string.Format("第{0}波", wave + 1);

		ScoreLabel.text = score.ToString("N0");

		if (NewRecordLabel != null)
		{
			NewRecordLabel.SetActive(newRecord);
		}
	}
}
