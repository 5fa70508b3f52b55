using GALBENIX;
using UnityEngine;
using System.Runtime.CompilerServices;

/// <summary>
///  A Singleton server layer for the HVR controller.
/// </summary>
public class HVRInputManager : MonoBehaviour
{

    /// <summary>
    /// These are static, so every accessor reads the one controller picked up by the first
    /// instance.
    /// </summary>
    static HVRInputManager instance = null;
    static IControllerHandle controllerHandle;

    static IController controller = null;
    static Posture pos;

    public static bool IsInitialized
    {
        // True only after Start has found a controller while an instance is alive.
        get { return instance != null && controller != null; }
    }

    // Use this for initialization
    void Awake()
    {
        // A second instance disables itself and leaves the first one in place.
        if (instance != null)
        {
            Debug.LogError("More than one HVRInputManager instance was found in your scene. ");
            enabled = false;
            return;
        }
        instance = this;
    }

    void OnDestroy()
    {
        // After this, IsInitialized and IsConnected return false, but the button accessors still
        // use the static controller.
        instance = null;
    }

    // Use this for initialization
    void Start()
    {
        controllerHandle = HvrApi.GetControllerHandle();
        Debug.Log("@@@ GetControllerHandle");

        int[] indices = controllerHandle.GetValidIndices();
        for (int i = 0; i < indices.Length; i++)
        {
            Debug.Log("@@@ indices : " + indices[i]);
        }

        // Takes the last valid index: the second of two, or the only one of a single controller.
        controller = indices.Length > 0 ? controllerHandle.GetControllerByIndex(indices[indices.Length - 1]) : null;

        if (controller == null)
        {
            Debug.LogError("@@@ Controller handle is null");
        }
    }

    /// <summary>HVR 통합 Controller Handle 상태 확인</summary>
    public static bool IsConnected
    {
        get
        {
            if (instance != null && controller != null)
                return controller.IsAvailable();
            else
                return false;
        }
    }

    /// <summary>
    /// Reused buffer that GetTouchpadTouchPos fills in place on each read.
    /// </summary>
    static Vector2 touchpadPos = Vector2.zero;

    /// <summary>Returns true the moment a confirm button become pressed.</summary>
    public static bool ConfirmPressed
    {
        // Most accessors call controller directly and throw if Start found no controller. Check
        // IsInitialized first.
        get { return controller.IsButtonPressed(ButtonType.ButtonConfirm); }
    }

    /// <summary>Returns true while the confirm button is pressed</summary>
    public static bool ConfirmDown
    {
        get { return controller.IsButtonDown(ButtonType.ButtonConfirm); }
    }
    /// <summary>Returns true the moment a confirm button become released.</summary>
    public static bool ConfirmUp
    {
        get { return controller.IsButtonUp(ButtonType.ButtonConfirm); }
    }

    /// <summary>Returns true the moment a Back button become pressed.</summary>
    public static bool BackPressed
    {
        get { return controller.IsButtonPressed(ButtonType.ButtonBack); }
    }
    /// <summary>Returns true while the Back button is pressed</summary>
    public static bool BackDown
    {
        get { return controller.IsButtonDown(ButtonType.ButtonBack); }
    }
    /// <summary>Returns true the moment a Back button become released.</summary>
    public static bool BackUp
    {
        get { return controller.IsButtonUp(ButtonType.ButtonBack); }
    }


    /// <summary>Returns true the moment a Trigger button become pressed.</summary>
    public static bool TriggerPress
    {
        get { return controller.IsButtonPressed(ButtonType.ButtonTrigger); }
    }
    /// <summary>Returns true while the Trigger button is pressed</summary>
    public static bool TriggerDown
    {
        get { return controller.IsButtonDown(ButtonType.ButtonTrigger); }
    }
    /// <summary>Returns true the moment a Trigger button become released.</summary>
    public static bool TriggerUp
    {
        get { return controller.IsButtonUp(ButtonType.ButtonTrigger); }
    }

    /// <summary>Returns the touch position on the touchpad</summary>
    public static Vector2 TouchPadPosition
    {
        get
        {
            controller.GetTouchpadTouchPos(ref touchpadPos);
            return touchpadPos;
        }
    }

    /// <summary>Returns true while the touchpad is touched</summary>
    public static bool IsTouchPadTouching
    {
        get { return controller.IsTouchpadTouching(); }
    }

    public static bool IsTouchPadTouchDown
    {
        get
        {
            // This is the only accessor that returns false instead of throwing when there is no
            // controller.
            return controller != null? controller.IsTouchpadTouchDown() : false;
        }
    }

    public static bool IsTouchPadTouchUp
    {
        get { return controller.IsTouchpadTouchUp(); }
    }

    public static bool IsTouchPadSwipeDown
    {
        get { return controller.IsTouchpadSwipeDown(); }
    }

    public static bool IsTouchPadSwipeUp
    {
        get { return controller.IsTouchpadSwipeUp(); }
    }

    public static bool IsTouchPadSwipeLeft
    {
        get { return controller.IsTouchpadSwipeLeft(); }
    }

    public static bool IsTouchPadSwipeRight
    {
        get { return controller.IsTouchpadSwipeRight(); }
    }
  
    /// <summary>Returns true the moment a Home button become pressed.</summary>
    public static bool HomePressed
    {
        get { return controller.IsButtonPressed(ButtonType.ButtonHome); }
    }

    /// <summary>Returns true while the Home button is pressed</summary>
    public static bool HomeDown
    {
        get { return controller.IsButtonDown(ButtonType.ButtonHome); }
    }

    public static Vector3 ControllerRotation
    {
        get
        {
            // Fills the shared pos value and returns only its rotation, as Euler angles in
            // degrees.
            controller.GetPosture(ref pos);
            return pos.rotation.eulerAngles;
        }
    }
}
