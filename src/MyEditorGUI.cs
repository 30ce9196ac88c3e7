/*
 * Base class for immediate-mode editor panels: each instance adds itself to a shared static array
 * on Awake and removes itself on destroy, and DisplayEditorGUIs calls GUIContents on every
 * registered panel. Awake also records the screen size in scw and sch for subclass layout.
 */
using UnityEngine;

public class MyEditorGUI : MonoBehaviour
{
	protected static float				scw;
	protected static float				sch;
	protected static MyEditorGUI[]		guis = new MyEditorGUI[0];


	public static void DisplayEditorGUIs ()
	{
		for (int i = 0; i < guis.Length; i++)
		{
			guis[i].GUIContents ();
		}
	}


	void Awake ()
	{
		Init ();

		scw = Screen.width;
		sch = Screen.height;
	}

	/// <summary>
	/// An override that skips base.Init leaves the panel out of guis.
	/// </summary>
	protected virtual void Init ()
	{
		guis = Utilities.AddElementToArray (guis, this);
	}

	void OnDestroy ()
	{
		guis = Utilities.RemoveElement (guis, this);
	}

	public virtual void GUIContents ()
	{
	}
}
