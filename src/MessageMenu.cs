using UnityEngine;

/// <summary>
/// Shows a message in the middle of the screen for some seconds.
/// </summary>
public class MessageMenu : MonoBehaviour
{
    private static string message = string.Empty;
    private static float hideTime;

    public static void DisplayMessage(string text, float seconds)
    {
        message = text;
        hideTime = Time.time + seconds;
        Debug.Log("Message: " + text);
    }

    void OnGUI()
    {
        if (Time.time < hideTime)
        {
            GUI.Box(new Rect(Screen.width * 0.5f - Screen.height * 0.4f, Screen.height * 0.4f, Screen.height * 0.8f, Screen.height * 0.1f), message);
        }
    }
}
