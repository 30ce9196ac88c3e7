/*
 * Holds raycast results for two directions, in slot 0 and slot 1, together with the DynamicObject
 * struck in each. index selects which slot the properties read. UpdateDistances turns a hit
 * distance into a signed gap to the surface, both now and after the struck object's vertical move.
 */
using UnityEngine;

public class Hit : MonoBehaviour
{
    /* Member Variables ************************************************************************************************************
    * 
    ***********************************************************************************************************/
    public int instanceID;
    
    public float hitCount;
    public DynamicObject[] dynamicObject = new DynamicObject[2];    // Two slots (one for up one for down)
    public RaycastHit2D[] hits = new RaycastHit2D[2];    // Two slots (one for up one for down)
    public float[] disToSur = new float[2];
    public float[] disToSurUpcoming = new float[2];

    public int index;

    public float DisToSur
    {
        get                     { return disToSur[index]; }
        set                     { disToSur[index] = value; }
    }
    public float DisToSurUpcoming
    {
        get                     { return disToSurUpcoming[index]; }
        set                     { disToSurUpcoming[index] = value; }
    }

    public float GetDeltaY
    {
        get                     { return dynamicObject[index] != null ? dynamicObject[index].velocity.y : 0; }
    }

    public float GetDeltaX
    {
        get                     { return dynamicObject[index] != null ? dynamicObject[index].velocity.x : 0; }
    }

    /// <summary>
    /// Gives where the hit surface will be after the struck object applies its velocity; with no
    /// DynamicObject in the slot it is the raw hit point.
    /// </summary>
    public float GetPointYUpcoming()
    {
        return hits[index].point.y + (dynamicObject[index] != null ? dynamicObject[index].velocity.y : 0);
    }

    public float GetPointXUpcoming()
    {
        return hits[index].point.x + (dynamicObject[index] != null ? dynamicObject[index].velocity.x : 0);
    }

    public bool pushable
    {
        get                     { return dynamicObject[index] != null ? dynamicObject[index].pushable : false; }
    }

    public bool hitSomething
    {
        get                     { return hitCount > 0; }
    }

    public bool IsMovingVertical
    {
        get                     { return GetDeltaY != 0; }
    }

    public bool IsMovingDown
    {
        // Unlike the other accessors this has no null fallback, so a DynamicObject must be in the
        // slot; Mathf.Sign returns 1 for zero, so a still object counts as not moving down.
        get                     { return Mathf.Sign(dynamicObject[index].velocity.y) == -1; }
    }

    /* Member Functions ************************************************************************************************************
     * 
     ***********************************************************************************************************/
    // (also accounts for velocity)
    public void UpdateDistances(int hitIndex, float colliderSize)
    {
        // Example: a hit 1.2 away with colliderSize 0.5 gives -(1.2 - 0.5) = -0.7, and a GetDeltaY
        // of -0.1 makes the upcoming value -0.8.
        disToSur[hitIndex] = -(hits[hitIndex].distance - colliderSize);
        disToSurUpcoming[hitIndex] = disToSur[hitIndex] + GetDeltaY;

        // Values within 0.001 of zero snap to 0, so tiny float residue reads as touching.
        if (Mathf.Abs(disToSur[hitIndex]) < 0.001f)
            disToSur[hitIndex] = 0;

        if (Mathf.Abs(disToSurUpcoming[hitIndex]) < 0.001f)
            disToSurUpcoming[hitIndex] = 0;
    }
}
