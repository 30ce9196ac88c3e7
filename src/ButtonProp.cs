/*
 * Lets the editor link this button to other props, each link holding its own int array of values
 * that the linked prop's ValuesGUI edits. In play, while activated and with the player inside its
 * trigger, an Action press either plays the sign group's world animation or asks Hands for a
 * button-press interaction whose callback calls Function on every linked prop. Update records the
 * press each frame, and UpdateSim passes it to Function, which clears it once used. GetInfo writes
 * the links as a propID token followed by that link's values, and SetParameters rebuilds them in
 * the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class ButtonProp : Actionable
{
    /// <summary>
    /// Parallel to the inherited linkProp array, so index i of both describes the same link. An
    /// empty inner array means that prop is called without values.
    /// </summary>
    private int[][] linkValues;
    /// <summary>
    /// True while the GetPropToLink coroutine is waiting for the editor to pick a prop. It also
    /// switches the Add button label to "...".
    /// </summary>
    private bool gettingLinkProp = false;

    /// <summary>
    /// Changed by the trigger callbacks only while the button is activated.
    /// </summary>
    private bool inTrigger = false;

    public LineConnection lineConnection;
    public bool isWorldButton = false;

    /// <summary>
    /// True only on a frame where Action went down while the player was in range. Function sets it
    /// back to false after acting on it.
    /// </summary>
    private bool actionPressed = false;

    /// <summary>
    /// -1 shows the link list. Any other value is the index of the link whose values editor is
    /// shown.
    /// </summary>
    public int displayLinkValues = -1;

    public override void Activate(bool activate)
    {
        isActivated = activate;
    }

    public override void Initialize()
    {
        base.Initialize();
        linkValues = new int[0][];
        inTrigger = false;
        canRotate = true;
        isWorldButton = false;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        if(displayLinkValues != -1)
        {
            GUI.BeginGroup(new Rect(0, sch * 0.15f, sch * 0.4f, sch * 0.3f));
            // The linked prop's ValuesGUI takes the current array and returns the edited one,
            // which is stored back in the same slot.
            linkValues[displayLinkValues] = linkProp[displayLinkValues].ValuesGUI(scw, sch, linkValues[displayLinkValues]);
            GUI.EndGroup();
            if (GUI.Button(new Rect(sch * 0.01f, sch * 0.06f, sch * 0.2f, sch * 0.05f), "Back"))
            {
                displayLinkValues = -1;
            }
        }
        else
        {
            for (int i = 0; i < linkProp.Length; i++)
            {
                Rect r = new Rect(sch * 0.01f, sch * 0.22f + sch * 0.05f * i, sch * 0.25f, sch * 0.05f);
                GUI.Label(r, linkProp[i].name);
                if (GUI.Button(new Rect(sch * 0.25f, r.y, sch * 0.05f, r.height), ">"))
                {
                    displayLinkValues = i;
                }
                if (GUI.Button(new Rect(sch * 0.3f, r.y, sch * 0.05f, r.height), "x"))
                {
                    // Removing a link first clears it on the linked prop's side, then removes
                    // index i from linkProp and linkValues so the two arrays stay aligned.
                    Actionable actLinked = (Actionable)linkProp[i];
                    actLinked.ClearLink(this);

                    linkProp = Utilities.RemoveElementByIndex(linkProp, i);

                    if (linkValues[i] != null)
                    {
                        linkValues = Utilities.RemoveElementByIndex(linkValues, i);
                    }
                }
            }

            if (GUI.Button(new Rect(sch * 0.1f, sch * 0.22f + sch * 0.05f * linkProp.Length, sch * 0.25f, sch * 0.05f), !gettingLinkProp ? "Add" : "..."))
            {
                if (!gettingLinkProp)
                {
                    // Started by name so that StopCoroutine with the same string can cancel it
                    // from the "..." button.
                    StartCoroutine("GetPropToLink");
                }
                else
                {
                    StopCoroutine("GetPropToLink");
                }
                gettingLinkProp = !gettingLinkProp;
            }
            if (GUI.Button(new Rect(sch * 0.01f, sch * 0.11f, sch * 0.2f, sch * 0.05f), isWorldButton ? "IS WORLD" : "is world"))
            {
                isWorldButton = !isWorldButton;
            }
        }
    }

    public override void SetParameters(string[] data)
    {
        bool worldButton;
        int offset = 0;
        // The first token is an optional bool. If it parses, link tokens start at index 1. For
        // example, the tokens True, an ID token for prop 12, 4 and 7 give a world button with one
        // link to prop 12 holding values {4, 7}.
        if (bool.TryParse(data[0], out worldButton))
        {
            isWorldButton = worldButton;
            offset++;
        }
        for(int i =  offset; i < data.Length; i++)
        {
            // A token containing propIDIdentifier starts a new link with an empty value array. Any
            // other token is parsed as an int and appended to the most recently started link.
            if (data[i].Contains(LevelSave.propIDIdentifier.ToString()))
            {
                LinkProps(this, Level.GetPropByPropID(GetLevel(), Utilities.IntParseFast(data[i].TrimStart(LevelSave.propIDIdentifier))));
                Array.Resize(ref linkValues, linkValues.Length + 1);
                linkValues[linkValues.Length - 1] = new int[0];
            }
            else
            {
                int last = linkValues.Length - 1;
                Array.Resize(ref linkValues[last], linkValues[last].Length + 1);
                linkValues[last][linkValues[last].Length - 1] = int.Parse(data[i]);
            }
        }
    }

    public override string GetInfo()
    {
        char identifier = LevelSave.paramSepChar;
        char propIDIdentifier = LevelSave.propIDIdentifier;
        StringBuilder linksData = new StringBuilder();
        for (int i = 0; i < linkProp.Length; i++)
        {
            // A link whose prop is missing is saved with id 0.
            int id = 0;
            if (linkProp[i] != null)
            {
                id = linkProp[i].propID;
            }

            linksData.Append(identifier);
            linksData.Append(propIDIdentifier);
            linksData.Append(id);
            for (int j = 0; j < linkValues[i].Length; j++)
            {
                linksData.Append(identifier);
                linksData.Append(linkValues[i][j]);
            }
        }

        // isWorldButton is written before the link tokens, the order SetParameters reads them in.
        return base.GetInfo() + identifier + isWorldButton + linksData.ToString();
    }

    public override void OnAfterLoad()
    {
        // Lines are drawn only when the first link resolves to a prop. Each link then gets a line
        // from this button's connection point to the point the linked prop picks for that link's
        // values.
        if (linkProp.Length > 0 && linkProp[0] != null)
        {
            for (int i = 0; i < linkProp.Length; i++)
            {
                lineConnection.InitLineConnection(ConnectionPoint(), linkProp[i].ConnectionPoint(linkValues[i]));
            }
        }
    }

    /// <summary>
    /// Each frame it polls EditorMode.GetNextProp until a prop comes back or gettingLinkProp is
    /// cleared. A picked prop is linked and given the default values from its InitLinkValues.
    /// </summary>
    public IEnumerator GetPropToLink()
    {
        Prop prop = null;
        do
        {
            yield return null;
            prop = EditorMode.GetNextProp();
            if (prop)
            {
                LinkProps(this, prop);

                Array.Resize(ref linkValues, linkValues.Length + 1);
                linkValues[linkValues.Length - 1] = linkProp[linkProp.Length - 1].InitLinkValues();
                gettingLinkProp = false;
            }
        } while (gettingLinkProp);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Trigger changes are ignored while not activated, so inTrigger keeps whatever value it
        // had when activation changed.
        if (isActivated)
        {
            if (other.tag == "Player")
            {
                inTrigger = true;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (isActivated)
        {
            if (other.tag == "Player")
            {
                inTrigger = false;
            }
        }
    }

    private void Update()
    {
        // Outside the trigger, or when not activated, actionPressed is left unchanged.
        if (!isActivated || !inTrigger)
        {
            return;
        }

        if (InputManager.GetButtonDown("Action"))
        {
            actionPressed = true;
        }
        else
        {
            actionPressed = false;
        }
    }

    /// <summary>
    /// Runs Function on every sim step the player is inside. Function does nothing unless
    /// actionPressed is set.
    /// </summary>
    public override void UpdateSim()
    {
        if (!isActivated || !inTrigger)
        {
            return;
        }
        Function(this);
    }

    /// <summary>
    /// Callback handed to Hands.RequestInteract. It calls each linked prop with its values when it
    /// has any, and without values otherwise.
    /// </summary>
    public void ButtonPressCallback()
    {
        for (int i = 0; i < linkProp.Length; i++)
        {
            if (linkValues[i].Length > 0)
            {
                linkProp[i].Function(this, linkValues[i]);
            }
            else
            {
                linkProp[i].Function(this);
            }
        }
    }

    public override void Function(Objectt caller)
    {
        // A world button plays the world animation and never triggers its links.
        if (isWorldButton && actionPressed)
        {
            Level.GetSignGroupCurrentLevel(signGroupID).PlayWorldAnimation();
            actionPressed = false;
        }
        else if (linkProp != null && linkProp.Length > 0 && actionPressed)
        {
            Hands.RequestInteract(Hands.InteractType.buttonPress, 1f, ButtonPressCallback);
            actionPressed = false;
        }
    }

    public override void Reset()
    {

    }

    public override void OnDestroyProp()
    {
        lineConnection.DeInitLineConnection();
        isWorldButton = false;
        base.OnDestroyProp();
    }
}
