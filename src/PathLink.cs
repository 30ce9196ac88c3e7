/*
 * Draws a line between two props and saves them as prop IDs. Links loaded through SetParameters
 * register with PathNodeLineManager, and UpdateLink deletes the link once either endpoint is gone.
 */
using UnityEngine;

public class PathLink : Prop
{
    public Prop start;
    public Prop end;

    public LineRenderer line;

    public void Initialize(Prop start, Prop end)
    {
        this.start = start;
        this.end = end;
    }

    public void UpdateLink()
    {
        // Destroyed Unity objects compare equal to null, so deleting a linked node removes this
        // link from the manager and from the level.
        if (start == null || end == null)
        {
            PathNodeLineManager.RemovePathLink(this);
            Level.DeletePropCurrentLevel(this);
            return;
        }

        line.SetPosition(0,start.transform.position);
        line.SetPosition(1,end.transform.position);
    }

    public override void SetParameters(string[] data)
    {
        char ch = LevelSave.propIDIdentifier;
        start = Level.GetPropByPropIDCurrentLevel(int.Parse(data[0].TrimStart(ch)));
        end = Level.GetPropByPropIDCurrentLevel(int.Parse(data[1].TrimStart(ch)));

        PathNodeLineManager.AddPathLink(this);
    }

    public override void Reset () {
		//nothing
    }

    public override string GetInfo()
    {
        char ch = LevelSave.paramSepChar;
        // Missing endpoints are saved as ID -1.
        return base.GetInfo() + ch + LevelSave.propIDIdentifier + (start ? start.propID : -1) + ch + LevelSave.propIDIdentifier + (end ? end.propID : -1);
    }
}
