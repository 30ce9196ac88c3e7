/*
 * Scenery prop that can be rotated; activating it only records the flag.
 */
using UnityEngine;

public class BackgroundProp : Prop
{
    void Start()
    {
        canRotate = true;
    }

    void Awake()
    {

    }

    public override void Activate(bool activate)
    {
        isActivated = activate;      
    }

    public override void Reset()
    {

    }

}
