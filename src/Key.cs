/*
 * Carryable key: while the player is inside its trigger, pressing Action asks Hands for a pickup
 * or a drop, and while grabbed and in reach the key follows the held position. When Function runs
 * with destroy set, the key disables its sprite and colliders and stays inert until Reset. Update
 * only latches the button state and UpdateSim consumes it, so input is handled on the simulation
 * tick. Portal hooks park the key under the hands transform and bring it back under the current
 * level's sign group.
 */
using UnityEngine;

public class Key : Carryable {
    public bool destroy;
    public SpriteRenderer sprite;
    public BoxCollider2D boxCollider;
    public CircleCollider2D triggerCollider;
    bool inReach;
    bool isDestroyed;
    [FMODUnity.EventRef]
    public string soundUnlock;
    [FMODUnity.EventRef]
    public string soundPickup;
    bool grabbed;
    bool actionInput;

    override public void Activate(bool activate)
    {
        // Sets activation directly without calling the base Activate.
        isActivated = activate;
        myDynamicObject.recordingDelta = activate;
    }

    public override void Initialize()
    {
        base.Initialize();
        canRotate = false;
        inReach = false;
    }

    public override void HidePuzzleGraphics(bool hide)
    {
        // A destroyed key stays hidden whatever hide asks for.
        if (isDestroyed)
        {
            return;
        }
        base.HidePuzzleGraphics(hide);
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        destroy = GUI.Toggle(new Rect(0f, sch * 0.09f, sch * 0.2f, sch * 0.05f), destroy, "Destroy");
    }

    public override void SetParameters(string[] data)
    {
        destroy = bool.Parse(data[0]);
    }

    public override string GetInfo()
    {
        return base.GetInfo() + LevelSave.paramSepChar + destroy;
    }

    private void Update()
    {
        if (InputManager.GetButtonDown("Action"))
        {
            // Set on press and cleared on release or when UpdateSim consumes it.
            actionInput = true;
        }
        else if (InputManager.GetButtonUp("Action"))
        {
            actionInput = false;
        }
    }

    public void PickupCallback()
    {
        grabbed = true;
        // While held the key is kinematic, has no velocity and its first collider is off.
        myDynamicObject.isKinematic = true;
        myDynamicObject.velocity = Vector2.zero;
        myDynamicObject.myCollider[0].enabled = false;
        Hands.PickupProp(this);
        FMODUnity.RuntimeManager.PlayOneShotAttached(soundPickup, gameObject);
    }

    public void DropCallback()
    {
        grabbed = false;
        myDynamicObject.isKinematic = false;
        myDynamicObject.myCollider[0].enabled = true;
        Hands.DropProp();
        FMODUnity.RuntimeManager.PlayOneShotAttached(soundPickup, gameObject);
    }

    public override void UpdateSim()
    {
        if (!isActivated || isDestroyed)
        {
            return;
        }

        // Pickup or drop is chosen by grabbed; the callbacks change state only when Hands invokes
        // them.
        if (inReach && actionInput)
        {
            if (!grabbed)
            {
                Hands.RequestInteract(Hands.InteractType.keyPickup, 1f, PickupCallback);
            }
            else
            {
                Hands.RequestInteract(Hands.InteractType.keyDrop, 1f, DropCallback);
            }
            // Consumes the press so it produces a single request.
            actionInput = false;
        }

        // Follows the hands only while still inside the trigger, keeping its own z.
        if (grabbed && inReach)
        {
            Vector3 point = Hands.HeldPosition();
            point.z = transform.position.z;
            transform.position = point;
        }
        // Gravity is applied on every active tick, including while held.
        myDynamicObject.ApplyGravity();
    }

    public override void EnteringPortal()
    {
        myDynamicObject.velocity = Vector2.zero;
        // Parented to the hands and deactivated so it travels with the player.
        transform.SetParent(Hands.GetTransform());
        gameObject.SetActive(false);
    }

    public override void ExitingPortal()
    {
        myDynamicObject.velocity = Vector2.zero;
        // Reparented under the sign group of the current level.
        transform.SetParent(Level.GetSignGroupCurrentLevel(signGroupID).transform);
        gameObject.SetActive(true);
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // Stay sets inReach on every physics step the player remains inside the trigger.
        if (other.tag == "Player")
        {
            inReach = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
            inReach = false;
        }
    }

    public override void Function(Objectt caller)
    {
        // Does nothing when destroy is false.
        if (destroy)
        {
            inReach = false;
            grabbed = false;
            HidePuzzleGraphics(true);
            Hands.DropProp();
            sprite.enabled = false;
            boxCollider.enabled = false;
            triggerCollider.enabled = false;
            myDynamicObject.isKinematic = true;
            FMODUnity.RuntimeManager.PlayOneShotAttached(soundUnlock, gameObject);
            isDestroyed = true;
        }
    }

    public override void Reset()
    {
        base.Reset();
        inReach = false;
        grabbed = false;
        myDynamicObject.isKinematic = false;
        myDynamicObject.myCollider[0].enabled = true;
        actionInput = false;
        sprite.enabled = true;
        boxCollider.enabled = true;
        triggerCollider.enabled = true;
        isDestroyed = false;
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        // Reset restores graphics, colliders and flags after the base teardown.
        Reset();
    }
}
