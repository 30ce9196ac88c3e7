using UnityEngine;

/// <summary>
/// The frame rate: the current one, its average while recording, an FPS counter on screen, and the
/// FPSDrop event when it falls under the threshold.
/// </summary>
public class FPSMenu : MonoBehaviour
{
    public float dropThreshold = 30f;

    private float fps;
    private bool showFPS;
    private bool recording;
    private float recordedSum;
    private int recordedFrames;
    private bool dropped;

    public float FPS
    {
        get { return fps; }
    }

    public void ShowFPS(bool value)
    {
        showFPS = value;
    }

    public void StartRecordingAverageFPS()
    {
        recording = true;
        recordedSum = 0f;
        recordedFrames = 0;
    }

    /// <summary>Stops recording and returns the average frame rate since it started.</summary>
    public int StopRecordingAverageFPS()
    {
        recording = false;
        return recordedFrames > 0 ? Mathf.RoundToInt(recordedSum / recordedFrames) : Mathf.RoundToInt(fps);
    }

    void Update()
    {
        fps = 1f / Time.deltaTime;
        if (recording)
        {
            recordedSum += fps;
            recordedFrames++;
        }
        if (fps < dropThreshold && !dropped)
        {
            dropped = true;
            EventManager.TriggerEvent(Events.FPSDrop);
        }
        else if (fps >= dropThreshold)
        {
            dropped = false;
        }
    }

    void OnGUI()
    {
        if (showFPS)
        {
            GUI.Label(new Rect(Screen.width - Screen.height * 0.15f, Screen.height * 0.9f, Screen.height * 0.15f, Screen.height * 0.05f), "FPS: " + Mathf.RoundToInt(fps));
        }
    }
}
