/*
 * A carryable crate that the player can latch onto and push. Update turns Action presses into a
 * flag. While the crate is in reach, UpdateSim uses that flag to request a latch or unlatch
 * interaction from Hands, and the callbacks set grabbed and tell Hands. Every active sim step
 * applies gravity, and while grabbed and in reach the crate moves by the player's horizontal
 * delta. Leaving the trigger or Drop releases the crate, and the portal hooks hide it and reparent
 * it.
 */
using UnityEngine;

public class Crate : Carryable
{
    public bool inReach = false;
    public bool grabbed = false;

    /// <summary>
    /// Set when the button goes down and cleared when it comes up or once UpdateSim uses it, so one
    /// press makes at most one request.
    /// </summary>
    private bool actionInput = false;

    public override void Initialize()
    {
        base.Initialize();
        inReach = false;
        grabbed = false;
    }

    public override void Activate(bool activate)
    {
        isActivated = activate;
        // The dynamic object records deltas only while the crate is activated.
        myDynamicObject.recordingDelta = activate;
    }

    private void Update()
    {
        if (InputManager.GetButtonDown("Action"))
        {
            actionInput = true;
        }
        else if(InputManager.GetButtonUp("Action"))
        {
            actionInput = false;
        }
    }

    public void LatchCallback()
    {
        grabbed = true;
        Hands.LatchProp(this);
    }

    public void UnlatchCallback()
    {
        grabbed = false;
        Hands.UnlatchProp();
    }

    public override void UpdateSim()
    {
        if (!isActivated)
        {
            return;
        }

        if (inReach && actionInput)
        {
            if (!grabbed)
            {
                Hands.RequestInteract(Hands.InteractType.crateLatch, 1f, LatchCallback);
            }
            else
            {
                Hands.RequestInteract(Hands.InteractType.crateUnlatch, 1f, UnlatchCallback);
            }

            // Cleared straight after a request so that holding the button does not send further
            // requests.
            actionInput = false;
        }

        myDynamicObject.ApplyGravity();
        if (grabbed && inReach)
        {
            // Only the x position follows the player.
            myDynamicObject.Translate(new Vector3(PlayerMotor.GetXDeltaMovement(), 0, 0));
        }
    }

    public override void EnteringPortal()
    {
        myDynamicObject.isKinematic = true;
        myDynamicObject.velocity = Vector2.zero;
        // While inside a portal the crate is kinematic, parented to the hands and deactivated.
        // ExitingPortal parents it back to its sign group in the current level.
        this.transform.SetParent(Hands.GetTransform());
        gameObject.SetActive(false);
    }

    public override void ExitingPortal()
    {
        myDynamicObject.isKinematic = false;
        myDynamicObject.velocity = Vector2.zero;
        this.transform.SetParent(Level.GetSignGroupCurrentLevel(signGroupID).transform);
        gameObject.SetActive(true);
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if(other.tag == "Player")
        {
            inReach = true;
        }
    }

    public void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
            if (grabbed)
            {
                // If the player walks away while latched, Hands is told to unlatch so it does not
                // keep holding the crate.
                Hands.UnlatchProp();
            }
            inReach = false;
            grabbed = false;
        }
    }

    public override void Drop()
    {
        inReach = false;
        grabbed = false;
    }


    public override void Reset()
    {
        // base.Reset restores the sign group and default position before the grab flags are
        // cleared.
        base.Reset();
        inReach = false;
        grabbed = false;
        myDynamicObject.isKinematic = false;
        actionInput = false;
    }
}
