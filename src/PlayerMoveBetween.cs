/*
 * Moves the player along a path between two portals, with all state kept in static fields so
 * portal code can start a transit without holding a reference. MoveBetween or ClimbBetween sets up
 * the path and a flag, and UpdateMovement must then be called repeatedly to advance it. Each call
 * turns input into a progress fraction from A to B and places the player on a spline or on this
 * object's Bezier curve. Going past 1 switches to the target level; going below 0 returns the
 * player where they started.
 */
using UnityEngine;

public class PlayerMoveBetween : MonoBehaviour 
{
    static Transform trans;
    static Vector3 pA;
    static Vector3 pB;
    static Vector2 pA2;
    static Vector2 pB2;
    static Vector3 direction;
    static float mSpeed;
    static float minHSpeed;
    static float initialSpeed;
    static float maxSpeed;
    static int enteringSignGroupID;
    static string enteringLevel;
    static float startVelMag = 6f;
    static int exitVelMag;
    static bool moveBetween;
    static bool climbBetween;
    static bool shootBetween;
    static bool fallBetween;
    /// <summary>
    /// Set in Awake. The static methods rely on the single instance for its curve, moveCurve,
    /// offsets and overrides, so Awake must run before any transit starts.
    /// </summary>
    static PlayerMoveBetween instance;
    static Animator animator;
    public static Portal portalA;
    public static Portal portalB;

    public static float tLastFrame;

    void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        instance = this;
        trans = transform;
        minHSpeed = 3f;
        moveBetween = false;
        climbBetween = false;
        shootBetween = false;
        fallBetween = false;
    }

    public static bool IsMovingBetween()
    {
        return moveBetween;
    }

    // pointB is the enterence element
    static void InitValues(Vector3 pointA, Vector3 pointB, int enterSignGroupID, string enterLevel)
    {
        Utilities.DebugLog("Assign initial values");
        pA = pointA;
        pB = pointB;
        pA2 = new Vector2(pointA.x, pointA.y);
        pB2 = new Vector2(pointB.x, pointB.y);
        // Direction is computed in the xy plane only.
        direction = (pB2 - pA2).normalized;
        enteringSignGroupID = enterSignGroupID;
        enteringLevel = enterLevel;

        // Resets progress, so each transit starts at point A with zero distance travelled.
        currentPos = Vector3.zero;
        start = Time.time;
        tLastFrame = 0f;
    }

    public AnimationCurve moveCurve;
    /// <summary>
    /// Progress fraction from the most recent Move; Climb does not update it.
    /// </summary>
    public static float percentAlong = 0f;
    public BezierCurve bezierCurve;
    public static float start;
    public static Vector3 currentPos;
    public float doorOffset = 0f;
    [Range(-1f, 1f)]
    public float overrideHorizontal = 0f;

    public static void MoveBetween(Vector3 pointA, Vector3 pointB, Portal fromPortal, Portal toPortal, Vector3 dir, float mSpeed, int enterSignGroupID, string enterLevel)
    {
        portalA = fromPortal;
        portalB = toPortal;

        InitValues(pointA, pointB, enterSignGroupID, enterLevel);


        // Pre-connected portals reuse the linked world's spline. Its first and last control points
        // are rewritten in the spline's local space to the exact endpoints, and the caller's dir
        // replaces the computed direction.
        if (fromPortal.GetPortalMode() == Portal.PortalMode.preConnnected)
        {
            portalA.linkWorld.spline.SetControlPoint(0, portalA.linkWorld.spline.transform.InverseTransformPoint(pointA));
            portalA.linkWorld.spline.SetControlPoint(portalA.linkWorld.spline.ControlPointCount - 1, portalA.linkWorld.spline.transform.InverseTransformPoint(pointB));
            direction = dir;

            // The flag is read from the source portal's link, but the config applied is the
            // destination's.
            if (portalA.linkWorld.camConfig.useConfig)
            {
                CameraFollow.SetCameraConfig(portalB.linkWorld.camConfig);
            }
        }
        else
        {
            instance.bezierCurve.points[0] = pointA;
            // Horizontal controls at half the x distance, kept at each end's height, give an
            // S-shaped step. For A=(0,0,0) and B=(10,4,0) the points are (0,0,0), (5,0,0), (5,4,0)
            // and (10,4,0).
            instance.bezierCurve.points[1] = new Vector3(pointA.x + (pointB.x - pointA.x) * 0.5f, pointA.y, pointA.z);
            instance.bezierCurve.points[2] = new Vector3(pointB.x - (pointB.x - pointA.x) * 0.5f, pointB.y, pointB.z);
            instance.bezierCurve.points[3] = pointB;
        }

        initialSpeed = 6f;
        // In normal portal mode the top speed is 10; in other modes it comes from the linked
        // world.
        maxSpeed = portalA.GetPortalMode() == Portal.PortalMode.normal ? 10f : portalA.linkWorld.speed;
        moveBetween = true;
    }

    public static void ClimbBetween(Vector3 pointA, Vector3 pointB, Portal fromPortal, Portal toPortal, Vector3 dir, float mSpeed, int enterSignGroupID, string enterLevel)
    {
        portalA = fromPortal;
        portalB = toPortal;
        InitValues(pointA, pointB, enterSignGroupID, enterLevel);

        if (fromPortal.GetPortalMode() == Portal.PortalMode.preConnnected)
        {
            portalA.linkWorld.spline.SetControlPoint(0, portalA.linkWorld.spline.transform.InverseTransformPoint(pointA));
            portalA.linkWorld.spline.SetControlPoint(portalA.linkWorld.spline.ControlPointCount - 1, portalA.linkWorld.spline.transform.InverseTransformPoint(pointB));

            direction = dir;
        }
        else
        {
            instance.bezierCurve.points[0] = pointA;
            // Vertical controls at 70% of the height difference from each end. For A=(0,0) and
            // B=(0,10) the inner points are (0,7) and (0,3).
            instance.bezierCurve.points[1] = new Vector3(pointA.x, pointA.y + (pointB.y - pointA.y) * 0.7f, pointA.z);
            instance.bezierCurve.points[2] = new Vector3(pointB.x, pointB.y - (pointB.y - pointA.y) * 0.7f, pointB.z);
            instance.bezierCurve.points[3] = pointB;
        }


        initialSpeed = 6f;
        maxSpeed = portalA.GetPortalMode() == Portal.PortalMode.normal ? 10f : portalA.linkWorld.speed;
        climbBetween = true;
    }

    /// <summary>
    /// Each call advances a fixed 0.01 time step regardless of frame time, so the transit speed
    /// depends on how often this is called.
    /// </summary>
    public static void UpdateMovement()
    {
        if (moveBetween)
        {
            Move();
        }
        if (climbBetween)
        {
            Climb();
        }
    }

    static void Climb()
    {
        Debug.DrawLine(pB, pA, Color.red);
        float timeStep = 0.01f;
        // The speed curve is sampled at the previous call's progress fraction, so the speed can
        // change along the path.
        float speed = initialSpeed + instance.moveCurve.Evaluate(tLastFrame) * maxSpeed;
        // Progress is the distance travelled so far plus this step, divided by the path length.
        // Vertical input is signed by the path direction, so pushing toward B always increases it.
        float percentage = (currentPos.magnitude + Mathf.Sign(direction.y) * InputManager.GetAxis("Vertical") * speed * timeStep) / (pB - pA).magnitude;
        currentPos += direction * InputManager.GetAxis("Vertical") * speed * timeStep;
        tLastFrame = percentage;
        if (portalA.GetPortalMode() == Portal.PortalMode.preConnnected)
        {
            // When the path direction is negative, the spline is sampled in reverse. Only that
            // branch is clamped to 0..1.
            trans.position = portalA.linkWorld.spline.GetPoint(Mathf.Sign(direction.y) == 1f ? percentage : Mathf.Clamp01(1f-percentage));
        }
        else
        {

            trans.position = instance.bezierCurve.GetPoint(percentage);
        }

        // Reaching the end moves held props and the player's sign group to the destination and
        // changes level before the portal finishes the transit.
        if (percentage > 1f)
        {
            PlayerMotor.Climb(false);
            Hands.ChangeHeldPropSignGroup(enteringSignGroupID);
            Level.ChangeSignGroup(enteringSignGroupID, enteringLevel);
            PlayModeManager.ChangeLevel(enteringLevel);
            climbBetween = false;
            portalA.FinishTransit();
        }
        // Backing out past the start only releases the climb and finishes the transit; level and
        // sign group stay the same.
        if (percentage < 0f)
        {
            PlayerMotor.Climb(false);
            climbBetween = false;
            portalA.FinishTransit();
        }
    }

    public static float GetDoorOffset()
    {
        return instance.doorOffset;
    }

    static void Move()
    {
        Debug.DrawLine(pB, pA, Color.red);
        float timeStep = 0.01f;
        float speed = initialSpeed + instance.moveCurve.Evaluate(tLastFrame) * maxSpeed;
        // overrideHorizontal is added to the input, so a non-zero value moves the player even with
        // no input.
        float hor = InputManager.GetAxis("Horizontal") + instance.overrideHorizontal;
        // With a path length of 10, speed 6 and full input toward B, the first call gives (0 +
        // 0.06) / 10 = 0.006. Full input away from B gives -0.006 and ends the transit at once.
        float percentage = (currentPos.magnitude + Mathf.Sign(direction.x) * hor * speed * timeStep) / (pB - pA).magnitude;
        currentPos += direction * hor * speed * timeStep;
        percentAlong = percentage;
        tLastFrame = percentage;
        if (portalA.GetPortalMode() == Portal.PortalMode.preConnnected)
        {
            trans.position = portalA.linkWorld.spline.GetPoint(Mathf.Sign(direction.x) == 1f ? percentage : Mathf.Clamp01(1f - percentage));
        }
        else
        {
            trans.position = instance.bezierCurve.GetPoint(percentage);
        }

        // Drives the walk animation by input strength, not by actual speed.
        animator.SetFloat("xVel", Mathf.Abs(hor));

        if (percentage > 1f)
        {
            PlayerMotor.ContollerMode(true, false);
            Hands.ChangeHeldPropSignGroup(enteringSignGroupID);
            Level.ChangeSignGroup(enteringSignGroupID, enteringLevel);
            PlayModeManager.ChangeLevel(enteringLevel);
            moveBetween = false;
            portalA.FinishTransit();
        }
        if (percentage < 0f)
        {
            PlayerMotor.ContollerMode(true, false);
            moveBetween = false;
            portalA.FinishTransit();
        }
    }
}
