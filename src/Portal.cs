using UnityEngine;
using System.Collections;

/// <summary>
/// Portal base class. All portals share the static registries below.
/// </summary>
public class Portal : Sign
{
    #region Variables
    public enum PortalMode
    {
        normal,
        start,
        end,
        preConnnected,
    }

    protected PortalMode mode;
    public Transform node;
    public SpriteRenderer exitSprite;

    protected bool exitSymbolEnabled;
    public GameObject nodeSpriteConnected;
    public GameObject nodeSprite;
    public GameObject doorCollider;
    public BoxCollider2D boxCollider;
    public LinkPuzzle link;
    public LinkWorld linkWorld; // Not used      
    protected float offset = 0.32f;
    protected bool openLeft = true;
    protected bool gettingLinkProp;

    public bool inTransit;
    protected bool doorUnlocked;
    public Transform doorSprite;
    bool hovering;
    Coroutine hoverRoutine;

    /// <summary>
    /// These registries are shared by every portal and are emptied in Reset outside play mode.
    /// </summary>
    protected static Portal[] portals = new Portal[0];
    protected static DoorPortal[] doorPortals = new DoorPortal[0];
    protected static VerticalPortal[] verticalPortals = new VerticalPortal[0];
    #endregion

    /// <summary>
    /// For this class, called on initialize and when dragging and dropping into a level
    /// </summary>
    public override void Initialize()
    {
        // Also called from Start. AddPortal skips duplicates, so a portal registered twice is
        // listed once.
        AddPortal(this);
    }

    #region Properties
    public static DoorPortal[] DoorPortals
    {
        get { return doorPortals; }
    }

    public static Portal[] Portals
    {
        get { return portals; }
    }
    #endregion

    // Keep in case first initialize() doesn't get called, called when drag and drops into a level
    void Start()
    {
        AddPortal(this);
    }

    #region Sprite Functions
    /// <summary>
    /// Set exit symbol on,off and updates sprite to match
    /// </summary>
    protected void SetPortalMode(PortalMode mode)
    {
        // Turn off exit symbol if not an end portal
        if ((mode == PortalMode.end || mode == PortalMode.start) && exitSymbolEnabled)
        {
            EnableExitSymbol(true);
        }
        else
        {
            EnableExitSymbol(false);
        }
            
        this.mode = mode; 
    }

    public PortalMode GetPortalMode()
    {
        return mode;
    }

    public void EnableExitSymbol(bool value)
    {        
        exitSprite.enabled = value;
        exitSymbolEnabled = value;
    }

    public void EnableHovering(Transform trans, float distance)
    {
        // The hovering flag keeps a second Hover coroutine from starting while one is running.
        if (!hovering)
        {
            hoverRoutine = StartCoroutine(Hover(trans, distance));
        }
    }

    public void DisableHovering()
    {
        EnlargeNode(false);
        // Undoes what Hover set up when the coroutine is stopped early.
        if (hovering)
        {
            if (link)
            {
                link.PrepareToBreak(false);
            }
            StopCoroutine(hoverRoutine);
            hovering = false;
        }
    }

    //check distance between player and self
    //if self is within range, leave otherwise yield
    IEnumerator Hover(Transform trans, float distance)
    {
        hovering = true;
        EnlargeNode(true);
        if (link)
        {
            link.PrepareToBreak(true);            
        }

        // Polls every 0.2 s and leaves once the Manhattan distance reaches the given range.
        while (Utilities.ManhattanDistance(trans.position, node.position) < distance)
        {
            yield return new WaitForSeconds(0.2f);
        }
        EnlargeNode(false);
        if (link)
        {
            link.PrepareToBreak(false);           
        }
        hovering = false;
    }

    public void EnlargeNode(bool enlarge)
    {
        node.localScale = enlarge ? Vector3.one * 1.5f : Vector3.one;
    }

    public void EnlargeNodeConnected(bool enlarge)
    {
        nodeSpriteConnected.transform.localScale = enlarge ? Vector3.one * 1.5f : Vector3.one;
    }

    public void EnableNodeConnected(bool value)
    {
        nodeSpriteConnected.SetActive(value);
    }

    public void EnableNodeSprite(bool value)
    {
        nodeSprite.SetActive(value);
    }
    #endregion

    public override void Activate(bool activate)
    {
        base.Activate(activate);
    }
   
    public override void HidePuzzleGraphics(bool hide)
    {
        if (mode == PortalMode.normal)
        {
            base.HidePuzzleGraphics(hide);
            EnableNodeSprite(!hide);            
            EnableNodeConnected(doorUnlocked && !hide);
        }
    }

    static void AddPortal(Portal newPortal)
    {
        if (!Utilities.ArrayContains(portals, newPortal))
        {
            portals = Utilities.AddElementToArray(portals, newPortal);
        }
        // portals is non-empty here because this portal has just been added or was already listed.
        Utilities.DebugLog("Added a new portal  " + portals.Length + "  " + portals[0].name);
    }

    // Virtual stubs
    public virtual Vector3 GetOpenDirection
    {
        get
        {
            if (openLeft)
                return Vector3.left;
            else
                return Vector3.right;
        }
    }

    /// <summary>
    /// Virtual stub; virtual functions exist to avoid us having to cast these classes which can cause issues under the hood
    /// Sets the door to the open state upon linking, and prepares logic to handle closing
    /// </summary>
    public virtual void SetDoorSprite(bool open)
    {

    }

    /// <summary>
    /// The connected node sprite is shown on open only for normal portals, but it is hidden on
    /// close for every mode.
    /// </summary>
    public virtual void SetDoorState(bool open)
    {

        if (open)
        {
            if (mode == PortalMode.normal)
                nodeSpriteConnected.SetActive(true);
            // The collider's layer is what switches the door between passable and blocking.
            doorCollider.layer = LayerMask.NameToLayer("doorPortalOpened");
            SetDoorSprite(true);
            doorUnlocked = true;
        }
        else
        {
            nodeSpriteConnected.SetActive(false);
            doorCollider.layer = LayerMask.NameToLayer("doorPortalClosed");
            SetDoorSprite(false);
            doorUnlocked = false;
        }
    }

    /// <summary>
    /// Called from the ButtonProp that the player attacks equipments logic to
    /// </summary>
    /// <param name="caller"></param>
    public override void Function(Objectt caller)
    {
        Utilities.DebugLog(caller.GetType());
        // Sequence callers are ignored. Any other caller moves the player only once the door is
        // unlocked.
        if (caller.GetType() == typeof(Sequence))
        {
        }
        // If attacked by the player, then set off logic for portal to begin moving the player and close, virtual stub so we can use Portal class for vert and door portals but differentiate their logic
        else if (doorUnlocked)
        {
            MovingToward();
        }
    }

    /// <summary>
    /// Called when portal is done moving the player
    /// </summary>
    public virtual void FinishTransit()
    {

    }

    /// <summary>
    /// Virtual stub to handle different movement for both types of portals
    /// </summary>
    public virtual void MovingToward()
    {

    }

    /// <summary>
    /// Toggle mode switch to determine
    /// </summary>
    /// <returns></returns>
    public System.Collections.IEnumerator GetPropToLink()
    {
        Prop prop = null;
        do
        {
            // wait for the play mode update, when we should have a valid prop
            yield return null;
            prop = EditorMode.GetNextProp();
            // if it's a portal link it
            if (prop != null && prop.GetType().BaseType == typeof(Portal))
            {
                LinkPuzzle.LinkPortals(this, (Portal)prop, false, Link.LinkMode.normal);
                gettingLinkProp = false;
            }
        } while (gettingLinkProp == true);
    }

    public override void Reset()
    {
        // In play mode links and registries are kept as they are.
        if (GameManager.GetGameMode() == GameMode.play) { return; }
        inTransit = false;
        if (mode == PortalMode.normal)
        {
            LinkPuzzle.FreeLink(link);
        }
        // Portals re-register through Initialize and Start after the registries are cleared.
        doorPortals = new DoorPortal[0];
        verticalPortals = new VerticalPortal[0];
        portals = new Portal[0];
    }
    
    public override void OnDestroyProp()
    {
        base.OnDestroyProp();
        // Removes this portal from the shared registry and returns it to normal mode for reuse.
        portals = Utilities.RemoveElement(portals, this);
        mode = PortalMode.normal;
    }
}
