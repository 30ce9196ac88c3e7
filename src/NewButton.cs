/*
 * Prompts for a new level file name with a text field and CREATE and Cancel buttons, then passes
 * the trimmed name to EditorMode.NewLevelButtonSubmitted. GetNameAndCreateFile starts a loop
 * repeating every 0.2 s that opens the prompt and waits for changed; GUIContents draws the prompt
 * and sets changed when CREATE is pressed with a valid name. Cancel closes the prompt and stops
 * the loop without submitting.
 */
using UnityEngine;

public class NewButton : MyEditorGUI
{
	const int							MAXFILELENGTH                                                                                                   = 25;
	const int							MINFILELENGTH                                                                                                   = 3;

	static bool							prompt;
	static bool							changed;
	static string						fileName;
	static NewButton					instance;


	/// <summary>
	/// instance is assigned here, so calling GetNameAndCreateFile before Start has run throws.
	/// </summary>
	void Start ()
	{
		fileName = string.Empty;
		instance = this;
	}

	public static void GetNameAndCreateFile ()
	{
		instance.InvokeRepeating ("GetNameAndCreateFileLoop", 0f, 0.2f);
	}

	void GetNameAndCreateFileLoop ()
	{
		if (! prompt)
		{
			prompt = true;
		}

		if (changed)
		{
			prompt = false;
			changed = false;
			// The loop stops before submitting so the name is handed over only once.
			CancelInvoke ();

			EditorMode.NewLevelButtonSubmitted (fileName);
		}
	}

	public override void GUIContents ()
	{
		if (prompt)
		{
			fileName = GUI.TextField (new Rect (scw * 0.5f - sch * 0.2f, sch * 0.5f, sch * 0.4f, sch * 0.05f), fileName, MAXFILELENGTH);
			
			// The name must be longer than MINFILELENGTH after removing carriage returns and
			// trimming, so at least 4 characters; " ab c " trims to "ab c" and passes. The text
			// field caps input at 25 characters.
			if (GUI.Button (new Rect (scw * 0.5f - sch * 0.2f, sch * 0.55f, sch * 0.2f, sch * 0.05f), "CREATE") && fileName.Replace ("\r", string.Empty).Trim ().Length > MINFILELENGTH)
			{
				fileName = fileName.Replace ("\r", string.Empty).Trim ();
				changed = true;
			}
			if (GUI.Button (new Rect (scw * 0.5f , sch * 0.55f, sch * 0.2f, sch * 0.05f), "Cancel"))
			{
				prompt = false;
				CancelInvoke ();
			}
		}
	}
}
