/*
 * Base for panels that describe a prototype. PopulateInfo fills the optional name and description
 * labels, and SpawnVisual instantiates a prefab, chosen by seen state, under an anchor for
 * subclasses to call. The empty virtual Awake, Start and Update exist for subclasses to override
 * and chain.
 */
using UnityEngine;

public class UIProtoDetails : MonoBehaviour
{
    public TMPro.TextMeshPro DisplayNameText;
    public TMPro.TextMeshPro DescriptionText;

    protected virtual void Awake() {}

	protected virtual void Start ()
    {
	}
	
	protected virtual void Update ()
    {
	}

    public virtual void PopulateInfo(CProtoData proto, bool hub)
    {
        if (DisplayNameText != null)
        {
            DisplayNameText.text = proto.GetDisplayName();
        }

        if (DescriptionText != null)
        {
            CEntityProto entityProto = proto as CEntityProto;
            // Entities flagged Boss get a colored rich-text prefix before their description; other
            // protos, including non-entity ones, show the description as is.
            if (entityProto != null && entityProto.EntityFlags.Contains(eEntityFlag.Boss))
            {
                DescriptionText.text = "<color=orange>BOSS:<color=white> " + proto.Description;
            }
            else
            {
                DescriptionText.text = proto.Description;
            }
        }
    }

    protected void SpawnVisual(CUnitProto proto, Transform anchor, bool seen, bool hub)
    {
        if (anchor == null)
        {
            return;
        }

        // An unseen unit uses its separate prefab name, and a null or empty name spawns nothing.
        string path = seen ? proto.UIVisualPrefabName : proto.UIVisualPrefabNameUnseen;

        if (!string.IsNullOrEmpty(path))
        {
            GameObject visualGO = Instantiate(CResourceCache.Load(path), anchor.position, anchor.rotation) as GameObject;
            visualGO.transform.parent = anchor;
            visualGO.transform.localScale = Vector3.one;
            // Only in hub mode are the direct children named image and hub image switched, so the
            // hub one shows and the other hides; otherwise the prefab keeps its own state.
            if (hub)
            {
                for(int i = 0; i < visualGO.transform.childCount; ++i)
                {
                    Transform child = visualGO.transform.GetChild(i);
                    if (child.name == "image")
                    {
                        child.gameObject.SetActive(hub == false);
                    }
                    else if (child.name == "hub image")
                    {
                        child.gameObject.SetActive(hub == true);
                    }

                }
            }
        }
    }

}
