/*
 * Makes a wall prop from a set of tiled sprite variants, of which only the one at index is shown.
 * The collider is sized to match, and both grow in one-unit steps. The properties GUI changes the
 * length and the variant, and UpdateWall rebuilds the sprite and collider from just the length and
 * the index. GetInfo writes the length and index, and SetParameters reads them back in the same
 * order.
 */
using UnityEngine;

public class Wall : Prop
{
    public TiledSpriteRenderer[] wallsList;
    public BoxCollider2D boxCollider;
    public int index;
    public bool displayWallsMenu;

    public int length;

    public override void Initialize()
    {
        index = 0;
        displayWallsMenu = false;
        length = 1;

        // Only the variant at index 0 is enabled here; the others keep whatever state they already
        // had.
        wallsList[index].enabled = true;

        canRotate = true;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        GUI.Label(new Rect(0, sch * 0.09f, sch * 0.2f, sch * 0.05f), "Length: " + length);

        if (GUI.Button(new Rect(sch * 0.2f, sch * 0.09f, sch * 0.05f, sch * 0.05f), ">"))
        {
            length += 1;
            wallsList[index].size += Vector2.right;
            boxCollider.size += Vector2.right;
            // Moving the offset half a unit keeps the left edge in place while the width grows by
            // one. For example, size 1 at offset 0.5 becomes size 2 at offset 1, still starting at
            // 0.
            boxCollider.offset = boxCollider.offset + new Vector2(0.5f,0f);
        }
        if (GUI.Button(new Rect(sch * 0.15f, sch * 0.09f, sch * 0.05f, sch * 0.05f), "<"))
        {
            // The length never drops below 1.
            if (length > 1)
            {
                length -= 1;
                wallsList[index].size -= Vector2.right;
                boxCollider.size -= Vector2.right;
                boxCollider.offset = boxCollider.offset - new Vector2(0.5f, 0f);
            }
        }

        if (GUI.Button(new Rect(0, sch * 0.14f, sch * 0.2f, sch * 0.05f), wallsList[index].name))
        {
            displayWallsMenu = true;
        }
        if (displayWallsMenu)
        {
            for (int i = 0; i < wallsList.Length; i++)
            {
                if (GUI.Button(new Rect(sch * 0.02f, sch * 0.19f + sch * 0.05f * i, sch * 0.2f, sch * 0.05f), wallsList[i].name))
                {
                    UpdateWall(length, i);
                    displayWallsMenu = false;
                }
            }
        }
    }

    /// <summary>
    /// The parameter hides the field, so this.index is the old variant, which is disabled before
    /// the field is overwritten.
    /// </summary>
    private void UpdateWall(int wallLength, int index)
    {
        wallsList[this.index].enabled = false;
        this.index = index;
        length = wallLength;
        wallsList[index].enabled = true;
        wallsList[index].size = Vector2.right * wallLength;
        boxCollider.size = new Vector2(wallLength, boxCollider.size.y);
        // An offset of half the length puts the collider's left edge at the local origin.
        boxCollider.offset = new Vector2(0.5f * wallLength, boxCollider.offset.y);
        Vector3 pos = boxCollider.transform.localPosition;
        // The collider's y position and y scale follow the chosen variant, so variants of
        // different heights fit.
        boxCollider.transform.localPosition = new Vector3(pos.x, wallsList[index].transform.localPosition.y, pos.z);
        Vector3 scale = boxCollider.transform.localScale;
        boxCollider.transform.localScale = new Vector3(scale.x, wallsList[index].transform.localScale.y, scale.z);
    }

    public override void SetParameters(string[] data)
    {
        // data[0] is the length and data[1] is the variant index, the order that GetInfo writes.
        UpdateWall(Utilities.IntParseFast(data[0]), Utilities.IntParseFast(data[1]));
    }

    public override string GetInfo()
    {
        char paramSep = LevelSave.paramSepChar;
        return base.GetInfo() + paramSep + length + paramSep + index;
    }

    public override void Reset()
    {
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();

        // Shrinking to length 1 before hiding every variant leaves the sprite and collider at
        // their base size.
        UpdateWall(1, index);

        for (int i = 0; i < wallsList.Length; i++)
        {
            wallsList[i].enabled = false;
        }

    }


}
