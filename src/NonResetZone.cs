/*
 * Editor bounds zone that records which sign groups currently lie inside it. Callers test each
 * group with IsEnteringZone and IsExitingZone; each returns true only on the frame the group's
 * state changes, and updates the SGsInZone list. A z depth can be typed into the properties panel.
 * Width and height are saved as integers.
 */
using UnityEngine;

public class NonResetZone : BoundsBase {

    /// <summary>
    /// Passed to every containment test, for both entering and exiting.
    /// </summary>
    static float deadzone = 0.5f;

    SignGroup[] SGsInZone = new SignGroup[0];
    string zDepth = string.Empty;

    public bool NotEmpty()
    {
        if(SGsInZone.Length > 0)
        {
            return true;
        }
        return false;
    }

    public void BreakPoint()
    {
        Debug.Log("Break Point");
    }

    /// <summary>
    /// Matches by ID, whereas entering and exiting match by object reference.
    /// </summary>
    public bool ContainsSG(int SGID )
    {
        for (int i = 0; i < SGsInZone.Length; i++)
        {
            if (SGsInZone[i].ID == SGID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a new array of IDs in the order the groups entered.
    /// </summary>
    public int[] GetSGsInZone()
    {
        int[] ids = new int[SGsInZone.Length];
        for(int i = 0; i < SGsInZone.Length; i++)
        {
            ids[i] = SGsInZone[i].ID;
        }
        return ids;
    }

	public bool IsEnteringZone(SignGroup signGroup)
	{
        // The ArrayContains check keeps a group from being added twice while it stays inside.
        if (Utilities.BoxBWithinBoxA(GetBound(), signGroup.GetBoundingBox, deadzone) && !Utilities.ArrayContains(SGsInZone, signGroup))
		{
            SGsInZone = Utilities.AddElementToArray(SGsInZone, signGroup);
			return true;
		}

		return false;
	}

	public bool IsExitingZone(SignGroup signGroup)
	{
        if (!Utilities.BoxBWithinBoxA(GetBound(), signGroup.GetBoundingBox, deadzone) && Utilities.ArrayContains(SGsInZone, signGroup))
		{
            SGsInZone = Utilities.RemoveElement(SGsInZone, signGroup);
			return true;
		}
		return false;
	}

    public override void PropertiesGUI(float scw, float sch)
    {
        base.PropertiesGUI(scw, sch);
        GUI.Label(new Rect(0, sch * 0.3f, sch * 0.2f, sch * 0.05f), "ZDepth");
        zDepth = GUI.TextField(new Rect(sch * 0.2f, sch * 0.3f, sch * 0.2f, sch * 0.05f), zDepth);

        // Applies the typed depth only when Return is pressed and the text parses as an integer.
        // Other text leaves the position unchanged.
        if(Event.current.keyCode == KeyCode.Return)
        {
            int depth;
            if (int.TryParse(zDepth, out depth) && depth != transform.position.z)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, depth);
            }
        }
    }

    public override string GetInfo()
    {
        char sep = LevelSave.paramSepChar;
        // Width and height are cast to int, matching the integer parsing in SetParameters.
        return base.GetInfo() + sep + (int)bounds.width + sep + (int)bounds.height;
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        SGsInZone = new SignGroup[0];
    }
}
