/*
 * A Prop whose Reset override does nothing, so a reset leaves it unchanged.
 */
using UnityEngine;

public class AIPathNode : Prop
{
    public override void Reset () {
		//nothing
    }
}
