/*
 * A crusher prop that only enables rotation and records activation. Its Reset and Update are
 * empty.
 */
using Ionic.Zip;
using UnityEngine;

public class Crusher : Prop
{
    public Transform mesh;
    public GameObject player;
    public override void Initialize()
    {
        canRotate = true;
    }

    public override void Activate(bool activate)
    {
        isActivated = activate;
    }

    public override void Reset()
    {

    }

    void Update()
    {
      
    }
}
