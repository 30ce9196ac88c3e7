/*
 * Keeps a static array of instances, adding each in Awake and removing it in OnDestroy, beside its
 * prefab and prop ids.
 */
using UnityEngine;

public class Objectt : MonoBehaviour
{
	public int prefabID = 0;
	public int propID = 0;
	static Objectt[] createdObjects = new Objectt[0];
	void Awake()
	{
		createdObjects = Utilities.AddElementToArray(createdObjects, this);
	}
	protected virtual void OnDestroy()
	{
		createdObjects = Utilities.RemoveElement(createdObjects, this);
	}
}
