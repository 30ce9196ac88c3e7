/*
 * Keeps this object following a target transform each LateUpdate, shifted one unit along negative
 * z. SetTarget changes the most recently started instance.
 */
using UnityEngine;

public class SelectionNode : MonoBehaviour
{
	[SerializeField]
	Transform						target;
	[SerializeField]
	Vector3							offset;


	static SelectionNode						currInstance;


	void Start ()
	{
		currInstance = this;
	}
	
	void LateUpdate ()
	{
		if (target)
		{
			transform.position = (target.position - offset) - Vector3.forward;
		}
	}

	public static void SetTarget (Transform target, Vector3 offset)
	{
		// Passing null clears the target, so LateUpdate stops moving the node; the old offset is
		// kept.
		currInstance.target = target;
		if (target)
		{
			// The offset is the target position minus the given point, so the node starts at that
			// point and then moves with the target: target at (5,0,0) and point (2,0,0) give
			// offset (3,0,0) and node (2,0,-1); when the target moves to (6,0,0) the node goes to
			// (3,0,-1).
			currInstance.offset = target.position - offset;
		}
	}
}
