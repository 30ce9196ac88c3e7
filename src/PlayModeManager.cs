using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs play mode: the simulation in fixed steps of 0.01 s of each frame's time, then shows the
/// moving things interpolated between their last two simulated states. In the Game scene it shows
/// the level selection until a level is chosen, then plays it.
/// </summary>
public class PlayModeManager : MonoBehaviour
{
    public const float timeStep = 0.01f;

    private float accumulator;

    /// <summary>
    /// Makes the level current (the player crossed into it through a portal).
    /// </summary>
    public static void ChangeLevel(string levelName)
    {
        if (string.IsNullOrEmpty(levelName) || levelName == Level.GetCurrentLevelName())
        {
            return;
        }
        Level.ChangeLevel(levelName);
        PuzzleMode.LevelInit();
        DynamicObject.Initialize();
    }

    void Update()
    {
        if (GameManager.GetGameMode() != GameMode.play || GameManager.GetGameState() != GameState.playing || Level.CurrentLevel() == null)
        {
            accumulator = 0f;
            return;
        }

        PlayerMotor.UpdateInput();
        PlayerMotor.RestoreFixedUpdateState();
        DynamicObject.RestoreFixedUpdateState();

        // The sign groups update every actionable prop of the level, which holds the dynamic
        // objects' update list too (DynamicObject.UpdateSimulation): one update a step each.
        // The dynamic objects' moves are known before the player's rays read them.
        accumulator += Time.deltaTime;
        while (accumulator >= timeStep)
        {
            accumulator -= timeStep;
            Level.UpdateActionablePropsSimCurrentLevel();
            DynamicObject.CheckCollisions();
            PlayerMotor.UpdateSimulation();
            DynamicObject.CommitRecordedDeltas();
            Hands.CommitRequests();
        }

        float alpha = accumulator / timeStep;
        PlayerMotor.DisplayLerpedState(alpha);
        DynamicObject.DisplayLerpedState(alpha);
    }

    void OnGUI()
    {
        if (GameManager.GetGameMode() != GameMode.play || GameManager.GetGameState() != GameState.notSpawned || Level.GetLevelCount() > 0)
        {
            return;
        }
        LevelSelectionMenu menu = FindObjectOfType<LevelSelectionMenu>();
        if (menu)
        {
            string levelFileName = menu.DisplayLevels();
            if (levelFileName != string.Empty)
            {
                PlayLevel(levelFileName.Substring(0, levelFileName.LastIndexOf('.')));
            }
        }
    }

    /// <summary>
    /// Plays a level of the Game scene. The levels its LinkWorlds join to it are loaded with it, the
    /// first level of a link first (its portal is the link's portal A); the player spawns in the chosen one.
    /// </summary>
    static void PlayLevel(string levelName)
    {
        Physics2D.queriesStartInColliders = false;
        Physics2D.queriesHitTriggers = false;

        LinkWorld[] linkWorlds = FindObjectsOfType<LinkWorld>();
        List<string> levelNames = new List<string>();
        for (int i = 0; i < linkWorlds.Length; i++)
        {
            string levelA = linkWorlds[i].SGMNameA.Split('_')[0];
            string levelB = linkWorlds[i].SGMNameB.Split('_')[0];
            if (levelA == levelName || levelB == levelName)
            {
                if (!levelNames.Contains(levelA)) levelNames.Add(levelA);
                if (!levelNames.Contains(levelB)) levelNames.Add(levelB);
            }
        }
        if (!levelNames.Contains(levelName))
        {
            levelNames.Add(levelName);
        }
        for (int i = 0; i < levelNames.Count; i++)
        {
            LoadLevel(levelNames[i], levelNames[i] == levelName, linkWorlds);
        }
    }

    static void LoadLevel(string levelName, bool play, LinkWorld[] linkWorlds)
    {
        LevelObject levelObject = LevelSave.LoadFile(levelName, false);
        if (levelObject == null)
        {
            return;
        }

        GameManager.levelLoadConfig config = new GameManager.levelLoadConfig();
        config.activateProps = play;
        config.setAsCurrentLevel = play;
        config.spawnHere = play;
        config.hidePropGraphics = true;
        config.signGroupList = new SignGroup[levelObject.levelData.signGroupNames.Length];
        for (int i = 0; i < config.signGroupList.Length; i++)
        {
            config.signGroupList[i] = SignGroup.CreateEmptySignGroup(levelObject.levelData.signGroupNames[i], i, levelObject.levelData.signGroupOrigins[i]);
        }

        // The portals of this level that a LinkWorld joins to another level
        config.levelLinkPropIDs = new int[0];
        config.linkUniqueIDs = new string[0];
        for (int i = 0; i < linkWorlds.Length; i++)
        {
            if (linkWorlds[i].SGMNameA.Split('_')[0] == levelName)
            {
                config.levelLinkPropIDs = Utilities.AddElementToArray(config.levelLinkPropIDs, linkWorlds[i].portalAPropID);
                config.linkUniqueIDs = Utilities.AddElementToArray(config.linkUniqueIDs, linkWorlds[i].uniqueID);
            }
            if (linkWorlds[i].SGMNameB.Split('_')[0] == levelName)
            {
                config.levelLinkPropIDs = Utilities.AddElementToArray(config.levelLinkPropIDs, linkWorlds[i].portalBPropID);
                config.linkUniqueIDs = Utilities.AddElementToArray(config.linkUniqueIDs, linkWorlds[i].uniqueID);
            }
        }
        GameManager.LoadLevel(levelObject, config);
    }
}
