using InControl;
using UnityEngine;

/// <summary>
/// MouseLook rotates the transform based on the mouse delta.
/// Minimum and Maximum values can be used to constrain the possible rotation
/// </summary>
[AddComponentMenu("Camera/Simple Smooth Mouse Look ")]
public class MouseLook : MonoBehaviour
{
    public bool SlaveToMainCamera;
    public Vector2 clampInDegrees = new Vector2(360.0f, 180.0f);
    public Vector2 sensitivity = new Vector2(2.0f, 2.0f);
    public Vector2 smoothing = new Vector2(3.0f, 3.0f);

    private Vector2 _mouseAbsolute;
    private Vector2 _smoothMouse;

    public bool lockCursor;
    public Vector2 targetDirection;
    
    public GameObject characterBody;

    void Start()
    {
        // Set target direction to the camera's initial orientation.
        ResetBaselineRotation(this.transform.localRotation);

        Screen.lockCursor = false;
        UnityEngine.Cursor.visible = true;

    }

    /// <summary>
    /// Resets _mouseAbsolute to zero. Update rebuilds the rotation from zero plus the offset, so
    /// the view snaps to identity. targetDirection is only stored here.
    /// </summary>
    public void ResetBaselineRotation(Quaternion localRotation)
    {
        // Set target direction to the camera's initial orientation.
        targetDirection = localRotation.eulerAngles;

        // "Reset" the mouse position to match this baseline rotation.
        _mouseAbsolute = Vector2.zero;
    }

    void Update()
    {
        if (SlaveToMainCamera)
        {
            // In slave mode this copies the main camera's world rotation into localRotation. That
            // matches only when the parent is unrotated.
            transform.localRotation = Camera.main.transform.rotation;
            return;
        }

        // Toggle cursor lock with Alt
        if (Input.GetKeyUp( KeyCode.LeftAlt ) )
            lockCursor = !lockCursor;

        // only hide mouse when truly locked
        UnityEngine.Cursor.visible = !lockCursor;
        // The Alt toggle is only read after the slave check, so it has no effect in slave mode.
        Screen.lockCursor = lockCursor;

        // Don't update the mouse when cursor is not lock
        if (!lockCursor)
        {
            return;
        }

        // Get raw mouse input for a cleaner reading on more sensitive mice.
        Vector2 mouseDelta = new Vector2( Input.GetAxisRaw( "mouse x" ), Input.GetAxisRaw( "mouse y" ) );
        if (InputManager.InvertYAxis)
            mouseDelta.y *= -1;

        if (!CameraManager.Instance.UseVRCamera)
        {
            Vector2 rightStickDelta = InputManager.ActiveDevice.RightStick.Vector;
            // Outside the hub, with no HubController, the left stick also turns the view.
            if( HubController.Instance == null)
                rightStickDelta += InputManager.ActiveDevice.LeftStick.Vector;
            rightStickDelta *= 5.0f;
            // Clamps the stick delta to length 5. For example, (5,5) has magnitude about 7.07 and
            // is scaled to about (3.54,3.54).
            if (rightStickDelta.sqrMagnitude > 25.0f)
                rightStickDelta *= ( 5.0f / rightStickDelta.magnitude);
            mouseDelta += rightStickDelta;
        }

        // Scale input against the sensitivity setting and multiply that against the smoothing value.
        mouseDelta = Vector2.Scale(mouseDelta, new Vector2(sensitivity.x * smoothing.x, sensitivity.y * smoothing.y));

        // Interpolate mouse movement over time to apply smoothing delta.
        _smoothMouse.x = Mathf.Lerp(_smoothMouse.x, mouseDelta.x, 1f / smoothing.x);
        _smoothMouse.y = Mathf.Lerp(_smoothMouse.y, mouseDelta.y, 1f / smoothing.y);


        // Find the absolute mouse movement value from point zero.
        _mouseAbsolute += _smoothMouse;

        // Clamp and apply the local x value first, so as not to be affected by world transforms.
        if (clampInDegrees.x < 360)
            _mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);

        // Then clamp and apply the global y value.
        if (clampInDegrees.y < 360)
            _mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);

        // The rotation is rebuilt from identity each frame, so it never drifts from the
        // accumulated absolute value.
        transform.localRotation = Quaternion.identity;
        transform.Rotate(new Vector3( -_mouseAbsolute.y, _mouseAbsolute.x, 0));
    }
}
