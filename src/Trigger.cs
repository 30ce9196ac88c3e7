/*
 * Links a rectangular trigger area to other props and fires them while the player is inside, in
 * one of three ways: as a lever pulled with the Action button, as a key lock that needs a held
 * Key, or as a plain trigger that fires on entry. linkValues runs parallel to linkProp, so
 * linkValues[i] holds the integer settings passed to linkProp[i], and each path that adds a link
 * extends both. In the editor, PropertiesGUI and the GetPropToLink coroutine build the links, and
 * GetInfo and SetParameters save and load them; in play, Update, the 2D trigger callbacks and
 * UpdateSim drive Function.
 */
using UnityEngine;
using System.Collections;

public class Trigger : Actionable
{
    public int width = 1;
    public int height = 1;
    /// <summary>
    /// One array per link at the same index as linkProp; an empty array means the link is fired
    /// without values.
    /// </summary>
    public int[][] linkValues;
    /// <summary>
    /// A value of -1 shows the main panel; any other value is the index of the link whose values
    /// are being edited.
    /// </summary>
    int displayLinkValues = -1;
    public bool gettingLinkProp = false;

    public bool isLever;
    public bool leverOn;
    public SpriteRenderer leverSprite;
    public bool keyEffect;
    public bool inTrigger;
    public bool isWorldLever;

    public LineConnection lineConnection;

    /// <summary>
    /// True only on a frame where Action went down while the player was inside; Function and
    /// LeverCallback read it.
    /// </summary>
    bool actionPressed = false;

    public override void Initialize()
    {
        base.Initialize();

        selectionCollider = GetComponent<BoxCollider2D>();
        linkValues = new int[0][];
        width = 1;
        height = 1;

        isLever = false;
        leverOn = false;
        keyEffect = false;

        inTrigger = false;
        isWorldLever = false;
    }

    public override void Activate(bool activate)
    {
        isActivated = activate;
    }

    public override void HidePuzzleGraphics(bool hide)
    {
    }

    public override void HighlightLinkedProps()
    {
        foreach (Prop item in linkProp)
        {
            // Base highlighting runs once for each linked prop that is present and is not a Door,
            // so it does not run at all if every link is a Door.
            if(item && item.GetType() != typeof(Door))
            {
                base.HighlightLinkedProps();
            }
        }
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        //show up options for setting values for the links
        if (displayLinkValues != -1)
        {
            GUI.BeginGroup(new Rect(0 * scw, 0.15f * sch, 0.4f * sch, 0.3f * sch));
            // ValuesGUI receives this link's current array, and its return value replaces it.
            linkValues[displayLinkValues] = linkProp[displayLinkValues].ValuesGUI(scw, sch, linkValues[displayLinkValues]);
            GUI.EndGroup();

            if (GUI.Button(new Rect(0.01f * sch, 0.06f * sch, 0.2f * sch, 0.05f * sch), "Back"))
                displayLinkValues = -1;
        }
        //show trigger option for each prop or show raycast result if userPressed trigger.
        else
        {
            if (GUI.Button(new Rect(0.01f * sch, 0.06f * sch, 0.2f * sch, 0.05f * sch), isLever ? "LEVER" : "lever"))
            {
                this.isLever = !this.isLever;
                leverSprite.gameObject.SetActive(this.isLever);
            }

            if (isLever)
            {
                if (GUI.Button(new Rect(0.01f * sch, 0.11f * sch, 0.2f * sch, 0.05f * sch), isWorldLever ? "IS WORLD" : "is world"))
                {
                    this.isWorldLever = !this.isWorldLever;
                }
            }

            if (GUI.Button(new Rect(0.21f * sch, 0.06f * sch, 0.2f * sch, 0.05f * sch), keyEffect ? "KEY EFFECT" : "key effect"))
                this.keyEffect = !this.keyEffect;

            GUI.Label(new Rect(0.01f * sch, 0.14f * sch, 0.2f * sch, 0.05f * sch), ("Width: " + transform.localScale.x));
            if (GUI.Button(new Rect(0.3f * sch, 0.14f * sch, 0.05f * sch, 0.03f * sch), ">"))
            {
                width++;
                transform.localScale += new Vector3(1f, 0f, 0f);
            }
            if (GUI.Button(new Rect(0.25f * sch, 0.14f * sch, 0.05f * sch, 0.03f * sch), "<"))
            {
                // Keeps the size at 1 or more; width and height follow localScale and are the
                // values GetInfo saves.
                if (transform.localScale.x > 1)
                {
                    width--;
                    transform.localScale -= new Vector3(1f, 0f, 0f);
                }
            }

            GUI.Label(new Rect(0.01f * sch, 0.18f * sch, 0.2f * sch, 0.05f * sch), ("Height: " + transform.localScale.y));
            if (GUI.Button(new Rect(0.3f * sch, 0.18f * sch, 0.05f * sch, 0.03f * sch), ">"))
            {
                height++;
                transform.localScale += new Vector3(0f, 1f, 0f);
            }
            if (GUI.Button(new Rect(0.25f * sch, 0.18f * sch, 0.05f * sch, 0.03f * sch), "<"))
            {
                if (transform.localScale.y > 1)
                {
                    height--;
                    transform.localScale -= new Vector3(0f, 1f, 0f);
                }
            }

            for (int i = 0; i < linkProp.Length; i++)
            {
                Rect labelRect = new Rect(0.01f * sch, 0.22f * sch + 0.05f * sch * i, 0.25f * sch, 0.05f * sch);
                GUI.Label(labelRect, linkProp[i].name);
                if (GUI.Button(new Rect(0.25f * sch, labelRect.y, 0.05f * sch, labelRect.height), ">"))
                {
                    displayLinkValues = i;
                }
                if (GUI.Button(new Rect(0.3f * sch, labelRect.y, 0.05f * sch, labelRect.height), "x"))
                {
                    // IsSubclassOf is false for the exact Actionable type, so only derived types
                    // get ClearLink.
                    if (linkProp[i].GetType().IsSubclassOf(typeof(Actionable)))
                    {
                        ((Actionable)linkProp[i]).ClearLink(this);

                    }
                    linkProp = Utilities.RemoveElementByIndex(linkProp, i);
                    if(linkValues[i] != null)
                        linkValues = Utilities.RemoveElementByIndex(linkValues, i);
                }
            }
            if (GUI.Button(new Rect(0 * scw, 0.22f * sch + 0.05f * sch * linkProp.Length, 0.25f * sch, 0.05f * sch), (!gettingLinkProp) ? "Add" : "..."))
            {
                if (gettingLinkProp == false)
                    StartCoroutine("GetPropToLink");
                else
                    StopCoroutine("GetPropToLink");

                gettingLinkProp = !gettingLinkProp;
            }
        }
    }

    public override void SetParameters(string[] data)
    {
        width = Utilities.IntParseFast(data[0]);
        height = Utilities.IntParseFast(data[1]);
        transform.localScale = new Vector3(width, height, transform.localScale.z);

        isLever = bool.Parse(data[2]);
        leverSprite.gameObject.SetActive(isLever);
        keyEffect = bool.Parse(data[3]);
        // Fields 0 to 3 are width, height, isLever and keyEffect. If field 4 parses as a bool, it
        // is isWorldLever and links start at 5; if not, TryParse leaves isWorldLever false and
        // links start at 4.
        int first = 4;
        if (data.Length > 4 && bool.TryParse(data[4], out isWorldLever))
        {
            first++;
        }

        for (int i = first; i < data.Length; i++)
        {
            // A token carrying the prop id marker opens a new link with an empty value array, and
            // a plain token appends an int to the last opened link. For example, the tokens
            // marker7, 1, 2, marker9 give two links, with values {1, 2} and {}.
            if (data[i].Contains(LevelSave.propIDIdentifier.ToString()))
            {
                Actionable.LinkProps(this, Level.GetPropByPropID(GetLevel(), Utilities.IntParseFast(data[i].TrimStart(LevelSave.propIDIdentifier))));
                System.Array.Resize(ref linkValues, linkValues.Length + 1);
                linkValues[linkValues.Length - 1] = new int[0];
            }
            else
            {
                int lastIndex = linkValues.Length - 1;
                System.Array.Resize(ref linkValues[lastIndex], linkValues[lastIndex].Length + 1);
                linkValues[lastIndex][linkValues[lastIndex].Length - 1] = int.Parse(data[i]);
            }
        }
    }

    public override void OnAfterLoad()
    {
        if (isLever && linkProp.Length > 0)
        {
            for (int i = 0; i < linkProp.Length; i++)
            {
                // Draws one line per linked prop, from this trigger's connection point to the
                // point the linked prop reports for its values.
                lineConnection.InitLineConnection(ConnectionPoint(), linkProp[i].ConnectionPoint(linkValues[i]));
            }
        }
    }

    public override string GetInfo()
    {
        char paramSep = LevelSave.paramSepChar;
        char propIdentifier = LevelSave.propIDIdentifier;
        System.Text.StringBuilder linkData = new System.Text.StringBuilder();
        for (int i = 0; i < linkProp.Length; i++)
        {
            int linkpropID = 0;
            // A missing linked prop is written as id 0.
            if (linkProp.Length != 0 && (linkProp[i] != null))
            {
                linkpropID = linkProp[i].propID;
            }
            linkData.Append(paramSep); linkData.Append(propIdentifier); linkData.Append(linkpropID);
            for (int j = 0; j < linkValues[i].Length; j++)
            {
                linkData.Append(paramSep); linkData.Append(linkValues[i][j]);
            }
        }
        // The layout matches SetParameters: width, height, isLever, keyEffect and isWorldLever,
        // then each link as the marker and id followed by its values, all joined by the separator.
        return base.GetInfo() + paramSep + width + paramSep + height +
            paramSep + isLever + paramSep + keyEffect + paramSep + isWorldLever + linkData;
    }

    public IEnumerator GetPropToLink()
    {
        Prop prop = null;
        do
        {
            // Yields before each poll, so it checks once per frame until a prop is picked or
            // gettingLinkProp is cleared.
            yield return null;
            prop = EditorMode.GetNextProp();
            if (prop)
            {
                Actionable.LinkProps(this, prop);
                System.Array.Resize(ref linkValues, linkValues.Length + 1);
                // The newly linked prop is read from the end of linkProp and supplies its own
                // starting values.
                linkValues[linkValues.Length - 1] = linkProp[linkProp.Length - 1].InitLinkValues();
                gettingLinkProp = false;
            }
        }
        while (gettingLinkProp);
    }

    //=================Simulation Mode Functions==========================
    void Update()
    {
        // Outside the area or while inactive, actionPressed keeps its last value.
        if (!isActivated || !inTrigger)
        {
            return;
        }
        if (InputManager.GetButtonDown("Action"))
            actionPressed = true;
        else
            actionPressed = false;
    }
    public override void UpdateSim()
    {
        if (!isActivated || !inTrigger)
        {
            return;
        }

        // Runs on each simulation step while the player is inside; Function decides which links
        // fire.
        Function(this);
    }

    void FlipLeverOff()
    {
        leverSprite.flipX = false;
        leverOn = false;
    }

    void FlipLeverOn()
    {
        leverSprite.flipX = true;
        leverOn = true;
    }

    public void LeverCallback()
    {
        actionPressed = false;

        for (int i = 0; i < linkProp.Length; i++)
        {
            // A link with no values gets the single-argument Function, and any other link also
            // receives its values; the key and plain branches below fire links the same way.
            if(linkValues[i].Length == 0)
                linkProp[i].Function(this);
            else
                linkProp[i].Function(this, linkValues[i]);
        }

        // The lever toggles on each completed interaction, so a second pull flips it back.
        if (leverOn)
            FlipLeverOff();
        else
            FlipLeverOn();

        isCompleted = true;
    }

    public override void Function(Objectt caller)
    {
        // The world animation plays on a press even with no links, because this check comes before
        // the empty-link return.
        if(isWorldLever && actionPressed)
        {
            //do animation for world change.
            Debug.Log("Animate it");
            Level.GetSignGroupCurrentLevel(signGroupID).PlayWorldAnimation();
        }

        // With no links, or with a missing first link, the trigger just completes.
        if (linkProp.Length == 0 || linkProp[0] == null)
        {
            isCompleted = true;
            return;
        }

        // Links are not fired here; they fire in LeverCallback, which is handed to the interaction
        // request.
        if (isLever && actionPressed)
        {
            //go through the animation of looking left and right etc..
            //interaction with the lever
            Hands.RequestInteract(
                Hands.InteractType.leverFlip, 
                1F, 
                LeverCallback); 
        }
        else if(keyEffect && Hands.GetHeldPropType() == typeof(Key))
        {
            // Only the first link is checked: if it is a Door that is already open, the key is not
            // used and nothing fires.
            if (linkProp[0] as Door)
            {
                if ((linkProp[0] as Door).IsDoorOpen())
                    return;
            }
            
            Prop key = Hands.GetHeldProp();
            key.Function(this);

            for (int i = 0; i < linkProp.Length; i++)
            {
                if (linkValues[i].Length == 0)
                    linkProp[i].Function(this);
                else
                    linkProp[i].Function(this, linkValues[i]);
            }

            isCompleted = true;
            // Clearing inTrigger stops further firing until the player enters the area again.
            inTrigger = false;
        }
        else if (!keyEffect && !isLever)
        {
            // A plain trigger fires as soon as UpdateSim runs with the player inside. A lever
            // without a press, or a key trigger without a held Key, reaches no branch and does
            // nothing.
            for (int i = 0; i < linkProp.Length; i++)
            {
                if (linkValues[i].Length == 0)
                    linkProp[i].Function(this);
                else
                    linkProp[i].Function(this, linkValues[i]);
            }

            isCompleted = true;
            inTrigger = false;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Only the Player tag counts, and only while the trigger is activated.
        if (isActivated && other.tag == "Player")
        {
            inTrigger = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (isActivated && other.tag == "Player")
        {
            inTrigger = false;
        }
    }

    public override void Reset()
    {
        inTrigger = false;
        // A lever left on is flipped back, its graphic and its links' graphics shake, and each
        // link's Function is called once more without values.
        if (isLever && leverOn)
        {
            FlipLeverOff();
            ShakePuzzleGraphic();
            for (int i = 0; i < linkProp.Length; i++)
            {
                linkProp[i].Function(this);
                linkProp[i].ShakePuzzleGraphic();
            }
        }
        base.Reset();
    }

    public override void OnDestroyProp()
    {
        if (isLever)
        {
            // The lever is flipped off and its line removed before isLever is cleared below.
            FlipLeverOff();
            lineConnection.DeInitLineConnection();
        }

        inTrigger = false;
        isLever = false;
        base.OnDestroyProp();
    }
}
