/*
 * Shows a one-line message box near the bottom of the screen and, while a question is pending, YES
 * and NO buttons in the middle. GetUsersAnswer is meant to be polled: the first call posts the
 * message, later calls return "wait" until a button sets the response, and the call that sees the
 * answer returns it and resets the state.
 */
using UnityEngine;

public class Console : MyEditorGUI
{
	static string consoleMessage;
	static bool prompt;
	static bool changed;
	static string response;

	static Console ()
	{
		consoleMessage = string.Empty;
		prompt = false;
		changed = false;
		response = "wait";
	}

	/// <summary>
	/// Returns "wait", "yes" or "no"; a new message is ignored while a prompt is already open.
	/// </summary>
	public static string GetUsersAnswer (string message)
	{
		
		if (! prompt)
		{
			consoleMessage = message;
			prompt = true;
		}

		// Read before the reset so the answer is returned exactly once, after which the next call
		// gives "wait" again.
		string res = response;

		if (changed)
		{
			consoleMessage = string.Empty;
			prompt = false;
			changed = false;
			response = "wait";
		}

		return res;
	}

	public override void GUIContents ()
	{
		GUI.BeginGroup (new Rect (scw * 0.42f, sch - sch * 0.05f, sch * 0.5f, sch * 0.05f));
		GUI.Box (new Rect (0f, 0f, sch * 0.5f, sch * 0.05f), string.Empty);
		GUI.Label (new Rect (0f, 0f, sch * 0.5f, sch * 0.05f), consoleMessage);
		GUI.EndGroup ();

		if (prompt)
		{
			if (GUI.Button (new Rect (scw * 0.5f - sch * 0.1f, sch * 0.5f, sch * 0.1f, sch * 0.05f), "YES"))
			{
				response = "yes";
				changed = true;
			}
			if (GUI.Button (new Rect (scw * 0.5f , sch * 0.5f, sch * 0.1f, sch * 0.05f), "NO"))
			{
				response = "no";
				changed = true;
			}
		}
	}
}
