/*
 * Keeps the last checkpoint the player touched in a static field, along with a list of sign group
 * names whose props are to be reset from it. In the editor, PropertiesGUI lists the chosen names,
 * offers a picker of the current level's sign groups for adding, and removes the last clicked
 * name. The static getters read lastCheckPoint directly. CheckPointAvailable reports whether that
 * field is set and belongs to the current level. GetInfo saves the names as a separator-joined
 * list, and SetParameters takes the tokens back unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckPoint : Prop
{
    public SpriteRenderer sprite;

    public string[] signGroupsToReset;
    private Vector2 scrollPos;
    private Vector2 scrollPosAdd;

    private bool addSignGroup = false;
    private string lastSignClicked;

    /// <summary>
    /// Shared by all checkpoints. Initialize or OnDestroyProp on any checkpoint sets it to null.
    /// </summary>
    static CheckPoint lastCheckPoint;
    public override void Initialize()
    {
        signGroupsToReset = new string[0];
        scrollPos = new Vector2();
        scrollPosAdd = new Vector2();
        addSignGroup = false;
        lastSignClicked = string.Empty;
        sprite = GetComponent<SpriteRenderer>();
        lastCheckPoint = null;

    }

    public override void Activate(bool activate)
    {
        isActivated = activate;
        // isTrigger follows activation, so OnTriggerEnter2D fires only while in play.
        if (activate)
        {
            selectionCollider.isTrigger = true;
        }
        else
        {
            selectionCollider.isTrigger = false;
        }
    }

    public static bool CheckPointAvailable()
    {
        // A checkpoint from another level does not count as available.
        if (lastCheckPoint && lastCheckPoint.GetLevel() == Level.GetCurrentLevelName())
        {
            return true;
        }
        return false;
    }

    public static int GetCheckPointSG()
    {
        return lastCheckPoint.signGroupID;
    }

    public static Vector3 GetCheckPoint()
    {
        return lastCheckPoint.transform.position;
    }

    public static Prop[] GetPropsToReset()
    {
        return Level.GetPropsFromSGNamesCurrentLevel(lastCheckPoint.signGroupsToReset);
    }

    public void RemoveSignGroup(string name)
    {
        signGroupsToReset = Utilities.RemoveElement(signGroupsToReset, name);
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        // The content height grows by 0.05 * sch for each name, so the view scrolls once there are
        // more than six.
        scrollPos = GUI.BeginScrollView(new Rect(0, sch * 0.1f, sch * 0.24f, sch * 0.3f), 
                                        scrollPos, 
                                        new Rect(0, sch * 0f, sch * 0.2f, sch * 0.05f * signGroupsToReset.Length));
        for (int i = 0; i < signGroupsToReset.Length; i++)
        {
            Rect r = new Rect(0, sch * 0.05f * i, sch * 0.2f, sch * 0.05f);
            if(GUI.Button(r, signGroupsToReset[i]))
            {
                lastSignClicked = signGroupsToReset[i];
            }
        }
        GUI.EndScrollView();
        if (addSignGroup)
        {
            string[] sgnames = Level.GetSignGroupNamesCurrentLevel();
            scrollPosAdd = GUI.BeginScrollView(new Rect(sch * 0.24f, sch * 0.1f, sch * 0.24f, sch * 0.3f),
                                                scrollPosAdd,
                                                new Rect(0, 0, sch * 0.2f, sch * 0.05f * sgnames.Length));

            for (int i = 0; i < sgnames.Length; i++)
            {
                if (GUI.Button(new Rect(0,sch * 0.05f * i, sch * 0.2f, sch * 0.05f), sgnames[i]))
                {
                    // Names already in the list are ignored. The picker stays open until a new
                    // name is added.
                    if (!Utilities.ArrayContains(signGroupsToReset, sgnames[i]))
                    {
                        signGroupsToReset = Utilities.AddElementToArray(signGroupsToReset, sgnames[i]);
                        addSignGroup = false;
                    }
                        
                }
            }
            GUI.EndScrollView();
        }

        if (GUI.Button(new Rect(0, sch * 0.4f, sch * 0.2f, sch * 0.05f), "Add"))
        {
            addSignGroup = true;
        }
        // Remove appears only after a name was clicked. RemoveSignGroup removes that name by
        // value.
        if(lastSignClicked != string.Empty && GUI.Button(new Rect(sch * 0.2f, sch * 0.4f, sch *0.2f, sch * 0.05f), "Remove"))
        {
            RemoveSignGroup(lastSignClicked);
            lastSignClicked = string.Empty;
        }
    }

    public override void Function(Objectt caller)
    {
        // Any checkpoint that is entered becomes the shared last checkpoint.
        if (lastCheckPoint != this)
        {
            lastCheckPoint = this;
        }
    }

    public override void SetParameters(string[] data)
    {
        // Every token is taken as a sign group name, and the array is used directly.
        signGroupsToReset = data;
    }

    public override string GetInfo()
    {
        char identifier = LevelSave.paramSepChar;

        string sgnames = string.Empty;
        for (int i = 0; i < signGroupsToReset.Length; i++)
        {
            // The trailing separator is trimmed, so names A and B give A, a separator, then B. An
            // empty list adds only the separator after the base info.
            sgnames += signGroupsToReset[i] + identifier;
        }
        sgnames = sgnames.TrimEnd(identifier);

        return base.GetInfo() + identifier + sgnames;
    }

    public override void Reset()
    {

    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        lastCheckPoint = null;
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        // Fires for any collider that enters; there is no tag check.
        Function(this);
    }
}
