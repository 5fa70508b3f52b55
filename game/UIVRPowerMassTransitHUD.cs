/*
 * Marks the launch area of the running mass-transit VR power with a ground reticle.
 * SetRunningVRPower registers a power on the last-awakened instance and shows the reticle, or
 * hides it on null; Show sizes and places the reticle from the power's proto. While showing,
 * LateUpdate levels RotationRoot's heading, moves it under this object and drops the reticle onto
 * the ground below.
 */
using UnityEngine;

public class UIVRPowerMassTransitHUD : MonoBehaviour
{
    public Transform GroundReticleRoot;
    public Transform RotationRoot;

    public static UIVRPowerMassTransitHUD Instance { get; protected set; }
    public bool Showing
    {
        get { return mShowing; }
    }
    private bool mShowing = false;

    private static CAbilityVRPowerMassTransit mCurrentlyRunningVRPower;

    private LayerMask mGroundLayerMask;

    private void Awake()
    {
        Instance = this;

        // Mask holds only the Default layer's bit; Default is layer 0, giving 1 << 0 = 1.
        mGroundLayerMask = 1 << LayerMask.NameToLayer("Default");

        Hide(true);
    }

    private void Start()
    {
    }

    public void ToggleVisibility()
    {
        if (Showing)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show()
    {
        // Cancels a pending HideSequence so it can't hide the reticle after this Show; Show needs
        // a registered power.
        StopCoroutine("HideSequence");
        GroundReticleRoot.localScale = new Vector3(mCurrentlyRunningVRPower.GetProto().LaunchAreaWidth, 1.0f, mCurrentlyRunningVRPower.GetProto().LaunchAreaDepth);
        Vector3 localPos = GroundReticleRoot.localPosition;
        localPos.z = mCurrentlyRunningVRPower.GetProto().LaunchAreaCenter.z;
        GroundReticleRoot.localPosition = localPos;
        GroundReticleRoot.gameObject.SetActive(true);

        mShowing = true;
    }

    public void Hide(bool immediate = false)
    {
        if (immediate)
        {
            GroundReticleRoot.gameObject.SetActive(false);
        }
        else
        {
            // Started by name so Show can stop it by name; with a 0 delay it hides the reticle
            // without waiting.
            StartCoroutine("HideSequence", 0.0f);
        }

        mShowing = false;
    }
    private System.Collections.IEnumerator HideSequence(float hideDelay)
    {
        if (hideDelay > 0)
        {
            yield return new WaitForSeconds(hideDelay);
        }
        GroundReticleRoot.gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if (mShowing)
        {
            Vector3 flatHeading = Vector3.Scale(transform.forward, new Vector3(1, 0, 1));
            RotationRoot.rotation = Quaternion.LookRotation(flatHeading);
            RotationRoot.position = new Vector3(transform.position.x, RotationRoot.position.y, transform.position.z);

            RaycastHit hitInfo;
            // Casts 15 units down against Default only; with no hit the reticle keeps its last
            // height.
            if (Physics.Raycast(transform.position, -Vector3.up, out hitInfo, 15f, mGroundLayerMask))
            {
                GroundReticleRoot.position = new Vector3(GroundReticleRoot.position.x, hitInfo.point.y, GroundReticleRoot.position.z);
            }
        }
    }

    public static void SetRunningVRPower( CAbilityVRPowerMassTransit power )
    {
        if (Instance == null)
        {
            return;
        }

        // A second non-null power is refused while one is registered; null clears it.
        if (mCurrentlyRunningVRPower != null && power != null)
        {
            CLog.Warn("trying to re-set a running VR Power");
            return;
        }

        mCurrentlyRunningVRPower = power;

        if (mCurrentlyRunningVRPower != null)
        {
            Instance.Show();
        }
        else
        {
            Instance.Hide();
        }
    }
}
