/*
 * Level exit prop: when triggered it optionally opens the survey menu and reports the level
 * finished, unless the game state is already completedLevel. Its one setting is saved and loaded
 * through GetInfo and SetParameters.
 */
using UnityEngine;

public class Exit : Prop
{
    public bool enableSurvey;

    public override void PropertiesGUI(float scw, float sch)
    {
        enableSurvey = GUI.Toggle(new Rect(0f, sch * 0.1f, sch * 0.2f, sch * 0.05f), enableSurvey, "Enable Survey");
    }

    public override void SetParameters(string[] data)
    {
        enableSurvey = bool.Parse(data[0]);
    }

    public override string GetInfo()
    {
        //survey: enable
        return base.GetInfo() + LevelSave.paramSepChar + enableSurvey;
    }

    public override void Reset()
    {

    }

    public override void Function(Objectt caller)
    {
        if (enableSurvey)
        {
            Options.GetSurveyMenu.OpenMenu(true);
        }

        // Keeps FinishedLevel from being called again once the state is completedLevel.
        if (GameManager.GetGameState() != GameState.completedLevel)
        {
            GameManager.FinishedLevel();
        }
    }
}
