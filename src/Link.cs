/*
 * Base prop that joins two portals and carries a link mode and a speed.
 */
using UnityEngine;

public class Link : Prop
{
	[Header("Link")]
	public LinkMode linkMode;
	public Portal portalA;
	public Portal portalB;

	public float speed;

	public enum LinkMode { normal, preConnected };

	public Portal GetOtherDoor(Portal portalX)
	{
		// Any argument other than portalA, even an unrelated portal, gets portalA back.
		if(portalX == portalA)
			return portalB;

		return portalA;
	}

    public override void Reset()
    {
    }
}
