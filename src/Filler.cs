/*
 * Resizable rectangular block whose mesh is scaled in whole units while its bottom-left corner
 * stays at the prop origin. The editor buttons and SetParameters change the width and height
 * counters together with the mesh scale, and GetInfo saves only the counters, so the two must stay
 * in step.
 */
using UnityEngine;

public class Filler : Prop {
    public GameObject mesh;
    /// <summary>
    /// Saved by GetInfo; the labels show the mesh scale instead.
    /// </summary>
    int width = 1;
    int height = 1;

    public override void Initialize()
    {
        canRotate = false;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0f, sch * 0.09f, sch * 0.2f, sch * 0.05f), "Width: " + mesh.transform.localScale.x);
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.09f, sch * 0.05f, sch * 0.05f), ">"))
        {
            width++;
            // Each unit of growth moves the center half a unit, so the left edge stays fixed:
            // width 1 to 2 gives scale 2 and center x 0.5 to 1.0.
            mesh.transform.localScale += new Vector3(1f, 0f, 0f);
            mesh.transform.localPosition += new Vector3(0.5f, 0f, 0f);
        }
        if (GUI.Button(new Rect(sch * 0.15f, sch * 0.09f, sch * 0.05f, sch * 0.05f), "<"))
        {
            // Width never drops below 1.
            if (mesh.transform.localScale.x > 1)
            {
                width--;
                mesh.transform.localScale -= new Vector3(1f, 0f, 0f);
                mesh.transform.localPosition += new Vector3(-0.5f, 0f, 0f);
            }
        }

        GUI.Label(new Rect(0f, sch * 0.12f, sch * 0.2f, sch * 0.05f), "Height: " + mesh.transform.localScale.y);
        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.12f, sch * 0.05f, sch * 0.05f), ">"))
        {
            height++;
            mesh.transform.localScale += new Vector3(0f, 1f, 0f);
            mesh.transform.localPosition += new Vector3(0f, 0.5f, 0f);
        }
        if (GUI.Button(new Rect(sch * 0.15f, sch * 0.12f, sch * 0.05f, sch * 0.05f), "<"))
        {
            // Height never drops below 1.
            if (mesh.transform.localScale.y > 1)
            {
                height--;
                mesh.transform.localScale -= new Vector3(0f, 1f, 0f);
                mesh.transform.localPosition += new Vector3(0f, -0.5f, 0f);
            }
        }
    }

    public override void SetParameters(string[] data)
    {
        width = Utilities.IntParseFast(data[0]);
        height = Utilities.IntParseFast(data[1]);

        Vector3 startScale = mesh.transform.localScale;
        mesh.transform.localScale = new Vector3(width, height, startScale.z);
        // Center at half the size, matching what the step buttons produce: width 3 and height 2
        // give position (1.5, 1).
        mesh.transform.localPosition = new Vector3(width * 0.5f, height * 0.5f, mesh.transform.localPosition.z);
    }

    public override string GetInfo()
    {
        //width, height
        return base.GetInfo() + LevelSave.paramSepChar + width + LevelSave.paramSepChar + height;
    }

    public override void Reset()
    {

    }
}
