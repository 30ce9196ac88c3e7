/*
 * Runs puzzle mode during play. Update toggles it with the PuzzleMode key, follows the mouse
 * through the puzzle camera and collects drag motion. FixedUpdate turns that motion into
 * whole-unit moves of the grabbed sign group, and AfterMove, invoked a physics step later, updates
 * the non-reset zones and links portals that now sit close together. LevelInit must run after a
 * level's props are loaded, so pre-linked portals open and zones see the groups they start with.
 * ExitPuzzleMode releases any drag before the soft reset, so no group stays highlighted.
 */
using UnityEngine;

/// <summary>
/// Puzzle mode: entered and left with the PuzzleMode key while playing (not in transit). The puzzle
/// camera shows the level; the mouse drags sign groups (other than the player's) without overlapping
/// another group; portals of different groups brought together link, pulled apart break. Leaving
/// soft-resets the action props of the groups outside the non-reset zones.
/// </summary>
public class PuzzleMode : MonoBehaviour
{
    public Material actionPropLinkMaterial;
    public Transform cursor;
    public float portalLinkDistance = 1.5f;
    public float hoverDistance = 3f;
    public int noOverlapImageDuration = 1;

    /// <summary>
    /// These counters are only increased in this class: resetCount on each exit, PMEnterCount on
    /// each entry.
    /// </summary>
    public static int resetCount = 0;
    public static int PMEnterCount = 0;

    private static PuzzleMode instance;
    /// <summary>
    /// Set by DisablePMSoft, it blocks entering puzzle mode but not leaving it; LevelInit clears it
    /// for each new level.
    /// </summary>
    private static bool softDisabled;
    private SignGroup draggedGroup;
    private Vector2 dragDelta;
    private Vector3 lastMousePosition;

    public static Material ActionPropLinkMaterial
    {
        get { return instance.actionPropLinkMaterial; }
    }

    void Awake()
    {
        instance = this;
    }

    public static void DisablePMSoft()
    {
        softDisabled = true;
    }

    public static void EnablePMSoft()
    {
        softDisabled = false;
    }

    /// <summary>
    /// Sets up the current level once all its props are loaded: the portals of the links saved with
    /// it are joined, action prop lines wait for puzzle mode, and the groups in non-reset zones are known.
    /// </summary>
    public static void LevelInit()
    {
        softDisabled = false;
        // Only pre-links whose two portals both exist are joined; each portal then points at the
        // shared link and has its door opened.
        for (int i = 0; i < LinkPuzzle.preLinks.Length; i++)
        {
            LinkPuzzle link = LinkPuzzle.preLinks[i];
            if (link.portalA && link.portalB)
            {
                link.portalA.link = link;
                link.portalB.link = link;
                link.portalA.SetDoorState(true);
                link.portalB.SetDoorState(true);
            }
        }
        // Lines start hidden and are shown only while puzzle mode is on.
        LineConnection.EnableLines(false);
        NonResetZone[] zones = Level.GetNonResetZonesCurrentLevel();
        SignGroup[] signGroups = Level.GetSignGroupsCurrentLevel();
        for (int i = 0; i < zones.Length; i++)
        {
            for (int j = 0; j < signGroups.Length; j++)
            {
                // Groups with no bounds are skipped here, as in Grab, FixedUpdate and AfterMove,
                // wherever a group's box is read.
                if (signGroups[j].GetBounds().Length > 0)
                {
                    // Only the call's effect on the zone matters here; its return value is
                    // ignored.
                    zones[i].IsEnteringZone(signGroups[j]);
                }
            }
        }
    }

    static void EnterPuzzleMode()
    {
        PMEnterCount++;
        GameManager.SetGameState(GameState.puzzleMode);
        PuzzleCamera.Enter();
        LineConnection.EnableLines(true);
        SignFiller.MoveSignFillersForward(true);
        EventManager.TriggerEvent(Events.PuzzleEntered);
    }

    /// <summary>Leaves puzzle mode; the caller sets the game state back to playing.</summary>
    public static void ExitPuzzleMode()
    {
        instance.Release();
        // Collects the IDs of groups inside any non-reset zone; a group inside two zones is added
        // twice.
        int[] excludedSGs = new int[0];
        NonResetZone[] zones = Level.GetNonResetZonesCurrentLevel();
        for (int i = 0; i < zones.Length; i++)
        {
            int[] inZone = zones[i].GetSGsInZone();
            for (int j = 0; j < inZone.Length; j++)
            {
                excludedSGs = Utilities.AddElementToArray(excludedSGs, inZone[j]);
            }
        }
        Level.SoftResetActionPropsCurrentLevel(excludedSGs);
        // Commits the recorded dynamic object deltas now instead of waiting for the next fixed
        // step of PlayModeManager.
        DynamicObject.CommitRecordedDeltas();
        resetCount++;
        LineConnection.EnableLines(false);
        SignFiller.MoveSignFillersForward(false);
        PuzzleCamera.Exit();
        EventManager.TriggerEvent(Events.PuzzleExit);
    }

    void Update()
    {
        if (GameManager.GetGameMode() != GameMode.play)
        {
            return;
        }
        if (InputManager.GetButtonDown("PuzzleMode"))
        {
            // Entering needs the playing state and no soft disable, while leaving only needs
            // puzzle mode. Each branch returns, so the key press isn't also handled as a click in
            // that frame.
            if (GameManager.GetGameState() == GameState.playing && !softDisabled)
            {
                EnterPuzzleMode();
                return;
            }
            if (GameManager.GetGameState() == GameState.puzzleMode)
            {
                ExitPuzzleMode();
                GameManager.SetGameState(GameState.playing);
                return;
            }
        }
        if (GameManager.GetGameState() != GameState.puzzleMode)
        {
            return;
        }

        // Maps the screen point through the puzzle camera; z is zeroed so the cursor and the drag
        // deltas stay in the level's plane.
        Vector3 mouse = PuzzleCamera.GetCamera().ScreenToWorldPoint(InputManager.mousePosition);
        mouse.z = 0f;
        cursor.position = mouse;
        if (InputManager.GetMouseButtonDown(0))
        {
            Grab(mouse);
        }
        else if (InputManager.GetMouseButtonUp(0))
        {
            Release();
        }
        else if (draggedGroup)
        {
            // While a group is held, mouse motion adds up in world units for FixedUpdate to use.
            // lastMousePosition is set every frame, so the frame of the grab adds nothing.
            dragDelta += (Vector2)(mouse - lastMousePosition);
        }
        lastMousePosition = mouse;
        LinkPuzzle.UpdateLines();
        LineConnection.UpdateLines(true);
    }

    void Grab(Vector3 mouse)
    {
        SignGroup[] signGroups = Level.GetSignGroupsCurrentLevel();
        for (int i = 0; i < signGroups.Length; i++)
        {
            // The group the player is in can't be grabbed; the first group in list order whose box
            // holds the mouse is taken.
            if (signGroups[i].ID != Level.GetCurrentSignGroupID() && signGroups[i].GetBounds().Length > 0 && signGroups[i].GetBoundingBox.Contains(mouse))
            {
                draggedGroup = signGroups[i];
                dragDelta = Vector2.zero;
                draggedGroup.EnableHignlight(true);
                draggedGroup.EnableOutline(true);
                for (int j = 0; j < draggedGroup.NormalPortals.Length; j++)
                {
                    draggedGroup.NormalPortals[j].EnableHovering(cursor, hoverDistance);
                }
                return;
            }
        }
    }

    void Release()
    {
        if (!draggedGroup)
        {
            return;
        }
        draggedGroup.EnableHignlight(false);
        draggedGroup.EnableOutline(false);
        for (int j = 0; j < draggedGroup.NormalPortals.Length; j++)
        {
            draggedGroup.NormalPortals[j].DisableHovering();
        }
        draggedGroup = null;
    }

    /// <summary>Moves the dragged group by whole units, once a physics step, unless it would overlap another group.</summary>
    void FixedUpdate()
    {
        if (!draggedGroup)
        {
            return;
        }
        // Example: a dragDelta of (1.6, -0.4) rounds to a move of (2, 0) and leaves (-0.4, -0.4),
        // so motion under half a unit carries over to later steps.
        Vector2 move = new Vector2(Mathf.Round(dragDelta.x), Mathf.Round(dragDelta.y));
        if (move == Vector2.zero)
        {
            return;
        }
        dragDelta -= move;
        Rect moved = draggedGroup.GetBoundingBox;
        // The shifted box is tested before anything moves. Rect.Overlaps is strict, so boxes that
        // only share an edge don't block the move.
        moved.position += move;
        SignGroup[] signGroups = Level.GetSignGroupsCurrentLevel();
        for (int i = 0; i < signGroups.Length; i++)
        {
            if (signGroups[i] != draggedGroup && signGroups[i].GetBounds().Length > 0 && signGroups[i].GetBoundingBox.Overlaps(moved))
            {
                GUIManager.DisplayImage("puzzleModeNoOverlap", noOverlapImageDuration);
                // A blocked move drops the whole pending drag, so the group doesn't keep pressing
                // into its neighbour on later steps.
                dragDelta = Vector2.zero;
                return;
            }
        }
        draggedGroup.Move(move);
        // AfterMove waits one physics step's time, so the portals and zones are checked after the
        // move.
        Invoke("AfterMove", Time.fixedDeltaTime);
    }

    /// <summary>Once the group has moved: its portals link to the portals of other groups they now meet, and the zones learn what entered or left them.</summary>
    void AfterMove()
    {
        SignGroup[] signGroups = Level.GetSignGroupsCurrentLevel();
        NonResetZone[] zones = Level.GetNonResetZonesCurrentLevel();
        for (int i = 0; i < zones.Length; i++)
        {
            for (int j = 0; j < signGroups.Length; j++)
            {
                // A group that isn't entering a zone is asked whether it is leaving it.
                if (signGroups[j].GetBounds().Length > 0 && !zones[i].IsEnteringZone(signGroups[j]))
                {
                    zones[i].IsExitingZone(signGroups[j]);
                }
            }
        }
        for (int i = 0; i < signGroups.Length; i++)
        {
            // Each unordered pair of groups is visited once, with j starting at i + 1, so portals
            // of the same group are never paired.
            for (int j = i + 1; j < signGroups.Length; j++)
            {
                LinkMeetingPortals(signGroups[i], signGroups[j]);
            }
        }
    }

    void LinkMeetingPortals(SignGroup a, SignGroup b)
    {
        for (int i = 0; i < a.NormalPortals.Length; i++)
        {
            for (int j = 0; j < b.NormalPortals.Length; j++)
            {
                Portal portalA = a.NormalPortals[i];
                Portal portalB = b.NormalPortals[j];
                // Portals that already share a link are skipped, so a pair left together isn't
                // relinked after every move; any other pair whose nodes are within
                // portalLinkDistance gets linked.
                bool linked = portalA.link && portalA.link == portalB.link;
                if (!linked && Vector2.Distance(portalA.node.position, portalB.node.position) <= portalLinkDistance)
                {
                    LinkPuzzle.LinkPortals(portalA, portalB, true, Link.LinkMode.normal);
                }
            }
        }
    }
}
