/*
 * Pooled links, each drawn as a line between either two transforms or the nodes of two portals.
 * Three static arrays share the bookkeeping: usedLinks holds the active links that UpdateLines
 * processes, availLinks holds freed links waiting for reuse, and preLinks holds pre-connected
 * links, including those loaded through SetParameters. LinkPoints and LinkPortals take the last
 * free link or create a new prop. FreeLink hands a normal link back to availLinks and drops a
 * pre-connected one from preLinks. UpdateLines keeps each drawn end inside an angle cone and a
 * length limit, and frees portal links that have stretched too far.
 */
using System;
using UnityEngine;

public class LinkPuzzle : Link
{
	public Transform spriteNode;
	public Transform pointA;
	public Transform pointB;

	public bool breakable;
	public Vector3 breakDirection;
	public LineRenderer line;
	public Material linkMatNorm;
	public Material linkMatBreak;
	public Vector3 linePointA;
	public Vector3 linePointB;

	public bool inUse;

	/// <summary>
	/// Line width goes from maxWidth at zero length down to minWidth at maxLinkDistance.
	/// </summary>
	public static float minWidth = 0.2f, maxWidth = 0.9f;
	public static int maxLinkDistance = 15;
	/// <summary>
	/// If the two ends are no more than this far apart, the line is drawn straight with no cone or
	/// length limit.
	/// </summary>
	public static float breakingDistanceThreshhold = 1.0f;
	public static LinkPuzzle[] usedLinks = new LinkPuzzle[0];
	public static LinkPuzzle[] availLinks = new LinkPuzzle[0];
	public static LinkPuzzle[] preLinks = new LinkPuzzle[0];
	/// <summary>
	/// Shared scratch value that holds the last cone projection worked out in UpdateLines.
	/// </summary>
	public static Vector3 project;
	public static float MAX_LINE_ANGLE = 160;
	/// <summary>
	/// 0.174 is about cos 80°, which matches LINE_ANGLE_COS for a 160° cone. A dot below it means
	/// the B-to-A direction is more than about 80° away from the direction it is tested against.
	/// </summary>
	public static float DOT_BREAK_THRESHOLD = 0.174f;
	public static float LINE_ANGLE_COS = Mathf.Cos( Mathf.Deg2Rad * MAX_LINE_ANGLE / 2 );
	public static float LINE_ANGLE_SIN = Mathf.Sin( Mathf.Deg2Rad * MAX_LINE_ANGLE / 2 );

	public static void EnableLines(bool value)
	{
		for ( int i = 0; i < usedLinks.Length; i++ )
			usedLinks[i].line.enabled = value;
	}

	/// <summary>
	/// Places every used link's line. For point links the drawn B end is bent back onto the cone
	/// edge when it leaves the cone, while portal links that stretch too far are freed. Returns
	/// linkBroken, which holds the result of the most recent FreeLink call made here.
	/// </summary>
	public static bool UpdateLines()
	{
		Utilities.DebugLog("usedLinks Lenght " + usedLinks.Length);

		bool linkBroken = false;
		for ( int i = 0; i < usedLinks.Length; i++ )
		{
			Vector3 point1 = usedLinks[i].GetDoorANode();
			Vector3 point2 = usedLinks[i].GetDoorBNode();

			Utilities.DebugLog("updated link");
			if ( Vector2.Distance( usedLinks[i].GetDoorANode(), usedLinks[i].GetDoorBNode() ) > breakingDistanceThreshhold )
			{
				if ( usedLinks[i].pointA != null )
				{
					float dot = Utilities.DotProduct( usedLinks[i].breakDirection, ( usedLinks[i].pointA.position - usedLinks[i].pointB.position ).normalized );
					// For a horizontal breakDirection, newVector is the cone edge on B's side. The
					// end drawn at A minus the projection sits at most 80° from the opposite of
					// breakDirection.
					if ( ( usedLinks[i].breakDirection == Vector3.left || usedLinks[i].breakDirection == Vector3.right ) && dot < DOT_BREAK_THRESHOLD )
					{
						int invertY;
						if ( usedLinks[i].GetDoorBNode().y >= usedLinks[i].GetDoorANode().y )
							invertY = 1;
						else
							invertY = -1;
						Vector2 newVector = new Vector2( LINE_ANGLE_COS * usedLinks[i].breakDirection.x, -LINE_ANGLE_SIN * invertY );
						project = Vector3.Project( usedLinks[i].GetDoorANode() - usedLinks[i].GetDoorBNode(), newVector );
						// Example: breakDirection right, A (0,0), B (0,5). Then invertY is 1 and
						// newVector is (0.174,-0.985). The projection is about (0.857,-4.85), the
						// signed length is +4.925, and B is drawn at (-0.857,4.85). A negative
						// signed length clamps to 0, which draws B on top of A.
						project = newVector * Mathf.Clamp( project.magnitude * Mathf.Sign( project.y ) * -invertY, 0, maxLinkDistance );
						point2 = point1 - project;
					}
					else if ( ( usedLinks[i].breakDirection == Vector3.up || usedLinks[i].breakDirection == Vector3.down ) && dot < DOT_BREAK_THRESHOLD )
					{
						int invertX;
						if ( usedLinks[i].GetDoorBNode().x >= usedLinks[i].GetDoorANode().x )
							invertX = 1;
						else
							invertX = -1;
						Vector2 newVector = new Vector2( -LINE_ANGLE_SIN * invertX, LINE_ANGLE_COS * usedLinks[i].breakDirection.y );
						project = Vector3.Project( usedLinks[i].GetDoorANode() - usedLinks[i].GetDoorBNode(), newVector );
						// This is the same construction for up or down, with the roles of x and y
						// swapped.
						project = newVector * Mathf.Clamp( project.magnitude * Mathf.Sign( project.x * -invertX ), 0, maxLinkDistance );
						point2 = point1 - project;
					}
					else
					{
						// Inside the cone, B is drawn in the true direction but at most
						// maxLinkDistance away. GetLinkDirection is 2D, so the drawn end keeps A's
						// z.
						Vector3 projectX = usedLinks[i].GetLinkDirection().normalized * Mathf.Clamp( usedLinks[i].GetLinkDirection().magnitude, 0, maxLinkDistance );
						point2 = point1 - projectX;
					}
				}
				else
				{
					float dot = Utilities.DotProduct( usedLinks[i].portalA.GetOpenDirection, ( usedLinks[i].portalA.node.position - usedLinks[i].portalB.node.position ).normalized );

					// A link is freed only when portalA is in normal mode and either the angle
					// test fails for a DoorPortal or VerticalPortal, or the nodes are more than
					// maxLinkDistance apart.
					if ( usedLinks[i].portalA.GetPortalMode() == Portal.PortalMode.normal &&
						( usedLinks[i].portalA.GetType() == typeof( DoorPortal ) && dot < DOT_BREAK_THRESHOLD ||
						 usedLinks[i].portalA.GetType() == typeof( VerticalPortal ) && dot < DOT_BREAK_THRESHOLD ||
						 Vector2.Distance( usedLinks[i].portalA.node.position, usedLinks[i].portalB.node.position ) > maxLinkDistance ) )
					{
						Debug.Log("Link Broken: ");
						linkBroken = FreeLink( usedLinks[i] );
						// FreeLink takes a normal link out of usedLinks, which shifts the later
						// entries down, so stepping i back revisits the same index. A broken link
						// skips the position and width updates.
						i--;
						continue;
					}
				}
			}
			usedLinks[i].UpdateLinePointA( point1 );
			usedLinks[i].UpdateLinePointB( point2 );

			// Example: a length of 7.5 gives 0.9 - 0.7 * 0.5 = 0.55.
			float linkWidth = maxWidth - ( maxWidth - minWidth ) * ( Vector3.Distance( point1, point2 ) / maxLinkDistance );
			usedLinks[i].line.SetWidth( linkWidth, linkWidth );
		}
		return linkBroken;
	}

	public void UpdateLinePointA(Vector3 point)
	{
		linePointA = point;
		line.SetPosition( 0, point );
	}

	public void UpdateLinePointB(Vector3 point)
	{
		linePointB = point;
		line.SetPosition( 1, point );
		// The sprite node follows the drawn B end, not the real pointB.
		spriteNode.position = point;
	}

	/// <summary>
	/// Creates a new Link prop in portalB's level and sign group, files it by mode, wires both
	/// portals to it and opens their doors. It does not enable the line, unlike the reuse path in
	/// LinkPortals.
	/// </summary>
	private static void CreateLink( Portal portalA, Portal portalB, bool breakable, LinkMode linkMode )
	{
		GameObject linkObj = Level.CreateProp( portalB.GetLevel(), "Link", Vector3.zero, portalB.signGroupID ).gameObject;
		LinkPuzzle link = linkObj.GetComponent<LinkPuzzle>();
		if ( linkMode == LinkMode.preConnected )
			preLinks = Utilities.AddElementToArray( preLinks, link );
		else
			usedLinks = Utilities.AddElementToArray( usedLinks, link );

		Utilities.DebugLog("Added a new Link  " + usedLinks.Length);

		link.portalA = portalA;
		link.portalB = portalB;
		portalA.link = link;
		portalB.link = link;

		portalA.SetDoorState( true );
		portalB.SetDoorState( true );

		link.breakable = breakable;
		link.SetLinkMode( linkMode );
		link.inUse = true;
	}

	/// <summary>
	/// Point links are always created in the current level and always go to usedLinks.
	/// </summary>
	private static LinkPuzzle CreateLink( ref Transform pointA, ref Transform pointB, Vector3 breakDirection, bool breakable )
	{
		GameObject linkObj = Level.CreatePropCurrentLevel( "Link", Vector3.zero, Level.GetCurrentSignGroupID() ).gameObject;
		LinkPuzzle link = linkObj.GetComponent<LinkPuzzle>();
		usedLinks = Utilities.AddElementToArray( usedLinks, link );

		link.InitLink( ref pointA, ref pointB, breakDirection, breakable );
		link.inUse = true;
		return link;
	}

	/// <summary>
	/// Reuses the most recently freed link when one exists, and creates a new prop otherwise.
	/// </summary>
	public static LinkPuzzle LinkPoints( ref Transform pointA, ref Transform pointB, Vector3 breakDirection, bool breakable )
	{
		if ( availLinks.Length > 0 )
		{
			LinkPuzzle link = TakeLinkUsed();
			link.InitLink( ref pointA, ref pointB, breakDirection, breakable );
			return link;
		}
		else
		{
			return CreateLink( ref pointA, ref pointB, breakDirection, breakable );
		}
	}

	public static void LinkPortals( Portal portalA, Portal portalB, bool breakable, LinkMode linkMode )
	{
		// Rejects linking a portal to itself, pairing a DoorPortal with a VerticalPortal, and two
		// portals that open the same way.
		if ( portalA == portalB )
			return;

		if ( portalA.GetType() == typeof( DoorPortal ) && portalB.GetType() == typeof( VerticalPortal ) ||
		     portalA.GetType() == typeof( VerticalPortal ) && portalB.GetType() == typeof( DoorPortal ) )
			return;

		if ( portalA.GetOpenDirection == portalB.GetOpenDirection )
			return;

		// Frees any existing link on either portal first, so each portal keeps at most one link.
		FreeLink( portalA.link );
		FreeLink( portalB.link );

		// Reuse depends only on availLinks, even for pre-connected mode, which then moves the
		// taken link into preLinks.
		if ( availLinks.Length > 0 )
		{
			LinkPuzzle link;
			if ( linkMode == LinkMode.preConnected )
				link = TakeLinkPreConnected();
			else
				link = TakeLinkUsed();

			link.portalA = portalA;
			link.portalB = portalB;
			portalA.link = link;
			portalB.link = link;

			portalA.SetDoorState( true );
			portalB.SetDoorState( true );

			link.breakable = breakable;
			link.SetLinkMode( linkMode );
			// A reused line is shown only in play mode, and never for pre-connected links.
			if ( GameManager.GetGameMode() == GameMode.play && linkMode != LinkMode.preConnected )
				link.EnableLine( true );
		}
		else
		{
			CreateLink( portalA, portalB, breakable, linkMode );
		}
	}

	/// <summary>
	/// Takes the last entry of availLinks and marks it in use and saved.
	/// </summary>
	private static LinkPuzzle TakeLinkPreConnected()
	{
		Utilities.DebugLog("TakeLink");
		LinkPuzzle link = availLinks[ availLinks.Length - 1 ];
		availLinks = Utilities.RemoveElement( availLinks, link );
		preLinks = Utilities.AddElementToArray( preLinks, link );

		link.saveProp = true;
		link.inUse = true;
		return link;
	}

	private static LinkPuzzle TakeLinkUsed()
	{
		LinkPuzzle link = availLinks[ availLinks.Length - 1 ];
		availLinks = Utilities.RemoveElement( availLinks, link );
		usedLinks = Utilities.AddElementToArray( usedLinks, link );

		link.saveProp = true;
		link.inUse = true;
		return link;
	}
	
	/// <summary>
	/// Returns false for null or unused links, so freeing twice does nothing. Only normal links go
	/// back into availLinks; a pre-connected link leaves every pool.
	/// </summary>
	public static bool FreeLink( LinkPuzzle linkToFree )
	{
		if ( linkToFree == null )
			return false;

		if(!linkToFree.inUse)
			return false;

		if ( linkToFree.linkMode == LinkMode.preConnected )
		{
			if ( Utilities.ArrayContains( preLinks, linkToFree ) )
				preLinks = Utilities.RemoveElement( preLinks, linkToFree );
		}
		else
		{
			availLinks = Utilities.AddElementToArray( availLinks, linkToFree );
			if ( Utilities.ArrayContains( usedLinks, linkToFree ) )
				usedLinks = Utilities.RemoveElement( usedLinks, linkToFree );
		}

		linkToFree.saveProp = false;

		// Clear unhooks the portals and closes their doors before the link is marked unused.
		linkToFree.Clear();
		linkToFree.breakable = true;
		linkToFree.inUse = false;
		linkToFree.EnableNode( false );
		return true;
	}

	public Vector3 GetDoorANode()
	{
		// Point transforms take priority over portal nodes.
		if ( pointA != null )
			return pointA.position;
		else
			return portalA.node.position;
	}

	public Vector3 GetDoorBNode()
	{
		if ( pointB != null )
			return pointB.position;
		else
			return portalB.node.position;
	}

	public Vector2 GetLinkDirection()
	{
		return GetDoorANode() - GetDoorBNode();
	}

	/// <summary>
	/// The ref parameters are only read and stored. The sprite node faces left at 0°, right at
	/// 180°, up at -90° and down at 90°; any other direction leaves its rotation unchanged.
	/// </summary>
	private void InitLink( ref Transform pointA, ref Transform pointB, Vector3 breakDirection, bool breakable )
	{
		this.pointA = pointA;
		this.pointB = pointB;
		this.breakDirection = breakDirection;
		this.breakable = breakable;
		
		EnableNode( true );
		if ( breakDirection == Vector3.up )
			spriteNode.rotation = Quaternion.Euler( spriteNode.rotation.x, spriteNode.rotation.y, -90 );
		else if ( breakDirection == Vector3.down )
			spriteNode.rotation = Quaternion.Euler( spriteNode.rotation.x, spriteNode.rotation.y, 90 );
		else if ( breakDirection == Vector3.right )
			spriteNode.rotation = Quaternion.Euler( spriteNode.rotation.x, spriteNode.rotation.y, 180 );
		else if ( breakDirection == Vector3.left )
			spriteNode.rotation = Quaternion.Euler( spriteNode.rotation.x, spriteNode.rotation.y, 0 );
		// This calls the static UpdateLines for every used link, so the new link is placed at
		// once, and broken portal links may be freed as a side effect.
		UpdateLines();
	}

	public void EnableNode( bool value )
	{
		spriteNode.gameObject.SetActive( value );
	}

	public void EnableLine( bool value )
	{
		line.enabled = value;
	}

	public void PrepareToBreak( bool value )
	{
		if ( value )
		{
			// The break texture tiles once every two units, so a 6-unit link gives a scale of 3.
			linkMatBreak.mainTextureScale = new Vector2( Vector2.Distance( GetDoorANode(), GetDoorBNode() )*0.5f, 1 );
			line.material = linkMatBreak;
		}
		else
		{
			line.material = linkMatNorm;
		}
	}

	public void SetLinkMode( LinkMode linkMode )
	{
		this.linkMode = linkMode;
	}

	public void Clear()
	{
		// Point endpoints are cleared only when both are set. Otherwise portals are closed and
		// unlinked only when both exist.
		if ( pointA != null && pointB != null )
		{
			pointA = null;
			pointB = null;
		}
		else if ( portalA != null && portalB != null )
		{
			portalA.SetDoorState( false );
			portalB.SetDoorState( false );
			portalA.link = null;
			portalB.link = null;
			portalA = null;
			portalB = null;
		}
		// Collapses the line to the origin and hides the sprite node.
		line.SetPosition( 0, Vector3.zero );
		line.SetPosition( 1, Vector3.zero );
		spriteNode.gameObject.SetActive( false );
	}

	public override void Initialize()
	{
		breakable = true;
		inUse = true;
		saveProp = true;
		EnableLine(true);
		line.SetWidth( maxWidth, maxWidth );
	}

	public override void Activate( bool activate ) 
	{
	}

	public override void SetParameters( string[] data )
	{
		char propIDIdentifier = LevelSave.propIDIdentifier;
		// When both saved ids are -1, deletion is deferred with Invoke, so the rest of this method
		// still runs on the unlinked prop.
		if ( Utilities.IntParseFast( data[ 0 ].TrimStart( propIDIdentifier ) ) == -1 && 
		     Utilities.IntParseFast( data[ 1 ].TrimStart( propIDIdentifier ) ) == -1 )
		{
			Invoke( "DeleteUnlinked", 0f );
		}

		// The ids are parsed after stripping the prop-id prefix character from the start of each
		// field.
		portalA = (Portal)Level.GetPropByPropID( GetLevel(), Utilities.IntParseFast( data[ 0 ].TrimStart( propIDIdentifier ) ) );

		Utilities.DebugLog("Portal B: " + data[ 1 ]);
		portalB = (Portal)Level.GetPropByPropID( GetLevel(), Utilities.IntParseFast( data[ 1 ].TrimStart( propIDIdentifier ) ) );

		// Loaded links always count as pre-connected and start hidden.
		preLinks = Utilities.AddElementToArray( preLinks, this );
		linkMode = LinkMode.preConnected;

		EnableLine( false );

	}

	void DeleteUnlinked()
	{
		Level.DeletePropCurrentLevel( this );
	}

	#region ISaveable

	public override string GetInfo()
	{
		char paramSepChar = LevelSave.paramSepChar;
		char propIDIdentifier = LevelSave.propIDIdentifier;

		int idA = 0;
		if ( !portalA )
			idA = -1;
		else
			idA = portalA.propID;
		int idB = 0;
		if ( !portalB )
			idB = -1;
		else
			idB = portalB.propID;

		// Appends the two portal ids that SetParameters reads back, each with the id prefix and -1
		// for a missing portal.
		return base.GetInfo() + paramSepChar + propIDIdentifier + idA + paramSepChar + propIDIdentifier + idB;
	}

	public override void Reset()
	{
	}
	
	#endregion

	public override void OnDestroyProp() 
	{
		Utilities.DebugLog("Link On destroy: " + usedLinks.Length + " " + availLinks.Length + "  " + preLinks.Length);

		// Removes this link from whichever pools hold it.
		if ( Utilities.ArrayContains( usedLinks, this ) )
			usedLinks = Utilities.RemoveElement( usedLinks, this );
		if ( Utilities.ArrayContains( availLinks, this ) )
			availLinks = Utilities.RemoveElement( availLinks, this );
		if ( Utilities.ArrayContains( preLinks, this ) )
			preLinks = Utilities.RemoveElement( preLinks, this );

		Utilities.DebugLog("Link On destroy: " + usedLinks.Length + " " + availLinks.Length + "  " + preLinks.Length);

		// The mode is reset before Clear, and Clear closes any linked portals.
		linkMode = LinkMode.normal;
		Clear();

		breakable = true;
		EnableLine(false);
		saveProp = false;
	}
}
