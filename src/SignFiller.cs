/*
 * Keeps a resizable filler sign whose mesh grows from its lower-left corner, and tracks every
 * registered filler in one static array so their draw order can be changed together. Instances
 * join the array from both Initialize and Start, leave it on destroy or on Reset outside play
 * mode, and MoveSignFillersForward walks the array. Width and height follow the base info in
 * GetInfo, and SetParameters reads them back in the same order to rebuild the mesh scale and
 * position.
 */
using UnityEngine;

public class SignFiller : Sign
{
    public GameObject mesh;

    /// <summary>
    /// Shared by all fillers; it starts empty, so MoveSignFillersForward does nothing until one
    /// registers.
    /// </summary>
    static SignFiller[] signFillers = new SignFiller[0];

    int width = 1;
    int height = 1;

    public override void Initialize()
    {
        AddSignFiller(this);
    }

    void Start()
    {
        canRotate = false;
        AddSignFiller(this);
    }

    static void AddSignFiller(SignFiller newSignFiller)
    {
        Utilities.DebugLog("Add a new signFiller" + SignFiller.signFillers.Length);
        // Initialize and Start both call this, so the contains check keeps an instance from being
        // listed twice.
        if (!Utilities.ArrayContains(SignFiller.signFillers, newSignFiller))
        {
            SignFiller.signFillers = Utilities.AddElementToArray(SignFiller.signFillers, newSignFiller);
            Utilities.DebugLog("Added a new signFiller" + SignFiller.signFillers.Length);
        }
    }

    static void RemoveSignFiller(SignFiller signFiller)
    {
        if (Utilities.ArrayContains(SignFiller.signFillers, signFiller))
        {
            SignFiller.signFillers = Utilities.RemoveElement(SignFiller.signFillers, signFiller);
        }
    }

    public static void MoveSignFillersForward(bool value)
    {
        if (signFillers.Length <= 0) return;

        // The order is 2 when value is true and 1 when false, and the same order goes on every
        // registered filler's renderer.
        int orderAmount = value ? 2 : 1;

        for (int i = 0; i < signFillers.Length; i++)
        {
            signFillers[i].spriteRenderer.sortingOrder = orderAmount;
        }
    }

    public override void PropertiesGUI(float scw, float sch)
    {

        GUI.Label(new Rect(0 * scw, 0.09f * sch, 0.2f * sch, 0.05f * sch), ("Width: " + mesh.transform.localScale.x));
        if (GUI.Button(new Rect(0.2f * sch, 0.09f * sch, 0.05f * sch, 0.05f * sch), ">"))
        {
            width++;
            mesh.transform.localScale += new Vector3(1f, 0f, 0f);
            // The mesh is centered in its parent, so moving half a unit per added unit keeps its
            // left edge fixed: width 2 centered at 1 spans 0 to 2, and width 3 centered at 1.5
            // spans 0 to 3.
            mesh.transform.localPosition += new Vector3(0.5f, 0f, 0f);
        }
        if (GUI.Button(new Rect(0.15f * sch, 0.09f * sch, 0.05f * sch, 0.05f * sch), "<"))
        {
            // Width never drops below 1; the height buttons below follow the same rule.
            if (mesh.transform.localScale.x > 1)
            {
                width--;
                mesh.transform.localScale -= new Vector3(1f, 0f, 0f);
                mesh.transform.localPosition += new Vector3(-0.5f, 0f, 0f);
            }
        }

        GUI.Label(new Rect(0 * scw, 0.12f * sch, 0.2f * sch, 0.05f * sch), ("Height: " + mesh.transform.localScale.y));
        if (GUI.Button(new Rect(0.2f * sch, 0.12f * sch, 0.05f * sch, 0.05f * sch), ">"))
        {
            height++;
            mesh.transform.localScale += new Vector3(0f, 1f, 0f);
            mesh.transform.localPosition += new Vector3(0f, 0.5f, 0f);
        }
        if (GUI.Button(new Rect(0.15f * sch, 0.12f * sch, 0.05f * sch, 0.05f * sch), "<"))
        {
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

        //set the mesh scale and center in its own entity.
        Vector3 tempScale = mesh.transform.localScale;
        mesh.transform.localScale = new Vector3(width, height, tempScale.z);
        // Uses the same centering as the editor buttons: width 4 and height 2 give local position
        // (2, 1).
        mesh.transform.localPosition = new Vector3(width * 0.5f, height * 0.5f, mesh.transform.localPosition.z);
    }

    public override string GetInfo()
    {
        char paramSep = LevelSave.paramSepChar;
        return base.GetInfo() + paramSep + width + paramSep + height;
    }

    public override void Reset()
    {
        // In play mode the filler stays registered across resets.
        if (GameManager.GetGameMode() != GameMode.play)
        {
            RemoveSignFiller(this);
        }
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        RemoveSignFiller(this);
    }
}
