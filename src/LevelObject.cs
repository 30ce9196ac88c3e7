using UnityEngine;

/// <summary>
/// A level as it is read from or written to its file: the props (prefab name, position in its
/// sign group, rotation, parameters) and the level data (sign colour, sign groups).
/// </summary>
public class LevelObject
{
    public class LevelData
    {
        public int signColor;
        public string[] signGroupNames;
        public Vector3[] signGroupOrigins;

        public LevelData(int signColor, string[] signGroupNames, Vector3[] signGroupOrigins)
        {
            this.signColor = signColor;
            this.signGroupNames = signGroupNames;
            this.signGroupOrigins = signGroupOrigins;
        }
    }

    public string levelName;
    public LevelData levelData;
    public string[] props = new string[0];
    public Vector3[] positions = new Vector3[0];
    public Vector3[] rotations = new Vector3[0];
    public string[][] parameters = new string[0][];

    public LevelObject(string levelName, LevelData levelData)
    {
        this.levelName = levelName;
        this.levelData = levelData;
    }

    public void AddProp(string prefabName, Vector3 position, Vector3 rotation, string[] propParameters)
    {
        props = Utilities.AddElementToArray(props, prefabName);
        positions = Utilities.AddElementToArray(positions, position);
        rotations = Utilities.AddElementToArray(rotations, rotation);
        parameters = Utilities.AddElementToArray(parameters, propParameters);
    }
}
