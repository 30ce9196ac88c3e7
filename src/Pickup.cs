using UnityEngine;

/// <summary>
/// Where the player holds what it picked up.
/// </summary>
public static class Pickup
{
    public static Vector2 GetHandPosition()
    {
        return Hands.HeldPosition();
    }
}
