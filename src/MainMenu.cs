/*
 * Menu actions that switch to a named scene with a single-mode load or quit the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{

	public void LoadScene (string sceneName)
	{
		SceneManager.LoadScene (sceneName);
	}

	public void Quit ()
	{
		Application.Quit ();
	}
}
