/*
 * Links props together for puzzles and flashes their puzzle sprites red for two seconds to show
 * the connections. LinkProps appends each of two props to the other's linkProp array, and the
 * highlight and reset methods all read that array. Highlights turn on at once and turn off later
 * through Unity's string-based Invoke timer. SoftReset chooses between the SoftResetFunction hook
 * and a full Reset, depending on what the links are.
 */
using UnityEngine;

public class Actionable : Prop, FixedSim
{
    [Header("Actionable")]
    public Prop[] linkProp = new Prop[0];
    Color deHighlitColor = Color.black;
    Color highlitColor = Color.red;

    public DynamicObject myDynamicObject;


    /// <summary>
    /// Only arguments that are Actionable take part. A plain Prop can be stored as a link, but
    /// nothing is stored on it in return.
    /// </summary>
    public static void LinkProps(Prop propA, Prop propB)
    {
        Actionable propActionA = propA as Actionable;
        Actionable propActionB = propB as Actionable;

        if (propActionA)
        {
            // This calls the parameterless virtual ClearLink, which is empty here; it does not
            // remove anything unless a subclass overrides it. SetLinkProp then appends, so calling
            // this twice for the same pair can store a duplicate link.
            propActionA.ClearLink();
            propActionA.SetLinkProp(propB);
        }
        if (propActionB)
        {
            propActionB.ClearLink();
            propActionB.SetLinkProp(propA);
        }
    }

    public Prop[] GetLinkedProps
    {
        get
        {
            return linkProp;
        }
    }

    public virtual void ClearLink()
    {
    }


    /// <summary>
    /// Removes the element only if it is present, so passing a prop that is not linked leaves the
    /// array unchanged.
    /// </summary>
    public void ClearLink(Prop link)
    {
        Debug.Log("Clear!");
        if (Utilities.ArrayContains(linkProp, link))
        {
            linkProp = Utilities.RemoveElement(linkProp, link);
        }
    }

    public void SetLinkProp(Prop link)
    {
        linkProp = Utilities.AddElementToArray(linkProp, link);
    }


    /// <summary>
    /// Falls back to the world origin when the prop has no puzzle sprites.
    /// </summary>
    public Vector3 GetPuzzleSpritePos()
    {
        if (spriteUnhideDuringPuzzle.Length > 0)
        {
            return spriteUnhideDuringPuzzle[0].transform.position;
        }
        return Vector3.zero;
    }

    

    public void HighlightPropsOn()
    {
        for (int i = 0; i < spriteUnhideDuringPuzzle.Length; i++)
        {
            spriteUnhideDuringPuzzle[i].color = highlitColor;
        }

        // Invoke looks the method up by its name string, so renaming HighlightPropsOff silently
        // stops the colours from being restored.
        Invoke("HighlightPropsOff", 2f);
    }

    void HighlightPropsOff()
    {
        for (int i = 0; i < spriteUnhideDuringPuzzle.Length; i++)
        {
            spriteUnhideDuringPuzzle[i].color = deHighlitColor;
        }
    }

    /// <summary>
    /// Returns early when there are no links, so no off-timer is scheduled for nothing.
    /// </summary>
    public virtual void HighlightLinkedProps()
    {
        if (linkProp.Length == 0)
        {
            return;
        }

        HighlightLinkedPropsOn();
        Invoke("HighlightLinkedPropsOff", 2f);
    }

    public void HighlightLinkedPropsOn()
    {
        for (int i = 0; i < linkProp.Length; i++)
        {
            for (int j = 0; j < linkProp[i].spriteUnhideDuringPuzzle.Length; j++)
            {
                linkProp[i].spriteUnhideDuringPuzzle[j].color = highlitColor;
            }
        }
    }

    void HighlightLinkedPropsOff()
    {
        for (int i = 0; i < linkProp.Length; i++)
        {
            for (int j = 0; j < linkProp[i].spriteUnhideDuringPuzzle.Length; j++)
            {
                linkProp[i].spriteUnhideDuringPuzzle[j].color = deHighlitColor;
            }
        }
    }

    public override void Reset()
    {
        // In play mode the links are kept. In any other mode it logs an error and then empties the
        // link array.
        if (GameManager.GetGameMode() == GameMode.play)
        {
            return;
        }
        Debug.LogError("WE SHOULDN'T BE HERE");
        linkProp = new Prop[0];
    }

    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        linkProp = new Prop[0];
        // myDynamicObject must be assigned, or destroying this prop throws.
        myDynamicObject.OnDestroyProp();
    }

    public virtual void OnAfterReset()
    {

    }

    public void SoftReset()
    {
        if (linkProp.Length > 0)
        {
            // IsSubclassOf is strict: a first link whose exact type is Actionable, or any type
            // outside that hierarchy, makes this return without resetting anything.
            if (!linkProp[0].GetType().IsSubclassOf(typeof(Actionable)))
            {
                return;
            }
        }

        for (int i = 0; i < linkProp.Length; i++)
        {
            // The exact type check means subclasses of Trigger never take the lever path. One
            // lever anywhere in the links is enough to skip Reset.
            if (linkProp[i].GetType() == typeof(Trigger) && ((Trigger)linkProp[i]).isLever)
            {
                SoftResetFunction();
                return;
            }
        }
        
        Reset();
    }

    public virtual void SoftResetFunction()
    {

    }

    public virtual void UpdateSim()
    {

    }
}
