/*
 * Drives a piston prop that slides a mesh along its local Y axis between a contracted rest at
 * -pistonHeightRadius and an extended rest at length - pistonHeightOffset. It moves the mesh
 * through the DynamicObject, so a jam can stop it. UpdateSim runs a state machine that, while
 * canMove is set, alternates strokes and can wait at either rest for defaultDelay steps. A button
 * press instead sets an Action that overrides the loop until the target rest is reached. Extend
 * and Contract share the percent field, where -1 means a fresh stroke must be planned from the
 * current position. Editor settings are written by GetInfo and read back by SetParameters in the
 * same field order.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class Piston : Actionable
{
    [Header("Piston")]
    public GameObject pistonMesh;
    public Transform pistonShaft;
    /// <summary>
    /// Stroke speed in local units per unit of stroke time; the editor slider keeps it between 1
    /// and 6 in steps of 0.5.
    /// </summary>
    public float moveSpeed;
    /// <summary>
    /// Number of UpdateSim steps a delay lasts; the editor stores whole delay units times 100, so 2
    /// units is 200 steps.
    /// </summary>
    public int defaultDelay;
    /// <summary>
    /// Countdown for the delay in progress; it is refilled from defaultDelay when it runs out or
    /// when the delay setting changes.
    /// </summary>
    public int currentDelay;
    public bool defaultSkipFirstDelay;
    /// <summary>
    /// When set, the first rest that would start a delay is passed without waiting and the flag is
    /// cleared; defaultSkipFirstDelay restores it on reset.
    /// </summary>
    public bool skipFirstDelay;
    /// <summary>
    /// Enables the looping state machine in UpdateSim; button actions still run when it is false.
    /// </summary>
    public bool canMove;
    public State startingState;
    /// <summary>
    /// Length in grid units; the extended rest is at length - pistonHeightOffset, and SetPosition
    /// accepts positions 0 to length - 1.
    /// </summary>
    public float length;
    /// <summary>
    /// The contracted rest sits at the negative of this, so 0.5 puts it at local Y -0.5.
    /// </summary>
    float pistonHeightRadius;
    /// <summary>
    /// Subtracted from length to get the extended rest, so length 4 extends to local Y 2.5.
    /// </summary>
    float pistonHeightOffset;

    /// <summary>
    /// contracted and extended are rests, extending and contracting are mid-stroke, delaying counts
    /// down at a rest, and delayed hands back to prevState within the same step.
    /// </summary>
    public enum State
    {
        contracted,
        extended,
        extending,
        contracting,
        delaying,
        delayed,
    }

    /// <summary>
    /// One-shot command from a ButtonProp that overrides the loop until the piston reaches the
    /// matching rest.
    /// </summary>
    public enum Action
    {
        contract,
        extend,
        none,
    }

    /// <summary>
    /// Selects at which rests UpdateSim waits defaultDelay steps before moving on.
    /// </summary>
    public enum Delay
    {
        contracted,
        extended,
        both,
    }
    public Transform pistonTransform;
    public DynamicObject dynObj;
    /// <summary>
    /// FMOD event path used to create soundEvent in Start.
    /// </summary>
    [EventRef] public string sound;
    /// <summary>
    /// Saved setting that canMove is reset to; toggling it in the editor also sets canMove.
    /// </summary>
    public bool loopOnPlay = true;
    public EventInstance soundEvent;
    public ParameterInstance soundExtendedParam;
    public ParameterInstance soundDirParam;

    /// <summary>
    /// Maps the elapsed fraction of a stroke to the travel fraction; its output reaching 1 ends the
    /// stroke.
    /// </summary>
    public AnimationCurve moveCurve;
    public float moveDuration;
    /// <summary>
    /// Elapsed stroke time, advanced by 0.01 on each Extend or Contract call that is not jammed.
    /// </summary>
    public float startTime;
    float startPos;
    /// <summary>
    /// Travel fraction of the current stroke; -1 marks that no stroke is in progress, so the next
    /// Extend or Contract must start one.
    /// </summary>
    float percent;

    public State state;
    /// <summary>
    /// Rest state to return to after a delay ends.
    /// </summary>
    public State prevState;
    public Action action;
    public Delay delay;

    /// <summary>
    /// Saved start position in whole units, from 0 for contracted up to length - 1 for extended.
    /// </summary>
    int startingPos;

    public override void Initialize()
    {
        base.Initialize();
        selectionCollider = GetComponent<BoxCollider2D>();
        canRotate = true;
        // Fixed defaults are set before the start position is placed, so SetPosition uses length 4
        // and the 0.5 and 1.5 rest constants.
        moveSpeed = 2f;
        defaultDelay = 200;
        currentDelay = defaultDelay;
        skipFirstDelay = defaultSkipFirstDelay;
        pistonTransform = pistonMesh.transform;
        startingState = State.contracted;
        length = 4f;
        pistonHeightRadius = 0.5f;
        pistonHeightOffset = 1.5f;
        SetPosition(startingPos);
        action = Action.none;

        // Set the layermask properly on initialization instead of only updating when we rotate
        if (transform.eulerAngles.z == 0 || transform.eulerAngles.z == 180)
        {
            // At 0 or 180 degrees the shaft goes on Ground/V, at any other rotation on Ground/H.
            pistonShaft.gameObject.layer = LayerMask.NameToLayer("Ground/V");
        }
        else
        {
            pistonShaft.gameObject.layer = LayerMask.NameToLayer("Ground/H");
        }
    }

    void Start()
    {
        // set up FMOD
        soundEvent = RuntimeManager.CreateInstance(sound);
        // Attaching ties the sound's 3D position to this transform.
        RuntimeManager.AttachInstanceToGameObject(soundEvent, transform);
        // Handles for the event's extended and direction parameters are looked up once and kept in
        // public fields.
        soundEvent.getParameter("extended", out soundExtendedParam);
        soundEvent.getParameter("direction", out soundDirParam);
        soundEvent.start();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The event is stopped without fade and released, so the FMOD instance does not outlive
        // the prop.
        soundEvent.stop(STOP_MODE.IMMEDIATE);
        soundEvent.release();
    }

    public override void Activate(bool activate)
    {
        base.Activate(activate);
        if (activate)
        {
            // Clearing percent makes the next Extend or Contract plan a new stroke from wherever
            // the piston sits.
            ClearState();
        }
        // The DynamicObject records movement deltas only while the piston is active.
        dynObj.recordingDelta = activate;
    }

    public override void HidePuzzleGraphics(bool hide)
    {
    }

    public override void UpdateSim()
    {
        if (isActivated)
        {
            // State override
            if (action != Action.none)
            {
                // A pending action is cleared only on a later step that starts with the piston
                // already at its target rest; until then the loop below is skipped.
                if (action == Action.extend)
                {
                    if (state == State.extended)
                    {
                        action = Action.none;
                    }
                    else
                    {
                        Extend();
                    }
                }
                else if (action == Action.contract)
                {
                    if (state == State.contracted)
                    {
                        action = Action.none;
                    }
                    else
                    {
                        Contract();
                    }
                }
            }

            // State machine movement
            if (canMove && action == Action.none)
            {
                // Delay transition handling
                if (((state == State.contracted) && ((delay == Delay.contracted) || (delay == Delay.both))) ||
                    ((state == State.extended) && ((delay == Delay.extended) || (delay == Delay.both))))
                {
                    // A zero delay never waits, and skipFirstDelay lets one arrival through before
                    // delays begin.
                    if (defaultDelay != 0)
                    {
                        if (!skipFirstDelay)
                        {
                            prevState = state;
                            // The rest is kept in prevState so the piston can return to it after
                            // the wait.
                            state = State.delaying;
                        }
                        else
                        {
                            skipFirstDelay = false;
                        }
                    }
                }
                if (state == State.delaying)
                {
                    // Counts down once per step, including the step that entered delaying, so
                    // defaultDelay 200 waits 200 steps.
                    currentDelay--;
                    if (currentDelay <= 0)
                    {
                        currentDelay = defaultDelay;
                        state = State.delayed;
                    }
                }
                // delayed never lasts past a step: the rest is restored here, and the branch below
                // starts the next stroke at once.
                if (state == State.delayed)
                {
                    state = prevState;
                }

                // Determine how to move piston
                if ((state == State.contracted) || (state == State.extending))
                {
                    Extend();
                }
                else if ((state == State.extended) || (state == State.contracting))
                {
                    Contract();
                }
            }
        }
    }

    public void Contract()
    {
        // A new stroke starts at the current local Y and lasts the remaining distance over
        // moveSpeed; from the extended rest 2.5 with length 4 the distance is 3, so speed 2 gives
        // 1.5, which is 150 steps of 0.01.
        if (percent == -1)
        {
            startTime = 0;
            startPos = pistonTransform.localPosition.y;
            moveDuration = Mathf.Abs(-pistonHeightRadius - startPos) / moveSpeed;
            state = State.contracting;
        }

        if (!dynObj.jammed)
        {
            startTime += .01f;
            percent = moveCurve.Evaluate(Mathf.Clamp01(startTime / moveDuration));
            // Moves by the gap between the curve's target and the current Y, so each step corrects
            // drift instead of adding a fixed increment.
            float moveAmount = Mathf.Lerp(startPos, -pistonHeightRadius, percent) - pistonTransform.localPosition.y;
            // The offset is turned into world space so a rotated piston moves along its own axis,
            // and it goes through DynamicObject.Translate.
            dynObj.Translate(pistonTransform.TransformDirection(0f, moveAmount, 0f));

            // Update shaft size
            pistonShaft.localScale = new Vector3(0.15f + pistonTransform.localPosition.y / 4f, pistonShaft.localScale.y, pistonShaft.localScale.z);
         }
        else
        {
            // While jammed, the stroke ends early once the piston is below length -
            // pistonHeightRadius - 1 (2.5 for length 4), and the jam is cleared.
            if (pistonTransform.localPosition.y < length - pistonHeightRadius - 1f)
            {
                percent = 1f;
                dynObj.jammed = false;
            }
        }

        // Finishing sets the rest state and puts percent back to -1, so the next call plans a
        // fresh stroke.
        if (percent >= 1)
        {
            state = State.contracted;
            percent = -1;
        }
    }

    public void Extend()
    {
        if (percent == -1)
        {
            startTime = 0;
            startPos = pistonTransform.localPosition.y;
            // The target is length - pistonHeightOffset; from the contracted rest -0.5 with length
            // 4 the distance is 3.
            moveDuration = Mathf.Abs((length - pistonHeightOffset) - startPos) / moveSpeed;
            state = State.extending;
        }

        if (!dynObj.jammed)
        {
            startTime += .01f;
            percent = moveCurve.Evaluate(Mathf.Clamp01(startTime / moveDuration));
            float moveAmount = Mathf.Lerp(startPos, length - pistonHeightOffset, percent) - pistonTransform.localPosition.y;
            dynObj.Translate(pistonTransform.TransformDirection(0f, moveAmount, 0f));

            // Update shaft size
            pistonShaft.localScale = new Vector3(0.15f + pistonTransform.localPosition.y / 4f, pistonShaft.localScale.y, pistonShaft.localScale.z);
        }
        else
        {
            // While jammed, the stroke counts as finished once the piston is at local Y 0.5 or
            // above, which clears the jam.
            if (pistonTransform.localPosition.y >= 0.5f)
            {
                percent = 1f;
                dynObj.jammed = false;
            }
        }

        if (percent >= 1)
        {
            state = State.extended;
            percent = -1;
        }
    }

    /// <summary>
    /// Forces the next Extend or Contract to start a new stroke from the current position.
    /// </summary>
    void ClearState()
    {
        percent = -1;
    }

    /// <summary>
    /// Places the piston at a whole-unit position and returns the clamped value: 0 is the
    /// contracted rest, length - 1 is the extended rest, and values between sit at value - 0.5; for
    /// length 4, 5 clamps to 3 and 1 gives local Y 0.5.
    /// </summary>
    int SetPosition(int value)
    {
        value = (int)Mathf.Clamp(value, 0f, length - 1f);
        float y;
        if (value == 0)
        {
            y = -pistonHeightRadius;
            state = State.contracted;
        }
        else if (value == length - 1)
        {
            y = length - pistonHeightOffset;
            state = State.extended;
        }
        else
        {
            y = value - pistonHeightRadius;
            // A middle position is not a rest, so a resting state becomes extending and the loop
            // carries on upward.
            if ((state == State.contracted) || (state == State.extended))
            {
                state = State.extending;
            }
        }
        // Any stroke in progress is dropped; the shaft's x scale follows 0.15 + y / 4, and the jam
        // flag is cleared.
        percent = -1f;
        // move object                
        pistonTransform.localPosition = new Vector3(0, y, 0);
        // update length                
        pistonShaft.localScale = new Vector3(0.15f + pistonTransform.localPosition.y / 4f, pistonShaft.localScale.y, pistonShaft.localScale.z);
        dynObj.jammed = false;

        return value;
    }

    /// <summary>
    /// Snaps straight to a rest; a state other than extended or contracted puts the piston at local
    /// Y 0.
    /// </summary>
    void SetPosition(State newState)
    {
        state = newState;
        percent = -1;
        float y = 0;
        if (newState == State.extended)
        {
            y = length - pistonHeightOffset;
        }
        else if (newState == State.contracted)
        {
            y = -pistonHeightRadius;
        }
        pistonTransform.localPosition = new Vector3(0, y, 0);
        pistonShaft.localScale = new Vector3(0.15f + pistonTransform.localPosition.y / 4f, pistonShaft.localScale.y, pistonShaft.localScale.z);
        dynObj.jammed = false;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        loopOnPlay = GUI.Toggle(new Rect(sch * 0.02f, sch * 0.09f, sch * 0.2f, sch * 0.05f), loopOnPlay, "Loop On Play");
        // GUI.changed stays set for the rest of the event once any control changes, so this and
        // the later changed checks also run after an earlier control changed.
        if (GUI.changed)
        {
            canMove = loopOnPlay;
        }
        GUI.Label(new Rect(sch * 0.02f, sch * 0.14f, sch * 0.2f, sch * 0.05f), "Move Speed: " + moveSpeed);
        moveSpeed = GUI.HorizontalSlider(new Rect(sch * 0.2f, sch * 0.14f, sch * 0.2f, sch * 0.025f), moveSpeed, 1f, 6f);
        if (GUI.changed)
        {
            // Snaps to steps of 0.5: 2.3 becomes round(4.6) * 0.5 = 2.5.
            moveSpeed = Mathf.Round(moveSpeed / 0.5f) * 0.5f;
        }

        // State (script auto sets to extending or contracting)
        if ((state == State.contracted) || (state == State.extended))
        {
            GUI.Label(new Rect(sch * 0.02f, sch * 0.18f, sch * 0.2f, sch * 0.05f), state.ToString());
        }
        else if ((state == State.contracting) || (state == State.extending))
        {
            // Mid-stroke, the button reverses direction and saves that as startingState.
            if (GUI.Button(new Rect(sch * 0.02f, sch * 0.18f, sch * 0.15f, sch * 0.05f), state.ToString()))
            {
                state = (state == State.contracting) ? State.extending : State.contracting;
                startingState = state;
            }
        }
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.18f, sch * 0.05f, sch * 0.05f), "-"))
        {
            // Stepping the start position moves the piston at once and saves the state SetPosition
            // chose.
            startingPos = SetPosition(startingPos - 1);
            startingState = state;
        }
        if (GUI.Button(new Rect(sch * 0.25f, sch * 0.18f, sch * 0.05f, sch * 0.05f), "+"))
        {
            startingPos = SetPosition(startingPos + 1);
            startingState = state;
        }

        // Length
        GUI.Label(new Rect(sch * 0.02f, sch * 0.24f, sch * 0.25f, sch * 0.05f), "Length: " + length);
        if (GUI.Button(new Rect(sch * 0.25f, sch * 0.24f, sch * 0.05f, sch * 0.05f), "-"))
        {
            // Keeps length at 2 or more.
            if (length - 1f >= 2f)
            {
                length--;
            }
        }
        if (GUI.Button(new Rect(sch * 0.3f, sch * 0.24f, sch * 0.05f, sch * 0.05f), "+"))
        {
            // Changing length does not move the piston; the new extended rest applies from the
            // next stroke or SetPosition call.
            length++;
        }

        // Delay
        float delayValue = defaultDelay / 100;
        // The delay is shown in whole units of 100 steps.
        GUI.Label(new Rect(sch * 0.02f, sch * 0.3f, sch * 0.25f, sch * 0.05f), "Delay Time: " + delayValue);
        delayValue = GUI.HorizontalSlider(new Rect(sch * 0.2f, sch * 0.3f, sch * 0.2f, sch * 0.025f), delayValue, 0f, 20f);
        if (GUI.changed)
        {
            // The slider value is rounded to whole units and stored as steps, and the running
            // countdown restarts from it.
            defaultDelay = Mathf.RoundToInt(delayValue) * 100;
            currentDelay = defaultDelay;
        }
        GUI.Label(new Rect(sch * 0.1f, sch * 0.34f,sch * 0.25f, sch * 0.05f), "AT: ");
        // The selected delay mode is shown in upper case.
        if (GUI.Button(new Rect(sch * 0.15f, sch * 0.34f, sch * 0.1f, sch * 0.05f), delay == Delay.contracted ? "CON" : "con"))
        {
            delay = Delay.contracted;
        }
        if (GUI.Button(new Rect(sch * 0.25f, sch * 0.34f, sch * 0.1f, sch * 0.05f), delay == Delay.extended ? "EX" : "ex"))
        {
            delay = Delay.extended;
        }
        if (GUI.Button(new Rect(sch * 0.35f, sch * 0.34f, sch * 0.1f, sch * 0.05f), delay == Delay.both ? "BOTH" : "both"))
        {
            delay = Delay.both;
        }

        defaultSkipFirstDelay = GUI.Toggle(new Rect(sch * 0.02f, sch * 0.4f, sch * 0.3f, sch * 0.05f), defaultSkipFirstDelay, "Skip First Delay");
        if (GUI.changed)
        {
            // skipFirstDelay is refreshed from the saved setting so the change applies at once.
            skipFirstDelay = defaultSkipFirstDelay;
        }
    }

    /// <summary>
    /// Reads fields in GetInfo's order; fields 4-5 and 6-7 are optional, and without 6-7
    /// startingPos is derived from startingState as 0 or length - 1.
    /// </summary>
    public override void SetParameters(string[] data)
    {
        moveSpeed = float.Parse(data[0]);
        // Speeds are stored times 10, so 20 reads back as 2; values of 9 or less are used as they
        // are.
        if (moveSpeed > 9)
        {
            moveSpeed /= 10;
        }
        startingState = (State)(int.Parse(data[1]));
        loopOnPlay = bool.Parse(data[2]);
        canMove = loopOnPlay; // basically the same meaning
        defaultDelay = int.Parse(data[3]) * 100;
        currentDelay = defaultDelay;
        if (data.Length > 4)
        {
            length = int.Parse(data[4]);
            delay = (Delay)(int.Parse(data[5]));
        }
        if (data.Length > 6)
        {
            startingPos = int.Parse(data[6]);
            defaultSkipFirstDelay = bool.Parse(data[7]);
            skipFirstDelay = defaultSkipFirstDelay;
        }
        else
        {
            startingPos = startingState == State.contracted ? 0 : (int)length - 1;
        }
        // SetPosition may choose its own state, so startingState is applied after it.
        SetPosition(startingPos);
        state = startingState;
    }

    /// <summary>
    /// Speed is written times 10, the starting state and delay mode as ints, and the delay in whole
    /// units, in the order SetParameters reads them.
    /// </summary>
    public override string GetInfo()
    {
        char ps = LevelSave.paramSepChar;
        return base.GetInfo() + ps + moveSpeed * 10f + ps + (int)startingState + ps + loopOnPlay + ps + defaultDelay / 100 + ps + 
            length + ps + (int)delay + ps + startingPos + ps + defaultSkipFirstDelay;
    }

    /// <summary>
    /// Restores every runtime field from the saved settings, including canMove from loopOnPlay,
    /// before the base reset.
    /// </summary>
    public override void Reset()
    {
        Debug.Log("Reset");
        canMove = loopOnPlay;
        SetPosition(startingPos);
        state = startingState;
        action = Action.none;
        currentDelay = defaultDelay;
        skipFirstDelay = defaultSkipFirstDelay;
        base.Reset();
    }

    /// <summary>
    /// Same restore as Reset, but canMove and the base reset are left untouched.
    /// </summary>
    public override void SoftResetFunction()
    {
        Debug.Log("SoftReset");
        SetPosition(startingPos);
        state = startingState;
        action = Action.none;
        currentDelay = defaultDelay;
        skipFirstDelay = defaultSkipFirstDelay;
    }

    public override void Function(Objectt caller)
    {
        // Exact type checks are used, so subclasses of Trigger or ButtonProp do not match; a
        // Trigger toggles the loop on or off.
        if (caller.GetType() == typeof(Trigger))
        {
            canMove = !canMove;
            ClearState();
        }
        else if (caller.GetType() == typeof(ButtonProp) && isActivated)
        {
            // Presses are ignored until the current action has finished.
            if (action != Action.none)
            {
                return;
            }

            if (state == State.extended)
            {
                action = Action.contract;
            }
            else if (state == State.contracted)
            {
                action = Action.extend;
            }
            else
            {
                // Mid-stroke the piston heads for the nearer end: extension is Y + 0.5, so for
                // length 4 at Y 1.5 the ratio is 2 / 4 = 0.5 and it contracts.
                float extension = pistonTransform.localPosition.y + pistonHeightRadius;
                if (extension / length >= 0.5f)
                {
                    action = Action.contract;
                }
                else
                {
                    action = Action.extend;
                }
            }
            // Clearing percent makes the action's first call plan its stroke from here.
            ClearState();
        }
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
    }
}
