/*
 * Gathers props into one rigidbody-driven group and sorts them into typed lists: bounds, portals,
 * actionables and signs. Init must run before any AddProp, because the lists start out null.
 * AddProp and RemoveProp keep the four extreme bounds pieces up to date, and the origin, edge and
 * bounding-box getters all read from them. The group's current sorting layer is stored by name and
 * applied to each prop as it joins. Move shifts the rigidbody and also adds to a running offset,
 * and the batch methods pass highlight, outline, simulation and reset calls on to the matching
 * props.
 */
using UnityEngine;

public class SignGroup : MonoBehaviour
{
    public string groupName;
    public int id;
    [Range(1, 5)]
    public int sortingLayerID = 3;
    /// <summary>
    /// Init appends this to the collider layer name, so 3 gives "SignGroup/Collide3".
    /// </summary>
    public float colliderLayerID = 3;
    public bool displayPuzzleIndicator;
    /// <summary>
    /// Init never clears this, so each instance shows the indicator once at most.
    /// </summary>
    private bool displayedPuzzleIndicator;
    public Rigidbody2D myRigidbody;

    public WorldSequence worldSequence;

    private string defaultSortingLayer;
    private string sortingLayer;
    private string colliderLayer;

    private SignGroupBounds[] bounds;
    /// <summary>
    /// These are the bounds pieces that hold the extreme left, right, bottom and top coordinates.
    /// They are null until a SignGroupBounds is added, and the edge and box getters below need all
    /// four.
    /// </summary>
    private SignGroupBounds xMin, xMax, yMin, yMax;
    private Prop[] props;
    private Portal[] normalPortals;
    private Portal[] portals;
    private Actionable[] actionProps;
    private Sign[] signPieces;


    /// <summary>
    /// The total distance traveled since the group was instantiated.
    /// </summary>
    private Vector2 deltaPos;
    /// <summary>
    /// This is the z position of the first prop added, and Origin uses it as z.
    /// </summary>
    private float depth;

    public Vector3 DeltaPos 
    {
        get
        {
            return new Vector3(deltaPos.x, deltaPos.y, 0);
        }
    }
    public Vector3 Origin 
    {
        get 
        {
            // The Unity object checks require all four extremes to be set; if not, the result is
            // Vector3.zero. Mathf.Round sends halves to the even number, so x from 2 to 7 gives a
            // centre of 4.5, which becomes 4.
            if (xMin && xMax && yMin && yMax)
                return new Vector3(Mathf.Round(xMin.GetXMin + (xMax.GetXMax - xMin.GetXMin) * 0.5f), Mathf.Round(yMin.GetYMin + (yMax.GetYMax - yMin.GetYMin) * 0.5f), (int)depth);
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Returns the lowest X value of the SignGroup.
    /// </summary>
    public float GetMinX
    {
        get { return xMin.GetXMin; }
    }

    /// <summary>
    /// Returns the world position of the edge in the middle of the bottom, left, top, right sides of the bounding box.
    /// </summary>
    public Vector2 GetMinXEdge
    {
        get { return new Vector2(xMin.GetXMin, yMin.GetYMin + (yMax.GetYMax - yMin.GetYMin) * 0.5f); }
    }

    /// <summary>
    /// Returns the highest X value of the SignGroup.
    /// </summary>
    public float GetMaxX
    {
        get { 
            return xMax.GetXMax; }
    }

    public Vector2 GetMaxXEdge
    {
        get { return new Vector2(xMax.GetXMax, yMin.GetYMin + (yMax.GetYMax - yMin.GetYMin) * 0.5f); }
    }

    public float GetMinY
    {
        get { return yMin.GetYMin; }
    }

    public Vector2 GetMinYEdge
    {
        get { return new Vector2(xMin.GetXMin + (xMax.GetXMax - xMin.GetXMin) * 0.5f, yMin.GetYMin); }
    }

    public float GetMaxY
    {
        get { return yMax.GetYMax; }
    }

    public Vector2 GetMaxYEdge
    {
        get { return new Vector2(xMin.GetXMin + (xMax.GetXMax - xMin.GetXMin) * 0.5f, yMax.GetYMax); }
    }

    /// <summary>
    /// Returns the Rect that encompasses all of the sign group's bounding boxes.
    /// </summary>
    public Rect GetBoundingBox
    {
        get 
        {
            return new Rect(xMin.GetXMin, yMin.GetYMin, xMax.GetXMax - xMin.GetXMin, yMax.GetYMax - yMin.GetYMin);
        }
    }

    public int ID
    {
        get { return id; }
    }
    public string GroupName
    {
        get { return groupName; }
        set { groupName = value; }
    }
    public Prop[] Props
    {
        get { return props; }
    }
    public Portal[] NormalPortals
    {
        get { return normalPortals; }
    }
    public Actionable[] ActionProps
    {
        get { return actionProps; } 
    }
    public Sign[] SignPieces
    {
        get { return signPieces; } 
    }

    public int PropsLength
    {
        get { return props.Length; }
    }

    public int GetSortingLayer()
    {
        return SortingLayer.GetLayerValueFromName(sortingLayer);
    }

    public void ChangeID(int id)
    {
        this.id = id;
        for (int i = 0; i < props.Length; i++)
        {
            // Each prop gets the new ID so that it stays consistent with the group.
            props[i].OverrideSignGroupID(id);
        }
    }

    /// <summary>
    /// Only the GameObject, the rigidbody and the name and id fields are set here, so the caller
    /// must still call Init before adding props.
    /// </summary>
    public static SignGroup CreateEmptySignGroup(string groupName, int id, Vector2 position)
    {
        GameObject sgGO = new GameObject(groupName);
        sgGO.transform.position = position;

        // Create Rigidbody.
        var rb = sgGO.AddComponent<Rigidbody2D>();
        // A zero gravity scale and frozen rotation leave the group moved only through Move.
        rb.gravityScale = 0;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rb.freezeRotation = true;

        // Create SignGroup Component.
        SignGroup sg = sgGO.AddComponent<SignGroup>();

        sg.groupName = groupName;
        sg.id = id;
        sg.myRigidbody = rb;

        return sg;
    }

    public void Init()
    {
        // The default layer is kept apart from the current one, so ChangeSortingLayerToDefault can
        // restore it later.
        defaultSortingLayer = "Layer" + sortingLayerID;
        sortingLayer = defaultSortingLayer;
        colliderLayer = "SignGroup/Collide" + colliderLayerID;
        props = new Prop[]{};
        normalPortals = new Portal[]{};
        portals = new Portal[] { };
        actionProps = new Actionable[] { };
        signPieces = new Sign[] { };
        bounds = new SignGroupBounds[]{};
        // The Vector3 is narrowed to a Vector2 here, and all that matters is that it starts at
        // zero.
        deltaPos = Vector3.zero;
        depth = 0;
    }

    public void OnEntered()
    {
        if (displayPuzzleIndicator && !displayedPuzzleIndicator)
        {
            PlayerBrain.DisplayPuzzleIndicator();
            displayedPuzzleIndicator = true;
        }
    }

    public SignGroupBounds[] GetBounds()
    {
        return bounds;
    }

    public void AddProp(Prop prop, bool setDefaultSG)
    {
        // The prop goes into the props list first, so on the first add the length is 1.
        props = Utilities.AddElementToArray(props, prop);

        // Prop first added to group. Has smallest depth.
        if (props.Length == 1)
        {
            depth = prop.transform.position.z;
        }

        // The prop takes the group's current sorting layer, not the default one.
        prop.ChangeSortingLayer(SortingLayer.NameToID(sortingLayer));

        // An exact type match is required, so a subclass of SignGroupBounds would not count as
        // bounds.
        if (prop.GetType() == typeof(SignGroupBounds))
        {
            SignGroupBounds b = (SignGroupBounds)prop;
            // The bounds collider is moved to the group's collide layer.
            b.boundsCollider.gameObject.layer = LayerMask.NameToLayer(colliderLayer);
            bounds = Utilities.AddElementToArray(bounds, b);

            // Each extreme is only updated when the new piece goes past it, so no full rescan is
            // needed.
            if (xMin == null || b.GetXMin < xMin.GetXMin)
                xMin = b;
            if (xMax == null || b.GetXMax > xMax.GetXMax)
                xMax = b;
            if (yMin == null || b.GetYMin < yMin.GetYMin)
                yMin = b;
            if (yMax == null || b.GetYMax > yMax.GetYMax)
                yMax = b;
        }
        else
        {

            // Only direct subclasses of Portal match here. They are also filed as sign pieces, and
            // this check comes first, so no portal reaches the branches below.
            if (prop.GetType().BaseType == typeof(Portal))
            {
                Portal p = (Portal)prop;
                // Every portal goes into portals, but only those in normal mode also go into
                // normalPortals.
                if (p.GetPortalMode() == Portal.PortalMode.normal)
                    normalPortals = Utilities.AddElementToArray(normalPortals, p);
                portals = Utilities.AddElementToArray(portals, p);
                signPieces = Utilities.AddElementToArray(signPieces, (Sign)prop);
            }
            else if (prop.GetType().IsSubclassOf(typeof(Actionable)))
            {
                actionProps = Utilities.AddElementToArray(actionProps, (Actionable)prop);
            }
            else if(prop.GetType().IsSubclassOf(typeof(Sign)) || prop.GetType().BaseType == typeof(Sign))
            {
                signPieces = Utilities.AddElementToArray(signPieces, (Sign)prop);
            }
        }
    }


    public void PlayWorldAnimation()
    {
        if (worldSequence)
        {
            worldSequence.Function();
        }
    }

    public void RemoveProp(Prop prop)
    {
        // A prop that is not in the group is ignored, so removing twice does nothing.
        if(Utilities.ArrayContains(props, prop))
        {
            props = Utilities.RemoveElement(props, prop);

            // A removed prop goes back to the "Default" layer rather than to any other group's
            // layer.
            prop.ChangeSortingLayer(SortingLayer.NameToID("Default"));

            if(prop.GetType() == typeof(SignGroupBounds))
            {
                bounds = Utilities.RemoveElement(bounds, (SignGroupBounds)prop);

                // The removed piece may have been an extreme, so all four are cleared and rebuilt
                // by scanning the pieces that are left. If none are left, all four stay null and
                // Origin returns Vector3.zero.
                xMin = xMax = yMin = yMax = null;
                for (int i = 0; i < bounds.Length; i++)
                {
                    if (xMin == null || bounds[i].GetXMin < xMin.GetXMin)
                        xMin = bounds[i];
                    if (xMax == null || bounds[i].GetXMax > xMax.GetXMax)
                        xMax = bounds[i];
                    if (yMin == null || bounds[i].GetYMin < yMin.GetYMin)
                        yMin = bounds[i];
                    if (yMax == null || bounds[i].GetYMax > yMax.GetYMax)
                        yMax = bounds[i];
                }
            }
            else
            {
                if (prop.GetType().BaseType == typeof(Portal))
                {
                    Portal p = (Portal)prop;
                    if (p.GetPortalMode() == Portal.PortalMode.normal)
                        normalPortals = Utilities.RemoveElement(normalPortals, p);
                    portals = Utilities.RemoveElement(portals, p);
                    signPieces = Utilities.RemoveElement(signPieces, (Sign)prop);
                }
                else if (prop.GetType().IsSubclassOf(typeof(Actionable)))
                {
                    actionProps = Utilities.RemoveElement(actionProps, (Actionable)prop);
                }
                else if(prop.GetType().IsSubclassOf(typeof(Sign)) || prop.GetType().BaseType == typeof(Sign))
                {
                    signPieces = Utilities.RemoveElement(signPieces, (Sign)prop);
                }
            }
        }
    }

    public void ChangeSortingLayerToDefault()
    {
        ChangeSortingLayer(SortingLayer.NameToID(defaultSortingLayer));
    }

    public void ChangeSortingLayer(int layer)
    {
        // The name is stored so that props added later also get this layer.
        sortingLayer = SortingLayer.IDToName(layer);
        for (int i = 0; i < props.Length; i++)
        {
            props[i].ChangeSortingLayer(layer);
        }
    }

    public void EnableHignlight(bool enable)
    {
        for (int i = 0; i < signPieces.Length; i++)
        {
            signPieces[i].EnableHighlight(enable);
        }
    }

    public void EnableOutline(bool enable)
    {
        for (int i = 0; i < signPieces.Length; i++)
        {
            signPieces[i].EnableOutline(enable, true);
        }
    }
    public void SetOutLineColor(bool state)
    {
        for (int i = 0; i < signPieces.Length; i++)
        {
            // Sign pieces without an outline are skipped.
            if (signPieces[i].outline != null)
                signPieces[i].outline.enabled = state;
        }

    }

    public void UpdateSimulation()
    {
        for (int i = 0; i < actionProps.Length; i++)
        {
            actionProps[i].UpdateSim();
        }
    }

    public void Move(Vector2 distance)
    {
        // deltaPos grows with every call, even though MovePosition moves the body through the
        // physics step.
        deltaPos += distance;
        myRigidbody.MovePosition(myRigidbody.position + distance);
    }

    public float GetDepth()
    {
        return depth;
    }

    public void SoftResetActionProps()
    {
        Debug.Log("Reset SG");
        for (int i = 0; i < actionProps.Length; i++)
        {
            actionProps[i].SoftReset();
        }
    }

    public void OnAfterReset()
    {
        for (int i = 0; i < actionProps.Length; i++)
        {
            actionProps[i].OnAfterReset();
        }
    }

}
