using System.Linq;
using Xunit;

/// <summary>
/// Puzzle mode on levels of two sign groups played from the editor's play button: "Start", the
/// player's (x -10 to 6, floor top at 0, a trigger at 3 into door portal A at 5.5 opening left), and
/// "Island" (placed at x 20, 10 wide, door portal B at its left end opening right). The puzzle camera's
/// anchor is at (10, 4), zoom 20: world (x, y) is pixel (640 + 18 (x - 10), 360 + 18 (y - 4)).
/// </summary>
public class PuzzleTests
{
    static readonly string[] Islands =
    {
        "LevelData|0|2|Start|0|0|0|Island|20|0|0", "Spawn|0|1|0|0|0|0|@0|0|1", "SignGroupBounds|-10|-2|0|0|0|0|@1|0|16|12",
        "SignFiller|-10|-1|0|0|0|0|@2|0|16|1", "Trigger|3|0.5|0|0|0|0|@3|0|1|1|False|False|@4", "DoorPortal|5.5|1|0|0|0|0|@4|0|@-1|True|0|10|False",
        "SignGroupBounds|0|-2|0|0|0|0|@5|1|10|12", "SignFiller|0|-1|0|0|0|0|@6|1|10|1", "DoorPortal|0.5|1|0|0|0|0|@7|1|@-1|False|0|10|False",
        "PuzzleCamAnchor|10|4|0|0|0|0|@8|0|20",
    };

    static HostRun Play(string[] level, params string[] script)
    {
        HostRun run = new HostRun();
        run.PlayFromEditor("Puzzle", level, new[] { "frames 20" }.Concat(script).ToArray());
        Assert.DoesNotContain("[Exception]", run.Output);
        return run;
    }

    // The left button pressed at a pixel, the mouse moved to another, released.
    static string[] Drag(int x, int y, int toX, int toY)
    {
        return new[] { "mouse " + x + " " + y, "frames 1", "hold Mouse0", "frames 2", "mouse " + toX + " " + toY, "frames 3", "release Mouse0", "frames 3" };
    }

    [Fact]
    public void PuzzleModeMovesTheIslandToLinkItsPortalAndThePlayerWalksThroughThem()
    {
        // The island dragged 14 to the left: portal B's node meets portal A's.
        HostRun run = Play(Islands, EditorScript.Script(new[] { "tap F", "frames 2", "screen" }, Drag(910, 342, 658, 342),
            new[] { "screen", "tap F", "frames 2", "screen", "axis Horizontal 1", "frames 25", "screen", "frames 40", "screen" }));
        string[] screens = run.Screens;
        Assert.Contains("state: puzzleMode", screens[0]);
        Assert.Contains("camera: PuzzleCamera at (10, 4, -50) size 20", screens[0]);
        Assert.DoesNotContain("camera: CameraFollow", screens[0]);
        Assert.Contains("ui: PuzzleModeCanvas shown", screens[0]);
        Assert.Contains("movement disabled", screens[0]);
        Assert.Contains("puzzle: entries 1, resets 0", screens[0]);
        Assert.Contains("sign group 1 \"Island\" at (6, 0, 0)", screens[1]);
        Assert.Contains("DoorPortal_7 at (6.5, 1, 0) sg 1 mode=normal doorUnlocked=True", screens[1]);
        Assert.Contains("linkMode=normal portalA=DoorPortal_4 portalB=DoorPortal_7", screens[1]);
        Assert.Contains("state: playing", screens[2]);
        Assert.Contains("puzzle: entries 1, resets 1", screens[2]);
        Assert.Contains("camera: CameraFollow", screens[2]);
        Assert.Contains("in transit", screens[3]);
        Assert.Contains("level: Puzzle (current, sign group 1)", screens[4]);
        Assert.True(PlayTests.Player(screens[4])[0] > 7f);
    }

    [Fact]
    public void NoPuzzleModeInTransitAndTheLinkSavedWithTheLevelIsJoined()
    {
        // Only the two DoorPortal lines contain "|@-1|", so both now name Link @9, which names
        // them back.
        string[] linked = Islands.Select(l => l.Replace("|@-1|", "|@9|")).Append("Link|0|0|0|0|0|0|@9|0|@4|@7").ToArray();
        // F is pressed once during transit and once after. Only the second enters puzzle mode, so
        // entries stay at 1.
        HostRun run = Play(linked, "screen", "axis Horizontal 1", "frames 25", "tap F", "frames 3", "screen", "frames 100", "tap F", "frames 3", "screen");
        Assert.Contains("linkMode=preConnected portalA=DoorPortal_4 portalB=DoorPortal_7", run.Screens[0]);
        Assert.Contains("DoorPortal_7 at (20.5, 1, 0) sg 1 mode=normal doorUnlocked=True", run.Screens[0]);
        Assert.Contains("in transit", run.Screens[1]);
        Assert.Contains("state: playing", run.Screens[1]);
        Assert.Contains("state: puzzleMode", run.Screens[2]);
        Assert.Contains("puzzle: entries 1, resets 0", run.Screens[2]);
    }

    // The island dragged 15 to the left would overlap the player's group; the player's group is not dragged.
    [Theory]
    [InlineData(910, 640, true)]
    [InlineData(460, 640, false)]
    public void DragIsRefusedOverAnotherGroupAndForThePlayersGroup(int x, int toX, bool noOverlapShown)
    {
        // 910 to 640 moves Island 15 left, to x 5, inside Start's x -10 to 6. Pixel 460 is world x
        // 0, inside Start itself, so nothing is dragged and no NoOverlap is shown.
        HostRun run = Play(Islands, EditorScript.Script(new[] { "tap F", "frames 2" }, Drag(x, 342, toX, 342), new[] { "screen", "frames 70", "screen" }));
        Assert.Contains("sign group 0 \"Start\" at (0, 0, 0)", run.Screens[0]);
        Assert.Contains("sign group 1 \"Island\" at (20, 0, 0)", run.Screens[0]);
        Assert.Equal(noOverlapShown, run.Screens[0].Contains("ui: NoOverlap"));
        Assert.DoesNotContain("ui: NoOverlap", run.Screens[1]);
    }

    [Fact]
    public void LinkIsMadeHoldsWhileStretchedAndBreaksWhenPulledTooFar()
    {
        // Brought together (island at 6), pulled 5 to the right (nodes 6 apart), then 20 more (26 apart).
        HostRun run = Play(Islands, EditorScript.Script(new[] { "tap F", "frames 2" }, Drag(910, 342, 658, 342), new[] { "screen" },
            Drag(658, 342, 748, 342), new[] { "screen" }, Drag(748, 342, 1108, 342), new[] { "screen" }));
        string[] screens = run.Screens;
        Assert.Contains("portalA=DoorPortal_4 portalB=DoorPortal_7", screens[0]);
        Assert.Contains("sign group 1 \"Island\" at (11, 0, 0)", screens[1]);
        Assert.Contains("portalA=DoorPortal_4 portalB=DoorPortal_7", screens[1]);
        Assert.Contains("sign group 1 \"Island\" at (31, 0, 0)", screens[2]);
        Assert.Contains("portalA=none portalB=none", screens[2]);
        Assert.Contains("DoorPortal_4 at (5.5, 1, 0) sg 0 mode=normal doorUnlocked=False", screens[2]);
        Assert.Contains("DoorPortal_7 at (31.5, 1, 0) sg 1 mode=normal doorUnlocked=False", screens[2]);
    }

    [Fact]
    public void LeavingResetsTheActionPropsOfTheGroupsOutsideTheNonResetZone()
    {
        // A piston in each group; the zone (x 18 to 32) holds the island until it is dragged 5 to the left.
        string[] level = { Islands[0], Islands[1], Islands[2], Islands[3], Islands[6], Islands[7], Islands[9], "Piston|-5|1|0|0|0|0|@3|0|20|0|True|1|4|2|0|False",
            "Piston|5|1|0|0|0|0|@4|1|20|0|True|1|4|2|0|False", "NonResetZone|18|-3|0|0|0|0|@9|0|14|16" };
        // F twice leaves puzzle mode with Island still in the zone. The 90-pixel drag then moves
        // it to x 15, its piston to 20, outside the zone before leaving.
        HostRun run = Play(level, EditorScript.Script(new[] { "frames 70", "screen", "tap F", "frames 2", "tap F", "frames 2", "screen", "tap F", "frames 2" },
            Drag(910, 342, 820, 342), new[] { "tap F", "frames 2", "screen" }));
        string[] screens = run.Screens;
        Assert.Contains("Piston_3 at (-5, 1, 0) sg 0 state=extending", screens[0]);
        Assert.Contains("Piston_4 at (25, 1, 0) sg 1 state=extending", screens[0]);
        Assert.Contains("Piston_3 at (-5, 1, 0) sg 0 state=delaying canMove=True pistonTransform.position=(-5, 0.5, 0)", screens[1]);
        Assert.Contains("Piston_4 at (25, 1, 0) sg 1 state=extending", screens[1]);
        Assert.Contains("Piston_4 at (20, 1, 0) sg 1 state=delaying canMove=True pistonTransform.position=(20, 0.5, 0)", screens[2]);
        // Each of the two F presses that leave puzzle mode counts one reset.
        Assert.Contains("puzzle: entries 2, resets 2", screens[2]);
    }
}
