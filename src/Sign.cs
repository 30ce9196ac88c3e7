/*
 * Gives sign pieces a colour from a fixed palette and toggles their outline and highlight sprites;
 * each setter skips a renderer that isn't assigned.
 */
using UnityEngine;

/// <summary>
/// Base of the sign pieces the player walks on (fillers, corners, portals): their colour,
/// highlight and outline in puzzle mode.
/// </summary>
public abstract class Sign : Prop
{
    public enum SignColor
    {
        green,
        blue,
        yellow,
        brown
    }

    /// <summary>
    /// Indexed by the SignColor value, so the entries must stay in the enum's order: green, blue,
    /// yellow, brown.
    /// </summary>
    static readonly Color[] colors =
    {
        new Color(0f, 0.45f, 0.25f),
        new Color(0.05f, 0.25f, 0.6f),
        new Color(1f, 0.8f, 0f),
        new Color(0.4f, 0.25f, 0.1f)
    };

    [Header("Sign")]
    public SpriteRenderer spriteRenderer;
    public SpriteRenderer outline;
    public SpriteRenderer highlight;
    public SignColor signColor;

    public void SetColor(SignColor color)
    {
        signColor = color;
        if (spriteRenderer)
        {
            spriteRenderer.color = colors[(int)color];
        }
    }

    public void EnableHighlight(bool enable)
    {
        if (highlight)
        {
            highlight.enabled = enable;
        }
    }

    public void EnableOutline(bool enable, bool sortAbove)
    {
        if (outline)
        {
            outline.enabled = enable;
            if (sortAbove && spriteRenderer)
            {
                // Places the outline one sorting order above the main sprite, e.g. 3 becomes 4;
                // without sortAbove the outline keeps its order.
                outline.sortingOrder = spriteRenderer.sortingOrder + 1;
            }
        }
    }
}
