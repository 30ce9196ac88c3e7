using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Linq;

public enum GameMode
{
	initializing,
	editor,
	play
}
public enum GameState
{
	notSpawned,
	editing,
	/// <summary>
	/// previous is a marker rather than a real state, and SetGameState replaces it with the state
	/// before the current one.
	/// </summary>
	previous,
	playing,
	failedLevel,
    puzzleMode,
    optionsMenu,
	completedLevel,
	mainMenu,
    paused
}

[Debug]
public class GameManager : MonoBehaviour
{
	[SerializeField]				public			Material					spriteTintMat;
	[SerializeField]				public			Material					linkMat;
	[SerializeField]				public			Material					linkBreakMat;
	[SerializeField]				public			CameraFollow				camFollow;
	[SerializeField]				public			Transform					spawnParent;



	static GameMode								currentGameMode = GameMode.initializing;
	static GameState							currentGameState = GameState.notSpawned;
	static GameState							previousGameState = GameState.previous;
	static GameManager							instance;
	public static Session						currentSession;
	
	public static bool							debugMenuEnabled;
	public static bool							capFramerate = true; 
	public static int							deathCount = 0; 
	
    // Question: Why add to the queues instead of just putting them in the queues?
    //           Answer:Check load level (the public one), see that config passed in does 
    //                  not belong to every element in the queue but instead one
    private struct LevelOperation
    {
        public enum Operation { load, unload };

        public string levelName;
        public Operation operation;

        public LevelOperation (string levelName, Operation operation)
        {
            this.levelName = levelName;
            this.operation = operation;
        }
    }
    /// <summary>
    /// levelOperationQueue fixes the order of all operations. Loads take their level and config
    /// from loadLevelQueue and loadLevelConfigQueue, and unloads take their config from
    /// unloadLevelConfigQueue. Each side queue must be dequeued exactly once per matching
    /// operation.
    /// </summary>
    static Queue<LevelOperation> levelOperationQueue = new Queue<LevelOperation>();
	static Queue<LevelObject> loadLevelQueue = new Queue<LevelObject>();
	static Queue<levelLoadConfig> loadLevelConfigQueue = new Queue<levelLoadConfig>();
    static Queue<levelUnloadConfig> unloadLevelConfigQueue = new Queue<levelUnloadConfig>();

	public static Transform SpawnParent { get { return instance.spawnParent; } }



    public static bool IsInitialized ()
    {
        return instance ? true : false;
    }
	/// <summary>
	/// Only the first call with play or editor creates the PlayMode prefab and the session and sets
	/// the mode. Later calls, and calls with initializing, do nothing.
	/// </summary>
	public static void InitialGameManager (GameMode gameMode)
	{
		if (instance == null)
		{
			if (gameMode == GameMode.play || gameMode == GameMode.editor)
			{
				GameObject playMode = Instantiate (Resources.Load <GameObject> ("PlayMode"));
				// The GameManager is on a child of the prefab, and the whole prefab object
				// survives scene loads.
				instance = playMode.GetComponentInChildren <GameManager>();
				DontDestroyOnLoad (playMode);
				currentSession = new Session();
				
				if (gameMode == GameMode.play)
				{
					SetGameMode(GameMode.play);
				}
				else if (gameMode == GameMode.editor)
				{
					SetGameMode(GameMode.editor);
				}

				// capFramerate only takes effect if set before the first initialization.
				if (capFramerate)
				{
					Application.targetFrameRate = 60;
				}

				// Low priority gives async loads less time per frame, which keeps frames steadier
				// while levels stream in.
				Application.backgroundLoadingPriority = ThreadPriority.Low;
			}
		}
	}

	public static void SetSpriteTintMat (Color color)
	{
		instance.spriteTintMat.color = color;
		instance.linkMat.color = color;
		instance.linkBreakMat.color = color;
	}

	public static GameMode GetGameMode ()
	{
		return currentGameMode;
	}
	/// <summary>
	/// Going to editor from play first moves puzzle, failed or completed states through playing so
	/// their exit work runs, then enters editing. Going to play from initializing only records the
	/// mode, and the player is reset on later switches.
	/// </summary>
	public static void SetGameMode (GameMode mode)
	{
		if (mode == GameMode.editor)
		{
			CameraFollow.DisableGO();

			if (currentGameMode == GameMode.play)
			{
				if (currentGameState == GameState.puzzleMode)
				{
					PuzzleMode.ExitPuzzleMode ();
					SetGameState (GameState.playing); // we then immediately set the gamestate right after exiting puzzle mode, for nicety's sake
				}
				else if (currentGameState == GameState.failedLevel)
				{
					SetGameState(GameState.playing);
				}
				else if (currentGameState == GameState.completedLevel)
				{
					SetGameState(GameState.playing);
				}

			}
			SetGameState (GameState.editing);

            Hands.DetachAll();
			Level.DeactivateCreatedPropsCurrentLevel();
			Level.HideCreatedPropsGraphicCurrentLevel(false);
			DeactivatePlayer ();
		}
		else if (mode == GameMode.play)
		{
			if (currentGameMode != GameMode.initializing)
			{
				SetGameState (GameState.playing);

				CameraFollow.EnableGO();

				Level.ActivateCreatedPropsCurrentLevel();

				Level.HideCreatedPropsGraphicCurrentLevel(true);
				
				ResetPlayer();
				ActivatePlayer ();
			}
		}


		// Stored last so the checks above still see the mode being left.
		currentGameMode = mode;
	}

	public static GameState GetGameState ()
	{
		return currentGameState;
	}
	/// <summary>
	/// Enter work for the new state runs before exit work for the old one. currentGameState still
	/// holds the old state while the playing case reads it.
	/// </summary>
	public static void SetGameState (GameState state)
	{

		if (state == GameState.previous)
		{
			// Two calls in a row with previous toggle between the last two states.
			state = previousGameState;
		}

		switch (state)
		{
			case GameState.optionsMenu:
				PlayerMotor.DisableMovement (true);
				Options.Open ();
			break;
            case GameState.puzzleMode:
                PlayerMotor.DisableMovement(true);

                // edited this because we don't want static logic linked to walking in puzzle mode
                Level.DeactivateCreatedPropsCurrentLevel();
                Level.HideCreatedPropsPuzzleGraphicsCurrentLevel(false);
                break;
			case GameState.playing:
				if (currentGameState == GameState.puzzleMode)
				{
                    Level.ActivateCreatedPropsCurrentLevel();
                    Level.HideCreatedPropsPuzzleGraphicsCurrentLevel(true);
				}
				else if (currentGameState == GameState.failedLevel)
				{
					Level.SoftResetActionPropsCurrentLevel(new int[0]);
					DynamicObject.CommitRecordedDeltas();
					Level.ActivateCreatedPropsCurrentLevel();
					ResetPlayer ();
					CameraFollow.SetPosition(Level.GetCurrentLevelSpawn());
				}
				else if (currentGameState == GameState.notSpawned)
				{
					ResetPlayer ();
					CameraFollow.SetPosition(Level.GetCurrentLevelSpawn());
				}

				ActivatePlayer();
			break;
			case GameState.failedLevel:
                Hands.DetachAll();
				
				PlayerMotor.DisableMovement (true);
				Level.DeactivateCreatedPropsCurrentLevel();
			break;
			case GameState.notSpawned:
				DeactivatePlayer (true);	
			break;
		}

		// Only the options menu has exit work. Setting optionsMenu while already in it opens the
		// menu and then closes it.
		switch (currentGameState)
		{
			case GameState.optionsMenu:
				Options.Close ();
			break;
		}

		// Updated even when the state is unchanged: setting playing twice leaves previous as
		// playing.
		previousGameState = currentGameState;
		currentGameState = state;
	}

	public static void ActivatePlayer ()
	{
		CameraFollow.Activate (true);
		CameraFollow.EnableGO();
		PlayerMotor.DisableMovement (false);
	}
    public static void DeactivatePlayer ()
    {
        DeactivatePlayer(false);
    }
    public static void DeactivatePlayer (bool disableCamera)
	{
		PlayerMotor.DisableMovement (true);
		CameraFollow.Activate (false);
        if (disableCamera)
        {
            CameraFollow.DisableGO();
        }
	}
	/// <summary>
	/// A checkpoint, if one is available, takes priority over the level spawn. Both paths move the
	/// player, set the sign group and reset the motor.
	/// </summary>
	public static void ResetPlayer ()
	{
		if (CheckPoint.CheckPointAvailable ())
		{
			PlayerMotor.SetPosition (CheckPoint.GetCheckPoint ());
			Level.ChangeSignGroup (CheckPoint.GetCheckPointSG ());

			PlayerMotor.ResetMotor();
		}
		else
		{
			PlayerMotor.SetPosition (Level.GetCurrentLevelSpawn ());
			Level.ChangeSignGroup (Level.GetSpawnCurrentLevel().signGroupID);
            PlayerMotor.ResetMotor();
		}
	}

    //better naming for respawn
    public void Respawn ()
    {
        SetGameState(GameState.playing);
    }

	public static void FinishedLevel ()
	{
		Hands.DetachAll();
		PlayerMotor.DisableMovement (true);
		SetGameState (GameState.completedLevel);
        EventManager.TriggerEvent(Events.LevelFinished);
	}

	public static void FailedLevel ()
	{
        Debug.Log("Failed");

        // Repeated failure calls while already failed count one death and fire LevelFailed once.
        if (currentGameState != GameState.failedLevel)
        {
			SetGameState (GameState.failedLevel);
            EventManager.TriggerEvent(Events.LevelFailed);

			deathCount++; //add to death count
        }
	}

	//Called on application close, triggers session upload
	bool delayQuit = true;
	/// <summary>
	/// The first quit is cancelled so the session upload coroutine can run. Because delayQuit is
	/// cleared, any later quit request goes through.
	/// </summary>
	void OnApplicationQuit ()
	{
		if (delayQuit)
		{
			StartCoroutine (currentSession.StartSessionUpload ());
			Application.CancelQuit();
			delayQuit = false;
		} 
	}


    //
    // LOAD/UNLOAD LEVEL
    //

    public struct levelLoadConfig
    {
        public bool activateProps;
        public bool hidePropGraphics;
        public bool setAsCurrentLevel;
        public bool setAsWorkingFile;
        public bool loadOverTime;
        public bool spawnHere;
        public int[] levelLinkPropIDs;
        public string[] linkUniqueIDs;
        public SignGroup[] signGroupList;
    }
    
    public static Prop[] LoadLevel (levelLoadConfig config)
    {
        return LoadLevel (LevelSave.LoadFile(), config);
    }
    public static Prop[] LoadLevel (string levelFileName, levelLoadConfig config)
    {
        return LoadLevel (LevelSave.LoadFile (levelFileName,config.setAsWorkingFile),config);
    }
    /// <summary>
    /// Clears every pending load and unload together so the side queues stay in step with
    /// levelOperationQueue, then cancels the operation in progress.
    /// </summary>
    public static void ClearLoadLevelQueue ()
    {
        if (levelOperationQueue.Count > 0)
        {
            levelOperationQueue.Clear();
            loadLevelQueue.Clear();                              // the queue of levels to be loaded
            loadLevelConfigQueue.Clear();                        // the queue of configs used when loading those levels
            unloadLevelConfigQueue.Clear();                      // the queue of configs used when unloading those levels

            // get the current level and clear its operations
            Level.CancelLevelOperation();
        }
    }
    
    private void Update ()                      // NOTE: edited it so we use the same queue/logic for both loading and unloading levels
    {
        LoadLevelQueue();

        // Key 0 unloads everything, but only while playing with movement enabled.
        if (Input.GetKeyDown (KeyCode.Alpha0) && currentGameState == GameState.playing && !PlayerMotor.IsUserMovementDisabled ())
        {
            UnloadAllScenes();
        }
    }

    // loads the first level in the queue if there is one and no levels currently being loaded/unloaded
    private void LoadLevelQueue ()
    {
        // At most one queued operation starts per frame, and only when nothing is loading or
        // unloading. The head is peeked rather than dequeued because LoadLevel and UnloadLevel
        // find their own operation at the head and remove it.
        if (levelOperationQueue.Count > 0 && !Level.IsLoadingLevel() && !Level.IsUnloadingLevel())
        {
            if (levelOperationQueue.Peek().operation == LevelOperation.Operation.load)
            {
                LoadLevel(loadLevelQueue.Dequeue(), loadLevelConfigQueue.Dequeue());
            }
            else
            {
                UnloadLevel(levelOperationQueue.Peek().levelName, unloadLevelConfigQueue.Dequeue());
            }
        }
    }

    /// <summary>
    /// Returns the created props only for an immediate load. It returns null when the call is
    /// queued or loads over time.
    /// </summary>
    public static Prop[] LoadLevel (LevelObject newLevel, levelLoadConfig config)
	{
        // IF: The level is currently being loaded or unloaded OR the levelQueue is not empty AND the next
        //     operation is not the load of this level. 
        if (Level.IsLoadingLevel() ||
            Level.IsUnloadingLevel() || (
            levelOperationQueue.Count > 0 &&
            (levelOperationQueue.Peek().levelName != newLevel.levelName || levelOperationQueue.Peek().operation != LevelOperation.Operation.load))
        )
		{
            // Queued while busy, or when the head is a different operation, so calls run in
            // arrival order.
            levelOperationQueue.Enqueue(new LevelOperation(newLevel.levelName, LevelOperation.Operation.load));
            loadLevelQueue.Enqueue(newLevel);
			loadLevelConfigQueue.Enqueue(config);

			return null;
		}
		else
		{
            // if you load two levels in a row, this queue is being populated and its head is this operation
            if (levelOperationQueue.Count > 0)
            {
                
                levelOperationQueue.Dequeue();
            }
            
		}

		if (config.loadOverTime)
		{
			// Over time, sign groups are not reset here, and the current-level init, respawn and
			// graphic hiding below are skipped.
			instance.StartCoroutine (Level.LoadLevelOvertime (newLevel, config.signGroupList, config.activateProps, config.setAsCurrentLevel, config.levelLinkPropIDs, config.linkUniqueIDs));
			return null;
		}
		else
		{
			SignGroupsManager.ResetSignGroups();
			Prop[] props = Level.LoadLevel (newLevel, config.signGroupList, config.activateProps, config.setAsCurrentLevel, config.levelLinkPropIDs, config.linkUniqueIDs);

			if (config.setAsCurrentLevel)
			{
				//Initialization Functions
				PuzzleMode.LevelInit();
				DynamicObject.Initialize();
			}
			if (config.spawnHere)
			{
				instance.Respawn();
			}
			if (config.hidePropGraphics)
			{
				Level.HideCreatedPropsGraphic(newLevel.levelName, config.hidePropGraphics);
			}

			return props;
		}
	}

    public static void UnloadAllLevels ()
    {
        // Keys are copied so the loop does not depend on levelList while UnloadLevel runs.
        List<string> levelNames = new List<string>(Level.levelList.Keys);

        foreach (string levelName in levelNames) 
        {
            // The default config unloads immediately. While busy, each call is queued instead.
            UnloadLevel(levelName, new levelUnloadConfig());
        }

        PropID.FreeAllPropIDs();
    }

    public struct levelUnloadConfig
    {
        public bool unloadOverTime;
    }

	/// <summary>
	/// Mirrors LoadLevel's queueing: an unload runs now only when nothing is busy and the head, if
	/// any, is this same unload.
	/// </summary>
	public static void UnloadLevel (string levelName, levelUnloadConfig config)
	{
		// Question: if currently loading/unloading, or level op queue is not empty AND the next operation is 
        //           not the unload of this one.
        if (Level.IsLoadingLevel() ||
            Level.IsUnloadingLevel() || (
            levelOperationQueue.Count > 0 &&
            (levelOperationQueue.Peek().levelName != levelName || levelOperationQueue.Peek().operation != LevelOperation.Operation.unload))
            )
		{
            levelOperationQueue.Enqueue(new LevelOperation(levelName, LevelOperation.Operation.unload));
            unloadLevelConfigQueue.Enqueue(config);

			return;
		}
		else
		{
            // if you load two levels in a row, this queue is being populated and its head is this operation
            if (levelOperationQueue.Count > 0)
            {
                
                levelOperationQueue.Dequeue();
            }

		}

		if (config.unloadOverTime)
		{
			instance.StartCoroutine (Level.UnloadLevelOvertime(levelName));
		}
		else
		{
			Level.UnloadLevel(levelName);
		}
	}

	public static void UnloadAllScenes ()
	{
		instance.StartCoroutine (instance.UnloadAllScenesInternal());
	}
	/// <summary>
	/// Order matters here. The mode is left first so nothing respawns, queued operations are
	/// dropped, the in-flight one is awaited, then levels and all scenes except startScene are
	/// unloaded.
	/// </summary>
	public IEnumerator UnloadAllScenesInternal ()
	{
		SetGameMode (GameMode.initializing);
        SetGameState(GameState.notSpawned);

        ClearLoadLevelQueue();

        // Checked once per frame until the running load or unload finishes.
        while (Level.IsLoadingLevel () || Level.IsUnloadingLevel ())
			yield return null;

		UnloadAllLevels ();

        // NOTE: not just unloaded the levels, but the scenes that the levels are in as well
        string[] sceneNames = loadedScenes.ToArray ();


        // added this so we can have the start scene remain when loading a fresh new level
        for (int i = 0; i < sceneNames.Length; i++)
        {
            // Iterates a copy because sceneUnloaded removes names from loadedScenes.
            if (sceneNames[i] != startScene)
            {
                SceneManager.UnloadScene(sceneNames[i]);
            }
        }

        // added this, because this is how we make sure we have the base function available and also get off the start scene when we're done messing with levels
        SceneManager.LoadScene(startScene); // this will start the main scene, a level aware "empty" game scene
        // The mode is initializing at this point, so this only records play and does not reset the
        // player.
        SetGameMode(GameMode.play);
	}


    //
    // SCENE LOADING/UNLOADING
    //

	public static string startScene;
	public static List<string> loadedScenes = new List<string>();

	/// <summary>
	/// Subscribes when the class is first used. Scenes loaded before that are never recorded.
	/// </summary>
	static GameManager ()
	{
        // assign sceneloaded and sceneunloaded to the following events
		SceneManager.sceneLoaded += SceneManager_sceneLoaded;
		SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
	}
	private static void SceneManager_sceneLoaded (Scene scene, LoadSceneMode loadMode)
	{
		// The first scene seen becomes startScene and is kept unless reassigned.
		if (string.IsNullOrEmpty (startScene))
		{
			startScene = scene.name;
		}

		loadedScenes.Add (scene.name);
	}
	private static void SceneManager_sceneUnloaded (Scene scene)
	{
		loadedScenes.Remove (scene.name);
	}
}
