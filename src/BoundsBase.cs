/*
 * Rectangular editor prop that anchors its bounds at its own transform position. Width and height
 * are resized with on-screen buttons or loaded from level data. The visible spriteMesh is scaled
 * to the size and kept centred inside the rectangle, so its bottom-left corner stays on the
 * transform.
 */
using UnityEngine;

public class BoundsBase : Prop 
{
    public GameObject spriteMesh;
    /// <summary>
    /// Only width and height are used. The min/max getters and GetBound take the x and y from the
    /// transform instead.
    /// </summary>
    public Rect bounds = new Rect(0, 0, 1, 1);

    public float GetXMin
    {
        get
        {
            return transform.position.x;
        }
    }

    /// <summary>
    /// With the transform at x=3 and a width of 4, this returns 7.
    /// </summary>
    public float GetXMax
    {
        get
        {
            return transform.position.x + bounds.width;
        }
    }

    public float GetYMin
    {
        get
        {
            return transform.position.y;
        }
    }

    public float GetYMax
    {
        get
        {
            return transform.position.y + bounds.height;
        }
    }

    public Rect GetBound()
    {
        return new Rect(transform.position.x,
                        transform.position.y,
                        bounds.width,
                        bounds.height);
    }

    /// <summary>
    /// Layout is measured in fractions of the screen height sch for both x and y. The labels show
    /// the mesh scale, which the buttons keep equal to the bounds size.
    /// </summary>
    public override void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0, sch * 0.09f, sch * 0.2f, sch * 0.05f), "Width: " + spriteMesh.transform.localScale.x);
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.09f, sch * 0.05f, sch * 0.05f), ">"))
        {
            bounds.width++;
            // The mesh pivot is its centre, so growing it by 1 and moving it by 0.5 keeps its left
            // edge fixed. For example, a scale of 3 at local x 1.5 spans 0 to 3.
            spriteMesh.transform.localScale += new Vector3(1f, 0f, 0f);
            spriteMesh.transform.localPosition += new Vector3(0.5f, 0f, 0f);
        }
        if (GUI.Button(new Rect(sch * 0.15f, sch * 0.09f, sch * 0.05f, sch * 0.05f), "<"))
        {
            // Shrinking stops at a size of 1, so the bounds never reach zero or negative width.
            if (spriteMesh.transform.localScale.x > 1)
            {
                bounds.width--;
                spriteMesh.transform.localScale -= new Vector3(1f, 0f, 0f);
                spriteMesh.transform.localPosition += new Vector3(-0.5f, 0f, 0f);
            }
        }

        GUI.Label(new Rect(0, sch * 0.15f, sch * 0.25f, sch * 0.05f), "Height: " + spriteMesh.transform.localScale.y);
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.15f, sch * 0.05f, sch * 0.05f), ">"))
        {
            bounds.height++;
            spriteMesh.transform.localScale += new Vector3(0f, 1f, 0f);
            spriteMesh.transform.localPosition += new Vector3(0f, 0.5f, 0f);
        }
        if (GUI.Button(new Rect(sch * 0.15f, sch * 0.15f, sch * 0.05f, sch * 0.05f), "<"))
        {
            if (spriteMesh.transform.localScale.y > 1)
            {
                bounds.height--;
                spriteMesh.transform.localScale -= new Vector3(0f, 1f, 0f);
                spriteMesh.transform.localPosition += new Vector3(0f, -0.5f, 0f);
            }
        }
    }

    public override void SetParameters(string[] data)
    {
        // data[0] is the width and data[1] the height, both parsed as integers. The rect's x and y
        // are reset to 0.
        bounds = new Rect(0, 0, Utilities.IntParseFast(data[0]), Utilities.IntParseFast(data[1]));
        Vector3 scale = spriteMesh.transform.localScale;
        spriteMesh.transform.localScale = new Vector3(bounds.width, bounds.height, scale.z);
        // Centres the mesh at half the size. A 4 by 2 bounds puts the mesh at local (2, 1).
        spriteMesh.transform.localPosition = new Vector3((bounds.width) * 0.5f, (bounds.height) * 0.5f, 
            spriteMesh.transform.localPosition.z);
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
    }

    public override void Reset()
    {
    }

}
