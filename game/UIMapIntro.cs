/*
 * Blocks the player's placement while this component is enabled and restores it when disabled;
 * MarkCompleted sets a flag that IsCompleted reports and turns on VALNODEXLogoObject if one is
 * assigned.
 */
using UnityEngine;

public class UIMapIntro : MonoBehaviour {

    public GameObject VALNODEXLogoObject;

    private bool mCompleted;

    private void OnEnable()
    {
        if (CGame.Instance.Player != null)
        {
            CGame.Instance.Player.BlockPlacement = true;
        }
    }

    private void OnDisable()
    {
        if (CGame.Instance.Player != null)
        {
            CGame.Instance.Player.BlockPlacement = false;
        }
    }

    public bool IsCompleted()
    {
        return mCompleted;
    }

    public void MarkCompleted()
    {
        mCompleted = true;

        if (VALNODEXLogoObject != null)
        {
            VALNODEXLogoObject.SetActive(true);
        }
    }
}
