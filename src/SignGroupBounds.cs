/*
 * Bounds prop that keeps a BoxCollider2D matched to its visible mesh. It resizes by the same
 * single-unit steps as BoundsBase and moves the collider with the mesh. When loaded from level
 * data, it insets the collider from every edge. Width and height are saved after the base info in
 * the order SetParameters reads them back.
 */
using UnityEngine;

public class SignGroupBounds : BoundsBase
{
    public BoxCollider2D boundsCollider;

    /// <summary>
    /// Overrides Initialize with an empty body and does not call the base version.
    /// </summary>
    public override void Initialize()
    {

    }

    public override void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0, sch * 0.09f, sch * 0.2f, sch * 0.05f), "Width: " + spriteMesh.transform.localScale.x);
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.09f, sch * 0.05f, sch * 0.05f), ">"))
        {
            bounds.width++;
            spriteMesh.transform.localScale += new Vector3(1f, 0f, 0f);
            spriteMesh.transform.localPosition += new Vector3(0.5f, 0f, 0f);
            // The collider moves by half a unit and grows by one, just like the mesh, so any inset
            // set by SetParameters stays the same on both sides.
            boundsCollider.transform.localPosition += new Vector3(0.5f, 0f, 0f);
            boundsCollider.size += new Vector2(1f, 0f);
        }
        if (GUI.Button(new Rect(sch * 0.15f, sch * 0.09f, sch * 0.05f, sch * 0.05f), "<"))
        {
            // The lower limit of 1 comes from the mesh scale, not from the collider, so the
            // collider is only as large as the mesh allows.
            if (spriteMesh.transform.localScale.x > 1)
            {
                bounds.width--;
                spriteMesh.transform.localScale -= new Vector3(1f, 0f, 0f);
                spriteMesh.transform.localPosition += new Vector3(-0.5f, 0f, 0f);
                boundsCollider.transform.localPosition += new Vector3(-0.5f, 0f, 0f);
                boundsCollider.size += new Vector2(-1f, 0f);
            }
        }

        GUI.Label(new Rect(0, sch * 0.15f, sch * 0.25f, sch * 0.05f), "Height: " + spriteMesh.transform.localScale.y);
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.15f, sch * 0.05f, sch * 0.05f), ">"))
        {
            bounds.height++;
            spriteMesh.transform.localScale += new Vector3(0f, 1f, 0f);
            spriteMesh.transform.localPosition += new Vector3(0f, 0.5f, 0f);
            boundsCollider.transform.localPosition += new Vector3(0f, 0.5f, 0f);
            boundsCollider.size += new Vector2(0f, 1f);
        }
        if (GUI.Button(new Rect(sch * 0.15f, sch * 0.15f, sch * 0.05f, sch * 0.05f), "<"))
        {
            if (spriteMesh.transform.localScale.y > 1)
            {
                bounds.height--;
                spriteMesh.transform.localScale -= new Vector3(0f, 1f, 0f);
                spriteMesh.transform.localPosition += new Vector3(0f, -0.5f, 0f);
                boundsCollider.transform.localPosition += new Vector3(0f, -0.5f, 0f);
                boundsCollider.size += new Vector2(0f, -1f);
            }
        }

        if (GUI.Button(new Rect(sch * 0.3f, sch * 0.2f, sch * 0.05f, sch * 0.05f), "^"))
        {
        }
        if (GUI.Button(new Rect(sch * 0.3f, sch * 0.3f, sch * 0.05f, sch * 0.05f), "V"))
        {
        }
        if (GUI.Button(new Rect(sch * 0.25f, sch * 0.25f, sch * 0.05f, sch * 0.05f), "<"))
        {

        }
        if (GUI.Button(new Rect(sch * 0.35f, sch * 0.25f, sch * 0.05f, sch * 0.05f), ">"))
        {

        }
    }

    /// <summary>
    /// offsetS is the total shrink of the collider and offsetP is half of it, the margin on each
    /// side.
    /// </summary>
    float offsetS = 0.72f;
    float offsetP = 0.36f;

    public override void SetParameters(string[] data)
    {
        bounds = new Rect(0, 0, Utilities.IntParseFast(data[0]), Utilities.IntParseFast(data[1]));
        Vector3 scale = spriteMesh.transform.localScale;
        spriteMesh.transform.localScale = new Vector3(bounds.width, bounds.height, scale.z);
        spriteMesh.transform.localPosition = new Vector3((bounds.width) * 0.5f, (bounds.height) * 0.5f,
            spriteMesh.transform.localPosition.z);

        // For a width of 4, the collider is 3.28 wide with its centre at 1.64 + 0.36 = 2.0. It
        // spans 0.36 to 3.64, centred on the mesh.
        Rect r = new Rect(0f, 0f, bounds.width - offsetS, bounds.height - offsetS);
        boundsCollider.transform.localPosition = new Vector2(r.width * 0.5f + offsetP, r.height * 0.5f + offsetP);
        boundsCollider.size = new Vector2(r.width, r.height);
    }

    public override string GetInfo()
    {
        char sep = LevelSave.paramSepChar;
        // Unlike NonResetZone, the sizes are appended as floats, without an int cast.
        return base.GetInfo() + sep + bounds.width + sep + bounds.height;
    }

}
