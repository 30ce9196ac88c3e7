/*
 * Door-style portal prop that, when the player moves toward it, builds a straight path from just
 * outside this door to just outside its paired door and hands that path to PlayerMotor. Initialize
 * adds the instance to the shared doorPortals array, and OnDestroyProp removes it and frees any
 * link. The editor panel, SetParameters and GetInfo edit, load and save the same settings: opening
 * side, portal mode, transit speed and exit symbol. The inTransit flag makes MovingToward ignore
 * repeat calls until FinishTransit clears it.
 */
using UnityEngine;

public class DoorPortal : Portal
{
    public Transform internals;
    public Animator doorAnim;
    [FMODUnity.EventRef]
    public string soundOpen;
    [FMODUnity.EventRef]
    public string soundClose;
    /// <summary>
    /// Subtracted from the y of the arrival point at the paired door, so the player lands that much
    /// below the door's position.
    /// </summary>
    private const float doorExitThreshold = 0.18f;
    /// <summary>
    /// Added to PlayerMotor.TriggerRadiusX on both the start and end points, placing them this much
    /// farther out than the trigger radius.
    /// </summary>
    private const float triggerIgnoreWidth = 0.1f;
    /// <summary>
    /// initialSpeed and maxSpeed bound the speed slider; currentSpeed keeps its default of 10
    /// unless a saved speed or the slider replaces it.
    /// </summary>
    private float initialSpeed = 6;
    private float currentSpeed = 10;
    private float maxSpeed = 100;

    public override void Initialize()
    {
        base.Initialize();
        doorPortals = Utilities.AddElementToArray(doorPortals, this);
    }

    void ChangeDoorDirection(int dir)
    {
        // Only the sign of x scale changes: Abs keeps the size, so repeated calls do not compound.
        // With x scale 2, dir 1 gives -2 and dir -1 gives 2.
        internals.localScale = new Vector3(dir * -Mathf.Abs(internals.localScale.x), internals.localScale.y, internals.localScale.z);
    }

    public override void PropertiesGUI(float scw, float sch)
    {

        exitSymbolEnabled = GUI.Toggle(new Rect(sch * 0.1f, sch * 0.1f, sch * 0.25f, sch * 0.05f), exitSymbolEnabled, "Exit Symbol");
        // GUI.changed is not cleared here, so once it is set it also holds for the later check;
        // ChangeDoorDirection only sets the sign, so running it again gives the same result.
        if (GUI.changed)
        {
            EnableExitSymbol(exitSymbolEnabled);
        }

        openLeft = GUI.Toggle(new Rect(sch * 0.1f, sch * 0.07f, sch * 0.25f, sch * 0.05f), openLeft, "Open left");
        if (GUI.changed)
        {
            ChangeDoorDirection(openLeft ? 1 : -1);
        }

        float previousSpeed = currentSpeed;
        currentSpeed = GUI.HorizontalSlider(new Rect(sch * 0.12f, sch * 0.15f, sch * 0.2f, sch * 0.05f), currentSpeed, initialSpeed, maxSpeed);
        // Rounds only after a drag, keeping the value whole to match the int cast in GetInfo; 42.6
        // becomes 43.
        if (currentSpeed != previousSpeed)
        {
            currentSpeed = Mathf.Round(currentSpeed);
        }
        GUI.Label(new Rect(0, sch * 0.15f, sch * 0.2f, sch * 0.05f), "Speed: " + currentSpeed);

        // Both blocks read gettingLinkProp, so clicking this button draws the "..." button at the
        // same rect in the same pass; "..." cancels the link-picking coroutine.
        if (!gettingLinkProp)
        {
            if (GUI.Button(new Rect(sch * 0.1f, sch * 0.18f, sch * 0.25f, sch * 0.05f), link ? link.name : "None"))
            {
                gettingLinkProp = true;
                StartCoroutine("GetPropToLink");
            }
        }

        if (gettingLinkProp)
        {
            if (GUI.Button(new Rect(sch * 0.1f, sch * 0.18f, sch * 0.25f, sch * 0.05f), "..."))
            {
                gettingLinkProp = false;
                StopCoroutine("GetPropToLink");
            }
        }

        GUI.Label(new Rect(sch * 0.1f, sch * 0.24f, sch * 0.3f, sch * 0.05f), "Current Mode:  " + GetPortalMode().ToString());
        // The else chain lets at most one mode button register per pass; buttons below a clicked
        // one are not drawn in that event.
        if (GUI.Button(new Rect(sch * 0.1f, sch * 0.3f, sch * 0.2f, sch * 0.05f), "Normal"))
        {
            this.SetPortalMode(Portal.PortalMode.normal);
        }
        else
        {
            if (GUI.Button(new Rect(sch * 0.1f, sch * 0.35f, sch * 0.2f, sch * 0.05f), "Start"))
            {
                this.SetPortalMode(Portal.PortalMode.start);
            }
            else
            {
                if (GUI.Button(new Rect(sch * 0.1f, sch * 0.4f, sch * 0.2f, sch * 0.05f), "End"))
                {
                    this.SetPortalMode(Portal.PortalMode.end);
                }
            }
        }
    }

    public override void SetParameters(string[] data)
    {
        //door portal params: doorpos, openleft, mode, speed, exitSymbol
        openLeft = bool.Parse(data[1]);
        // Any saved mode other than normal loads as start, so a saved end mode comes back as
        // start.
        PortalMode currentMode = (PortalMode)Utilities.IntParseFast(data[2]);
        SetPortalMode(currentMode == Portal.PortalMode.normal ? Portal.PortalMode.normal : Portal.PortalMode.start);

        // Speed and exit symbol are optional fields; with only three fields currentSpeed keeps its
        // current value and the exit symbol is left as is.
        if (data.Length > 3)
        {
            currentSpeed = Utilities.IntParseFast(data[3]);
        }

        if (data.Length > 4)
        {
            EnableExitSymbol(bool.Parse(data[4]));
        }
        ChangeDoorDirection(openLeft ? 1 : -1);

        // A loaded door always begins closed.
        SetDoorState(false);
    }

    public override string GetInfo()
    {
        // Field order: base info, link ID with the prop-ID prefix (-1 when no link), openLeft,
        // mode as int, speed cast to int, exit symbol.
        return base.GetInfo() + LevelSave.paramSepChar + LevelSave.propIDIdentifier + (link ? link.propID.ToString() : "-1") + LevelSave.paramSepChar + openLeft + LevelSave.paramSepChar + (int)GetPortalMode() + LevelSave.paramSepChar + (int)currentSpeed + LevelSave.paramSepChar + exitSymbolEnabled;
    }

    public override void SetDoorSprite(bool open)
    {
        // The inner open == true check in the else branch always holds there.
        if (open == false)
        {
            doorAnim.SetBool("DoorOpen", false);
        }
        else
        {
            if (open == true)
            {
                doorAnim.SetBool("DoorOpen", true);
            }
        }
    }

    public override void FinishTransit()
    {
        inTransit = false;
    }

    public override void MovingToward()
    {
        // A second call during a transit does nothing; FinishTransit must run before the next
        // transit can start.
        if (inTransit == true)
        {
            return;
        }
        inTransit = true;
        Portal otherDoor;
        Vector3 end;
        Vector3 start;

        if (openLeft == true)
        {
            // The destination door comes from link in normal mode and from linkWorld in every
            // other mode.
            otherDoor = mode == PortalMode.normal ? link.GetOtherDoor(this) : linkWorld.GetOtherDoor(this);
            // Start sits left of this door at the player's current height, end sits right of the
            // other door and doorExitThreshold lower. With door x 5, TriggerRadiusX 0.4: start x =
            // 5 - 0.4 - 0.1 = 4.5; other door x 20 gives end x 20.5.
            start = new Vector3(transform.position.x - PlayerMotor.TriggerRadiusX - triggerIgnoreWidth, PlayerMotor.GetPosition().y, transform.position.z);
            end = otherDoor.transform.position + new Vector3(PlayerMotor.TriggerRadiusX + triggerIgnoreWidth, -doorExitThreshold, 0);
            // Unit vector from start toward end; the speed is passed separately as currentSpeed.
            Vector3 playerVelocity = (end - start).normalized;
            PlayerMotor.MoveBetween(start, end, this, otherDoor, playerVelocity, currentSpeed, otherDoor.signGroupID, otherDoor.GetLevel());
            return;
        }
        else
        {
            otherDoor = mode == PortalMode.normal ? link.GetOtherDoor(this) : linkWorld.GetOtherDoor(this);
            // Mirror of the left-opening case: start is right of this door, end is left of the
            // other door.
            start = new Vector3(transform.position.x + PlayerMotor.TriggerRadiusX + triggerIgnoreWidth, PlayerMotor.GetPosition().y, transform.position.z);
            end = otherDoor.transform.position + new Vector3(-(PlayerMotor.TriggerRadiusX + triggerIgnoreWidth), -doorExitThreshold, 0);
            Vector3 playerVelocity = (end - start).normalized;
            // In preConnnected mode start and end are passed swapped, while playerVelocity is
            // still computed from start toward end.
            PlayerMotor.MoveBetween(mode == PortalMode.preConnnected ? end : start, mode == PortalMode.preConnnected ? start : end, this, otherDoor, playerVelocity, currentSpeed, otherDoor.signGroupID, otherDoor.GetLevel());
            return;
        }
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        // LinkPuzzle.FreeLink is only called when a link is set.
        if (link)
        {
            LinkPuzzle.FreeLink(link);
        }
        doorPortals = Utilities.RemoveElement(doorPortals, this);
    }
}
