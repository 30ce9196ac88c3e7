/*
 * Platform prop whose cradle moves vertically between a list of integer landing heights. A target
 * index is set either by Function or MoveTo from linked actions, or by the player pressing up or
 * down while touching the bottom or top collider; UpdateSim then steps the cradle toward
 * landingSpots[index] each tick until it arrives or the dynamic object reports jammed. Each
 * landing spot has a matching landingZones object placed at its height, which also serves as the
 * connection point for links. Editor GUI, SetParameters and GetInfo edit, load and save the
 * starting spot and heights, and Reset returns the cradle to the starting spot.
 */
using UnityEngine;

public class Elevator :  Actionable {
    public float moveSpeed; 
    public Transform craddle;
    public GameObject bottomCollider;
    public GameObject topCollider;
    bool moveElevator;
    
    public DynamicObject dynObj;
    public GameObject[] landingZones;
    int index;

    /// <summary>
    /// One spot at height 0 by default; index and startingLandingSpot are positions in this array,
    /// and its length must not exceed landingZones.Length because CreateLandingZone activates
    /// landingZones[Length - 1].
    /// </summary>
    int[] landingSpots = new int[1];
    int startingLandingSpot;
    bool landingSpotMenu;
    private bool valuesLandingSpotMenu;
    Vector2 landingScrollView;
    private Vector2 valuesScrollView;
    /// <summary>
    /// Makes vertical input edge-triggered: one step per press, re-armed when the axis returns to
    /// 0.
    /// </summary>
    private bool actionDown;

    public override void Initialize()
    {
        base.Initialize();
        canRotate = false;
        landingSpotMenu = false;
        landingScrollView = Vector2.zero;

        valuesLandingSpotMenu = false;
        valuesScrollView = Vector2.zero;

        SetPosition(0);
    }

    override public void Activate(bool activate)
    {
        base.Activate(activate);
        // The dynamic object records movement deltas only while the elevator is activated.
        dynObj.recordingDelta = activate;
    }

    override public void UpdateSim()
    {
        // Movement runs only while activated and after a target has been set.
        if (!isActivated || !moveElevator)
        {
            return;
        }
        MoveElevator();
    }

    private void Update()
    {
        if (InputManager.GetAxisRaw("Vertical") != 0f)
        {
            if (!actionDown)
            {
                MoveElevatorbyUserInput();
                actionDown = true;
            }
        }
        else
        {
            if (actionDown)
            {
                actionDown = false;
            }
        }
    }

    private void MoveElevatorbyUserInput()
    {
        // Input is ignored while a move is in progress, so a press cannot queue a second step.
        if (!isActivated || moveElevator)
        {
            return;
        }
        //if the player is too far from the sides or top or bottom of the elevator do not allow controll of the elevator other wise move up or down with player Input 
        if (PlayerMotor.ClosestToFeetInstanceID() == bottomCollider.GetInstanceID() || PlayerMotor.ClosetToHeadInstanceID() == topCollider.GetInstanceID())
        {
            // Up raises the index by one and down lowers it by one, bounded to 0..Length-1; with 3
            // spots and index 2, up changes nothing.
            if (InputManager.GetAxisRaw("Vertical") > 0 && index + 1 <= (landingSpots.Length - 1))
            {
                index++;
                moveElevator = true;
            }
            else
            {
                if (InputManager.GetAxisRaw("Vertical") < 0 && index - 1 >= 0)
                {
                    index--;
                    moveElevator = true;
                }
            }
        }
    }

    public void MoveTo(int targetLandingSpot)
    {
        // No bounds check: the caller must pass an index below landingSpots.Length, or
        // MoveElevator's indexing throws IndexOutOfRangeException.
        index = targetLandingSpot;
        moveElevator = true;
    }

    void MoveElevator()
    {
        // Stops when the cradle's local y matches the target or the object is jammed; jammed is
        // cleared so the next move can try again.
        if (Mathf.Approximately(craddle.localPosition.y, landingSpots[index]) || dynObj.jammed)
        {
            moveElevator = false;
            dynObj.jammed = false;
        }
        else
        {
            // Each tick moves at most 0.01 * moveSpeed; with moveSpeed 5 that is 0.05 units, so
            // going from 0 to 2 takes 40 ticks. The step is turned into a world direction and
            // applied through dynObj.Translate rather than by setting the cradle position.
            float delta = Mathf.MoveTowards(craddle.localPosition.y, landingSpots[index], 0.01f * moveSpeed) - craddle.localPosition.y;
            dynObj.Translate(dynObj.transform.TransformDirection(new Vector3(0f, delta, 0f)));
        }
    }

    public void SetPosition(float position)
    {
        // Places the cradle directly, without going through dynObj.
        craddle.localPosition = new Vector3(0f, position, 0f);
    }

    void CreateLandingZone(int pos)
    {
        // Appends the height and shows the zone with the same index at that height.
        landingSpots = Utilities.AddElementToArray(landingSpots, pos);
        landingZones[landingSpots.Length - 1].SetActive(true);
        landingZones[landingSpots.Length - 1].transform.localPosition = new Vector3(0f, pos, 0f);
    }

    override public void PropertiesGUI(float scw, float sch)
    {
        if (GUI.Button(new Rect(0f, sch * 0.1f, sch * 0.3f, sch * 0.05f), "Landing Spot_" + startingLandingSpot + "  " + landingSpots[startingLandingSpot]))
        {
            landingSpotMenu = !landingSpotMenu;
        }

        if (landingSpotMenu)
        {
            // Content height grows by 0.05 * sch per landing spot.
            landingScrollView = GUI.BeginScrollView(new Rect(0f, sch * 0.15f, sch * 0.5f, sch * 0.25f), landingScrollView, new Rect(0f, 0f, sch * 0.4f, sch * 0.05f * (landingSpots.Length)));

            for (int i = 0; i < landingSpots.Length; i++)
            {
                if (GUI.Button(new Rect(sch * 0.02f, sch * 0.05f * i, sch * 0.3f, sch * 0.05f), "Landing Spot_" + i + "  " + landingSpots[i]))
                {
                    // Choosing a row makes it the starting spot and moves the cradle there at
                    // once.
                    SetPosition(landingSpots[i]);
                    startingLandingSpot = i;
                    index = i;
                    landingSpotMenu = false;
                }

                if (GUI.Button(new Rect(sch * 0.32f, sch * 0.05f * i, sch * 0.05f, sch * 0.05f), "<"))
                {
                    // Heights stay at 0 or above; ">" has no upper limit.
                    if (landingSpots[i] - 1 >= 0)
                    {
                        landingSpots[i]--;
                        landingZones[i].transform.localPosition = new Vector3(0f, landingSpots[i], 0f);
                    }
                }

                if (GUI.Button(new Rect(sch * 0.37f, sch * 0.05f * i, sch * 0.05f, sch * 0.05f), ">"))
                {
                    landingSpots[i]++;
                    landingZones[i].transform.localPosition = new Vector3(0f, landingSpots[i], 0f);
                }
            }
            GUI.EndScrollView();

            // A new spot at height 0 is added only while an unused landing zone remains.
            if (GUI.Button(new Rect(sch * 0.02f, sch * 0.4f, sch * 0.05f, sch * 0.05f), "+") && landingSpots.Length < landingZones.Length)
            {
                CreateLandingZone(0);
            }
        }
    }

    public override void SetParameters(string[] data)
    {
        // data[0] is the starting spot index and each later field is a height; the array is
        // rebuilt from empty so zone i matches data[i + 1].
        startingLandingSpot = Utilities.IntParseFast(data[0]);
        index = Utilities.IntParseFast(data[0]);
        landingSpots = new int[0];
        for (int i = 1; i < data.Length; i++)
        {
            CreateLandingZone(int.Parse(data[i]));
        }
        // Needs at least one height, and data[0] must be below the number of heights, or this
        // index throws.
        SetPosition(landingSpots[startingLandingSpot]);
    }

    public override string GetInfo()
    {
        // Produces the start index followed by every height, in the order SetParameters reads
        // them; spots {0,3,6} with start 1 give base, 1, 0, 3, 6 separated by paramSepChar.
        string data = string.Empty;

        for (int i = 0; i < landingSpots.Length; i++)
        {
            char sep = LevelSave.paramSepChar;
            // Adding string.Empty first makes this string concatenation; a char plus an int alone
            // would add numerically.
            data += sep + string.Empty + landingSpots[i];
        }

        return base.GetInfo() + LevelSave.paramSepChar + startingLandingSpot + data;
    }

    public override int[] InitLinkValues()
    {
        // Each link carries one value: the target landing spot index, starting at 0.
        return new int[1];
    }

    public override int[] ValuesGUI(float scw, float sch, int[] values)
    {
        // Rows are offset by one because row 0 holds the header button.
        valuesScrollView = GUI.BeginScrollView(new Rect(0f, 0f, sch * 0.4f, sch * 0.2f), valuesScrollView, new Rect(0f, 0f, sch * 0.4f, sch * 0.05f * (landingSpots.Length + 1)));

        if (GUI.Button(new Rect(0f, 0f, sch * 0.3f, sch * 0.05f), "Landing Spot_" + values[0] + "  " + landingSpots[values[0]]))
        {
            valuesLandingSpotMenu = !valuesLandingSpotMenu;
        }

        if (valuesLandingSpotMenu)
        {
            for (int i = 0; i < landingSpots.Length; i++)
            {
                if (GUI.Button(new Rect(sch * 0.02f, sch * 0.05f * (i + 1), sch * 0.3f, sch * 0.05f), "Landing Spot_" + i + "  " + landingSpots[i]))
                {
                    values[0] = i;
                    valuesLandingSpotMenu = false;
                }
            }
        }

        GUI.EndScrollView();

        return values;
    }

    public override Transform ConnectionPoint(int[] value)
    {
        // A link attaches to the zone object of its chosen landing spot.
        return landingZones[value[0]].transform;
    }

    public override void Function(Objectt caller, int[] values)
    {
        // With no value the elevator goes to spot 0.
        if (values.Length > 0)
        {
            MoveTo(values[0]);
        }
        else
        {
            MoveTo(0);
        }
    }

    public override void Reset()
    {
        // The cradle is placed directly at the starting height, with no stepped movement.
        index = startingLandingSpot;
        SetPosition(landingSpots[startingLandingSpot]);
        base.Reset();
    }

    public override void SoftResetFunction()
    {
        Reset();
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        // The cradle goes back to its starting height before the list is cleared to a single spot
        // at 0; every zone after the first is then hidden.
        SetPosition(landingSpots[startingLandingSpot]);
        index = 0;
        startingLandingSpot = 0;
        landingSpots = new int[1];
        for (int i = 1; i < landingZones.Length; i++)
        {
            landingZones[i].SetActive(false);
        }

    }
}
