/*
 * A sign that can be rotated and whose Reset does nothing.
 */
using UnityEngine;

public class SignInnerCorner : Sign
{
    void Start()
    {
        canRotate = true;
    }

    public override void Reset() { }
}
