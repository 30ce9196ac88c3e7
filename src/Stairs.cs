/*
 * A rotatable prop with no parameters of its own, so its editor panel is empty and its saved info
 * is the base prop's.
 */
using UnityEngine;

public class Stairs : Prop
{
    void Start()
    {
        canRotate = true;
    }

    public override void PropertiesGUI(float scw, float sch)
    {
        
    }

    public override void SetParameters(string[] data)
    {
        
    }

    public override string GetInfo()
    {
        return base.GetInfo();
    }

    public override void Reset() { }

}
