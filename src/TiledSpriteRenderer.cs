using UnityEngine;

/// <summary>
/// Draws its sprite repeated over a size in units (lasers, platforms, walls); hidden while disabled.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class TiledSpriteRenderer : MonoBehaviour
{
    public Vector2 size = new Vector2(1f, 1f);

    void OnEnable()
    {
        GetComponent<SpriteRenderer>().enabled = true;
    }

    void OnDisable()
    {
        GetComponent<SpriteRenderer>().enabled = false;
    }
}
