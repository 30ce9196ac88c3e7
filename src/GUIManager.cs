using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUIManager : MonoBehaviour {

    public GameObject puzzleModeCanvas;
    public GameObject retryCanvas;
    public Image[] images;

    public int imageToDisable; // edited when we hit the enable image function

    private static GUIManager instance;

    private static Dictionary<string, int> bf;

    void Awake ()
    {
        instance = this;
    }
	
	// Update is called once per frame
	void Update () {

        // Canvas visibility follows the game state each frame. SetActive is only called when the
        // canvas differs from the state.
        if(GameManager.GetGameState() == GameState.puzzleMode && !puzzleModeCanvas.activeSelf)
        {
            // turn canvas on, because we are in puzzle mode
            puzzleModeCanvas.SetActive(true);
        }
        else if (GameManager.GetGameState() != GameState.puzzleMode && puzzleModeCanvas.activeSelf)
        {
            // turn it off since we're not in puzzle mode
            puzzleModeCanvas.SetActive(false);
        }

        if (GameManager.GetGameState() == GameState.failedLevel && !retryCanvas.activeSelf)
        {
            Debug.Log("Retry enable");
            retryCanvas.SetActive(true);
        }
        else if (GameManager.GetGameState() != GameState.failedLevel && retryCanvas.activeSelf)
        {
            retryCanvas.SetActive(false);
        }
	}

    // displays an image on screen given the name and the duration
    public static void DisplayImage(string imageName, int duration)
    {
        // Uses the instance set in Awake, so this throws if no GUIManager has awoken.
        instance.EnableImage(imageName, duration);
    }
    public void EnableImage(string imageName, int duration)
    {
        switch (imageName)
        {
            case "puzzleModeNoOverlap":
                // Index 0 of images must be the no-overlap icon.
                EnableImage(0);
                // duration is in seconds. Only the latest image index is kept for DisableImage.
                Invoke("DisableImage", duration);
                break;

            default:
                // Unknown names only log and show nothing.
                Utilities.DebugLog("NO SUCH GUI ICON!");
                break;
        }
    }
    private void EnableImage(int imageID)
    {
        images[imageID].enabled = true;
        imageToDisable = imageID;
    }
    private void DisableImage()
    {
        images[imageToDisable].enabled = false;
    }
}
