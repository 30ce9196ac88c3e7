/*
 * Draws the in-game editor panel for the current level's sign groups, rebuilding the list from
 * Level every time GUIContents runs. A drop-down lets the user select, set, rename, remove or
 * create groups, and currentSGID tracks the current one by its index. An optional menu moves the
 * selected props to another group. Group IDs are kept equal to their positions in the level's
 * signGroups array, so removal renumbers the groups that follow, and the prop moves index that
 * array by signGroupID.
 */
using UnityEngine;

public class SignGroupsManager : MyEditorGUI
{
    /// <summary>
    /// This is an index into the level's signGroups array, reset to 0 by ResetSignGroups and after
    /// a removal.
    /// </summary>
    private static int currentSGID;
    private static SignGroup[] signGroups;
    private static bool dropDownEnabled;
    private static bool displaySelectionMenu;
    private static Vector2 SPview, SPsel;
    protected override void Init() 
    {
        base.Init();
        ResetSignGroups();
    }

    public static void ResetSignGroups()
    {
        currentSGID = 0;
        dropDownEnabled = false;
        displaySelectionMenu = false;
        SPview = new Vector2();
        SPsel = new Vector2();
    }
	public static int GetCurrentSignGroup() 
	{
		return currentSGID;
	}
    public static void DisplaySelectionMenu(bool state)
    {
        displaySelectionMenu = state;
    }

    public override void GUIContents()
    {
        signGroups = Level.GetSignGroupsCurrentLevel();

        // With no groups there is nothing to index, so nothing is drawn.
        if(signGroups.Length <= 0)
        {
            return;
        }
        

		if(GUI.Button(new Rect(scw - sch * 0.4f, sch * 0.2f, sch * 0.4f, sch * 0.05f), "CurrentSignGroup: " + signGroups[currentSGID].GroupName))
        {
            dropDownEnabled = !dropDownEnabled;
        }
        if (dropDownEnabled)
        {
            // DropDown Menu for SignGroups.
            SPview = GUI.BeginScrollView(new Rect(scw - sch * 0.4f, 0.25f * sch, sch * 0.4f, 0.25f * sch), SPview, new Rect(0,
                0, sch * 0.36f, sch * 0.05f * (signGroups.Length + 1)));
            int i = 0;
            for (; i < signGroups.Length; i++)
            {
                if(GUI.Button(new Rect(0, sch * 0.05f * i, sch * 0.08f, sch * 0.05f), "SEL"))
                {
                    // SEL only works on groups that have props, while SET below changes the
                    // current index without selecting.
                    if(signGroups[i].PropsLength > 0)
                    {
                        EditorMode.SetSelectedSignGroup(signGroups[i]);
                        EditorMode.UpdateSelectionNodeTarget();
                        currentSGID = i;
                    }
                }
                if(GUI.Button(new Rect(sch * 0.08f, sch * 0.05f * i, sch * 0.08f, sch * 0.05f), "SET"))
                {
                    currentSGID = i;
                }

                signGroups[i].GroupName = GUI.TextField(new Rect(sch * 0.08f*2f, sch * 0.05f * i, sch * 0.15f, sch * 0.05f), 
                    signGroups[i].GroupName);
                if(GUI.Button(new Rect(sch * 0.08f*2f+sch*0.15f, sch * 0.05f * i, sch * 0.05f, sch * 0.05f), "RM"))
                {
                    int propCount = signGroups[i].Props.Length;
                    for (int j = 0; j < propCount; j++)
                    {
                        // The count is taken once before the loop, and index 0 is read on every
                        // pass.
                        Level.DeletePropCurrentLevel(signGroups[i].Props[0]);
                    }
                    // The later groups shift down one ID to match their new array positions;
                    // removing index 1 of 4 turns IDs 2 and 3 into 1 and 2.
                    for (int j = i + 1; j < signGroups.Length; j++)
                    {
                        signGroups[j].ChangeID(j - 1);
                    }
                    EditorMode.ClearSelected();
                    // UNLOAD SignGroup before Destroying GameObject!
                    EditorMode.RemoveLoadedSignGroup(signGroups[i]);

                    Level.levelList[Level.GetCurrentLevelName()].signGroups = Utilities.RemoveElement(Level.levelList[Level.GetCurrentLevelName()].signGroups, 
                        signGroups[i]);
                    Destroy(signGroups[i].gameObject);
                    currentSGID = 0;
                }
                
            }
            if (GUI.Button(new Rect(0, sch * 0.05f * i, 0.36f*sch, sch*0.05f), "New SignGroup"))
            {
                // The new group's ID is the old count, which becomes its index once appended; with
                // 3 groups it is named "Group3" with ID 3.
                SignGroup sgNew = SignGroup.CreateEmptySignGroup("Group" + signGroups.Length, signGroups.Length, EditorMode.GetEditorCenter());
                // Init must come before the bounds prop is created, because AddProp needs the
                // arrays that Init sets up.
                sgNew.Init();
                EditorMode.AddLoadedSignGroup(sgNew);

                Level.levelList[Level.GetCurrentLevelName()].signGroups = Utilities.AddElementToArray(Level.levelList[Level.GetCurrentLevelName()].signGroups, sgNew);
                // Each new group starts with a single bounds prop at the editor centre.
                Level.CreatePropCurrentLevel("SignGroupBounds", EditorMode.GetEditorCenter(), sgNew.ID);
                currentSGID = sgNew.ID;
            }
            GUI.EndScrollView();
        }

        if (displaySelectionMenu)
            SelectionMenu();
    }

    private void SelectionMenu()
    {
        GUI.Box(new Rect(0.5f * scw - 0.25f * sch, 0.25f * sch, 0.5f * sch, 0.5f * sch), "");
        GUI.Label(new Rect(0.5f * scw - 0.25f * sch, 0.25f * sch, 0.5f * sch, 0.1f * sch), "Change the SignGroup for the" +
            " selected Props");
        SPsel = GUI.BeginScrollView(new Rect(0.5f * scw - 0.25f * sch, 0.35f * sch, 0.5f * sch, 0.4f * sch), SPsel, new Rect(0,0, sch*0.4f, 
            sch * 0.05f * signGroups.Length));
        for (int i = 0; i < signGroups.Length; i++)
        {
            if(GUI.Button(new Rect(0, sch*0.05f*i, sch*0.2f, sch*0.05f), signGroups[i].GroupName))
            {
                Prop[] selP = EditorMode.GetSelectedProps();
                for (int j = 0; j < selP.Length; j++)
                {
                    Level curLevel = Level.CurrentLevel();
                    // Each prop is taken out of the group at its old ID, given the clicked index,
                    // added to that group and reparented under it.
                    curLevel.signGroups[selP[j].signGroupID].RemoveProp(selP[j]);
                    selP[j].SetSignGroupID(i);
                    curLevel.signGroups[selP[j].signGroupID].AddProp(selP[j], true);
                    selP[j].transform.parent = curLevel.signGroups[selP[j].signGroupID].transform;
                }
                displaySelectionMenu = false;
            }
        }
        GUI.EndScrollView();
    }

}
