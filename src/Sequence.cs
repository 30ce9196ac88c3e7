using System.Collections;
using UnityEngine;

/// <summary>
/// One step of a world animation: after its delay, calls the function of each of its props.
/// </summary>
public class Sequence : Objectt
{
    public float delay;
    public Prop[] props = new Prop[0];

    public IEnumerator Play()
    {
        yield return new WaitForSeconds(delay);
        for (int i = 0; i < props.Length; i++)
        {
            props[i].Function(this);
        }
    }
}
