using UnityEngine;

/// <summary>
/// What the player's character shows of its own: the indicator telling that puzzle mode can be used here.
/// </summary>
public class PlayerBrain : MonoBehaviour
{
    public GameObject puzzleIndicator;
    public float indicatorDuration = 3f;

    private static PlayerBrain instance;

    void Awake()
    {
        instance = this;
        puzzleIndicator.SetActive(false);
    }

    public static void DisplayPuzzleIndicator()
    {
        instance.puzzleIndicator.SetActive(true);
        instance.CancelInvoke("HidePuzzleIndicator");
        instance.Invoke("HidePuzzleIndicator", instance.indicatorDuration);
    }

    void HidePuzzleIndicator()
    {
        puzzleIndicator.SetActive(false);
    }
}
