/*
 * Serves a debugging bridge that lets an Android client ask the running scene for JSON
 * descriptions of its objects. The Java side calls a proxy, which sets a static flag and spins
 * until Update, on Unity's main thread, builds the reply into a shared static string and clears
 * the flag. getAllGameObjects walks each active hierarchy from its root through getChild and
 * writeJson. getHandlerHit casts a ray forward from a named object and describes what it hits.
 * Start must run first to create the client, register the callback and cache the eye cameras;
 * pausing unregisters the callback and releases any waiting request.
 */
using HVRLogCore = GALBENIX.EVDELIALogCore;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using GALBENIX;

/// <summary>
/// 调试功能类
/// </summary>
public class HVRDfx : MonoBehaviour
{
    private static readonly string TAG = "Unity_HVRDfx";

    /// <summary>
    /// Java client created in Start; every call into it is skipped while it is null.
    /// </summary>
    private static AndroidJavaObject javaPlayer = null;

    /// <summary>
    /// Request flags are set by the proxy and cleared by Update; they are volatile so the spinning
    /// caller sees Update's write.
    /// </summary>
    private static volatile bool getAll = false;
    private static volatile bool getHit = false;
    /// <summary>
    /// Set while the app is paused. Update does not run then, so a waiting caller stops waiting
    /// and gets no reply (null).
    /// </summary>
    private static volatile bool paused = false;
    /// <summary>
    /// Eye cameras cached in Start; world2ScreenPos looks them up again when any of them is
    /// missing.
    /// </summary>
    private static Camera leftCamera = null;
    private static Camera rightCamera = null;
    private static Camera singleCamera = null;
    /// <summary>
    /// Kept across pause and resume so the same proxy object is registered again.
    /// </summary>
    private static VRUnityListener _listenerInstance = null;
    /// <summary>
    /// Java proxy implementing the callback interface named in its base constructor; Java invokes
    /// getJson with a request key.
    /// </summary>
    private class VRUnityListener : AndroidJavaProxy
    {
        public VRUnityListener() : base("com.galvorio.dfx.RegisterCallback")
        {
        }

        /// <summary>
        /// Dispatches on the key's prefix. Any other key, or any exception, yields an empty string.
        /// </summary>
        private string getJson(string key)
        {
            try
            {
                if (key.StartsWith("getAllGameObjects"))
                {
                    getAll = true;
                    // Blocks until Update has produced allString and cleared getAll, or until the
                    // app is paused, when Update does not run and the reply is null.
                    while (getAll && !paused){/*wait for the scenes to load.*/}

                    string allGobj = getAll ? null : allString;
                    allString = null;
                    HVRLogCore.LOGI(TAG, "allGobj:" + allGobj);
                    return allGobj;
                }
                else if (key.StartsWith("getHandlerHit"))
                {
                    // The rest of the key, with every space removed, names the object to cast
                    // from. For example, "getHandlerHit RightController" becomes
                    // "RightController", and an empty remainder selects the default in
                    // getHandlerHit.
                    hitString = key.Replace("getHandlerHit", "").Replace(" ", "");
                    getHit = true;
                    // Update overwrites hitString with the JSON result before clearing getHit.
                    // While paused the wait ends with getHit still set and the reply is null.
                    while (getHit && !paused){/*wait for the scenes to load.*/}

                    string handlerHit = getHit ? null : hitString;
                    hitString = null;
                    HVRLogCore.LOGI(TAG, "handlerHit:" + handlerHit);
                    return handlerHit;
                }
                else
                {
                    return "";
                }

            }
            catch (System.Exception e)
            {
                HVRLogCore.LOGE(TAG, e.Message);
                HVRLogCore.LOGE(TAG, e.StackTrace);
                return "";
            }
        }
    }

    /// <summary>
    /// Hand-off buffers shared with the proxy. Update writes allString, and hitString carries the
    /// object name in and the JSON reply out.
    /// </summary>
    private static string allString = null;
    private static string hitString = null;
    /// <summary>
    /// A child field whose array ToJson wrote as a quoted, escaped string ("child":"[...]"). The
    /// match ends at the first unescaped quote, so quotes and brackets in names and texts are left
    /// as they are; unquoteChild unescapes the array once.
    /// </summary>
    private static readonly Regex quotedChild = new Regex("\"child\":\"(\\[(?:[^\"\\\\]|\\\\.)*\\])\"");
    /// <summary>
    /// For example, "child":"[{\"name\":\"A\"}]" becomes "child":[{"name":"A"}].
    /// </summary>
    private static readonly MatchEvaluator unquoteChild = m => "\"child\":" + Regex.Unescape(m.Groups[1].Value);
    // Use this for initialization
    void Start()
    {
        try
        {
            // The client object must exist before registering and connecting, because both calls
            // are skipped while javaPlayer is null.
            AndroidJavaObject curActivity = getCurrentActivity();
            javaPlayer = new AndroidJavaObject("com/galvorio/dfx/AidlClient");
            RegisterJsonCallback();
            initConnection(curActivity);
            // Single-pass rendering uses one camera, otherwise there is one per eye. If a camera
            // object is missing, GetComponent throws and the catch logs it, leaving
            // world2ScreenPos to retry the lookup.
            if(!HVRRenderMgrCore.mIsSinglePass)
            {
                var leftCam = GameObject.Find("Left Camera");
                var rightCam = GameObject.Find("Right Camera");
                leftCamera = leftCam.GetComponent<Camera>();
                rightCamera = rightCam.GetComponent<Camera>();
            }
            else
            {
                var singleCam = GameObject.Find("Single Camera");
                singleCamera = singleCam.GetComponent<Camera>();
            }


        }catch(System.Exception e)
        {
            HVRLogCore.LOGE(TAG, e.Message);
            HVRLogCore.LOGE(TAG, e.StackTrace);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Scene queries run here because Unity's API belongs to the main thread. Each result is
        // stored before its flag is cleared, so a caller that sees the flag clear reads a complete
        // reply.
        if (getAll)
        {
            allString = getAllGameObjects();
            getAll = false;
        }
        if (getHit)
        {
            // hitString holds the requested object name on entry and is replaced by the JSON
            // reply.
            hitString = getHandlerHit(hitString);
            getHit = false;
        }
    }

    private AndroidJavaObject getCurrentActivity()
    {
        // Unity's player class exposes the current Android activity as a static field.
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        return jc.GetStatic<AndroidJavaObject>("currentActivity");
    }

    private void initConnection(AndroidJavaObject androidJavaObject)
    {
        HVRLogCore.LOGI(TAG, "initConnection");
        if (javaPlayer != null)
        {
            javaPlayer.Call("initConnection", androidJavaObject);
        }
    }

    private void unInit(AndroidJavaObject androidJavaObject)
    {
        HVRLogCore.LOGI(TAG, "unInit");
        if (javaPlayer != null)
        {
            javaPlayer.Call("unInit", androidJavaObject);
        }
    }

    private void RegisterJsonCallback()
    {
        HVRLogCore.LOGI(TAG, "RegisterJsonCallback");
        if(_listenerInstance == null)
        {
            _listenerInstance = new VRUnityListener();
        }
        if (javaPlayer != null)
        {
            javaPlayer.Call("registerJsonCallback", _listenerInstance);
        }
        else
        {
            HVRLogCore.LOGI(TAG, "java player is null");
        }
    }

    private void UnregisterJsonCallback()
    {
        HVRLogCore.LOGI(TAG, "UnregisterJsonCallback");
        if(javaPlayer != null)
        {
            // Passing null in place of the listener is how the callback is removed.
            javaPlayer.Call("registerJsonCallback", null);
        }
        else
        {
            HVRLogCore.LOGI(TAG, "java player is null");
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        paused = pauseStatus;
        if (pauseStatus)
        {
            UnregisterJsonCallback();
        }
        else
        {
            RegisterJsonCallback();
        }
    }

    void OnDestroy()
    {
        // Releases the Java client connection, using the current activity, when the component is
        // destroyed.
        AndroidJavaObject curActivity = getCurrentActivity();
        unInit(curActivity);
    }

    /// <summary>
    /// Returns JSON shaped as {"GameObjects":[...]} with one entry per active root and nested child
    /// arrays, or "fail" on any exception.
    /// </summary>
    public static string getAllGameObjects()
    {
        try
        {
            // Roots are found by walking up from every active transform (FindObjectsOfType skips
            // inactive children, so a parent of inactive children only is no leaf here). A root
            // appears once even when many transforms share it.
            List<Transform> topTransformList = new List<Transform>();
            Transform[] allTransforms = GameObject.FindObjectsOfType<Transform>();
            List<Transform> activeTransformList = new List<Transform>();
            for (int i = 0; i < allTransforms.Length; i++)
            {
                activeTransformList.Add(allTransforms[i]);

            }
            Dictionary<Transform,bool> visited = new Dictionary<Transform, bool>();
            for (int i = 0; i < activeTransformList.Count; i++)
            {
                // The walk climbs parents until it reaches a transform already seen, so each
                // ancestor is visited once overall. For A>B>C, starting at C visits C, B and A and
                // records A; starting at B then stops at once. The break at a root is needed
                // because the loop step would otherwise move on to a null parent.
                for (Transform element = activeTransformList[i]; !visited.ContainsKey(element); element = element.parent)
                {
                    visited.Add(element, true);
                    if (element.parent == null)
                    {
                        topTransformList.Add(element);
                        break;
                    }
                }
            }
            SceneInfo scene = new SceneInfo();
            scene.GameObjects = new List<ItemInfo>();
            for (int i = 0; i < topTransformList.Count; i++)
            {
                // getChild returns null for an inactive root, and that root is skipped.
                ItemInfo result = getChild(topTransformList[i]);
                if (result == null)
                {
                    continue;
                }
                scene.GameObjects.Add(result);
            }
            // child is a string holding a pre-built JSON array, so ToJson quotes and escapes it.
            // quotedChild puts each array back unquoted and unescaped, and the empty child field
            // that leaves carry is dropped.
            return quotedChild.Replace(JsonUtility.ToJson(scene), unquoteChild).Replace(",\"child\":\"\"","");
        }
        catch(System.Exception e)
        {
            HVRLogCore.LOGE(TAG, e.Message);
            HVRLogCore.LOGE(TAG, e.StackTrace);
            return "fail";
        }
    }

    /// <summary>
    /// The key names the object to cast from, with empty meaning "RightController". The reply is
    /// the ItemInfo JSON of the first hit, ErrorInfo JSON for a missing object or no hit, "key is
    /// null", or "fail" on an exception.
    /// </summary>
    public static string getHandlerHit(string key)
    {
        try
        {
            if(key == null)
            {
                return "key is null";
            }
            GameObject go = null;
            if (!key.Equals(""))
            {
                go = GameObject.Find(key);
            }
            else
            {
                go = GameObject.Find("RightController");
            }
            if (go == null)
            {
                ErrorInfo error = new ErrorInfo();
                error.error = "handler not found";
                return JsonUtility.ToJson(error);
            }
            Transform objTransform = go.transform;
            RaycastHit hit;
            // The ray starts at the object's position and runs along its forward axis in world
            // space, with Physics.Raycast's default unlimited distance.
            if (Physics.Raycast(objTransform.position, objTransform.TransformDirection(Vector3.forward), out hit))
            {
                // A hit object is described without children and is not registered with
                // HVRGameObjectManager.
                ItemInfo hitInfo = writeJson(hit.transform);
                return JsonUtility.ToJson(hitInfo);
            }
            else
            {
                ErrorInfo notHit = new ErrorInfo();
                notHit.error = "object not hit";
                return JsonUtility.ToJson(notHit);
            }
        }
        catch (System.Exception e)
        {
            HVRLogCore.LOGE(TAG, e.Message);
            HVRLogCore.LOGE(TAG, e.StackTrace);
            return "fail";
        }
        
    }

    /// <summary>
    /// Recursively describes an active object and its active descendants, registering each with
    /// HVRGameObjectManager by instance ID. Returns null for a null or inactive object so callers
    /// skip it.
    /// </summary>
    internal static ItemInfo getChild(Transform objTransform)
    {
        if (objTransform == null)
        {
            return null;
        }
        if (objTransform.gameObject.activeInHierarchy == false)
        {
            return null;
        }

        HVRGameObjectManager.getManagerInstance().addGameObject(objTransform.gameObject);
        ItemInfo item = writeJson(objTransform);
        // Leaves keep child null, which ToJson writes as an empty string that callers then strip.
        if (objTransform.childCount == 0)
            return item;

        List<ItemInfo> list = new List<ItemInfo>();

        for (int i = 0; i < objTransform.childCount; i++)
        {
            ItemInfo child = getChild(objTransform.GetChild(i));
            if(child != null)
                list.Add(child);
        }

        // Each child's JSON gets the same unquoting, so its own child array is already plain when
        // this parent is serialized and unescaped once by its caller. An object whose children are
        // all inactive ends up with "[]".
        item.child = "[";
        foreach (var t in list)
        {
            item.child = item.child + quotedChild.Replace(JsonUtility.ToJson(t), unquoteChild).Replace(",\"child\":\"\"","");
            // IndexOf matches by reference, so commas go only between elements; for example, three
            // children give "[a,b,c]".
            if (list.IndexOf(t) != list.Count - 1)
            {
                item.child = item.child + ",";
            }
        }
        item.child = item.child + "]";

        return item;
    }

    /// <summary>
    /// Builds a flat description of one transform. Text objects become TextItemInfo, Image objects
    /// ImageItemInfo and all others ItemInfo. When both components exist, the Image branch replaces
    /// the text item.
    /// </summary>
    internal static ItemInfo writeJson(Transform objTransform)
    {
        if (objTransform == null)
            return null;
        ItemInfo item = null;
        var txt = objTransform.GetComponent<UnityEngine.UI.Text>();
        if (txt != null)
        {
            item = new TextItemInfo();            
            ((TextItemInfo)item).text = txt.text;
            ((TextItemInfo)item).scale = vector2String(objTransform.gameObject.transform.localScale);
            ((TextItemInfo)item).fontSize = txt.fontSize;
        }
        var img = objTransform.GetComponent<UnityEngine.UI.Image>();
        if (img != null)
        {
            item = new ImageItemInfo();
            ((ImageItemInfo)item).image = img.mainTexture.name;
        }
        if (item == null)
        {
            item = new ItemInfo();

        }
        item.name = objTransform.name;
        item.instanceID = "" + objTransform.gameObject.GetInstanceID();
        item.layer = "" + objTransform.gameObject.layer;
        Vector3 pos;
        // Objects on layer 5 report the centre of their RectTransform instead of the transform
        // position, and that position also feeds screenPos.
        if (objTransform.gameObject.layer == 5)
        {
            pos = getUIPositionVector3(objTransform.gameObject);
        }
        else
        {
            pos = objTransform.position;
        }
        item.position = vector2String(pos);
        Quaternion qua = objTransform.gameObject.transform.rotation;
        // quaternion holds unrounded x,y,z,w in the invariant culture, while rotation below lists
        // w,x,y,z at three decimals.
        item.quaternion = string.Format(CultureInfo.InvariantCulture, "({0},{1},{2},{3})", qua.x, qua.y, qua.z, qua.w);
        item.screenPos = vector2String(world2ScreenPos(pos));
        item.rotation = vector2String(objTransform.rotation);
        // Always "True" when reached through getChild, which skips inactive objects.
        item.visible = objTransform.gameObject.activeInHierarchy.ToString();
        return item;

    }

    /// <summary>
    /// Offsets from the pivot to the rect centre in local space, then converts that point to world
    /// space. For example, pivot (0,0) with a 100 by 50 rect gives local (50,25,0). Without a
    /// RectTransform the exception falls back to the transform position, and a null object gives
    /// the zero vector.
    /// </summary>
    internal static Vector3 getUIPositionVector3(GameObject go)
    {
        if (go == null)
        {
            return new Vector3();
        }
        Vector3 newPosition;
        try
        {
            float pivot_x, pivot_y;
            pivot_x = go.GetComponent<RectTransform>().pivot.x;
            pivot_y = go.GetComponent<RectTransform>().pivot.y;
            float width, height;
            Rect rect = go.GetComponent<RectTransform>().rect;
            width = rect.width;
            height = go.GetComponent<RectTransform>().rect.height;

            newPosition = go.transform.TransformPoint((0.5f - pivot_x) * width, (0.5f - pivot_y) * height, 0f);
        }catch(System.Exception)
        {
            newPosition = go.transform.position;
        }
        return newPosition;
    }

    internal static string vector2String(Vector2 vec)
    {
        // F3 means three decimals with no group separators, and the invariant culture keeps the
        // decimal point, so 1.5 becomes "1.500" and 1234.5 becomes "1234.500".
        return string.Format(CultureInfo.InvariantCulture, "({0:F3},{1:F3})", vec.x, vec.y);
    }

    /// <summary>
    /// Same format with three components; for example, (1,2,3) gives "(1.000,2.000,3.000)".
    /// </summary>
    internal static string vector2String(Vector3 vec)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:F3},{1:F3},{2:F3})", vec.x, vec.y, vec.z);
    }

    internal static string vector2String(Quaternion qua)
    {
        // Order is w,x,y,z; for example, the identity rotation gives "(1.000,0.000,0.000,0.000)".
        return string.Format(CultureInfo.InvariantCulture, "({0:F3},{1:F3},{2:F3},{3:F3})", qua.w, qua.x, qua.y, qua.z);
    }

    /// <summary>
    /// Averages the two eye projections, so x values of 400 and 440 give 420. Otherwise it uses the
    /// single camera, and failing that returns (0,0) and logs an error. The cast to Vector2 drops
    /// the depth.
    /// </summary>
    internal static Vector2 world2ScreenPos(Vector3 pos)
    {
        // Any null cache triggers a fresh lookup of all three cameras by name, and each one found
        // replaces its cached reference.
        if(leftCamera == null || rightCamera == null || singleCamera == null)
        {
            var leftCam = GameObject.Find("Left Camera");
            var rightCam = GameObject.Find("Right Camera");
            var singleCam = GameObject.Find("Single Camera");
            if(leftCam != null)
            {
                leftCamera = leftCam.GetComponent<Camera>();
            }
            if(rightCam != null)
            {
                rightCamera = rightCam.GetComponent<Camera>();
            }
            if(singleCam != null)
            {
                singleCamera = singleCam.GetComponent<Camera>();
            }
        }
        // The stereo pair is used ahead of the single camera when both are available.
        if (leftCamera != null && rightCamera != null)
        {
            Vector2 leftScreen = (Vector2)leftCamera.WorldToScreenPoint(pos);
            Vector2 rightScreen = (Vector2)rightCamera.WorldToScreenPoint(pos);
            leftScreen.x = (leftScreen.x + rightScreen.x) / 2f;
            leftScreen.y = (leftScreen.y + rightScreen.y) / 2f;

            return leftScreen;
        }
        else if (singleCamera != null)
        {
            return (Vector2)singleCamera.WorldToScreenPoint(pos);
        }
        else
        {
            HVRLogCore.LOGE(TAG, "world2ScreenPos camera null");
            return new Vector2();
        }
    }
}

//场景内节点类
[System.Serializable]
public class ItemInfo
{
    public string name = null;
    public string instanceID = null;
    public string layer = null;
    public string position = null;
    public string quaternion = null;
    public string screenPos = null;
    public string rotation = null;
    public string visible = null;
    /// <summary>
    /// Holds a prebuilt JSON array as a string, which the quotedChild replacement turns back into a
    /// plain array.
    /// </summary>
    public string child = null;
}

//场景内文本节点类
[System.Serializable]
public class TextItemInfo : ItemInfo
{
    public string text = null;
    public string scale = null;
    public int fontSize;
}

//场景内图片节点类
[System.Serializable]
public class ImageItemInfo : ItemInfo
{
    public string image = null;
}

//场景类
[System.Serializable]
public class SceneInfo
{
    /// <summary>
    /// Serialized as the top-level GameObjects array of root descriptions.
    /// </summary>
    public List<ItemInfo> GameObjects = null;
}

//错误提示类
[System.Serializable]
public class ErrorInfo
{
    /// <summary>
    /// Single-field reply for getHandlerHit failures, for example {"error":"object not hit"}.
    /// </summary>
    public string error = null;
}
