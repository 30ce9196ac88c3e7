using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Moves an object one simulation step at a time. velocity is a displacement per step, not per
/// second. The static lists are shared by every instance and are replaced by Initialize.
/// </summary>
public class DynamicObject : MonoBehaviour
{
    public enum UpdateMode { updateAndMove, updateOnly, child };

    // Properties to be updated by inspector
    public Actionable actionable;

    public UpdateMode updateMode;
    public bool recordingDelta;

    public bool isKinematic;
    public bool actor;
    public bool sticky;
    public bool pushable;
    public bool isPlatform;

    // Variables to be hidden
    [HideInInspector]
    public Vector3 velocity;

    [HideInInspector]
    public Vector3 objectDelta;

    [HideInInspector]
    public DynamicObject parent;    // Used to keep track of child-parent relationship 

    // Specific to this object
    public BoxCollider2D[] myCollider;   // May be any colliders as long as the BoundingSize function is implemented
    private float width;    // Width of the Box Collider
    private float thickness;    // Thickness of the Box Collider (only in BoxCollider there is no member function for this)
    private float gap;  // Distance from collider to surface we collide into
    private Vector3 origin; // Origin of raycast
    private int hitCount;   // Ray hit count

    public bool jammed;

    public float gravity;
    /// <summary>
    /// -Vector3.one means no committed state yet. RestoreFixedUpdateState seeds it from the
    /// transform.
    /// </summary>
    public Vector3 currentState = -Vector3.one;
    public Vector3 previousState;

    // Collision Layers
    private RaycastHit2D[] hits = new RaycastHit2D[5];
    public int raysPerUnit = 1;

    public LayerMask up;
    public LayerMask down;
    public LayerMask left;
    public LayerMask right;

    // Static lists to reprensent other objects
    public static Dictionary<int, DynamicObject> DOCollisionLookup = new Dictionary<int, DynamicObject>();   // Should be filled when collisions first happen, or before the update loop
    public static DynamicObject[] DOCollisionList = new DynamicObject[0];
    public static DynamicObject[] DOUpdateList = new DynamicObject[0];

    // Threshold to protect against desync of collider gap measurement
    public static float skinThreshold = 0.1f;

    private static DynamicObject dynFind;
    private int prevCollider = -1;

    /* Static Functions ***********************************************************************************************************
	 * 
	 ***********************************************************************************************************/
    public static DynamicObject GetDynamicObject(int instanceID)
    {
        // Returns null when nothing is registered under instanceID.
        return DOCollisionLookup.TryGetValue(instanceID, out dynFind) ? dynFind : null;
    }

    /// <summary>
    /// Only actors with nonzero velocity start a check. Other objects move only when an actor's
    /// check pushes them through CheckCollisionX/Y.
    /// </summary>
    public static void CheckCollisions()
    {
        for (int i = 0; i < DOCollisionList.Length; i++)
            if (DOCollisionList[i].actor)
                if (DOCollisionList[i].velocity != Vector3.zero)
                    DOCollisionList[i].CheckCollision();
    }

    public static void CommitRecordedDeltas()
    {
        for (int i = 0; i < DOCollisionList.Length; i++)
            DOCollisionList[i].CommitRecordedVelocity();
    }

    public static void Initialize()
    {
        // Takes Level's containers by reference, so later changes to them through Level are seen
        // here.
        DOCollisionLookup = Level.DOCollisionLookupCL;
        DOCollisionList = Level.DOCollisionListCL;
        DOUpdateList = Level.DOUpdateListCL;
    }

    public static void RestoreFixedUpdateState()
    {
        for (int i = 0; i < DOCollisionList.Length; i++)
        {
            // The first call seeds the state from the transform. Later calls snap the transform
            // back from the interpolated display position to the last committed state before
            // simulating.
            if (DOCollisionList[i].currentState == -Vector3.one)
                DOCollisionList[i].currentState = DOCollisionList[i].transform.position;
            else
                DOCollisionList[i].transform.position = DOCollisionList[i].currentState;
        }
    }

    public static void UpdateSimulation()
    {
        for (int i = 0; i < DOUpdateList.Length; i++)
            DOUpdateList[i].actionable.UpdateSim();
    }

    /// <summary>
    /// Alpha 0 shows previousState and 1 shows currentState. At 0.25 the object appears a quarter
    /// of the way between them.
    /// </summary>
    public static void DisplayLerpedState(float alpha)
    {
        for (int i = 0; i < DOCollisionList.Length; i++)
            DOCollisionList[i].transform.position = Vector3.Lerp(DOCollisionList[i].previousState, DOCollisionList[i].currentState, alpha);
    }

    //-----------------------------------------------------------------------------------------------------------------------------
    // CHECK COLLISION
    // For horizontal raycasts we must consider the effect pushing has on the object we're colliding into.
    // For vertical raycast it is only necessary to check pushing for actors and carried objects
    // rayLength = 1 + vel past the collider's edge (thickness) because if the current velocity is a value larger than 1 then the object must stop before it
    //-----------------------------------------------------------------------------------------------------------------------------
    private void CheckCollision()
    {
        // X is resolved before Y, and each axis casts its own fan of rays.
        if (velocity.x != 0)
            CheckCollisionX(velocity.x);

        if (velocity.y != 0)
            CheckCollisionY(velocity.y);
    }

    // Cast 2D rays from the edges of the box collider on the horizontal axis
    public float CheckCollisionX(float velX)
    {
        // A kinematic object reports 0, so a pusher sees its push refused and stops at the gap as
        // if against a wall.
        if (isKinematic)
            return 0;

        float sign = Mathf.Sign(velX);
        float newVelX = velX;

        // Cycle through all colliders (must do multiple box casts if divided on the horizontal axis)
        for (int j = 0; j < myCollider.Length; j++)
        {
            if (Mathf.Abs(velX) > 0.001f)    // Avoid infinity results
            {
                // Bounding box stuff
                width = myCollider[j].bounds.extents.y * 2; // collider bounds x gives us the extents (half of the size) of the collider, so the total is 2 times that
                // The cast truncates width before multiplying. A width of 2.7 with raysPerUnit 2
                // gives 4 intervals and 5 rays, while any width under 1 gives 2 rays.
                int rayIntervals = Mathf.Max(1, (int)width * raysPerUnit);    // at least the two edge rays
                // Rays start at the centre, so half the width is the distance to this object's own
                // edge.
                thickness = myCollider[j].bounds.extents.x;

                for (int i = 0; i < rayIntervals + 1; i++)
                {
                    origin = new Vector3(
                        myCollider[j].bounds.center.x,
                        myCollider[j].bounds.center.y - width * 0.5f + i * (width / rayIntervals),
                        myCollider[j].bounds.center.z
                    );

                    // With a height of 2 centred at y 0, the end rays start at -0.9 and 0.9
                    // instead of -1 and 1.
                    if (i == 0)       // Fist ray so we add skin threshold
                        origin.y += skinThreshold;
                    else if (i == rayIntervals) // Last ray so we subtract skin threshold
                        origin.y -= skinThreshold;

                    // The ray reaches one unit past where the edge will be after moving. Only
                    // hits[0], the closest result, is used.
                    hitCount = Physics2D.RaycastNonAlloc(origin, new Vector2(sign, 0), hits, 1 + thickness + Mathf.Abs(velX), (int)(sign == 1 ? right : left), transform.position.z + 1, transform.position.z - 1);     // Already tested this function with list instead of array, results were slower

                    if (hitCount > 0)
                        Debug.DrawRay(origin, new Vector2(sign, 0) * hits[0].distance, sign == -1 ? Color.magenta : Color.blue);

                    // Avoid collider double hit
                    if (prevCollider == -1 || prevCollider != hits[0].collider.GetInstanceID())
                    {
                        if (hitCount != 0 && hits[0].collider != null)
                        {
                            prevCollider = hits[0].collider.GetInstanceID();
                            DynamicObject other;
                            // The lookup is keyed by the collider's game object, so several
                            // colliders on one object resolve to the same DynamicObject.
                            DOCollisionLookup.TryGetValue(hits[0].collider.gameObject.GetInstanceID(), out other);

                            // Contact happens when the edge after moving reaches the surface after
                            // the other object moves. With thickness 0.5, velX 0.3, distance 0.7
                            // and a still other, 0.8 >= 0.7 and the gap is 0.2.
                            if (sign == 1 && thickness + velX >= hits[0].distance + (other ? other.velocity.x : 0))
                            {
                                gap = hits[0].distance - thickness;

                                if (gap < 0)  // Caused by desync on the previous frame by going through another object
                                {
                                    // A negative gap means the objects already overlap. The
                                    // overlap is kept in objectDelta and moved back out at commit,
                                    // which applies it only for objects with gravity.
                                    objectDelta.x = gap;

                                    gap = 0;
                                }
                                else if (gap < 0.001f)   // Threshold avoiding infinity results
                                    gap = 0;

                                if (other && other.pushable)    // We're pushing the other object too
                                {
                                    // The pushed object resolves the remaining velocity itself.
                                    // With velX 0.3, gap 0.1 and the other able to move 0.05, this
                                    // object moves 0.15.
                                    float resolvedPush = other.CheckCollisionX(velX - gap);

                                    if (resolvedPush != velX - gap)
                                        newVelX = resolvedPush + gap;
                                }
                                else            // We don't need to push another object
                                    newVelX = gap;
                            }
                            else if (-thickness + velX <= -hits[0].distance + (other ? other.velocity.x : 0))    // hits[0].distance is never equal to velX for velocities that are 0.015 or smaller. Our precision when changing x has to be higher
                            {
                                gap = -(hits[0].distance - thickness);

                                if (gap > 0)  // Caused by desync on the previous frame by going through another object
                                {
                                    objectDelta.x = gap;

                                    gap = 0;
                                }
                                else if (gap > -0.001f)   // Threshold avoiding infinity results
                                    gap = 0;

                                if (other && other.pushable)    // We're pushing the other object too
                                {
                                    float resolvedPush = other.CheckCollisionX(velX - gap);

                                    if (resolvedPush != velX - gap)
                                        newVelX = resolvedPush + gap;
                                }
                                else            // We don't need to push another object
                                    newVelX = gap;
                            }
                        }
                    }
                }
            }
        }

        prevCollider = -1;
        // The resolved value replaces the velocity, and prevCollider is reset so the next call
        // starts fresh.
        velocity.x = newVelX;
        return newVelX;
    }


    // Cast 2D rays from the edges of the box collider on the vertical axis
    public float CheckCollisionY(float velY)
    {
        if (isKinematic)
            return 0;

        float sign = Mathf.Sign(velY);
        float newVelY = velY;

        // Cycle through all colliders (must do multiple box casts if divided on the vertical axis)
        for (int j = 0; j < myCollider.Length; j++)
        {
            if (Mathf.Abs(velY) > 0.001f)    // Avoid infinity results and excessive checks pleasing the floating-point god
            {
                // Bounding box stuff
                width = myCollider[j].bounds.extents.x * 2; // collider bounds x gives us the extents (half of the size) of the collider, so the total is 2 times that
                int rayIntervals = Mathf.Max(1, (int)width * raysPerUnit);    // at least the two edge rays
                thickness = myCollider[j].bounds.extents.y;

                for (int i = 0; i < rayIntervals + 1; i++)
                {
                    origin = new Vector3(
                        myCollider[j].bounds.center.x - width * 0.5f + i * (width / rayIntervals),     // Increment x ray origin
                        myCollider[j].bounds.center.y,
                        myCollider[j].bounds.center.z
                    );

                    if (i == 0)       // Fist ray so we add skin threshold
                        origin.x += skinThreshold;
                    else if (i == rayIntervals) // Last ray so we subtract skin threshold
                        origin.x -= skinThreshold;

                    hitCount = Physics2D.RaycastNonAlloc(origin, new Vector2(0, sign), hits, 1 + thickness + Mathf.Abs(velY), (int)(sign == 1 ? up : down), transform.position.z + 1, transform.position.z - 1);     // Already tested this function with list instead of array, results were slower

                    if (hitCount > 0)
                        Debug.DrawRay(origin, new Vector2(0, sign) * hits[0].distance, sign == -1 ? Color.magenta : Color.blue);

                    // Avoid collider double hit
                    if (prevCollider == -1 || prevCollider != hits[0].collider.GetInstanceID())
                    {
                        if (hitCount != 0 && hits[0].collider != null)
                        {
                            prevCollider = hits[0].collider.GetInstanceID();
                            DynamicObject other;
                            DOCollisionLookup.TryGetValue(hits[0].collider.gameObject.GetInstanceID(), out other);

                            if (sign == 1 && thickness + velY >= hits[0].distance + (other ? other.velocity.y : 0))
                            {
                                gap = hits[0].distance - thickness;

                                if (gap < 0)  // Caused by desync on the previous frame by going through another object
                                {
                                    objectDelta.y = gap;

                                    gap = 0;
                                }
                                else if (gap < 0.001f)   // Threshold avoiding infinity results
                                    gap = 0;

                                // A non-pushable DynamicObject stops this one at the gap, just
                                // like static geometry does.
                                if (other != null)    // We're pushing the other object too
                                {
                                    if (other.pushable)
                                    {
                                        float resolvedPush = other.CheckCollisionY(velY - gap);

                                        if (resolvedPush != velY - gap)
                                        {
                                            newVelY = resolvedPush + gap;

                                            // jammed is set here but never cleared in this class.
                                            if (newVelY == 0)
                                                jammed = true;
                                        }
                                    }
                                    else
                                        newVelY = gap;
                                }
                                else            // We don't need to push another object
                                {
                                    newVelY = gap;

                                    // Moving up further than the gap allows means static geometry
                                    // is blocking the object.
                                    if (velY > gap)
                                        jammed = true;
                                }
                            }
                            else if (-thickness + velY <= -hits[0].distance + (other ? other.velocity.y : 0) || // hits[0].distance is never equal to velY for velocities that are 0.015 or smaller, so we cannot use the normal thickness - hit test :/
                                (hits[0].distance - thickness == 0 && velY <= 0))
                                // This line is just in case hits[0].distance IS equals (most common case)
                            {
                                gap = -(hits[0].distance - thickness);

                                if (gap > 0)  // Caused by desync on the previous frame by going through another object
                                {
                                    objectDelta.y = gap;

                                    gap = 0;
                                }
                                else if (gap > -0.001f)   // Threshold avoiding infinity results
                                    gap = 0;

                                if (other != null)    // We're pushing the other object too
                                {
                                    if (other.pushable)
                                    {
                                        float resolvedPush = other.CheckCollisionY(velY - gap);

                                        if (resolvedPush != velY - gap)
                                        {
                                            newVelY = resolvedPush + gap;

                                            if (newVelY == 0)
                                                jammed = true;
                                        }
                                    }
                                    else if (pushable && other.sticky && other.velocity.y != 0)
                                        newVelY = other.velocity.y;
                                    else
                                        newVelY = gap;
                                }
                                else            // We don't need to push another object
                                {
                                    newVelY = gap;

                                    if (velY < gap)
                                        jammed = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        prevCollider = -1;
        velocity.y = newVelY;
        return newVelY;
    }

    // Apply gravity to the velocity
    public void ApplyGravity()
    {
        // Gravity is scaled by 0.0001 per call, so a gravity of -9.81 adds -0.000981 each step and
        // accumulates until a collision resets it.
        if (gravity != 0 && !isKinematic)
            velocity.y += gravity * 0.01f * 0.01f;
    }

    /// <summary>
    /// For gravity objects x is replaced while y is added to the fall speed. A zero vector is
    /// ignored, so it cannot be used to clear velocity.
    /// </summary>
    public void Translate(Vector3 v3)
    {
        if (v3 == Vector3.zero || isKinematic)
            return;

        if (gravity != 0)
        {
            velocity.x = v3.x;
            velocity.y += v3.y;
        }
        else
            velocity = v3;

        // While recording, the move is applied by CommitRecordedVelocity after collisions have
        // been resolved.
        if (!recordingDelta)
            transform.position += v3;
    }

    /* Member Functions ************************************************************************************************************
     * 
     ***********************************************************************************************************/
    // Apply the velocity to the actual position
    private void CommitRecordedVelocity()
    {
        if (recordingDelta)
        {
            // Without gravity the whole velocity is spent every step. With gravity y carries over
            // to keep accumulating and only x is reset.
            if (gravity == 0) // If not gravity, we ignore current position since we're only performing this movement
            {
                transform.position += velocity;
                velocity = Vector3.zero;
            }
            else    // There is gravity, so we're considering current position
            {
                if (objectDelta != Vector3.zero)
                {
                    transform.position += (velocity + objectDelta);

                    objectDelta = Vector3.zero;
                }
                else
                {
                    transform.position += velocity;
                }

                velocity.x = 0;
            }
        }

        // Rolls the two states that DisplayLerpedState interpolates between.
        previousState = currentState;
        currentState = transform.position;
    }

    // Remove this object from the static collision and update lists
    public void OnDestroyProp()
    {
        Debug.Log("Dynam " + name);
        // Resetting the sentinel makes RestoreFixedUpdateState reseed from the transform.
        currentState = -Vector3.one;

        if (DOCollisionLookup.ContainsKey(myCollider[0].gameObject.GetInstanceID()))   // keyed by the colliders' objects, as Level.AddToGroups adds them
        {
            for (int col = 0; col < myCollider.Length; col++) DOCollisionLookup.Remove(myCollider[col].gameObject.GetInstanceID());

            // Child objects are not in the lists. updateOnly objects are in the update list only.
            if (updateMode != UpdateMode.child)
            {
                if (updateMode == UpdateMode.updateAndMove)
                    DOCollisionList = Utilities.RemoveElement(DOCollisionList, this);

                DOUpdateList = Utilities.RemoveElement(DOUpdateList, this);
            }
        }
    }
}
