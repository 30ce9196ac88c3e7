/*
 * Plays tiny generated levels through the editor and reads positions and prop fields off printed
 * screens. Play writes the level with the fixed floor lines and the given props, runs the script,
 * and fails on any logged exception; each test then compares one or more screens. Props take IDs
 * from @3 up, since the first lines use @0 to @2, and @ references between them link triggers,
 * buttons and portals to their targets.
 */
using System.Linq;
using Xunit;

/// <summary>
/// The rules play rests on, each on a small level played from the editor's play button: a floor from
/// x -10 to 30 with its top at y 0, the player's spawn and the props given (the level file's lines).
/// </summary>
public class PlayRuleTests
{
    /// <summary>
    /// spawn is "x|y" and is spliced into the Spawn line's first two fields; the floor filler at y
    /// -1 with height 1 has its top at 0.
    /// </summary>
    static HostRun Play(string spawn, string[] props, params string[] script)
    {
        HostRun run = new HostRun();
        run.PlayFromEditor("Rules", new[]
        {
            "LevelData|0|1|Group|0|0|0", "Spawn|" + spawn + "|0|0|0|0|@0|0|1",
            "SignGroupBounds|-10|-2|0|0|0|0|@1|0|40|12", "SignFiller|-10|-1|0|0|0|0|@2|0|40|1",
        }.Concat(props), script);
        Assert.DoesNotContain("[Exception]", run.Output);
        return run;
    }

    /// <summary>
    /// Second coordinate of the player's printed position.
    /// </summary>
    static float PlayerY(string screen)
    {
        return PlayTests.Player(screen)[1];
    }

    // Jump pressed shortly after running off a ledge (ghost time) or shortly before landing (buffer) is taken.
    [Theory]
    [InlineData("0|3", "axis Horizontal 1", 26, true)]
    [InlineData("0|3", "axis Horizontal 1", 32, false)]
    [InlineData("-5|7", "frames 0", 24, true)]
    [InlineData("-5|7", "frames 0", 15, false)]
    public void JumpIsTakenWithinTheGhostTimeAndTheBuffer(string spawn, string move, int pressFrame, bool jumps)
    {
        // The extra filler is a ledge from x -10 to 2 with its top at 2. From (0, 3) the player
        // runs off its edge: jump at frame 26 is taken, at 32 it is not. From (-5, 7) the player
        // falls onto it: jump at frame 24 is taken, at 15 it is not.
        HostRun run = Play(spawn, new[] { "SignFiller|-10|0|0|0|0|0|@3|0|12|2" }, move, "frames " + pressFrame, "hold Space", "frames 20", "screen");
        float y = PlayerY(run.LastScreen);
        // Standing on the ledge puts y at 2.8 and on the floor at 0.8, both under 2.9; a jump
        // lifts it above 3.5.
        Assert.True(jumps ? y > 3.5f : y < 2.9f, "y " + y);
    }

    [Fact]
    public void CrushedBetweenAPistonAndACeilingFails()
    {
        // The piston under the spawn pushes up toward a filler 1 high at y 2.2; after 60 frames
        // the player is still low and playing, 80 frames later the level has failed.
        HostRun run = Play("11|2", new[] { "Piston|11|0|0|0|0|0|@3|0|20|0|True|1|4|2|0|False", "SignFiller|10|2.2|0|0|0|0|@4|0|3|1" },
            "frames 60", "screen", "frames 80", "screen");
        Assert.Contains("state: playing", run.Screens[0]);
        Assert.True(PlayerY(run.Screens[0]) < 1f);
        Assert.Contains("state: failedLevel", run.Screens[1]);
    }

    // A trigger walked through, a button pressed with Action, a lever flipped with Action: each opens its door.
    [Theory]
    [InlineData("Trigger|3|0.5|0|0|0|0|@3|0|1|1|False|False|@4", false)]
    [InlineData("ButtonProp|3|0.5|0|0|0|0|@3|0|False|@4", true)]
    [InlineData("Trigger|3|0.5|0|0|0|0|@3|0|1|1|True|False|@4", true)]
    public void TriggerButtonAndLeverOpenTheDoor(string opener, bool pressAction)
    {
        // Walks 20 frames and stops, checks the door is shut, steps on, taps E only for the button
        // and lever, then walks 60 frames; x past 7 means the player got through the door at 6.
        HostRun run = Play("0|1", new[] { opener, "Door|6|1|0|0|0|0|@4|0|False|False" },
            "frames 10", "axis Horizontal 1", "frames 20", "axis Horizontal 0", "screen", "axis Horizontal 1", "frames 10", "axis Horizontal 0",
            pressAction ? "tap E" : "frames 0", "frames 5", "axis Horizontal 1", "frames 60", "screen");
        Assert.Contains("doorOpen=False", run.Screens[0]);
        Assert.Contains("doorOpen=True", run.Screens[1]);
        Assert.True(PlayTests.Player(run.Screens[1])[0] > 7f);
    }

    [Fact]
    public void HeldKeyIsDroppedWithAction()
    {
        HostRun run = Play("0|1", new[] { "Key|2|0.25|0|0|0|0|@3|0|True" }, "frames 10", "axis Horizontal 1", "frames 20", "axis Horizontal 0", "tap E", "frames 5", "screen",
            "axis Horizontal 1", "frames 10", "axis Horizontal 0", "tap E", "frames 30", "screen");
        // Action picks the key up and it rides at the player's height; a second Action drops it
        // ahead at x 3.5, where it rests at y 0.25.
        Assert.Contains("Key_3 at (2.48, 1, 0) sg 0 destroy=True grabbed=True", run.Screens[0]);
        Assert.Contains("Key_3 at (3.5, 0.25, 0) sg 0 destroy=True grabbed=False", run.Screens[1]);
    }

    [Fact]
    public void CrateBlocksThePlayerAndMovesWithItOnceLatchedWithAction()
    {
        // After bumping the crate, steps back 3 frames, latches with E, pulls left, then pushes
        // right for 60 frames.
        HostRun run = Play("0|1", new[] { "Crate|3|0.5|0|0|0|0|@3|0" }, "frames 10", "axis Horizontal 1", "frames 40", "screen",
            "axis Horizontal -1", "frames 3", "axis Horizontal 0", "tap E", "frames 5", "axis Horizontal -1", "frames 30", "axis Horizontal 1", "frames 60", "screen");
        // The crate at x 3 stops the player at 2.1.
        Assert.Contains("player: (2.1, 0.8, 0) grounded", run.Screens[0]);
        Assert.Contains("Crate_3 at (3, 0.5, 0) sg 0 grabbed=False inReach=True", run.Screens[0]);
        Assert.Contains("grabbed=True inReach=True", run.Screens[1]);
        // The crate's x starting with 5. and the player past 4 show they moved together.
        Assert.True(run.Screens[1].Contains("Crate_3 at (5.") && PlayTests.Player(run.Screens[1])[0] > 4f);
    }

    [Fact]
    public void ElevatorCarriesThePlayerToTheLandingSpotAndStops()
    {
        // The elevator stands on the floor; its spots are 0 and 4, where a ledge starts.
        HostRun run = Play("0|3", new[] { "Elevator|0|1|0|0|0|0|@3|0|0|0|4", "SignFiller|1|4|0|0|0|0|@4|0|6|1" },
            "frames 30", "screen", "axis Vertical 1", "frames 2", "axis Vertical 0", "frames 90", "screen", "axis Horizontal 1", "frames 30", "screen");
        // Spot 4 added to the cradle's start at y 1 puts it at 5 with index 1; the player rides at
        // 5.8 and walks right onto the ledge, whose top is also 5.
        Assert.Contains("index=0 moveElevator=False craddle.position=(0, 1, 0)", run.Screens[0]);
        Assert.Contains("index=1 moveElevator=False craddle.position=(0, 5, 0)", run.Screens[1]);
        Assert.Contains("player: (0, 5.8, 0) grounded", run.Screens[1]);
        Assert.Contains("5.8, 0) grounded", run.Screens[2]);
        Assert.True(PlayTests.Player(run.Screens[2])[0] > 2f);
    }

    [Fact]
    public void PistonExtendsAndContractsWithItsDelays()
    {
        HostRun run = Play("0|1", new[] { "Piston|5|1|0|0|0|0|@3|0|20|0|True|1|4|2|0|False" },
            "frames 30", "screen", "frames 60", "screen", "frames 90", "screen", "frames 90", "screen", "frames 60", "screen");
        // Takes the word after the first "state=" on each screen; there is one piston, so that is
        // its state.
        string[] states = run.Screens.Select(s => s.Split("state=")[1].Split(' ')[0]).ToArray();
        // Sampled at frames 30, 90, 180, 270 and 330 after play; the head goes from y 0.5 up to
        // 3.5 and back.
        Assert.Equal(new[] { "delaying", "extending", "delaying", "contracting", "delaying" }, states);
        Assert.Contains("pistonTransform.position=(5, 0.5, 0)", run.Screens[0]);
        Assert.Contains("pistonTransform.position=(5, 3.5, 0)", run.Screens[2]);
        Assert.Contains("pistonTransform.position=(5, 0.5, 0)", run.Screens[4]);
    }

    // The laser kills the player who walks into its beam, unless a trigger turned it off on the way.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LaserKillsUnlessTurnedOff(bool turnedOff)
    {
        // Without the trigger, a 1 by 1 filler far left at x -9 takes ID @5 so both cases have the
        // same props count; the trigger links to the laser, @3.
        string[] props = { "Laser|4|-0.5|0|0|0|90|@3|0|True", "SignFiller|3|4|0|0|0|0|@4|0|3|1", turnedOff ? "Trigger|2|0.5|0|0|0|0|@5|0|1|1|False|False|@3" : "SignFiller|-9|0|0|0|0|0|@5|0|1|1" };
        HostRun run = Play("0|1", props, "frames 10", "axis Horizontal 1", "frames 60", "screen");
        Assert.Contains(turnedOff ? "state: playing" : "state: failedLevel", run.LastScreen);
        Assert.Contains(turnedOff ? "isOn=False" : "isOn=True", run.LastScreen);
    }

    [Fact]
    public void ExitReachedThroughItsTriggerCompletesTheLevel()
    {
        // The trigger at x 3 links to the exit @4, so walking through it finishes the level and
        // stops movement.
        HostRun run = Play("0|1", new[] { "Trigger|3|0.5|0|0|0|0|@3|0|1|1|False|False|@4", "Exit|4|1|0|0|0|0|@4|0|False" },
            "frames 10", "axis Horizontal 1", "frames 40", "screen");
        Assert.Contains("state: completedLevel", run.LastScreen);
        Assert.Contains("movement disabled", run.LastScreen);
    }

    // A door portal (entered through a trigger, crossed with Horizontal) and a vertical portal (entered
    // with Drop, climbed with Vertical) take the player to the portal they are linked to.
    [Theory]
    [InlineData("0|1", "DoorPortal|3|1|0|0|0|0|@3|0|@5|True|0|10|False", "DoorPortal|12|1|0|0|0|0|@4|0|@5|False|0|10|False", "Horizontal", "axis Horizontal 1", 12.5f, 0.8f)]
    [InlineData("0|2", "VerticalPortal|0|1|0|0|0|0|@3|0|@5|0|0|10|False", "VerticalPortal|10|4|0|0|0|0|@4|0|@5|1|0|10|False", "Vertical", "tap S", 10f, 4.8f)]
    public void PortalTakesThePlayerToItsLinkedPortal(string spawn, string portalA, string portalB, string axis, string enter, float x, float y)
    {
        // The Link @5 joins the two portals, which both name @5; the trigger at x 2 links to
        // portal A @3, and the filler at (9, 3) makes a ledge with its top at 4 where vertical
        // portal B lands.
        string[] props = { portalA, portalB, "Link|0|0|0|0|0|0|@5|0|@3|@4", "Trigger|2|0.5|0|0|0|0|@6|0|1|1|False|False|@3", "SignFiller|9|3|0|0|0|0|@7|0|3|1" };
        // The entry step is a Horizontal push or Drop (S); the axis is held 10 frames, a screen is
        // taken in transit, then 100 more frames pass before release.
        HostRun run = Play(spawn, props, "frames 20", enter, "frames 5", "axis " + axis + " 1", "frames 10", "screen", "frames 100", "axis " + axis + " 0", "frames 5", "screen");
        Assert.Contains("inTransit=True", run.Screens[0]);
        Assert.DoesNotContain("inTransit=True", run.LastScreen);
        float[] player = PlayTests.Player(run.LastScreen);
        // Passes if x is from just under the target to 5 past it and y is within 0.1: 0.8 on the
        // floor or 4.8 on the ledge.
        Assert.True(player[0] >= x - 0.1f && player[0] < x + 5f && System.Math.Abs(player[1] - y) < 0.1f, player[0] + ", " + player[1]);
    }
}
