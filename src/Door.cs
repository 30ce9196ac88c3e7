/*
 * A door actionable that toggles between open and closed on each Function call. Opening disables
 * its box collider, sets the animator's doorOpen parameter and plays the FMOD open sound, and
 * closing reverses this with the close sound. OpenDoor and CloseDoor return early when the door is
 * already in the target state, so no sound replays. openOnPlay is saved with openRight and chooses
 * the state Reset puts the door in.
 */
using UnityEngine;

public class Door : Actionable
{
    public Animator animator;
    private bool doorOpen;
    private bool openOnPlay;
    public bool openRight;
    BoxCollider2D boxCollider;

    [FMODUnity.EventRef]
    public string soundOpen;
    [FMODUnity.EventRef]
    public string soundClose;
    [FMODUnity.EventRef]
    public string soundUnlock;

    public override void Initialize()
    {
        base.Initialize();
        selectionCollider = this.GetComponent<BoxCollider2D>();
        canRotate = false;
        openOnPlay = false;
        doorOpen = false;

        // This is the same BoxCollider2D as selectionCollider, so an open door also has its
        // selection collider disabled.
        boxCollider = this.GetComponent<BoxCollider2D>();
        // openOnPlay was just set to false, so the collider always starts enabled.
        boxCollider.enabled = !openOnPlay;
    }

    public override void HighlightLinkedProps()
    {
        // Highlights every prop created from prefab ID 9, each cast to Actionable.
        Prop[] props = Level.GetPropsByPrefabID(9);
        for (int i = 0; i < props.Length; i++)
        {
            Actionable act = props[i] as Actionable;
            act.HighlightPropsOn();
        }
    }

    public bool IsDoorOpen()
    {
        return doorOpen;
    }

    private void OpenDoor()
    {
        if (doorOpen)
        {
            return;
        }
        boxCollider.enabled = false;
        doorOpen = true;
        animator.SetBool("doorOpen", true);
        FMODUnity.RuntimeManager.PlayOneShotAttached(soundOpen, this.gameObject);
    }

    private void CloseDoor()
    {
        if (!doorOpen)
        {
            return;
        }
        boxCollider.enabled = true;
        doorOpen = false;
        animator.SetBool("doorOpen", false);
        FMODUnity.RuntimeManager.PlayOneShotAttached(soundClose, this.gameObject);
    }

    public override void Activate(bool activate)
    {
        isActivated = activate;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        bool oldOpenOnPlay = openOnPlay;

        openRight = GUI.Toggle(new Rect(0,sch * 0.09f, sch * 0.2f, sch * 0.05f), openRight, "Open Right");
        openOnPlay = GUI.Toggle(new Rect(0, sch * 0.14f, sch * 0.2f, sch * 0.05f), openOnPlay, "OpenOnPlay");

        if (openOnPlay != oldOpenOnPlay)
        {

        }
    }

    public override void SetParameters(string[] data)
    {
        openRight = bool.Parse(data[0]);
        openOnPlay = bool.Parse(data[1]);
    }

    public override string GetInfo()
    {
        char identifier = LevelSave.paramSepChar;
        return base.GetInfo() + identifier + openRight + identifier + openOnPlay;
    }

    public override void Function(Objectt caller)
    {
        Utilities.DebugLog("DoorFunction");
        if (doorOpen)
        {
            CloseDoor();
        }
        else
        {
            OpenDoor();
        }
        // isCompleted is set on every call, whether the door opened or closed.
        isCompleted = true;
    }


    public override void Reset()
    {
        Debug.Log("Door Reset");
        
        // The openOnPlay state is applied before base.Reset runs.
        if (openOnPlay)
        {
            OpenDoor();
        }
        else
        {
            CloseDoor();
        }
        base.Reset();
    }
}
