/*
 * A base class for carryable actionables that remembers the sign group the object started in.
 * Reset moves it back to that group and to its default position, and the pickup, drop and portal
 * hooks are empty for subclasses to fill.
 */
using UnityEngine;

public class Carryable : Actionable
{
    [Header("Carryable")]
    public int originalSGID;
    public override void OverrideSignGroupID(int SGID)
    {
        // Both fields are updated, so a later Reset treats the new group as the object's home.
        signGroupID = SGID;
        originalSGID = SGID;
    }

    public override void Initialize()
    {
        base.Initialize();
        originalSGID = signGroupID;
    }

    public virtual void Pickup() { }
    public virtual void Drop() { }
    public virtual void EnteringPortal() { }
    public virtual void ExitingPortal() { }

    public override void Reset()
    {
        Debug.Log("Crate reset");
        if (originalSGID != SignGroupID)
        {
            ChangeSignGroup(originalSGID, true);
        }

        ResetToDefaultPosition();
    }
}
