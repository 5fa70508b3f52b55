/*
 * Swaps the mesh on the first MeshFilter found on this object or its children among four meshes
 * chosen by hover and selected state. OnEnable finds the filter and resets it to the default mesh,
 * and SetVisual does nothing if no filter was found.
 */
using UnityEngine;

public class UITowerVisual : MonoBehaviour
{
    public Mesh TowerVisualDefault;
    public Mesh TowerVisualHovered;
    public Mesh TowerVisualSelected;
    public Mesh TowerVisualSelectedHovered;

    protected MeshFilter        mMeshFilter;

    public void OnEnable()
    {
        mMeshFilter = GetComponentInChildren<MeshFilter>();

        SetVisual(false, false);
    }

    public void SetVisual(bool hovered, bool selected)
    {
        if (mMeshFilter == null)
        {
            return;
        }

        if (hovered)
        {
            mMeshFilter.sharedMesh = selected ? TowerVisualSelectedHovered : TowerVisualHovered;
        }
        else
        {
            mMeshFilter.sharedMesh = selected ? TowerVisualSelected : TowerVisualDefault;
        }
    }
}
