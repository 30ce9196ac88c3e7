/*
 * Draws a straight, scrolling-texture line between two transforms and keeps every initialized
 * instance in a shared static list. InitLineConnection registers the instance and sets up its
 * renderer hidden. The static EnableLines shows or hides every registered line at once, and
 * UpdateLines moves their endpoints and scrolls their textures each time it is called.
 * DeInitLineConnection takes the instance back out of the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LineConnection : MonoBehaviour
{
	public LineRenderer line;
	public Transform pointA;
	public Transform pointB;
	private float lineWidth = 0.15f;
	
	/// <summary>
	/// Instances enter this list only through InitLineConnection and leave it through
	/// DeInitLineConnection.
	/// </summary>
	public static List<LineConnection> LCs = new List<LineConnection>();
	
	public static void EnableLines(bool enable)
	{
		for(int i = 0; i < LCs.Count; i++)
		{
			LCs[i].line.enabled = enable;
		}
	}
	
	public static void UpdateLines(bool updatePos)
	{
		for(int i = 0; i < LCs.Count; i++)
		{
			if (updatePos)
			{
				LCs[i].line.SetPosition(0, LCs[i].pointA.position);
				LCs[i].line.SetPosition( 1, LCs[i].pointB.position );
				// Sets the horizontal tiling to the segment length, so a 3-unit line repeats the
				// texture three times instead of stretching it.
				LCs[i].line.material.mainTextureScale = new Vector2(Vector2.Distance(LCs[i].pointA.position, LCs[i].pointB.position),1);
			}
			// Time.time % 1 makes the offset go from 0 to -1 every second and then wrap, so the
			// texture keeps scrolling even when updatePos is false.
			LCs[i].line.material.mainTextureOffset = new Vector2(-(Time.time % 1), 1);
		}
	}
	
	public void InitLineConnection(Transform pointA, Transform pointB)
	{
		LCs.Add(this);
		this.pointA = pointA;
		this.pointB = pointB;
		
		line.material = PuzzleMode.ActionPropLinkMaterial;
		line.material.mainTextureScale = new Vector2(Vector2.Distance(pointA.position, pointB.position), 1);
		
		line.SetWidth(lineWidth, lineWidth);
		
		line.sortingLayerName = "Layer20";

		line.SetVertexCount( 2 );
		
		line.SetPosition( 0, pointA.position );
		line.SetPosition( 1, pointB.position );
		// The line starts hidden; EnableLines has to turn it on.
		line.enabled = false;
	}
	
	public void DeInitLineConnection()
	{
		LCs.Remove(this);
		Debug.Log("LineConnnections: " + LCs.Count);
	}
}
