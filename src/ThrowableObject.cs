/*
 * Object the player can carry and throw. While parentTransform is set, Update snaps it to that
 * transform each frame, and its Rigidbody2D is kinematic so physics does not fight the snapping.
 * Throwing clears the parent and pushes it toward the mouse.
 */
using UnityEngine;

public class ThrowableObject : MonoBehaviour 
{
    public Transform parentTransform;
    void Start()
    {

    }

    void Update()
    {
        if (parentTransform)
        {
            transform.position = parentTransform.position;
        }
    }

    public void SetParent(Transform parentTransform)
    {
        // A held object ignores new parents until it has been thrown.
        if (this.parentTransform)
        {
            return;
        }
        this.parentTransform = parentTransform;
        GetComponent<Rigidbody2D>().isKinematic = true;
    }

    public void TrowObject(float force)
    {
        Vector3 mouse = Camera.main.ScreenToWorldPoint(InputManager.mousePosition);
        // Aims from the hand toward the mouse in world xy. The direction is normalised, so the
        // force alone sets the strength.
        Vector2 direction = (new Vector2(mouse.x, mouse.y) - Pickup.GetHandPosition()).normalized;
        GetComponent<Rigidbody2D>().isKinematic = false;
        GetComponent<Rigidbody2D>().AddForce(direction * force);
        // Clearing the parent stops Update from snapping the object back to the hand.
        parentTransform = null;
    }
}
