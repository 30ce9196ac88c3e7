/*
 * Builds a one-way platform whose width in tiles and end caps are set in the editor and saved as
 * length, left cap and right cap. While activated, Update checks each frame for the Drop button or
 * the down arrow. If the platform is the one nearest the player's feet and the player is grounded,
 * it moves to a layer the player passes through. After disableTime seconds it goes back to
 * Ground/Top.
 */
using UnityEngine;

public class Platform : Actionable
{
    public TiledSpriteRenderer sprite;
    public GameObject endCapL;
    public GameObject endCapR;

    /// <summary>
    /// Width in tiles; the editor keeps it at 1 or more.
    /// </summary>
    public int length = 1;
    public float disableTime = 0.2f; // waiting time before re-enabling platform collision after fall through
    public bool dropping;
    public DynamicObject dynamicObject;

    /// <summary>
    /// attached to instantiated object
    /// </summary>
    public override void Initialize()
    {
        canRotate = false;
        dynamicObject = GetComponentInChildren<DynamicObject>();
        dropping = false;
    }

    public override void Activate(bool activate)
    {
        isActivated = activate;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0 * scw, 0.09f * sch, 0.2f * sch, 0.05f * sch), "Length: " + length);
        // Each added tile widens the collider by 1 and shifts its centre by 0.5, so the left edge
        // stays put while the sprite and right cap grow by one unit.
        if (GUI.Button(new Rect(0.2f * sch, 0.09f * sch, 0.05f * sch, 0.05f * sch), ">"))
        {
            length += 1;
            selectionCollider.size = selectionCollider.size + new Vector2(1, 0);
            selectionCollider.offset = selectionCollider.offset + new Vector2(0.5f, 0);
            sprite.size += Vector2.right;
            endCapR.transform.localPosition += new Vector3(1f, 0f);
        }
        if (GUI.Button(new Rect(0.15f * sch, 0.09f * sch, 0.05f * sch, 0.05f * sch), "<"))
        {
            if (length > 1)
            {
                length -= 1;
                selectionCollider.size = selectionCollider.size + new Vector2(-1, 0);
                selectionCollider.offset = selectionCollider.offset + new Vector2(-0.5f, 0);
                sprite.size -= 1 * Vector2.right;
                endCapR.transform.localPosition -= new Vector3(1f, 0f);
            }
        }
        // End caps are shown or hidden through their active flags, which GetInfo saves.
        endCapL.SetActive(GUI.Toggle(new Rect(0f * scw, 0.12f * sch, 0.2f * sch, 0.03f * sch), endCapL.activeSelf, "Left Endcap"));
        endCapR.SetActive(GUI.Toggle(new Rect(0f * scw, 0.15f * sch, 0.2f * sch, 0.03f * sch), endCapR.activeSelf, "Right Endcap"));
    }

    public override void SetParameters(string[] data)
    {
        // Fields are length, then the left and right cap flags, matching GetInfo.
        length = Utilities.IntParseFast(data[0]);
        UpdateLength();
        endCapL.SetActive(bool.Parse(data[1]));
        endCapR.SetActive(bool.Parse(data[2]));
    }

    /// <summary>
    /// Sets sprite, collider and right cap from length outright: length 3 gives a collider 3 wide
    /// centred at 1.5 and the cap at x 3.1.
    /// </summary>
    public void UpdateLength()
    {
        Vector3 p = endCapR.transform.localPosition;
        sprite.size = Vector2.right * length;
        Vector3 old = selectionCollider.size;
        Vector3 off = selectionCollider.offset;
        selectionCollider.size = new Vector3(length, old.y);
        selectionCollider.offset = new Vector3(length * 0.5f, off.y);
        endCapR.transform.localPosition = new Vector3(length + 0.1f, p.y);
    }

    public override string GetInfo()
    {
        char ps = LevelSave.paramSepChar;
        return base.GetInfo() + ps + length + ps + endCapL.activeSelf + ps + endCapR.activeSelf;
    }

    public override void UpdateSim()
    {
    }

    void Update()
    {
        if (isActivated)
        {
            PressedDown();
        }
    }

    void PressedDown()
    {
        if (InputManager.GetButtonDown("Drop") || Input.GetKeyDown(KeyCode.DownArrow))
        {
            // Only the platform nearest the player's feet drops, and only while the player is
            // grounded.
            if (PlayerMotor.ClosestToFeetInstanceID() == selectionCollider.gameObject.GetInstanceID() && PlayerMotor.IsGrounded())
            {
                DisablePlatform();
                // EnablePlatform is called by name after disableTime seconds, so renaming it
                // breaks the restore.
                Invoke("EnablePlatform", disableTime);
                dropping = true;
            }
        }
    }

    void DisablePlatform()
    {
        if (dropping)
        {
            dropping = false;
        }
        // The playerNoCollide layer lets the player fall through until EnablePlatform puts the
        // platform back on Ground/Top.
        gameObject.layer = LayerMask.NameToLayer("playerNoCollide");
    }

    void EnablePlatform()
    {
        gameObject.layer = LayerMask.NameToLayer("Ground/Top");
    }

    public override void Reset()
    {

    }

    public override void OnDestroyProp()
    {        
        base.OnDestroyProp();
        // A removed platform is shrunk back to one tile.
        length = 1;
        UpdateLength();
    }

}
