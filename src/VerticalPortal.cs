/*
 * Runs a ladder-style portal that carries the player straight up or down to the paired door of its
 * link, or of linkWorld when the mode is not normal. An entrance sits on the floor: the player
 * stands on it and presses Drop or the down arrow, the portal object leaves the ground layer, and
 * the climb starts. An exit opens upward and is put back on the ground layer in FinishTransit.
 * inTransit keeps a climb from restarting until FinishTransit clears it, and SetParameters reads
 * the fields GetInfo writes, in the same order.
 */
using UnityEngine;
using System;


public class VerticalPortal : Portal
{
    float triggerIgnoreHeight = .05f;    //had to add this dirty hack as character controller stops falling if its almost overlapping with another object.


    public float disableTime = 1f;
    public float initialSpeed = 6f;
    /// <summary>
    /// Climb speed passed to ClimbBetween; it is saved as a whole number and edited between
    /// initialSpeed and maxSpeed.
    /// </summary>
    public float currentSpeed = 10f;
    public float maxSpeed = 100f;

    public Transform internals;
    public DoorFunction doorFunction;

    public bool dropping;

    public DynamicObject dynamicObject;
    public Animator ladderAnim;

    public enum DoorFunction
    {
        entrance = 0,
        exit = 1
    }

    public override void Initialize()
    {
        base.Initialize();
        // Each portal joins verticalPortals here and leaves it in OnDestroyProp.
        verticalPortals = Utilities.AddElementToArray(verticalPortals, this);
        dropping = false;

        dynamicObject = GetComponentInChildren<DynamicObject>();
        boxCollider = doorCollider.GetComponent<BoxCollider2D>();
    }

    public override Vector3 GetOpenDirection
    {
        get
        {
            // Entrances open downward and exits open upward.
            if (doorFunction == DoorFunction.entrance)
                return Vector3.down;
            return Vector3.up;
        }
    }

    public override void SetDoorSprite(bool open)
    {
        AnimatorStateInfo info = ladderAnim.GetCurrentAnimatorStateInfo(0);
        // The Open parameter changes only when the current state's tag disagrees with the request;
        // in a state tagged neither opened nor closed, nothing is set.
        if (info.IsTag("opened") && !open)
        {
            ladderAnim.SetBool("Open", false);
        }
        if (info.IsTag("closed") && open)
        {
            ladderAnim.SetBool("Open", true);
        }

    }

    public override void SetDoorState(bool open)
    {
        if (open)
        {
            doorUnlocked = true;
            if (mode == PortalMode.normal)
                nodeSpriteConnected.SetActive(true);
        }
        else
        {
            doorUnlocked = false;
            nodeSpriteConnected.SetActive(false);
        }

        // Only an open entrance moves its collider to the opened-portal layer; an exit, or any
        // closed portal, keeps the solid ground layer.
        if (open && (doorFunction != DoorFunction.exit))
            doorCollider.layer = LayerMask.NameToLayer("doorPortalOpened");
        else
            doorCollider.layer = LayerMask.NameToLayer("Ground/AllSides");

        SetDoorSprite(open);
    }

    void ChangeDoorDirection(DoorFunction function)
    {
        // Entrances put internals at +offset with no rotation, and exits put it at -offset turned
        // 180 degrees, so one layout serves both directions.
        internals.localPosition = new Vector3(
            internals.localPosition.x, (function == DoorFunction.entrance) ? offset : -offset, internals.localPosition.z);

        if (function == DoorFunction.entrance)
            internals.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
        else
            internals.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        if (GUI.Button(new Rect(0 * scw, 0.07f * sch, 0.25f * sch, 0.05f * sch), (doorFunction == DoorFunction.entrance) ? "ENTRANCE" : "entrance"))
        {
            doorFunction = DoorFunction.entrance;
            ChangeDoorDirection(doorFunction);
        }
        if (GUI.Button(new Rect(0.25f * sch, 0.07f * sch, 0.25f * sch, 0.05f * sch), (doorFunction == DoorFunction.exit) ? "EXIT" : "exit"))
        {
            doorFunction = DoorFunction.exit;
            ChangeDoorDirection(doorFunction);
        }


        // Both operands of the final division are int, so the speed comes out whole: a slider
        // value of 12.347 becomes 1235, then 12.
        currentSpeed = (int)Mathf.Round(GUI.HorizontalSlider(new Rect(0.2f * sch, 0.14f * sch, 0.2f * sch, 0.025f * sch), currentSpeed, initialSpeed, maxSpeed) * 100f) / 100;
        GUI.Label(new Rect(0f, 0.14f * sch, 0.2f * sch, 0.1f * sch), "Speed: " + currentSpeed);


        // The exit symbol toggle is shown only outside normal mode and is applied when GUI reports
        // a change.
        if (mode != PortalMode.normal)
        {
            exitSymbolEnabled = GUI.Toggle(new Rect(0.1f * sch, 0.21f * sch, 0.25f * sch, 0.05f * sch), exitSymbolEnabled, "Exit Symbol");
            if (GUI.changed)
                EnableExitSymbol(exitSymbolEnabled);
        }
        GUI.Label(new Rect(0.1f * sch, 0.24f * sch, 0.3f * sch, 0.05f * sch), "Current Mode:  " + GetPortalMode().ToString());
        // The else-if chain applies at most one mode per GUI event.
        if (GUI.Button(new Rect(0.1f * sch, 0.3f * sch, 0.2f * sch, 0.05f * sch), "Normal"))
        {
            SetPortalMode(PortalMode.normal);
        }
        else if (GUI.Button(new Rect(0.1f * sch, 0.35f * sch, 0.2f * sch, 0.05f * sch), "Start"))
        {
            SetPortalMode(PortalMode.start);
        }
        else if (GUI.Button(new Rect(0.1f * sch, 0.4f * sch, 0.2f * sch, 0.05f * sch), "End"))
        {
            SetPortalMode(PortalMode.end);
        }
    }

    public override void SetParameters(string[] data)
    {
        link = null;
        // Field 0 is the marker plus the linked prop id, with -1 meaning no link, as GetInfo
        // writes it.
        int linkId = Utilities.IntParseFast(data[0].TrimStart(LevelSave.propIDIdentifier));
        if (linkId != -1)
        {
            link = (Level.GetPropByPropID(GetLevel(), linkId) as LinkPuzzle);
        }
        doorFunction = (DoorFunction)Utilities.IntParseFast(data[1]);
        ChangeDoorDirection(doorFunction);

        // Fields 1 to 3 are direction, mode and speed; field 4, the exit symbol flag, is read only
        // when present.
        currentSpeed = Utilities.IntParseFast(data[3]);

        if (data.Length > 4)
        {
            bool enableExitSymbol = bool.Parse(data[4]);
            EnableExitSymbol(enableExitSymbol);
        }

        // Mode is set before SetDoorState, which reads it to decide whether to show the
        // connected-node sprite.
        SetPortalMode((PortalMode)Utilities.IntParseFast(data[2]));

        // A loaded link unlocks the door, and no link leaves it locked.
        if (link)
        {
            SetDoorState(true);
        }
        else
        {
            SetDoorState(false);
        }
    }

    public override string GetInfo()
    {
        char paramSep = LevelSave.paramSepChar;
        char propIdentifier = LevelSave.propIDIdentifier;

        int id = 0;
        if (!link)
            id = -1;
        else
            id = link.propID;

        return base.GetInfo() + paramSep + propIdentifier + id + paramSep +
            (int)doorFunction + paramSep + (int)GetPortalMode() + paramSep + (int)currentSpeed + paramSep + exitSymbolEnabled;
    }

    //=================Simulation Mode Functions==========================
    public override void FinishTransit()
    {
        inTransit = false;
        if (doorFunction == DoorFunction.exit)
        {
            // Only exits are put back on the ground layer here.
            EnablePlatform();
        }
    }

    public override void MovingToward()
    {
        // Ignores calls while a climb is already running.
        if (inTransit)
            return;
        if (doorFunction == DoorFunction.entrance)
        {
            inTransit = true;
            //start transition
            Portal updownDoor = ((mode == PortalMode.normal) ? link.GetOtherDoor(this) : linkWorld.GetOtherDoor(this));
            // The climb starts just below this floor portal at the player's x and ends just above
            // the paired door, with each end pushed out by triggerIgnoreHeight.
            Vector3 from = new Vector3(PlayerMotor.GetPosition().x, transform.position.y - PlayerMotor.TriggerRadiusY - triggerIgnoreHeight, transform.position.z);
            Vector3 to = updownDoor.transform.position + new Vector3(0f, PlayerMotor.PlayerHeightRadius + triggerIgnoreHeight, 0f);
            Vector3 direction = (to - from).normalized;
            PlayerMotor.ClimbBetween(from, to, this, updownDoor, direction, currentSpeed, updownDoor.signGroupID, updownDoor.GetLevel());
        }
        else
        {
            // transit to entrance
            inTransit = true;
            Portal downupDoor = ((mode == PortalMode.normal) ? link.GetOtherDoor(this) : linkWorld.GetOtherDoor(this));
            // An exit climb runs from just above this portal to just below the paired door.
            Vector3 from = new Vector3(PlayerMotor.GetPosition().x, transform.position.y + PlayerMotor.PlayerHeightRadius + triggerIgnoreHeight, transform.position.z);
            Vector3 to = downupDoor.transform.position - new Vector3(0f, PlayerMotor.TriggerRadiusY + triggerIgnoreHeight, 0f);
            Vector3 direction = (to - from).normalized;
            // In preConnnected mode, the start and end points are swapped.
            PlayerMotor.ClimbBetween(((mode == PortalMode.preConnnected) ? to : from), ((mode == PortalMode.preConnnected) ? from : to), this, downupDoor, direction, currentSpeed, downupDoor.signGroupID, downupDoor.GetLevel());
        }
    }

    void Update()
    {
        // Drop input is checked only while the portal is activated and unlocked and the player can
        // move.
        if (isActivated && doorUnlocked && !PlayerMotor.IsUserMovementDisabled())
        {
            PressedDown();
        }
    }

    void PressedDown()
    {
        if (InputManager.GetButtonDown("Drop") || Input.GetKeyDown(KeyCode.DownArrow))
        {
            if (link || linkWorld)
            {
                // The drop starts only when the player is grounded and the collider nearest the
                // feet is this portal's.
                if (PlayerMotor.ClosestToFeetInstanceID() == boxCollider.gameObject.GetInstanceID() && PlayerMotor.IsGrounded())
                {
                    DisablePlatform();
                    Function(this);
                    // Set after DisablePlatform, which clears it first.
                    dropping = true;
                }
            }
        }


    }
    void DisablePlatform()
    {
        if (dropping)
            dropping = false;

        // Moves the portal object itself, not doorCollider, to the playerNoCollide layer;
        // EnablePlatform puts it back on Ground/AllSides.
        gameObject.layer = LayerMask.NameToLayer("playerNoCollide");

    }
    void EnablePlatform()
    {
        gameObject.layer = LayerMask.NameToLayer("Ground/AllSides");
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        verticalPortals = Utilities.RemoveElement(verticalPortals, this);
    }
}
