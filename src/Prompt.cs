/*
 * Shows one of several prompt objects, picked by index, and controls whether it is visible when
 * play starts. The editor GUI sets the prompt and the enableOnPlay flag, which GetInfo saves and
 * SetParameters reads back in that order. Activate and Reset show or hide the chosen prompt from
 * enableOnPlay only while isCompleted is false. Function toggles it and sets isCompleted, so later
 * activations leave it as Function left it.
 */
using UnityEngine;

public class Prompt : Prop {
    public GameObject[] prompts;
    /// <summary>
    /// Selected entry in prompts; it must be a valid position in the array.
    /// </summary>
    int index;
    bool enableOnPlay;
    bool displayPromptMenu;
    Vector2 scrollView;

    public override void Initialize()
    {
        index = 0;
        displayPromptMenu = false;
        canRotate = true;
    }

    public override void Activate(bool activate)
    {
        base.Activate(activate);
        if (isCompleted == false)
        {
            if (enableOnPlay)
            {
                prompts[index].SetActive(true);
            }
            else
            {
                prompts[index].SetActive(false);
            }
        }
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        enableOnPlay = GUI.Toggle(new Rect(0f * scw, 0.1f * sch, 0.3f * sch, 0.05f * sch), enableOnPlay, "Enable On Play");

        if (GUI.Button(new Rect(0f * scw, 0.14f * sch, 0.2f * sch, 0.05f * sch), prompts[index].name))
        {
            displayPromptMenu = true;
        }
        

                // The list is drawn in a scroll view one button tall per prompt; picking one
                // switches the prompt and closes the list.
                if (displayPromptMenu)
        {
            scrollView = GUI.BeginScrollView(new Rect(0.02f * sch, 0.19f * sch, 0.35f * sch, 0.2f * sch), scrollView, new Rect(0f, 0f, 0.2f * sch, 0.05f * sch * prompts.Length));
            for (int i = 0; i < prompts.Length; i++)
            {
                if (GUI.Button(new Rect(0f,  0.05f * sch * i, 0.2f * sch, 0.05f * sch), prompts[i].name))
                {
                    UpdatePrompt(i);
                    displayPromptMenu = false;
                }
            }
            GUI.EndScrollView();
        }

    }

    void UpdatePrompt(int index)
    {
        // The old prompt is hidden first, so only the chosen one stays visible.
        prompts[this.index].SetActive(false);
        this.index = index;
        prompts[index].SetActive(true);
        
    }

    public override void Function(Objectt caller)
    {
        Utilities.DebugLog("FUNCTION");
        prompts[index].SetActive(!prompts[index].activeSelf);
        isCompleted = true;
    }

    public override void SetParameters(string[] data)
    {
        index = Utilities.IntParseFast(data[0]);
        enableOnPlay = bool.Parse(data[1]);
        // In the editor the chosen prompt is always shown, so it stays visible while the level is
        // edited.
        if (GameManager.GetGameMode() == GameMode.editor)
        {
            prompts[index].SetActive(true);
        }
        else
        {
            if (enableOnPlay)
            {
                prompts[index].SetActive(true);
            }
            else
            {
                prompts[index].SetActive(false);
            }
        }
    }

    public override string GetInfo()
    {
        char ps = LevelSave.paramSepChar;
        return base.GetInfo() + ps + index + ps + enableOnPlay;
    }

    public override void Reset()
    {
        if (isCompleted == false)
        {
            if (enableOnPlay)
            {
                prompts[index].SetActive(true);
            }
            else
            {
                prompts[index].SetActive(false);
            }
        }
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        // The chosen prompt is hidden when the prop is removed.
        prompts[index].SetActive(false);
    }
}
