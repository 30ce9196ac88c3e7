/*
 * Reads and writes level text files and a settings file under Application.dataPath. Loading a
 * level prefers the file in the data folder and falls back to the levels shipped in Resources; the
 * loaded name becomes workingLevelFileName, which SaveLevelFile writes back to. Settings are read
 * on first use into one static map, shipped defaults first and the user's file over them key by
 * key. QueueDictionary merges new values into that map and, when asked, rewrites the whole
 * settings file from it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Level files and settings under the data folder. A level file (Levels/&lt;name&gt;.txt) holds its level
/// data on the first line (LevelData, sign colour, sign group count, then each group's name and origin)
/// and one prop a line: prefab name, position in its sign group, rotation, then the prop's GetInfo()
/// parameters, all joined by paramSepChar. The settings (Settings.txt) hold named dictionaries, one
/// "[Name]" line then "key=value" lines; their defaults ship in Resources/DefaultSettings.
/// </summary>
public static class LevelSave
{
    /// <summary>
    /// Separates every field on both kinds of line, so names and parameters must not contain it or
    /// their fields shift when read.
    /// </summary>
    public static char paramSepChar = '|';
    public static char propIDIdentifier = '@';
    /// <summary>
    /// Holds the name with ".txt"; empty until a level is loaded as working or created.
    /// </summary>
    public static string workingLevelFileName = string.Empty;

    const string levelDataTag = "LevelData";
    const string levelExtension = ".txt";

    /// <summary>
    /// Stays null until the first settings call; LoadDictionaries fills it once.
    /// </summary>
    static Dictionary<string, Dictionary<string, string>> dictionaries;

    static string LevelFolder
    {
        get { return Path.Combine(Application.dataPath, "Levels"); }
    }

    static string SettingsFile
    {
        get { return Path.Combine(Application.dataPath, "Settings.txt"); }
    }

    static string ToText(float value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    static float ToFloat(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Strips one trailing ".txt": "Meadow.txt" gives "Meadow" and "Meadow" stays as it is.
    /// </summary>
    static string LevelName(string levelFileName)
    {
        return levelFileName.EndsWith(levelExtension) ? levelFileName.Substring(0, levelFileName.Length - levelExtension.Length) : levelFileName;
    }

    #region Levels

    /// <summary>The names of the levels saved in the data folder.</summary>
    public static string[] GetCreatedLevels()
    {
        if (!Directory.Exists(LevelFolder))
        {
            return new string[0];
        }
        // Only files directly in Levels match; the ordinal sort puts upper case first, so "Ridge"
        // comes before "meadow".
        string[] files = Directory.GetFiles(LevelFolder, "*" + levelExtension);
        string[] names = new string[files.Length];
        for (int i = 0; i < files.Length; i++)
        {
            names[i] = Path.GetFileNameWithoutExtension(files[i]);
        }
        System.Array.Sort(names, System.StringComparer.Ordinal);
        return names;
    }

    public static LevelObject LoadFile()
    {
        return LoadFile(workingLevelFileName, true);
    }

    /// <summary>Reads a level from the data folder, else from the levels that ship in Resources/Levels; null when there is none.</summary>
    public static LevelObject LoadFile(string levelFileName, bool setAsWorkingFile)
    {
        string levelName = LevelName(levelFileName);
        // A level in the data folder wins over a shipped level of the same name.
        string path = Path.Combine(LevelFolder, levelName + levelExtension);
        string text = null;
        if (File.Exists(path))
        {
            text = File.ReadAllText(path);
        }
        else
        {
            TextAsset shipped = Resources.Load<TextAsset>("Levels/" + levelName);
            if (shipped != null)
            {
                text = shipped.text;
            }
        }
        if (text == null)
        {
            Debug.LogError("No level file \"" + levelName + levelExtension + "\"");
            return null;
        }
        // The working file is set only after parsing succeeds; a parse exception propagates and
        // leaves it unchanged.
        LevelObject level = ParseLevel(levelName, text);
        if (setAsWorkingFile)
        {
            workingLevelFileName = levelName + levelExtension;
        }
        return level;
    }

    static LevelObject ParseLevel(string levelName, string text)
    {
        // Carriage returns are dropped so CRLF files split into the same lines as LF files.
        string[] lines = text.Replace("\r", string.Empty).Split('\n');
        LevelObject level = new LevelObject(levelName, ParseLevelData(lines[0]));
        for (int i = 1; i < lines.Length; i++)
        {
            if (lines[i].Trim().Length == 0)
            {
                continue;
            }
            // Fields are: 0 prefab, 1-3 position, 4-6 rotation, and the rest parameters;
            // "Tree|1|2|0|0|0|90|a|b" gives parameters {"a", "b"}, and a line with fewer than
            // seven fields throws.
            string[] data = lines[i].Split(paramSepChar);
            Vector3 position = new Vector3(ToFloat(data[1]), ToFloat(data[2]), ToFloat(data[3]));
            Vector3 rotation = new Vector3(ToFloat(data[4]), ToFloat(data[5]), ToFloat(data[6]));
            string[] parameters = new string[data.Length - 7];
            System.Array.Copy(data, 7, parameters, 0, parameters.Length);
            level.AddProp(data[0], position, rotation, parameters);
        }
        return level;
    }

    static LevelObject.LevelData ParseLevelData(string line)
    {
        string[] data = line.Split(paramSepChar);
        // Field 0 is the tag and is not checked, field 1 is the colour, field 2 the group count,
        // and four fields per group follow: "LevelData|2|1|Meadow_Group|0|5|0" gives one group at
        // (0, 5, 0).
        int count = int.Parse(data[2], CultureInfo.InvariantCulture);
        string[] names = new string[count];
        Vector3[] origins = new Vector3[count];
        for (int i = 0; i < count; i++)
        {
            names[i] = data[3 + i * 4];
            origins[i] = new Vector3(ToFloat(data[4 + i * 4]), ToFloat(data[5 + i * 4]), ToFloat(data[6 + i * 4]));
        }
        return new LevelObject.LevelData(int.Parse(data[1], CultureInfo.InvariantCulture), names, origins);
    }

    /// <summary>Writes the props to the working level file.</summary>
    public static void SaveLevelFile(Prop[] props, LevelObject.LevelData levelData)
    {
        WriteLevel(LevelName(workingLevelFileName), props, levelData);
    }

    /// <summary>Writes a new level file, which becomes the working level.</summary>
    public static void CreateNewLevelFile(Prop[] props, LevelObject.LevelData levelData, string levelName)
    {
        WriteLevel(levelName, props, levelData);
        workingLevelFileName = levelName + levelExtension;
    }

    static void WriteLevel(string levelName, Prop[] props, LevelObject.LevelData levelData)
    {
        StringBuilder text = new StringBuilder();
        text.Append(levelDataTag).Append(paramSepChar).Append(levelData.signColor).Append(paramSepChar).Append(levelData.signGroupNames.Length);
        for (int i = 0; i < levelData.signGroupNames.Length; i++)
        {
            Vector3 origin = levelData.signGroupOrigins[i];
            text.Append(paramSepChar).Append(levelData.signGroupNames[i]);
            text.Append(paramSepChar).Append(ToText(origin.x)).Append(paramSepChar).Append(ToText(origin.y)).Append(paramSepChar).Append(ToText(origin.z));
        }
        text.Append('\n');
        for (int i = 0; i < props.Length; i++)
        {
            // Positions are kept relative to the origin of the prop's sign group, where the group is placed when loaded.
            Vector3 origin = levelData.signGroupOrigins[props[i].signGroupID];
            // Only x and y of the origin are subtracted: a prop at (12, 3, 1) in a group at (10,
            // 0, 4) is written as (2, 3, 1).
            Vector3 position = props[i].transform.position - new Vector3(origin.x, origin.y, 0f);
            Vector3 rotation = props[i].transform.eulerAngles;
            // The prefab name is the object name before its last '_': "Tree_5" gives "Tree"; a
            // name with no '_' makes Substring throw.
            string prefabName = props[i].name.Substring(0, props[i].name.LastIndexOf('_'));
            text.Append(prefabName);
            foreach (float value in new[] { position.x, position.y, position.z, rotation.x, rotation.y, rotation.z })
            {
                text.Append(paramSepChar).Append(ToText(value));
            }
            // GetInfo's text follows one separator and is split back into parameters on load; an
            // empty GetInfo leaves a trailing separator, which reads back as one empty parameter.
            text.Append(paramSepChar).Append(props[i].GetInfo()).Append('\n');
        }
        Directory.CreateDirectory(LevelFolder);
        // Overwrites any file of the same name.
        File.WriteAllText(Path.Combine(LevelFolder, levelName + levelExtension), text.ToString());
    }

    #endregion

    #region Settings

    static void LoadDictionaries()
    {
        // The files are read only once; later changes to Settings.txt on disk are not seen in this
        // run.
        if (dictionaries != null)
        {
            return;
        }
        dictionaries = new Dictionary<string, Dictionary<string, string>>();
        TextAsset defaults = Resources.Load<TextAsset>("DefaultSettings");
        if (defaults != null)
        {
            // Defaults are read before the user's file, so its values replace defaults key by key
            // and keys it lacks keep their default values.
            ReadDictionaries(defaults.text);
        }
        if (File.Exists(SettingsFile))
        {
            ReadDictionaries(File.ReadAllText(SettingsFile));
        }
    }

    static void ReadDictionaries(string text)
    {
        Dictionary<string, string> current = null;
        foreach (string rawLine in text.Split('\n'))
        {
            string line = rawLine.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                string name = line.Substring(1, line.Length - 2);
                // A repeated "[Name]" header continues the same dictionary instead of replacing
                // it.
                if (!dictionaries.TryGetValue(name, out current))
                {
                    current = new Dictionary<string, string>();
                    dictionaries.Add(name, current);
                }
            }
            else if (current != null && line.Contains("="))
            {
                // The split is at the first '=', so a value may itself contain '='; lines before
                // any header are ignored.
                int separator = line.IndexOf('=');
                current[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
        }
    }

    public static bool DictionaryAvailable(string name)
    {
        LoadDictionaries();
        return dictionaries.ContainsKey(name);
    }

    public static Dictionary<string, string> GetLoadedDictionaryString(string name)
    {
        LoadDictionaries();
        // A copy is returned, so the caller's edits change nothing until QueueDictionary; an
        // unknown name throws, which is why callers check DictionaryAvailable first.
        return new Dictionary<string, string>(dictionaries[name]);
    }

    /// <summary>Sets the values of a dictionary; they are written to the settings file now when saveNow is set, else with the next save.</summary>
    public static void QueueDictionary(string name, Dictionary<string, string> values, bool saveNow)
    {
        LoadDictionaries();
        Dictionary<string, string> dictionary;
        if (!dictionaries.TryGetValue(name, out dictionary))
        {
            dictionary = new Dictionary<string, string>();
            dictionaries.Add(name, dictionary);
        }
        // Values are merged: keys not in values keep what they held.
        foreach (KeyValuePair<string, string> value in values)
        {
            dictionary[value.Key] = value.Value;
        }
        if (saveNow)
        {
            StringBuilder text = new StringBuilder();
            // The whole map is written, defaults included, so after one save the settings file
            // holds every section and key.
            foreach (KeyValuePair<string, Dictionary<string, string>> entry in dictionaries)
            {
                text.Append('[').Append(entry.Key).Append("]\n");
                foreach (KeyValuePair<string, string> value in entry.Value)
                {
                    text.Append(value.Key).Append('=').Append(value.Value).Append('\n');
                }
            }
            Directory.CreateDirectory(Application.dataPath);
            File.WriteAllText(SettingsFile, text.ToString());
        }
    }

    #endregion
}
