/*
 * Keeps a static registry of loaded levels keyed by name, with one name marked as current, and
 * most static methods read or change that current level's props, sign groups and dynamic-object
 * lists. Loading builds a Level from saved data in three passes: it creates and places each prop,
 * then shifts prop-ID parameters by the level's ID offset and applies them, then calls
 * OnAfterLoad. LoadLevelOvertime does the same across frames through LoadProp and
 * LoadPropParameters. AddToGroups files each prop into the typed lists and attaches portals to
 * world links. Deleting or unloading hands props back to Resource and frees their IDs through
 * PropID.
 */
using System.Collections.Generic;
using UnityEngine;

public class Level
{

	public string name;
	public int ID;

	/// <summary>
	/// Set by AddToGroups when a prop's exact type is Spawn; a later Spawn in the same level
	/// replaces an earlier one.
	/// </summary>
	public Spawn spawn;
	public Prop[] props;
	/// <summary>
	/// Holds props whose direct base class is Sign or Portal; SetSignColor recolours exactly these.
	/// </summary>
	public Sign[] signProps;
	public NonResetZone[] nonResetZones;
	/// <summary>
	/// Maps the instance ID of each collider GameObject on an Actionable's DynamicObject to that
	/// object. Dictionary.Add throws if two colliders share an instance ID.
	/// </summary>
	public Dictionary<int, DynamicObject> DOCollisionLookup;
	/// <summary>
	/// DOCollisionList holds only updateAndMove objects, while DOUpdateList holds both
	/// updateAndMove and updateOnly objects.
	/// </summary>
	public DynamicObject[] DOCollisionList;
	public DynamicObject[] DOUpdateList;
	public Sign.SignColor signColor;

	public SignGroup[] signGroups;
	private static string defaultSignGroupName = "Group";

	/// <summary>
	/// Prop IDs of link portals, already shifted by propIDOffset, parallel by index to
	/// linkUniqueIDs; AddToGroups finds a portal's index here and uses that index to pick its link
	/// ID.
	/// </summary>
	public int[] levelLinkPropIDs = new int[0];
	public string[] linkUniqueIDs;

	public PuzzleCamAnchor puzzleCamAnchor;

	/// <summary>
	/// Highest prop ID in use when this level started loading, added to every saved ID so the new
	/// level's IDs sit above those of levels already loaded. Example: highest ID 40 and saved ID 3
	/// gives 43.
	/// </summary>
	private int propIDOffset = 0;
	/// <summary>
	/// Saved data kept for LoadProp and LoadPropParameters between coroutine frames; only
	/// LoadLevelOvertime sets it.
	/// </summary>
	private LevelObject levelObjectData;
	/// <summary>
	/// An empty string means no level is current; methods that index levelList with it throw
	/// KeyNotFoundException in that state.
	/// </summary>
	private static string currentLevel = string.Empty;
	/// <summary>
	/// Index into the current level's signGroups array, set back to 0 whenever the current level is
	/// exited through a delete or unload.
	/// </summary>
	private static int currentSignGroup;
	public static Dictionary<string, Level> levelList = new Dictionary<string, Level>(0);

	/// <summary>
	/// These shortcuts index levelList directly, so they throw when no current level is set.
	/// </summary>
	public static Dictionary<int, DynamicObject> DOCollisionLookupCL { get { return levelList[currentLevel].DOCollisionLookup; } }
	public static DynamicObject[] DOCollisionListCL { get { return levelList[currentLevel].DOCollisionList; } }
	public static DynamicObject[] DOUpdateListCL { get { return levelList[currentLevel].DOUpdateList; } }

	#region Level generic methods

	/// <summary>
	/// Registers the new level under its name; Dictionary.Add throws if that name is already
	/// loaded, so the old level must be deleted or unloaded first.
	/// </summary>
	public Level(string name)
	{
		this.name = name;
		props = new Prop[0];
		signProps = new Sign[0];
		nonResetZones = new NonResetZone[0];
		DOCollisionLookup = new Dictionary<int, DynamicObject>();
		DOUpdateList = new DynamicObject[0];
		DOCollisionList = new DynamicObject[0];
		signGroups = new SignGroup[0];
		levelList.Add(name, this);
	}

	public static Level CurrentLevel()
	{
		if (levelList.ContainsKey(currentLevel))
		{
			return levelList[currentLevel];
		}
		return null;
	}

	public static int GetLevelCount()
	{
		return levelList.Count;
	}

	public static Vector3 GetPuzzleCamAnchorPosCurrentLevel()
	{
		return levelList[currentLevel].puzzleCamAnchor.GetPosition();
	}

	public static Transform GetPuzzleCamAnchorTransCurrentLevel()
	{
		return levelList[currentLevel].puzzleCamAnchor.transform;
	}

	public static void SetPuzzleCamAchorPosCurrentLevel(Vector3 pos)
	{
		levelList[currentLevel].puzzleCamAnchor.SetPosition(pos);
	}

	public static Vector3 GetCurrentLevelSpawn()
	{
		// Falls back to the origin when no levels exist or the spawn is missing; Unity's object
		// truth test also fails for a destroyed spawn.
		if (levelList.Count > 0 && levelList[currentLevel].spawn)
		{
			return levelList[currentLevel].spawn.transform.position;
		}
		return Vector3.zero;
	}

	public static Prop GetSpawnCurrentLevel()
	{
		return levelList[currentLevel].spawn;
	}

	public static int GetCurrentSignGroupID()
	{
		return currentSignGroup;
	}

	public static string GetCurrentSignGroupName()
	{
		return levelList[currentLevel].signGroups[currentSignGroup].GroupName;
	}

	public static float GetLevelDepthCurrentLevel()
	{
		// Returns 0 when no current level exists rather than throwing.
		if (levelList.ContainsKey(currentLevel))
		{
			return levelList[currentLevel].signGroups[currentSignGroup].GetDepth();
		}
		return 0;
	}

	public static string GetCurrentLevelName()
	{
		if (levelList.ContainsKey(currentLevel))
		{
			return levelList[currentLevel].name;
		}
		Debug.LogError("No such level loaded! \"" + currentLevel + "\"");
		return null;
	}

	/// <summary>
	/// Builds the result by appending one match at a time; returns an empty array when nothing
	/// matches.
	/// </summary>
	public static Prop[] GetPropsByPrefabID(int prefabID)
	{
		Prop[] matchingProps = new Prop[0];
		foreach (Prop prop in levelList[currentLevel].props)
		{
			if (prop.prefabID == prefabID)
			{
				matchingProps = Utilities.AddElementToArray(matchingProps, prop);
			}
		}
		return matchingProps;
	}

	public static Prop GetPropByPropIDCurrentLevel(int propID)
	{
		return GetPropByPropID(currentLevel, propID);
	}

	public static Prop GetPropByPropID(string levelName, int propID)
	{
		// Linear search that returns the first prop with the ID, or null if none has it.
		for (int i = 0; i < levelList[levelName].props.Length; i++)
		{
			if (levelList[levelName].props[i].propID == propID)
			{
				return levelList[levelName].props[i];
			}
		}
		return null;
	}

	public static Prop GetPropByInstanceIDCurrentLevel(int instanceID)
	{
		for (int i = 0; i < levelList[currentLevel].props.Length; i++)
		{
			// Compares against the root GameObject of each prop's hierarchy, so callers must pass
			// the root's instance ID, not a child's.
			if (levelList[currentLevel].props[i].transform.root.gameObject.GetInstanceID() == instanceID)
			{
				return levelList[currentLevel].props[i];
			}
		}
		return null;
	}

	public static int GetPropCountCurrentLevel()
	{
		return levelList[currentLevel].props.Length;
	}

	public static Prop[] GetCreatedPropsCurrentLevel()
	{
		if (levelList.Count > 0)
		{
			return levelList[currentLevel].props;
		}
		return new Prop[0];
	}

	public static Prop[] GetPropsToSaveCurrentLevel()
	{
		// Starts from the camera anchor and non-reset zones, then adds only sign-group props whose
		// saveProp flag is set. Example: an anchor, one zone and a group of three props with two
		// flagged gives four props.
		Prop[] propsToSave = levelList[currentLevel].GetNonSGProps();
		for (int i = 0; i < levelList[currentLevel].signGroups.Length; i++)
		{
			Debug.Log("SG Origin: " + levelList[currentLevel].signGroups[i].GroupName + "  " + levelList[currentLevel].signGroups[i].Origin);
			for (int j = 0; j < levelList[currentLevel].signGroups[i].Props.Length; j++)
			{
				if (levelList[currentLevel].signGroups[i].Props[j].saveProp) propsToSave = Utilities.AddElementToArray(propsToSave, levelList[currentLevel].signGroups[i].Props[j]);
			}
		}
		return propsToSave;
	}

	public static LevelObject.LevelData GetLevelDataCurrentLevel()
	{
		// Names and origins are written in group index order; SetLevelData reads the names back by
		// the same index.
		string[] groupNames = new string[levelList[currentLevel].signGroups.Length];
		Vector3[] groupOrigins = new Vector3[levelList[currentLevel].signGroups.Length];
		for (int i = 0; i < groupOrigins.Length; i++)
		{
			groupNames[i] = levelList[currentLevel].signGroups[i].GroupName;
			groupOrigins[i] = levelList[currentLevel].signGroups[i].Origin;
		}
		return new LevelObject.LevelData((int)levelList[currentLevel].signColor, groupNames, groupOrigins);
	}

	public static SignGroup[] GetSignGroupsCurrentLevel()
	{
		if (levelList.Count > 0)
		{
			return levelList[currentLevel].signGroups;
		}
		return new SignGroup[0];
	}

	public static NonResetZone[] GetNonResetZonesCurrentLevel()
	{
		// Returns a fresh empty array rather than the level's own array when there are no zones.
		if (levelList.Count > 0 && levelList[currentLevel].nonResetZones.Length > 0)
		{
			return levelList[currentLevel].nonResetZones;
		}
		return new NonResetZone[0];
	}

	public static SignGroup GetCurrentSignGroup()
	{
		return levelList[currentLevel].signGroups[currentSignGroup];
	}

	public static SignGroup GetSignGroupCurrentLevel(int signGroupID)
	{
		return levelList[currentLevel].signGroups[signGroupID];
	}

	public static Prop[] GetPropsFromSGNamesCurrentLevel(string[] names)
	{
		return levelList[currentLevel].GetPropsFromSGNames(names);
	}

	public static string[] GetSignGroupNamesCurrentLevel()
	{
		return levelList[currentLevel].GetSignGroupNames();
	}

	public static void SetLevelData(string levelName, LevelObject.LevelData levelData)
	{
		// Applies the colour to every sign already registered, then renames groups by index;
		// levelData.signGroupNames needs at least as many entries as the level has groups, and
		// origins are not applied here.
		levelList[levelName].SetSignColor((Sign.SignColor)levelData.signColor);
		for (int i = 0; i < levelList[levelName].signGroups.Length; i++)
		{
			levelList[levelName].signGroups[i].GroupName = levelData.signGroupNames[i];
		}
	}

	public static void SetSignsColorCurrentLevel(Sign.SignColor color)
	{
		if (levelList.Count > 0)
		{
			levelList[currentLevel].SetSignColor(color);
		}
	}

	/// <summary>
	/// Updates the simulation of all Actionable props in the current level
	/// </summary>
	public static void UpdateActionablePropsSimCurrentLevel()
	{
		Level level;
		// Does nothing when no current level is registered.
		if (levelList.TryGetValue(currentLevel, out level))
		{
			for (int i = 0; i < level.signGroups.Length; i++)
			{
				level.signGroups[i].UpdateSimulation();
			}
		}
	}

	public static void HideCreatedPropsGraphic(string levelName, bool hide)
	{
		if (levelList.Count > 0)
		{
			// The Count check only ensures some level is loaded; levelName itself must still be a
			// key.
			for (int i = 0; i < levelList[levelName].props.Length; i++)
			{
				levelList[levelName].props[i].HideGraphic(hide);
			}
		}
	}

	public static void HideCreatedPropsGraphicCurrentLevel(bool hide)
	{
		HideCreatedPropsGraphic(currentLevel, hide);
	}

	public static void HideCreatedPropsPuzzleGraphicsCurrentLevel(bool hide)
	{
		if (levelList.Count > 0)
		{
			for (int i = 0; i < levelList[currentLevel].props.Length; i++)
			{
				levelList[currentLevel].props[i].HidePuzzleGraphics(hide);
			}
		}
	}

	public static void ActivateCreatedPropsCurrentLevel()
	{
		for (int i = 0; i < levelList[currentLevel].props.Length; i++)
		{
			levelList[currentLevel].props[i].Activate(true);
		}
	}

	public static void DeactivateCreatedPropsCurrentLevel()
	{
		// Skips the loop when no level is current, so ChangeLevel can call it before the first
		// level is set.
		if (currentLevel != string.Empty)
		{
			for (int i = 0; i < levelList[currentLevel].props.Length; i++)
			{
				levelList[currentLevel].props[i].Activate(false);
			}
		}
	}

	public static void DeletePropCurrentLevel(Prop prop)
	{
		// Order matters: the prop is deactivated first, removed from the typed lists, then from
		// its sign group while signGroupID still holds the group index, and only then are IDs
		// zeroed and the object returned to Resource.
		prop.Activate(false);
		levelList[currentLevel].props = Utilities.RemoveElement(levelList[currentLevel].props, prop);
		// BaseType matches only direct subclasses of Sign or Portal, while IsSubclassOf matches
		// Actionable subclasses at any depth.
		if (prop.GetType().BaseType == typeof(Sign) || prop.GetType().BaseType == typeof(Portal))
		{
			levelList[currentLevel].signProps = Utilities.RemoveElement(levelList[currentLevel].signProps, (Sign)prop);
		}
		else if (prop.GetType() == typeof(NonResetZone))
		{
			levelList[currentLevel].nonResetZones = Utilities.RemoveElement(levelList[currentLevel].nonResetZones, (NonResetZone)prop);
		}
		else if (prop.GetType().IsSubclassOf(typeof(Actionable)))
		{
			levelList[currentLevel].DOCollisionList = Utilities.RemoveElement(levelList[currentLevel].DOCollisionList, ((Actionable)prop).myDynamicObject);
			levelList[currentLevel].DOUpdateList = Utilities.RemoveElement(levelList[currentLevel].DOUpdateList, ((Actionable)prop).myDynamicObject);
		}
		PropID.FreePropID(prop.propID);
		// Must run before signGroupID is set to 0 below, otherwise the prop would be removed from
		// group 0.
		levelList[currentLevel].signGroups[prop.signGroupID].RemoveProp(prop);
		prop.OnDestroyProp();
		prop.propID = 0;
		prop.signGroupID = 0;
		Resource.FreeProp(prop.gameObject);
	}

	public static void DeleteCreatedProps(string levelName)
	{
		// Each prop is deactivated, told it is destroyed, stripped of its IDs and returned to
		// Resource, but stays in the arrays until ClearLevel empties them.
		for (int i = 0; i < levelList[levelName].props.Length; i++)
		{
			levelList[levelName].props[i].Activate(false);
			levelList[levelName].props[i].OnDestroyProp();
			levelList[levelName].props[i].propID = 0;
			levelList[levelName].props[i].signGroupID = 0;
			Resource.FreeProp(levelList[levelName].props[i].gameObject);
		}
		// Frees every prop ID in PropID, not only those of this level.
		PropID.FreeAllPropIDs();
		if (currentLevel == levelName)
		{
			EventManager.TriggerEvent(Events.LevelExited);
			currentLevel = string.Empty;
			currentSignGroup = 0;
		}
		// ClearLevel also removes the level from levelList, so the same name can be loaded again.
		levelList[levelName].ClearLevel();
	}

	public static void DeleteCreatedLevels()
	{
		if (levelList.Count > 0)
		{
			// Keys are copied first because DeleteCreatedProps removes entries from levelList, and
			// changing a dictionary while enumerating its keys throws.
			string[] levelsToDelete = new string[levelList.Count];
			levelList.Keys.CopyTo(levelsToDelete, 0);
			for (int i = 0; i < levelsToDelete.Length; i++)
			{
				DeleteCreatedProps(levelsToDelete[i]);
			}
		}
	}

	public static void ResetAllPropsCurrentLevel()
	{
		for (int i = 0; i < levelList[currentLevel].props.Length; i++)
		{
			levelList[currentLevel].props[i].Reset();
		}
	}

	public static void SoftResetActionPropsCurrentLevel(int[] excludedSGs)
	{
		// First pass soft-resets only groups whose ID is not excluded; the second pass runs
		// OnAfterReset on every group, excluded ones included, after all resets have finished.
		for (int i = 0; i < levelList[currentLevel].signGroups.Length; i++)
		{
			if (!Utilities.ArrayContains(excludedSGs, levelList[currentLevel].signGroups[i].ID))
			{
				Debug.Log("reset SG: " + levelList[currentLevel].signGroups[i].groupName);
				levelList[currentLevel].signGroups[i].SoftResetActionProps();
			}
		}
		for (int i = 0; i < levelList[currentLevel].signGroups.Length; i++)
		{
			levelList[currentLevel].signGroups[i].OnAfterReset();
		}
	}

	public static void ChangeLevel(string levelName)
	{
		// Does nothing when no levels exist or the name is already current. The exit event fires
		// while the old level is still current, then its props are deactivated before the new
		// level's props are activated and the entered event fires.
		if (levelList.Count > 0 && levelName != currentLevel)
		{
			EventManager.TriggerEvent(Events.LevelExited);
			DeactivateCreatedPropsCurrentLevel();
			currentLevel = levelName;
			ActivateCreatedPropsCurrentLevel();
			EventManager.TriggerEvent(Events.LevelEntered);
		}
	}

	/// <summary>
	/// Skips the exit event when nothing was current; unlike ChangeLevel it neither deactivates nor
	/// activates any props.
	/// </summary>
	private static void SetCurrentLevelID(string levelName)
	{
		if (currentLevel != string.Empty)
		{
			EventManager.TriggerEvent(Events.LevelExited);
		}
		currentLevel = levelName;
		EventManager.TriggerEvent(Events.LevelEntered);
	}

	public static void ChangeSignGroup(int signGroupID)
	{
		ChangeSignGroup(signGroupID, currentLevel);
	}

	public static void ChangeSignGroup(int signGroupID, string level)
	{
		// OnEntered runs before currentSignGroup changes, so during it GetCurrentSignGroup still
		// returns the previous group.
		levelList[level].signGroups[signGroupID].OnEntered();
		currentSignGroup = signGroupID;
	}

	public static Prop CreatePropCurrentLevel(string prefabName, Vector3 pos, int signGroupID)
	{
		return CreateProp(currentLevel, prefabName, pos, signGroupID);
	}

	public static Prop CreateProp(string levelName, string prefabName, Vector3 pos, int signGroupID)
	{
		// Camera anchors, level limits and non-reset zones go under GameManager.SpawnParent; all
		// other props go under their sign group. Both branches set a world position.
		GameObject prop = Resource.TakeProp(prefabName);
		Prop propScript = prop.GetComponent<Prop>();
		if (propScript.GetType() != typeof(PuzzleCamAnchor) && propScript.GetType() != typeof(LevelLimit) && propScript.GetType() != typeof(NonResetZone))
		{
			prop.transform.parent = levelList[levelName].signGroups[signGroupID].transform;
			prop.transform.position = pos;
		}
		else
		{
			prop.transform.parent = GameManager.SpawnParent;
			prop.transform.position = pos;
		}
		// A fresh ID from PropID, so created props need no offset.
		propScript.propID = PropID.GetAvailablePropID();
		propScript.SetSignGroupID(signGroupID);
		propScript.SetLevel(levelList[levelName]);
		prop.name = prefabName + "_" + prop.GetComponent<Prop>().propID;
		// Filed into the typed lists and its sign group before Initialize, then appended to props
		// and given OnAfterLoad.
		levelList[levelName].AddToGroups(propScript);
		propScript.Initialize();
		levelList[levelName].props = Utilities.AddElementToArray(levelList[levelName].props, prop.GetComponent<Prop>());
		propScript.OnAfterLoad();
		return prop.GetComponent<Prop>();
	}

	public static Prop[] LoadLevel(LevelObject levelObject, SignGroup[] signGroupList, bool activateProps, bool setAsCurrentLevel, int[] levelLinkPropIDs, string[] linkUniqueIDs)
	{
		Level newLevel = new Level(levelObject.levelName);
		// The constructor has already registered the level, so Count == 1 means it is the only
		// level loaded and becomes current even without setAsCurrentLevel.
		if (levelList.Count == 1 || setAsCurrentLevel)
		{
			SetCurrentLevelID(levelObject.levelName);
		}
		if (signGroupList != null)
		{
			newLevel.signGroups = signGroupList;
		}
		// Sign groups are initialised before any prop is parented to them.
		for (int i = 0; i < newLevel.signGroups.Length; i++)
		{
			newLevel.signGroups[i].Init();
		}
		newLevel.propIDOffset = PropID.GetHighestPropID();
		if (levelLinkPropIDs != null)
		{
			newLevel.linkUniqueIDs = linkUniqueIDs;
			newLevel.levelLinkPropIDs = new int[levelLinkPropIDs.Length];
			for (int i = 0; i < levelLinkPropIDs.Length; i++)
			{
				newLevel.levelLinkPropIDs[i] = levelLinkPropIDs[i] + newLevel.propIDOffset;
			}
		}
		for (int i = 0; i < levelObject.props.Length; i++)
		{
			GameObject prop = Resource.TakeProp(levelObject.props[i]);
			newLevel.props = Utilities.AddElementToArray(newLevel.props, prop.GetComponent<Prop>());
			// The first two saved parameters are special: entry 0 is the identifier-prefixed saved
			// prop ID and entry 1 the sign group index. Example: offset 40, entry 0 holding ID 3
			// and entry 1 "1" give propID 43 in group 1; both entries are then removed so
			// SetParameters later gets only the rest.
			if (levelObject.parameters[i].Length > 0)
			{//special parameters that need assignment before other parameters are evaluated or methods called
				newLevel.props[i].propID = Utilities.IntParseFast(levelObject.parameters[i][0].TrimStart(LevelSave.propIDIdentifier)) + newLevel.propIDOffset;
				newLevel.props[i].SetLevel(newLevel);
				newLevel.props[i].SetSignGroupID(Utilities.IntParseFast(levelObject.parameters[i][1]));
				levelObject.parameters[i] = Utilities.RemoveElement(levelObject.parameters[i], 0);
				levelObject.parameters[i] = Utilities.RemoveElement(levelObject.parameters[i], 0);
				// Marks the shifted ID as taken in PropID.
				PropID.TakePropID(newLevel.props[i].propID);
			}
			// Group props are placed by local position relative to their group; the three special
			// types sit under SpawnParent at the saved offset plus the group's world position, so
			// both end up at the same offset from the group.
			if (newLevel.props[i].GetType() != typeof(PuzzleCamAnchor) && newLevel.props[i].GetType() != typeof(LevelLimit) && newLevel.props[i].GetType() != typeof(NonResetZone))
			{
				prop.transform.parent = newLevel.signGroups[newLevel.props[i].signGroupID].transform;
				prop.transform.localPosition = levelObject.positions[i];
			}
			else
			{
				prop.transform.parent = GameManager.SpawnParent;
				prop.transform.position = levelObject.positions[i] + newLevel.signGroups[newLevel.props[i].signGroupID].transform.position;
			}

			prop.transform.rotation = Quaternion.Euler(levelObject.rotations[i]);
			// The default position keeps the saved local offset, not the world position.
			newLevel.props[i].SetDefaultPosition(levelObject.positions[i]);

			newLevel.props[i].Initialize();
		}
		// This second pass runs after every prop exists, so parameters can name any prop of the
		// level.
		for (int i = 0; i < levelObject.props.Length; i++)
		{
			if (levelObject.parameters[i].Length != 0)
			{
				//check and apply lookup for propID parameters (e.g. a in 2a represents a propID)
				for (int j = 0; j < levelObject.parameters[i].Length; j++)
				{
					// Any entry containing the identifier is treated as a prop reference and
					// shifted by the offset, unless it parses to -1. Example: offset 40 and saved
					// ID 2 become the identifier followed by 42.
					if (levelObject.parameters[i][j].Contains(LevelSave.propIDIdentifier.ToString()))
					{
						int oldID = Utilities.IntParseFast(levelObject.parameters[i][j].TrimStart(LevelSave.propIDIdentifier));
						if (oldID != -1)
						{
							oldID += newLevel.propIDOffset;
							levelObject.parameters[i][j] = LevelSave.propIDIdentifier + string.Empty + oldID;
						}
					}
				}
				newLevel.props[i].SetParameters(levelObject.parameters[i]);
			}
			newLevel.props[i].name = levelObject.props[i] + "_" + newLevel.props[i].propID;
			// Props are filed into groups only here, after their parameters are set.
			newLevel.AddToGroups(newLevel.props[i]);
		}
		// Third pass: OnAfterLoad runs once every prop has its parameters and group.
		for (int i = 0; i < newLevel.props.Length; i++)
		{
			newLevel.props[i].OnAfterLoad();
		}
		if (activateProps)
		{
			newLevel.ActivateProps();
		}
		// When no anchor was loaded, one is created at (100, 100, 0) in group 0; CreateProp's
		// AddToGroups stores it in puzzleCamAnchor and appends it to props.
		if (newLevel.puzzleCamAnchor == null)
		{
			PuzzleCamAnchor puzzleCamAnchor = (PuzzleCamAnchor)CreateProp(newLevel.name, "PuzzleCamAnchor", new Vector3(100, 100, 0), 0);
			puzzleCamAnchor.SetParameters(new string[0]);
		}
		// Runs after all props are filed so SetSignColor reaches every sign in signProps.
		SetLevelData(newLevel.name, levelObject.levelData);
		if (setAsCurrentLevel)
		{
			// Yellow or green signs get a black sprite tint, any other colour white; only applied
			// when the level is made current.
			if (newLevel.signColor == Sign.SignColor.yellow || newLevel.signColor == Sign.SignColor.green)
			{
				GameManager.SetSpriteTintMat(Color.black);
			}
			else
			{
				GameManager.SetSpriteTintMat(Color.white);
			}
		}
		// The returned array includes any anchor created above.
		return newLevel.props;
	}

	public static System.Collections.IEnumerator LoadLevelOvertime(LevelObject levelObject, SignGroup[] signGroupList, bool activateProps, bool setAsCurrentLevel, int[] levelLinkPropIDs, string[] linkUniqueIDs)
	{
		// Returns at once if another load or unload coroutine is running, so only one level
		// operation runs at a time.
		if (isUnloadingLevel || isLoadingLevel)
		{
			yield break;
		}
		isLoadingLevel = true;
		cancelLevelOperation = false;

		Level newLevel = new Level(levelObject.levelName);
		// Unlike LoadLevel, this path hides each prop after creation, enters the spawn's sign
		// group before activating props, runs PuzzleMode.LevelInit and DynamicObject.Initialize
		// when the level is made current, and sets no sprite tint.
		if (levelList.Count == 1 || setAsCurrentLevel)
		{
			SetCurrentLevelID(levelObject.levelName);
		}
		if (signGroupList != null)
		{
			newLevel.signGroups = signGroupList;
		}
		for (int i = 0; i < newLevel.signGroups.Length; i++)
		{
			newLevel.signGroups[i].Init();
		}
		newLevel.propIDOffset = PropID.GetHighestPropID();
		// Kept on the instance so LoadProp and LoadPropParameters can read it across frames.
		newLevel.levelObjectData = levelObject;
		if (levelLinkPropIDs != null)
		{
			newLevel.linkUniqueIDs = linkUniqueIDs;
			newLevel.levelLinkPropIDs = new int[levelLinkPropIDs.Length];
			for (int i = 0; i < levelLinkPropIDs.Length; i++)
			{
				newLevel.levelLinkPropIDs[i] = levelLinkPropIDs[i] + newLevel.propIDOffset;
			}
		}

		//create the props for the level
		for (int i = 0; i < levelObject.props.Length; i++)
		{
			newLevel.LoadProp(i);
			// One prop per frame; once cancelLevelOperation is set the loops stop yielding and
			// finish the remaining props in the same frame rather than aborting.
			if (!cancelLevelOperation) yield return null;
		}
		//assign parameters for all props in level (in second loop after all props created to allow parameters referencing props in their parameter lists)
		for (int i = 0; i < levelObject.props.Length; i++)
		{
			newLevel.LoadPropParameters(i);
			if (!cancelLevelOperation) yield return null;
		}
		//initiate methods unrelated to parameter lists
		for (int i = 0; i < newLevel.props.Length; i++)
		{
			newLevel.props[i].OnAfterLoad();
		}

		if (newLevel.puzzleCamAnchor == null)
		{
			//Create a puzzleCamAnchor if the level has none
			PuzzleCamAnchor puzzleCamAnchor = (PuzzleCamAnchor)CreateProp(newLevel.name, "PuzzleCamAnchor", new Vector3(100, 100, 0), 0);
			puzzleCamAnchor.SetParameters(new string[0]);
		}
		SetLevelData(newLevel.name, levelObject.levelData);
		if (activateProps)
		{
			// Enters the spawn's sign group only when a spawn was loaded, before props are
			// activated.
			if (newLevel.spawn)
				ChangeSignGroup(newLevel.spawn.signGroupID, newLevel.name);
			newLevel.ActivateProps();
		}
		if (setAsCurrentLevel)
		{//initiate level related methods if level was made active after props created and parameters assigned
			PuzzleMode.LevelInit();//actionable statuses and portal connections depend on all props being active and some initialized so it cant be done within the above prop creation loops, also possibly portalConnections or other Link mechanics need to be initialized after all props are created
			DynamicObject.Initialize();
		}
		// Cleared only when the coroutine runs to its end.
		isLoadingLevel = false;
	}

	private void LoadProp(int index)
	{
		// Appending then reading props[index] works only when calls go in index order on a fresh
		// level, so the new prop lands at that index.
		GameObject prop = Resource.TakeProp(levelObjectData.props[index]);
		props = Utilities.AddElementToArray(props, prop.GetComponent<Prop>());
		if (levelObjectData.parameters[index].Length > 0)
		{//special parameters that need assignment before other parameters are evaluated or methods called
			// Uses int.Parse for the ID, which throws on text that is not a number, while the
			// group index uses IntParseFast.
			props[index].propID = int.Parse(levelObjectData.parameters[index][0].TrimStart(LevelSave.propIDIdentifier)) + propIDOffset;
			props[index].SetLevel(this);
			props[index].SetSignGroupID(Utilities.IntParseFast(levelObjectData.parameters[index][1]));
			levelObjectData.parameters[index] = Utilities.RemoveElement(levelObjectData.parameters[index], 0);
			levelObjectData.parameters[index] = Utilities.RemoveElement(levelObjectData.parameters[index], 0);
			PropID.TakePropID(props[index].propID);
		}
		if (props[index].GetType() != typeof(PuzzleCamAnchor) && props[index].GetType() != typeof(LevelLimit) && props[index].GetType() != typeof(NonResetZone))
		{
			prop.transform.parent = signGroups[props[index].signGroupID].transform;
			prop.transform.localPosition = levelObjectData.positions[index];
		}
		else
		{
			prop.transform.parent = GameManager.SpawnParent;
			prop.transform.position = levelObjectData.positions[index] + signGroups[props[index].signGroupID].transform.position;
		}

		prop.transform.rotation = Quaternion.Euler(levelObjectData.rotations[index]);
		props[index].SetDefaultPosition(levelObjectData.positions[index]);

		props[index].Initialize();
		// Graphics stay hidden until something later shows them.
		props[index].HideGraphic(true);
	}

	private void LoadPropParameters(int index)
	{
		// Same parameter rewrite as LoadLevel's second pass, for one prop; entries 0 and 1 were
		// already removed by LoadProp.
		if (levelObjectData.parameters[index].Length != 0)
		{
			//check and apply lookup for propID parameters (e.g. a in 2a represents a propID)
			for (int j = 0; j < levelObjectData.parameters[index].Length; j++)
			{
				if (levelObjectData.parameters[index][j].Contains(LevelSave.propIDIdentifier.ToString()))
				{
					int oldID = Utilities.IntParseFast(levelObjectData.parameters[index][j].TrimStart(LevelSave.propIDIdentifier));
					if (oldID != -1)
					{
						oldID += propIDOffset;
						levelObjectData.parameters[index][j] = LevelSave.propIDIdentifier + string.Empty + oldID;
					}
				}
			}
			props[index].SetParameters(levelObjectData.parameters[index]);
		}
		props[index].name = levelObjectData.props[index] + "_" + props[index].propID;
		AddToGroups(props[index]);
	}

	public static void UnloadLevel(string levelName)
	{
		// Each prop is deactivated, destroyed, returned to Resource and its ID freed, then the
		// level entry is removed; the loading flags are not checked here.
		for (int i = 0; i < levelList[levelName].props.Length; i++)
		{
			levelList[levelName].UnloadProp(i);
		}
		if (currentLevel == levelName)
		{
			EventManager.TriggerEvent(Events.LevelExited);
			currentLevel = string.Empty;
			currentSignGroup = 0;
		}
		levelList.Remove(levelName);
	}

	/// <summary>
	/// Shared by both coroutines: each refuses to start while either flag is set.
	/// </summary>
	private static bool isLoadingLevel;
	private static bool isUnloadingLevel;
	private static bool cancelLevelOperation;

	public static bool IsLevelLoaded(string name)
	{
		return levelList.ContainsKey(name);
	}

	public static bool IsLoadingLevel()
	{
		return isLoadingLevel;
	}

	public static bool IsUnloadingLevel()
	{
		return isUnloadingLevel;
	}

	public static void CancelLevelOperation()
	{
		// Only sets the flag while an operation runs, and each coroutine clears it at start, so a
		// stale cancel cannot affect the next operation.
		if (isLoadingLevel || isUnloadingLevel)
		{
			cancelLevelOperation = true;
		}
	}

	public static System.Collections.IEnumerator UnloadLevelOvertime(string levelName)
	{
		if (isLoadingLevel || isUnloadingLevel)
		{
			yield break;
		}
		isUnloadingLevel = true;
		cancelLevelOperation = false;

		// Throws KeyNotFoundException if the name is not loaded, and leaves isUnloadingLevel set
		// in that case.
		Level levelToUnload = levelList[levelName];

		for (int i = 0; i < levelToUnload.props.Length; i++)
		{
			levelToUnload.UnloadProp(i);
			// One prop per frame until cancelled, after which the rest unload in the same frame.
			if (!cancelLevelOperation) yield return null;
		}
		if (currentLevel == levelName)
		{
			EventManager.TriggerEvent(Events.LevelExited);
			currentLevel = string.Empty;
			currentSignGroup = 0;
		}
		levelList.Remove(levelName);
		isUnloadingLevel = false;
	}

	public void UnloadProp(int index)
	{
		// The ID is read before it is zeroed so the right ID is freed; the prop stays in props and
		// in its sign group.
		int propID = props[index].propID;
		props[index].Activate(false);
		props[index].OnDestroyProp();
		props[index].propID = 0;
		props[index].signGroupID = 0;
		Resource.FreeProp(props[index].gameObject);
		PropID.FreePropID(propID);
	}

	public void ActivateProps()
	{
		for (int i = 0; i < this.props.Length; i++)
		{
			props[i].Activate(true);
		}
	}

	public string[] GetSignGroupNames()
	{
		string[] signGroupNames = new string[signGroups.Length];
		for (int i = 0; i < signGroups.Length; i++)
		{
			signGroupNames[i] = signGroups[i].GroupName;
		}
		return signGroupNames;
	}

	public Prop[] GetPropsFromSGNames(string[] names)
	{
		Prop[] selectProps = new Prop[0];
		// Each name is checked against every group, so duplicate names in the input add the same
		// props twice.
		for (int i = 0; i < names.Length; i++)
		{
			for (int j = 0; j < signGroups.Length; j++)
			{
				if (names[i] == signGroups[j].GroupName)
				{
					// This local array shadows the level's props field.
					Prop[] props = signGroups[j].Props;
					for (int k = 0; k < props.Length; k++)
					{
						selectProps = Utilities.AddElementToArray(selectProps, props[k]);
					}
				}
			}
		}
		return selectProps;
	}
	private Prop[] GetNonSGProps()
	{
		Prop[] nonSGProps = new Prop[0];
		// The anchor is added even when null, so the result has at least one element.
		nonSGProps = Utilities.AddElementToArray(nonSGProps, puzzleCamAnchor);
		for (int i = 0; i < nonResetZones.Length; i++)
		{
			nonSGProps = Utilities.AddElementToArray(nonSGProps, nonResetZones[i]);
		}
		return nonSGProps;
	}

	private void AddToGroups(Prop propToSet)
	{
		// Only the first matching branch applies; Spawn, NonResetZone and PuzzleCamAnchor are
		// matched by exact type, Sign and Portal by direct base, Actionable at any depth.
		if (propToSet.GetType() == typeof(Spawn))
		{
			spawn = (Spawn)propToSet;
		}
		else if (propToSet.GetType().BaseType == typeof(Sign) || propToSet.GetType().BaseType == typeof(Portal))
		{
			signProps = Utilities.AddElementToArray(signProps, (Sign)propToSet);
		}
		else if (propToSet.GetType() == typeof(NonResetZone))
		{
			nonResetZones = Utilities.AddElementToArray(nonResetZones, (NonResetZone)propToSet);
		}
		else if (propToSet.GetType() == typeof(PuzzleCamAnchor))
		{
			puzzleCamAnchor = (PuzzleCamAnchor)propToSet;
		}
		else if (propToSet.GetType().IsSubclassOf(typeof(Actionable)))
		{
			DynamicObject dO = ((Actionable)propToSet).myDynamicObject;
			// Every collider is keyed by its GameObject's instance ID; an updateAndMove object
			// joins both lists, updateOnly only the update list, any other mode neither.
			for (int col = 0; col < dO.myCollider.Length; col++)
			{
				DOCollisionLookup.Add(dO.myCollider[col].gameObject.GetInstanceID(), dO);
			}
			if (dO.updateMode == DynamicObject.UpdateMode.updateAndMove)
			{
				System.Array.Resize(ref DOCollisionList, DOCollisionList.Length + 1);
				DOCollisionList[DOCollisionList.Length - 1] = dO;
				System.Array.Resize(ref DOUpdateList, DOUpdateList.Length + 1);
				DOUpdateList[DOUpdateList.Length - 1] = dO;
			}
			else if (dO.updateMode == DynamicObject.UpdateMode.updateOnly)
			{
				System.Array.Resize(ref DOUpdateList, DOUpdateList.Length + 1);
				DOUpdateList[DOUpdateList.Length - 1] = dO;
			}
		}

		// Registers the prop with its sign group unless it is one of the three types parented
		// under SpawnParent.
		if (propToSet.GetType() != typeof(PuzzleCamAnchor) && propToSet.GetType() != typeof(LevelLimit) && propToSet.GetType() != typeof(NonResetZone))
		{
			signGroups[propToSet.signGroupID].AddProp(propToSet, true);
		}
		// A direct Portal subclass whose ID appears in levelLinkPropIDs takes the link at the same
		// index, marks it preConnected and opens its door. The first portal fills portalA and any
		// later one portalB.
		if (propToSet.GetType().BaseType == typeof(Portal))
		{
			int id = (System.Array.IndexOf(levelLinkPropIDs, propToSet.propID));
			if (id != -1)
			{
				Portal portal = propToSet.GetComponent<Portal>();
				LinkWorld connection = LinkWorld.GetLink(linkUniqueIDs[id]);
				if (connection)
				{
					connection.linkMode = Link.LinkMode.preConnected;
					if (connection.portalA == null)
					{
						connection.portalA = portal;
						portal.linkWorld = connection;
						portal.SetDoorState(true);
					}
					else
					{
						connection.portalB = portal;
						portal.linkWorld = connection;
						portal.SetDoorState(true);
					}
					if (connection.portalB == null)
					{
						// The linked level name is the text before the first underscore of
						// SGMNameB; for example "Cave_2" gives "Cave".
						string linkedLevelName = connection.SGMNameB.Split('_')[0];
						Level linkedLevel;
						if (levelList.TryGetValue(linkedLevelName, out linkedLevel))
						{
							// The saved portal ID is shifted by the linked level's own offset.
							// Example: offset 40 and portalBPropID 5 look up prop 45; on a one-way
							// link that portal is stored but not given the link or opened.
							Portal linkedPortal = (Portal)GetPropByPropID(linkedLevelName, linkedLevel.propIDOffset + connection.portalBPropID);
							connection.portalB = linkedPortal;
							if (!connection.isOneWay)
							{
								linkedPortal.linkWorld = connection;
								linkedPortal.SetDoorState(true);
							}
						}
					}
				}
			}
		}
	}

	public Vector3 GetSignGroupDeltaPos(int signGroupID)
	{
		// Out-of-range IDs log a warning and return the zero vector.
		if (signGroups.Length > 0 && signGroupID < signGroups.Length)
		{
			return signGroups[signGroupID].DeltaPos;
		}
		Debug.LogWarning("No such signGroup");
		return Vector3.zero;
	}

	private void SetSignColor(Sign.SignColor color)
	{
		// Stores the colour and pushes it to each registered sign.
		signColor = color;
		for (int i = 0; i < signProps.Length; i++)
		{
			signProps[i].SetColor(color);
		}
	}

	private void ClearLevel()
	{
		// Empties every list, drops link data and the anchor reference, and removes the level from
		// levelList; spawn and signColor are left as they were.
		props = new Prop[0];
		signProps = new Sign[0];
		nonResetZones = new NonResetZone[0];
		DOCollisionLookup = new Dictionary<int, DynamicObject>();
		DOCollisionList = new DynamicObject[0];
		DOUpdateList = new DynamicObject[0];
		signGroups = new SignGroup[0];
		levelList.Remove(name);
		linkUniqueIDs = null;
		levelLinkPropIDs = null;
		puzzleCamAnchor = null;
	}

	#endregion

}
