/*
 * Keeps a static lookup from uniqueID to each enabled LinkWorld, so GetLink can find one by its
 * string. OnEnable registers the instance and OnDisable removes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class LinkWorld : Link
{
	private static Dictionary<string, LinkWorld> linkWorldList = new Dictionary<string, LinkWorld>();

	public static LinkWorld GetLink(string uniqueID)
	{
		LinkWorld linkWorld = null;
		// TryGetValue leaves null when the id is unknown.
		linkWorldList.TryGetValue( uniqueID, out linkWorld );
		return linkWorld;
	}

	[Header("LinkWorld")]
	public string SGMNameA;
	public string SGMNameB;
	public int portalAPropID;
	public int portalBPropID;
	public CameraFollow.CameraConfig camConfig;
	public bool isOneWay;

	public BezierSpline spline;
	
	public string uniqueID;

	void OnEnable()
	{
		// An instance with an empty id logs a warning and is never registered.
		if ( uniqueID == string.Empty )
		{
			Debug.LogWarning( name + " Does not have a unique ID: Please relink" );
			return;
		}
		// Dictionary.Add throws if another enabled instance already uses this id.
		linkWorldList.Add( uniqueID, this );
	}

	void OnDisable()
	{
		if ( linkWorldList.ContainsKey( uniqueID ) )
			linkWorldList.Remove( uniqueID );
	}
}
