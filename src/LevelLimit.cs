/*
 * Boundary marker whose LimitDirection is its local up axis in world space, so it turns with the
 * prop's rotation.
 */
using UnityEngine;

public class LevelLimit : Prop {

    public Vector2 LimitDirection
    {
        get
        {
            return transform.TransformDirection(Vector2.up);
        }
    }

    public override void Initialize()
    {
        canRotate = true;
    }

    public override void Reset()
    {

    }
}
