/*
 * Caches the prop prefabs from every subGroupID folder by name and recycles their instances.
 * TakeProp pops a freed instance of that name or instantiates the prefab. FreeProp deactivates an
 * instance and parks it under a PropPool object that survives scene loads. prefabNames maps each
 * object TakeProp instantiated back to its prefab name, which tells FreeProp which stack to push
 * it onto.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The prop prefabs (Resources/Props/&lt;group&gt;/&lt;name&gt;) and a pool of their instances:
/// a freed prop waits, inactive, to be taken again.
/// </summary>
public static class Resource
{
    const string propsFolder = "Props/";

    static Dictionary<string, GameObject> prefabs;
    static readonly Dictionary<string, Stack<GameObject>> freeProps = new Dictionary<string, Stack<GameObject>>();
    static readonly Dictionary<GameObject, string> prefabNames = new Dictionary<GameObject, string>();
    static Transform pool;

    static void LoadPrefabs()
    {
        // Prefabs load once, on the first TakeProp; a name found in two group folders keeps the
        // prefab loaded last.
        if (prefabs != null)
        {
            return;
        }
        prefabs = new Dictionary<string, GameObject>();
        foreach (subGroupID group in System.Enum.GetValues(typeof(subGroupID)))
        {
            foreach (GameObject prefab in Resources.LoadAll<GameObject>(propsFolder + group))
            {
                prefabs[prefab.name] = prefab;
            }
        }
    }

    public static string[] GetPrefabList(subGroupID group)
    {
        // Loads the folder directly instead of reading the cache, so it works before any TakeProp.
        GameObject[] groupPrefabs = Resources.LoadAll<GameObject>(propsFolder + group);
        string[] names = new string[groupPrefabs.Length];
        for (int i = 0; i < groupPrefabs.Length; i++)
        {
            names[i] = groupPrefabs[i].name;
        }
        return names;
    }

    /// <summary>Returns an active instance of the prop, from the pool or new.</summary>
    public static GameObject TakeProp(string prefabName)
    {
        LoadPrefabs();
        Stack<GameObject> free;
        GameObject prop;
        if (freeProps.TryGetValue(prefabName, out free) && free.Count > 0)
        {
            // Stacks return the instance freed most recently first.
            prop = free.Pop();
            GameObject prefab = prefabs[prefabName];
            // A reused prop is unparented and gets the prefab's rotation and scale back; its
            // position is left for the caller to set.
            prop.transform.SetParent(null);
            prop.transform.localRotation = prefab.transform.localRotation;
            prop.transform.localScale = prefab.transform.localScale;
            prop.SetActive(true);
        }
        else
        {
            GameObject prefab;
            if (!prefabs.TryGetValue(prefabName, out prefab))
            {
                Debug.LogError("No prop prefab named \"" + prefabName + "\"");
                return null;
            }
            prop = Object.Instantiate(prefab);
            prefabNames[prop] = prefabName;
        }
        return prop;
    }

    /// <summary>Puts the prop back in the pool, inactive.</summary>
    public static void FreeProp(GameObject prop)
    {
        if (pool == null)
        {
            pool = new GameObject("PropPool").transform;
            Object.DontDestroyOnLoad(pool.gameObject);
        }
        prop.SetActive(false);
        prop.transform.SetParent(pool);
        // Only objects made by TakeProp's Instantiate branch have an entry here; for any other
        // object this lookup throws.
        string prefabName = prefabNames[prop];
        if (!freeProps.ContainsKey(prefabName))
        {
            freeProps.Add(prefabName, new Stack<GameObject>());
        }
        freeProps[prefabName].Push(prop);
    }
}
