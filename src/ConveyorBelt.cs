/*
 * An editable conveyor belt whose length, end caps, direction and force are set in the editor and
 * saved. The length stretches the mesh, the selection collider and the box collider to the right
 * in one-unit steps while the left end stays fixed, by growing each size and shifting its offset
 * by half as much. Trigger callbacks track whether the player is on the belt; direction and force
 * are only stored, edited and saved here.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
public class ConveyorBelt : Prop
{
    public int length = 1;
    public GameObject mesh;
    public BoxCollider2D boxCollider;
    public GameObject endCapL;
    public GameObject endCapR;

    
    private float force;

    private bool dirRight;
    private bool onConveyor = false;
    public override void Initialize()
    {
        selectionCollider = this.GetComponent<BoxCollider2D>();
        canRotate = true;
        dirRight = true;
        force = 5f;
        onConveyor = false;
    }

    public override void Activate(bool activate)
    {
        isActivated = activate;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        // The label shows the mesh's x scale, which both buttons change in step with length.
        GUI.Label(new Rect(0, sch * 0.09f, sch * 0.2f, sch * 0.05f), "Length: " + (mesh.transform.localScale.x));
        if(GUI.Button(new Rect(sch * 0.2f,sch * 0.09f,sch*0.05f,sch *0.05f), ">"))
        {
            // Adding 1 to the width and 0.5 to the offset keeps the left edge still. A width of 1
            // at offset 0.5 becomes a width of 2 at offset 1, still starting at 0.
            length += 1;

            selectionCollider.size += new Vector2(1f , 0);
            selectionCollider.offset += new Vector2(0.5f, 0);
            boxCollider.size += new Vector2(1, 0);
            boxCollider.offset += new Vector2(0.5f, 0);
            mesh.transform.localScale += new Vector3(1, 0, 0);
            mesh.transform.localPosition += new Vector3(0.5f, 0, 0);
            endCapR.transform.localPosition += new Vector3(1f, 0, 0);
        }
        if(GUI.Button(new Rect(sch * 0.15f, sch * 0.09f, sch * 0.05f, sch * 0.05f), "<"))
        {
            // Shrinking stops once the mesh scale reaches 1, so the belt is never shorter than one
            // unit.
            if(mesh.transform.localScale.x > 1f)
            {
                length -= 1;

                selectionCollider.size += new Vector2(-1f, 0);
                selectionCollider.offset += new Vector2(-0.5f, 0);
                boxCollider.size += new Vector2(-1, 0);
                boxCollider.offset += new Vector2(-0.5f, 0);
                mesh.transform.localScale -= new Vector3(1, 0, 0);
                mesh.transform.localPosition -= new Vector3(0.5f, 0, 0);
                endCapR.transform.localPosition -= new Vector3(1f, 0, 0);
            }
        }
        endCapL.SetActive(GUI.Toggle(new Rect(0, sch * 0.12f, sch * 0.2f, sch * 0.035f), endCapL.activeSelf, "Left Endcap"));
        endCapR.SetActive(GUI.Toggle(new Rect(0, sch * 0.16f, sch * 0.2f, sch * 0.035f), endCapR.activeSelf, "Right Endcap"));
        dirRight = GUI.Toggle(new Rect(0, sch * 0.20f, sch * 0.25f, sch * 0.035f), dirRight, "Direction Right");

        // The slider runs from 5 to 20, and the result is rounded to two decimals. For example,
        // 7.346 becomes 734.6, then 735, then 7.35.
        force = (int)Mathf.Round(GUI.HorizontalSlider(new Rect(sch * 0.2f, sch * 0.24f, sch * 0.2f, sch * 0.025f), force, 5, 20) * 100) / 100f;
        GUI.Label(new Rect(0, sch * 0.24f, sch * 0.2f, sch * 0.1f), "Force: " + force);
    }

    public override void SetParameters(string[] data)
    {
        // Tokens are read as length, left cap, right cap, direction and force, the order GetInfo
        // writes them in.
        length = Utilities.IntParseFast(data[0]);
        var mscl = mesh.transform.localScale;
        var mpos = mesh.transform.localPosition;
        var erpos = endCapR.transform.localPosition;
        // Sets absolute values from length instead of stepping. A length of 3 gives a mesh scale
        // of 3 at x 1.5 and a selection collider of width 3 at offset 1.5.
        mesh.transform.localScale = new Vector3(length, mscl.y, mscl.z);
        mesh.transform.localPosition = new Vector3(length * 0.5f, mpos.y, 0f);

        Vector2 colliderSize = selectionCollider.size;
        Vector2 colliderOffset = selectionCollider.offset;
        selectionCollider.size = new Vector2(length, colliderSize.y);
        selectionCollider.offset = new Vector2(length * 0.5f, colliderOffset.y);

        colliderSize = boxCollider.size;
        colliderOffset = boxCollider.offset;
        // The new width depends on the collider's current width. Starting from width 1, a length
        // of 3 gives width 3 at offset 1.
        boxCollider.size = new Vector2(colliderSize.x - 1 + length, colliderSize.y);
        boxCollider.offset = new Vector2(length * 0.5f - 0.5f, colliderOffset.y);

        // The right cap sits at length + 0.1, while the buttons move it by 1 per step.
        endCapR.transform.localPosition = new Vector3(length + 0.1f, erpos.y, 0f);
        
        endCapL.SetActive(bool.Parse(data[1]));
        endCapR.SetActive(bool.Parse(data[2]));
        dirRight = bool.Parse(data[3]);
        force = float.Parse(data[4]);
    }

    public override string GetInfo()
    {
        char identifier = LevelSave.paramSepChar;
        return base.GetInfo() + identifier + length + identifier + endCapL.activeSelf + identifier + endCapR.activeSelf + identifier + dirRight + identifier + force;
    }

    public override void Reset()
    {
        // Reset only clears the player-on-belt flag.
        onConveyor = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.tag == "Player")
        {
            onConveyor = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        Utilities.DebugLog("exiting  " + other.name);
        if (other.tag == "Player")
        {
            Utilities.DebugLog("Player exiting");
            onConveyor = false;
        }
    }   
}
