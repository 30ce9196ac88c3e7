/*
 * Holds the puzzle camera's framing for one level: PuzzleCamera centres on this prop's position
 * and uses zoom as its orthographic size. Zoom is saved after the base prop parameters, with
 * invariant culture so the decimal point reads back the same in any locale.
 */
using UnityEngine;

/// <summary>
/// Where the puzzle camera looks at the level from, and how much of it it shows; one per level.
/// </summary>
public class PuzzleCamAnchor : Prop
{
    public float defaultZoom = 20f;
    public float zoom = 20f;

    public override void Initialize()
    {
        base.Initialize();
        canRotate = false;
        zoom = defaultZoom;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    public override void SetParameters(string[] data)
    {
        // An empty data array falls back to defaultZoom; otherwise the first extra parameter is
        // the saved zoom.
        zoom = data.Length > 0 ? float.Parse(data[0], System.Globalization.CultureInfo.InvariantCulture) : defaultZoom;
    }

    public override string GetInfo()
    {
        return base.GetInfo() + LevelSave.paramSepChar + zoom.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0, sch * 0.09f, sch * 0.2f, sch * 0.05f), "Zoom: " + zoom);
        // The slider result is rounded, so zoom set here is a whole number from 5 to 60, e.g. 12.6
        // becomes 13.
        zoom = Mathf.Round(GUI.HorizontalSlider(new Rect(sch * 0.2f, sch * 0.09f, sch * 0.2f, sch * 0.05f), zoom, 5f, 60f));
    }

    public override void Reset()
    {
    }
}
