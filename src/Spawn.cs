using UnityEngine;


public class Spawn : Prop
{
    public int id;

    static int spawnCount = 0;

    static int[] unusedSpawnID = new int[0];

    /// <summary>
    /// Freed ids are handed out last-freed first, before the counter grows. For example, with ids
    /// 1, 2 and 3, destroying 2 means the next spawn gets 2.
    /// </summary>
    public override void Initialize()
    {
        // incase we have unused values return that.
        if (unusedSpawnID.Length != 0)
        {
            id = unusedSpawnID[unusedSpawnID.Length - 1];
            unusedSpawnID = Utilities.RemoveElement(unusedSpawnID, id);
        }
        // assign next more value
        else
        {
            id = (++spawnCount);
        }
        //init other params
        selectionCollider = GetComponent<BoxCollider2D>();
        canRotate = false;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0 * scw, 0.09f * sch, 0.2f * sch, 0.25f * sch), ("ID: " + id.ToString()));
    }

    public override void SetParameters(string[] data)
    {
        id = Utilities.IntParseFast(data[0]);
        // the loaded id is taken: keep the counter and the free ids from giving it again
        unusedSpawnID = Utilities.RemoveElement(unusedSpawnID, id);
        if (id > spawnCount)
        {
            spawnCount = id;
        }
    }

    public override string GetInfo()
    {
        char paramSep = LevelSave.paramSepChar;
        return base.GetInfo() + paramSep + id;
    }

    public override void Reset() { }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        //allow this id to be valid again
        if(spawnCount == id)
        {
            spawnCount--;
        }
        else
        {
            unusedSpawnID = Utilities.AddElementToArray(unusedSpawnID, id);
        }
    }
}
