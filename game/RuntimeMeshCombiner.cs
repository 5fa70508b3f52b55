/*
 * Merges meshes that share a material into one combined mesh per material, drawn by child objects
 * of a single processing component on the GameHook object. Each component whose object has a mesh
 * and material registers its filter in a static per-material list when enabled and hides its own
 * renderer; disabling unregisters it and shows the renderer again. Registering or unregistering
 * queues that material's list, and in LateUpdate the processor rebuilds each list that is queued
 * or has a moved source transform. One combine array is shared by all materials; it grows to the
 * largest list and pads unused slots with an empty mesh.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialFilterMapping {
    public Material Mat;
    public List<MeshFilter> Filters;
}
public class RuntimeMeshCombiner : MonoBehaviour {
  /// <summary>
  /// The processing component; every combined mesh object is parented under it.
  /// </summary>
  static private RuntimeMeshCombiner mSingleton;
  /// <summary>
  /// One entry per material, searched linearly by material reference.
  /// </summary>
  static List<MaterialFilterMapping> mMaterialFilterMappings = new List<MaterialFilterMapping>();
  /// <summary>
  /// Combined mesh per material, created on the first rebuild that has filters.
  /// </summary>
  static Dictionary<Material, Mesh> mCombinedMeshMap = new Dictionary<Material, Mesh>();

  /// <summary>
  /// Shared by every rebuild; starts at 100 slots.
  /// </summary>
  static CombineInstance[] mCombineInstances;
  static Mesh mPlaceholderEmptyMesh;
  /// <summary>
  /// Entries whose filter list changed since their last rebuild; they are rebuilt even if no
  /// transform moved.
  /// </summary>
  static List<MaterialFilterMapping> mForceProcessList = new List<MaterialFilterMapping>();

  /// <summary>
  /// True only on the processor, which rebuilds meshes and never unregisters itself.
  /// </summary>
  private bool mDoProcessing = false;
  private Material mRegisteredInstanceMaterial;
  private MeshFilter mRegisteredInstanceMeshFilter;

  /// <summary>
  /// The first component to start finds or adds the combiner on the GameHook object and makes it
  /// the processor; later ones only register themselves.
  /// </summary>
  void Start() {
    // create singleton
    if (mSingleton == null) {
      mSingleton = GameHook.Instance.gameObject.GetComponent<RuntimeMeshCombiner>();
      if (mSingleton == null) {
        mSingleton = GameHook.Instance.gameObject.AddComponent<RuntimeMeshCombiner>();
      }

      mSingleton.mDoProcessing = true;
      mCombineInstances = new CombineInstance[100];
      mPlaceholderEmptyMesh = new Mesh();
    }
  }

  void OnEnable() {
    BeginCombining();
  }

  void OnDisable() {
    EndCombining();
  }

  /// <summary>
  /// After OnDisable has run, the registered material is null, so this only re-enables the
  /// renderer.
  /// </summary>
  void OnDestroy() {
    if (!mDoProcessing) EndCombining();
  }

  private void BeginCombining() {
    MeshFilter mf = GetComponent<MeshFilter>();

    // check for valid components to combine
    if (mf != null && mf.sharedMesh != null && GetComponent<Renderer>().sharedMaterial != null) {
      mRegisteredInstanceMaterial = GetComponent<Renderer>().sharedMaterial;
      mRegisteredInstanceMeshFilter = mf;
      RegisterMeshFilter(mRegisteredInstanceMaterial, mRegisteredInstanceMeshFilter); ;
      GetComponent<Renderer>().enabled = false;
    }
  }

  private void EndCombining() {
    if (mDoProcessing) return;

    if (mRegisteredInstanceMaterial != null) {
      UnregisterMeshFilter(mRegisteredInstanceMaterial, mRegisteredInstanceMeshFilter);
    }

    mRegisteredInstanceMaterial = null;
    GetComponent<Renderer>().enabled = true;
  }

  void LateUpdate() {
    if (mDoProcessing) {
      for (int i = 0; i < mMaterialFilterMappings.Count; i++) {
        ProcessMeshes(mMaterialFilterMappings[i]);
      }
    }
  }

  /// <summary>
  /// Matches on material alone; a null or unregistered material gives null.
  /// </summary>
  private static MaterialFilterMapping GetMapping(Material mat, MeshFilter filter) {
    if (mat == null) {
      return null;
    }

    for (int i = 0; i < mMaterialFilterMappings.Count; i++) {
      MaterialFilterMapping mapping;
      mapping = mMaterialFilterMappings[i];

      if (mapping.Mat == mat) {
        return mapping;
      }
    }
    return null;
  }

  public static void RegisterMeshFilter(Material mat, MeshFilter filter) {
    if (mat == null) {
      return;
    }

    // The entry is created on first use; a filter registered twice appears twice in the list.
    MaterialFilterMapping mapping = GetMapping(mat, filter);
    if (mapping == null) {
      mapping = new MaterialFilterMapping();
      mapping.Mat = mat;
      mapping.Filters = new List<MeshFilter>();
      mMaterialFilterMappings.Add(mapping);
    }

    mapping.Filters.Add(filter);
    if (!mForceProcessList.Contains(mapping)) mForceProcessList.Add(mapping);
  }

  public static void UnregisterMeshFilter(Material mat, MeshFilter filter) {
    if (mat == null) {
      return;
    }

    MaterialFilterMapping mapping = GetMapping(mat, filter);
    if (mapping == null) {
      CLog.Error("no entry for mat {0}", mat.name);
      return;
    }

    // Removes one occurrence; the entry stays in the list even when empty, and is queued so the
    // combined mesh drops the filter.
    mapping.Filters.Remove(filter);
    if (!mForceProcessList.Contains(mapping)) mForceProcessList.Add(mapping);
  }

  /// <summary>
  /// Rebuilds one material's combined mesh when its entry is queued or any source transform has
  /// hasChanged set, clearing those flags.
  /// </summary>
  private void ProcessMeshes(MaterialFilterMapping mapping) {
    if (mapping == null) return;

    bool forceProcess = false;
    if (mForceProcessList.Contains(mapping)) forceProcess = true;
    
    
    Material mat = mapping.Mat;
    List<MeshFilter> filters = mapping.Filters;
    if (!forceProcess) {
      // check to see if there are any game object changes for the source meshes
      bool hasSourceMeshChanges = false;
      for (int i = 0; i < filters.Count; i++) {
        // check to see if any of the objects has changed, if so process those
        if (filters[i].transform.hasChanged) {
          hasSourceMeshChanges = true;
          break;
        }
      }

      if (!hasSourceMeshChanges) return;
    }
    // Dequeued before the rebuild, so an entry with no filters and no combined mesh yet returns
    // below and is not retried.
    mForceProcessList.Remove(mapping);


    Mesh mesh;
    if (!mCombinedMeshMap.TryGetValue(mat, out mesh)) {
      if (filters.Count == 0) return; // no assets to render
      
      GameObject combinedMesh = new GameObject("combined mesh - " + mat.name);
      combinedMesh.transform.parent = mSingleton.transform;
      MeshFilter meshFilter = combinedMesh.AddComponent<MeshFilter>();
      // The mesh read here is stored and refilled by every later rebuild of this material.
      mesh = meshFilter.mesh;
      mCombinedMeshMap[mat] = mesh;
      combinedMesh.AddComponent<MeshRenderer>().sharedMaterial = mat;

      // Light probe use and layer come from the first filter only when the combined object is
      // created.
      if (filters.Count > 0) {
        // configure the mesh renderer
        combinedMesh.GetComponent<Renderer>().useLightProbes = filters[0].GetComponent<Renderer>().useLightProbes;

        // configure the layer
        combinedMesh.layer = filters[0].gameObject.layer;
      }
    }

    // The array never shrinks: 150 filters make a 150-slot array reused for every material
    // afterward.
    if (filters.Count > mCombineInstances.Length) {
      mCombineInstances = new CombineInstance[filters.Count];
    }

    for (int i = 0; i < filters.Count; i++) {
      mCombineInstances[i].mesh = filters[i].sharedMesh;
      // Vertices are baked with each source's world matrix.
      mCombineInstances[i].transform = filters[i].transform.localToWorldMatrix;

      // reset all the change flags
      filters[i].transform.hasChanged = false;
    }

    // Slots past this list may still hold another material's meshes, so they get the empty mesh; 3
    // filters in 100 slots leave 97 empty entries.
    for (int i = filters.Count; i < mCombineInstances.Length; i++) {
      mCombineInstances[i].mesh = mPlaceholderEmptyMesh;
    }

    // update the mesh
    mesh.CombineMeshes(mCombineInstances);
  }
}
