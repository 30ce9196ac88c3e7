using UnityEngine;

/// <summary>
/// Runs play mode: the simulation in fixed steps of 0.01 s of each frame's time, then shows the
/// moving things interpolated between their last two simulated states.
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
        DynamicObject.Initialize();
    }

    void Update()
    {
        if (GameManager.GetGameMode() != GameMode.play || GameManager.GetGameState() != GameState.playing || Level.CurrentLevel() == null)
        {
            return;
        }

        PlayerMotor.UpdateInput();
        PlayerMotor.RestoreFixedUpdateState();
        DynamicObject.RestoreFixedUpdateState();

        // The sign groups update every actionable prop of the level, which holds the dynamic
        // objects' update list too (DynamicObject.UpdateSimulation): one update a step each.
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
        LinkPuzzle.UpdateLines();
        LineConnection.UpdateLines(true);
    }
}
