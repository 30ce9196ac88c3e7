using UnityEngine;

public class LevelSelectionMenu : MonoBehaviour {

	private float listWidth;
	private float listHeight;

	private float wPadding;
	private float hPadding;

	public int gridWidth;
	private int gridHeight;

	public string[] levelList = new string[0];

	void Awake()
	{
		GameManager.InitialGameManager (GameMode.play);
	}

	void Start()
	{
		listWidth = Screen.width * 0.8f;
		listHeight = Screen.height * 0.8f;

		wPadding = Screen.width * 0.1f;
		hPadding = Screen.height * 0.2f;

		float levelCount = levelList.Length;
		float columns = gridWidth;

		// Rows are rounded up, so 7 levels in 3 columns give 3 rows. gridWidth must be above zero.
		gridHeight = Mathf.CeilToInt (levelCount / columns);
	}

	// Returns an empty string if nothing chosen, else returns the level file name
	public string DisplayLevels ()
	{
		// Loop through the buttons
		for (int i = 0; i < levelList.Length; i++)
		{
			// Make a grid of buttons
			if (GUI.Button (new Rect (i % gridWidth * (listWidth / gridWidth) + wPadding, i / gridWidth * (listHeight / gridHeight) + hPadding, listWidth / gridWidth, listHeight / gridHeight), levelList[i]))
			{
				// Call from OnGUI. Buttons fill row by row: index i goes to column i % gridWidth
				// and row i / gridWidth.
				return levelList[i] + ".txt";
			}
		}

		return string.Empty;
	}
}
