/*
 * Drives a single camera that either trails a target transform with distance-dependent smoothing
 * or runs scripted moves, offset fades, depth-of-field fades and rotation copies through
 * coroutines. Static helpers reach the component through instance and myCamera, which Awake sets,
 * so they only work after Awake has run. LateUpdate calls UpdateCamera every frame. It first
 * blends offset and offsetLookat toward a config passed to SetCameraConfig. Then, only while
 * active and in followingTarget mode, it damps the position toward target.position - offset. The
 * MoveTo methods switch to movingToTarget, which pauses that follow step until MoveCamera finishes
 * with followTarget set.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraFollow : MonoBehaviour
{
    public enum CameraMode { followingTarget, movingToTarget, followObject, detatched };

    [System.Serializable]
    public class CameraConfig
    {
        public Vector3 offset;
        public Vector3 offsetLookat;
        public bool useConfig;
    }

    public AnimationCurve curve;
    public Transform target;
    public Transform targetLookat;
    public Transform targetRotation;
    public float smooth;

    public CameraMode cameraMode;
    public Vector3 velocity;
    public Vector3 offset;
    public Vector3 offsetLookat;
    public DepthOfField dof;

    public float maxDis = 10;
    public AnimationCurve smoothCurve;

    #region Lerping member variables
    /// <summary>
    /// -Vector3.one marks "not yet captured": UpdateCamera stores the current offset here on the
    /// first frame of a config blend and resets it to this marker once the blend finishes.
    /// </summary>
    private Vector3 startOffset = -Vector3.one;
    private Vector3 startOffsetLookat = -Vector3.one;
    private Vector3 offsetVel;
    private Vector3 offsetLookatVel;
    #endregion

    #region Cinematic member variables
    private Vector3 lastFramePos;
    private Vector3 lastFramePos1;
    private Vector3 lastFramePos2;

    private Vector3 lastFrameTar;
    private Vector3 lastFrameTar1;
    private Vector3 lastFrameTar2;
    private Vector3 lastFrameTar3;
    private Vector3 lastFrameTar4;

    private Vector3 lastATar;

    private float lastFrameDeltaMag;
    private float lastFrameSmooth;
    /// <summary>
    /// Smoothed alpha from the previous follow frame; SmoothDamp starts from it so the smoothing
    /// time does not jump when the distance changes abruptly.
    /// </summary>
    private float lastFrameAlpha;

    private float alphaVel;
    private float lastFrameDis;

    public float offsetSmooth = 0.15f;
    #endregion

    private static bool active;
    private static Camera myCamera;
    public static CameraFollow instance;
    private static CameraConfig targetConfig;


    private void Awake()
    {
        myCamera = gameObject.GetComponent<Camera>();
        myCamera.transparencySortMode = TransparencySortMode.Orthographic;
        // With this default the follow point is target.position - (0,0,15), so a target at (3,2,0)
        // puts the camera at (3,2,-15).
        offset = new Vector3(0, 0, 15);
        instance = this;
        cameraMode = CameraMode.followingTarget;
        // The follow step stays off until something calls Activate(true).
        Activate(false);
        Graph.channel[0].isActive = true;
        Graph.channel[1].isActive = true;
        Graph.channel[2].isActive = true;
    }

    public static Camera GetCamera() { return myCamera; }
    public static Vector3 GetPosition() { return instance.transform.position; }
    public static void Move(Vector3 delta) { instance.transform.position += delta; }
    /// <summary>
    /// Subtracts offset so pos is treated as the target's position, matching where the follow step
    /// would place the camera.
    /// </summary>
    public static void SetPosition(Vector3 pos) { instance.transform.position = pos - instance.offset; }
    public static void DisableGO() { if (instance && instance.gameObject.activeSelf) instance.gameObject.SetActive(false); }
    public static void EnableGO() { if (instance && !instance.gameObject.activeSelf) instance.gameObject.SetActive(true); }
    public static void Disable() { instance.enabled = false; }
    public static void Enable() { instance.enabled = true; }
    public static void Activate(bool activate)
    {
        // Calls made before Awake has found the Camera are ignored, leaving active unchanged.
        if (!myCamera)
            return;
        active = activate;
    }

    public static void SetFarClippingPlane(float value)
    {
        if(myCamera.farClipPlane != value)
            myCamera.farClipPlane = value;
    }

    /**
     * lookat offset will cause the player to be out of center, either upwards, downwards, left, or right
     */
    public static void SetLookatOffset(Vector3 lookatOffset, float duration)
    {
        if (instance.offsetLookat != lookatOffset)
            instance.StartCoroutine(instance.MoveLookatOffset(lookatOffset, duration));
    }

    public static void SetOffset(Vector3 offset)
    {
        SetOffset(offset, 5);
    }

    public static void SetOffset(Vector3 offset, float duration)
    {
        if (instance.offset != offset)
            instance.StartCoroutine(instance.MoveOffset(offset, duration));
    }

    public static void SetDOFAperture(float value, float duration)
    {
        if (instance.dof.aperture != value)
            instance.StartCoroutine(instance.SetDOFAperatureFade(value, duration));
    }


    private System.Collections.IEnumerator SetDOFAperatureFade(float value, float duration)
    {
        float startTime = Time.time;
        float startAperture = dof.aperture;

        while (Time.time - startTime < duration)
        {
            dof.aperture = Mathf.Lerp(startAperture, value, Mathf.Clamp01((Time.time - startTime) / duration));
            yield return null;
        }
        // The loop exits once elapsed time reaches duration, before a Lerp at t = 1 has run, so
        // the exact value is written here.
        dof.aperture = value;
    }


    public static void SetDOFTarget(Transform trans)
    {
        instance.dof.focalTransform = trans;
    }


    public static void SetDOFTargetPlayer()
    {
        instance.dof.focalTransform = PlayerMotor.Transform;
    }


    private System.Collections.IEnumerator MoveLookatOffset(Vector3 targetOffset, float duration)
    {
        float startTime = Time.time;
        Vector3 startOffset = offsetLookat;

        // Vector3.Lerp clamps its t to 0..1, so once the curve evaluates to 1 or more the offset
        // lands exactly on targetOffset and the loop ends; the curve therefore needs to reach 1 at
        // or after the end of duration.
        while (offsetLookat != targetOffset)
        {
            float percentAlongCurve = curve.Evaluate(((Time.time - startTime) / duration));
            offsetLookat = Vector3.Lerp(startOffset, targetOffset, percentAlongCurve);
            yield return null;
        }
    }


    private System.Collections.IEnumerator MoveOffset(Vector3 targetOffset, float duration)
    {
        float startTime = Time.time;
        Vector3 startOffset = offset;

        // Ends the same way as MoveLookatOffset: only when the curve output puts offset exactly on
        // targetOffset.
        while (offset != targetOffset)
        {
            float percentAlongCurve = curve.Evaluate(((Time.time - startTime) / duration));
            offset = Vector3.Lerp(startOffset, targetOffset, percentAlongCurve);
            yield return null;
        }
    }

    public static void MoveToPlayerAndFollow(float moveToDuration)
    {
        instance.cameraMode = CameraMode.movingToTarget;

        // StopAllCoroutines cancels every coroutine on this component, including offset, aperture
        // and rotation fades still running.
        if (instance.cameraMode == CameraMode.movingToTarget)
            instance.StopAllCoroutines();

        // followTarget true hands control back to the follow step once the camera arrives.
        instance.StartCoroutine(instance.MoveCamera(instance.target.transform, Quaternion.identity, instance.offset, true, moveToDuration, true));

        instance.dof.focalTransform = PlayerMotor.Transform;
    }

    public static void MoveTo(Transform trans, float duration, Transform objectFocus)
    {
        instance.cameraMode = CameraMode.movingToTarget;

        if (instance.cameraMode == CameraMode.movingToTarget)
            instance.StopAllCoroutines();

        // A zero offset plus the transform's own rotation makes the camera end exactly at trans
        // with its orientation.
        instance.StartCoroutine(instance.MoveCamera(trans, trans.rotation, Vector3.zero, false, duration, false));

        if (objectFocus)
        {
            instance.dof.focalTransform = objectFocus;
        }
    }

    public static void MoveTo(Transform pos, Vector3 offset, float duration)
    {
        instance.cameraMode = CameraMode.movingToTarget;

        if (instance.cameraMode == CameraMode.movingToTarget)
            instance.StopAllCoroutines();

        instance.StartCoroutine(instance.MoveCamera(pos, Quaternion.identity, offset, false, duration, false));
    }


    public static void CopyRotation(Transform trans)
    {
        if (trans)
            instance.StartCoroutine(instance.CopyRotationFade(trans, 1));
        else
            instance.targetRotation = null;
    }


    private System.Collections.IEnumerator CopyRotationFade(Transform trans, float fade)
    {
        Debug.Log("Hey");

        // The fade starts from the follow target's rotation, not from the camera's current one.
        Quaternion startRot = target.rotation;
        Quaternion endRot = trans.rotation;
        targetRotation = transform;     // the camera holds the fading rotation itself, then copies the reference's

        float startTime = Time.time;

        while (true)
        {
            float percentAlongCurve = curve.Evaluate(((Time.time - startTime) / fade));
            targetRotation.rotation = Quaternion.Slerp(startRot, endRot, percentAlongCurve);

            // Slerp clamps its t as well, so the loop stops once the curve reaches 1 and the
            // rotation equals endRot.
            if (targetRotation.rotation == endRot)
                break;

            yield return null;
        }
        // From here on the follow step copies trans's live rotation each frame.
        targetRotation = trans;

        Debug.Log("Heyo");
    }


    private System.Collections.IEnumerator MoveCamera(Transform target, Quaternion rot, Vector3 offset, bool lookatPlayer, float duration, bool followTarget)
    {
        float startTime = Time.time;
        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;
        Quaternion endRot;

        // Aims from the destination, target.position - offset, toward targetLookat.position -
        // offsetLookat, so the camera arrives already facing the look point.
        if (lookatPlayer)
            endRot = Quaternion.LookRotation(targetLookat.position - offsetLookat - (target.position - offset));
        else
            endRot = rot;

        while (true)
        {
            float percentAlongCurve = curve.Evaluate(((Time.time - startTime) / duration));
            transform.rotation = Quaternion.Slerp(startRot, endRot, percentAlongCurve);
            // target.position is read every frame, so the destination tracks a moving target.
            transform.position = Vector3.Lerp(startPos, target.position - offset, percentAlongCurve);

            // Exact equality is reached only when the curve output is 1 or more, which makes the
            // Lerp return the destination itself.
            if (transform.position == (target.position - offset))
                break;

            yield return null;
        }

        // Without followTarget the camera stays in movingToTarget and the follow step remains
        // paused.
        if (followTarget)
            cameraMode = CameraMode.followingTarget;
    }
    private void LateUpdate()
    {
        // LateUpdate runs after all Update calls, so the camera uses the positions targets reached
        // this frame.
        UpdateCamera();
    }
    

    public static void SetCameraConfig(CameraConfig config)
    {
        targetConfig = config;
    }


    public void UpdateCamera()
    {
        // Lerp current offset toward config offset
        if (targetConfig != null)
        {
            if (targetConfig.offset != offset || targetConfig.offsetLookat != offsetLookat)
            {

                // Blend progress comes from PlayerMoveBetween.percentAlong rather than time; e.g.
                // 0.25 puts the offset a quarter of the way from its captured start to
                // targetConfig.offset.
                float percent = PlayerMoveBetween.percentAlong;

                if (startOffset == -Vector3.one)
                    startOffset = offset;
                if (startOffsetLookat == -Vector3.one)
                    startOffsetLookat = offsetLookat;

                offset = Vector3.Lerp(startOffset, targetConfig.offset, percent);
                offsetLookat = Vector3.Lerp(startOffsetLookat, targetConfig.offsetLookat, percent);

                // Finishing resets the start markers and drops the config, so a later
                // SetCameraConfig blends from the new current offset.
                if(percent >= 1)
                {
                    startOffset = -Vector3.one;
                    startOffsetLookat = -Vector3.one;
                    offsetVel = Vector3.zero;
                    offsetLookatVel = Vector3.zero;
                    targetConfig = null;
                }
            }
        }
        

        if (target && active && cameraMode == CameraMode.followingTarget)
        {
            // alpha is the distance to the follow point as a fraction of maxDis: 5 units away with
            // maxDis 10 gives 0.5, and 20 units away gives 2.
            float alpha = (target.position - offset - transform.position).magnitude / maxDis;
            alpha = Mathf.SmoothDamp(lastFrameAlpha, alpha, ref alphaVel, 0.4f);
            // The clamped alpha selects the SmoothDamp time from smoothCurve, so every distance of
            // maxDis or more uses the curve's value at 1.
            smooth = smoothCurve.Evaluate(Mathf.Clamp01(alpha));

            transform.position = Vector3.SmoothDamp(transform.position, target.position - offset, ref velocity, smooth, 1000f, Time.smoothDeltaTime);

            lastFrameAlpha = alpha;
            lastFrameTar = target.position;
            lastFramePos = transform.position;

            // With no rotation reference the camera slerps toward facing target.position -
            // offsetLookat at a rate of 8 times the smoothed frame time.
            if (!targetRotation)
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(target.position - offsetLookat - transform.position), Time.smoothDeltaTime * 8);
            else
                transform.rotation = targetRotation.rotation;
        }
    }
}
