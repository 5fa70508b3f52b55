/*
 * Shows ShowHideObjects only while the current map's state is one of ActiveMapStates. Start forces
 * them hidden, and Update re-checks every frame, changing nothing when there is no map or the list
 * is empty.
 */
using UnityEngine;

public class MapStateShowHideHelper : MonoBehaviour
{
    public eMapState[] ActiveMapStates;
    public GameObject[] ShowHideObjects;

    protected bool mActive;

    private void Start()
    {
        SetActive(false, true);
    }

    protected virtual void Update()
    {
        //visibility update based on map state
        if (CGame.Instance.CurrentMap != null && ActiveMapStates.Length > 0)
        {
            eMapState state = CGame.Instance.CurrentMap.State;
            bool activatedByMapState = false;
            for (int i = 0; i < ActiveMapStates.Length; i++)
            {
                if (state == ActiveMapStates[i])
                {
                    SetActive(true, false);
                    activatedByMapState = true;
                }
            }

            if (activatedByMapState == false)
            {
                SetActive(false, false);
            }
        }
    }

    private void SetActive(bool active, bool force)
    {
        // Skips unchanged states so objects aren't toggled every frame; force lets Start apply the
        // hidden state although mActive already starts false.
        if (!force && active == mActive)
        {
            return;
        }

        mActive = active;

        for (int i = 0; i < ShowHideObjects.Length; i++)
        {
            ShowHideObjects[i].SetActive(mActive );
        }
    }
}
