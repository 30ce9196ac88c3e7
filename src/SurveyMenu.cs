/*
 * Draws the survey with immediate-mode GUI each frame while OpenMenu(true) holds, writing the
 * player's choices straight into one SurveyInfo that callers read through GetSurveyInfo.
 * Submitting closes the menu before triggering the event, and ResetToDefault swaps in a fresh
 * object with no answers.
 */
using UnityEngine;

/// <summary>
/// The survey shown at a level's exit: difficulty and fun from 1 to 5 and a comment; submitting
/// it triggers SurveyFinished.
/// </summary>
public class SurveyMenu : MonoBehaviour
{
    public class SurveyInfo
    {
        /// <summary>
        /// -1 marks a score not yet picked; Submit is accepted even while a score is still -1.
        /// </summary>
        public int difficulty = -1;
        public int funFactor = -1;
        public string comment = string.Empty;
    }

    private SurveyInfo surveyInfo = new SurveyInfo();
    private bool menuOpen;

    public SurveyInfo GetSurveyInfo
    {
        get { return surveyInfo; }
    }

    public void OpenMenu(bool open)
    {
        menuOpen = open;
    }

    public void ResetToDefault()
    {
        surveyInfo = new SurveyInfo();
    }

    void OnGUI()
    {
        if (!menuOpen)
        {
            return;
        }
        float sch = Screen.height;
        // All sizes follow the screen height, so the square panel, 0.6 of the height across, stays
        // centred horizontally at any aspect ratio.
        GUI.BeginGroup(new Rect(Screen.width * 0.5f - sch * 0.3f, sch * 0.2f, sch * 0.6f, sch * 0.6f));
        GUI.Box(new Rect(0f, 0f, sch * 0.6f, sch * 0.6f), "Survey");
        GUI.Label(new Rect(sch * 0.02f, sch * 0.06f, sch * 0.2f, sch * 0.05f), "Difficulty");
        GUI.Label(new Rect(sch * 0.02f, sch * 0.16f, sch * 0.2f, sch * 0.05f), "Fun");
        for (int i = 1; i <= 5; i++)
        {
            // Button i sits at 0.2 + 0.07 × (i − 1) of the height from the panel's left edge, e.g.
            // button 3 at 0.34; the chosen value shows in brackets, as [3].
            if (GUI.Button(new Rect(sch * 0.2f + sch * 0.07f * (i - 1), sch * 0.06f, sch * 0.06f, sch * 0.05f), surveyInfo.difficulty == i ? "[" + i + "]" : i.ToString()))
            {
                surveyInfo.difficulty = i;
            }
            if (GUI.Button(new Rect(sch * 0.2f + sch * 0.07f * (i - 1), sch * 0.16f, sch * 0.06f, sch * 0.05f), surveyInfo.funFactor == i ? "[" + i + "]" : i.ToString()))
            {
                surveyInfo.funFactor = i;
            }
        }
        GUI.Label(new Rect(sch * 0.02f, sch * 0.26f, sch * 0.2f, sch * 0.05f), "Comment");
        surveyInfo.comment = GUI.TextArea(new Rect(sch * 0.02f, sch * 0.31f, sch * 0.56f, sch * 0.15f), surveyInfo.comment);
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.5f, sch * 0.2f, sch * 0.06f), "Submit"))
        {
            OpenMenu(false);
            EventManager.TriggerEvent(Events.SurveyFinished);
        }
        GUI.EndGroup();
    }
}
