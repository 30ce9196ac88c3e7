/*
 * Plays the Game scene on its shipped levels, and on levels written into the data folder, driving
 * it with scripts and reading printed screens. Game presses a level's button on the chooser and
 * fails on any logged exception; Player pulls the player's coordinates from a screen and is also
 * used by the other play test classes. The tests cover landing and walls on an editor-made level,
 * keys and doors, failing and respawning, crossing into a linked level, and the camera.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Play mode in the Game scene, on the levels that ship with it (Meadow, joined to Ridge by a LinkWorld).</summary>
public class PlayTests
{
    /// <summary>The player's position on a screen.</summary>
    public static float[] Player(string screen)
    {
        // Matches "player: (x, y, " with optional minus signs and decimals; the culture-invariant
        // parse keeps '.' as the decimal point whatever the machine's culture.
        Match m = Regex.Match(screen, @"player: \((-?[\d.]+), (-?[\d.]+), ");
        Assert.True(m.Success, "no player on the screen");
        return new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
    }

    /// <summary>
    /// Presses the level's button on the chooser and lets 10 frames pass before the script.
    /// </summary>
    static HostRun Game(string level, params string[] script)
    {
        HostRun run = new HostRun();
        run.Run("Game", new[] { "frames 2", "press " + level, "frames 10" }.Concat(script).ToArray());
        Assert.DoesNotContain("[Exception]", run.Output);
        return run;
    }

    [Fact]
    public void OnALevelMadeInTheEditorTheRunnerLandsStopsAtTheWallAndJumps()
    {
        // The spawn moved to (2, 4), a floor 6 wide with its top at 2 (its width's ">" clicked five times), a block on it at x 5.
        HostRun run = new HostRun();
        // The five mouse and click triples are flattened into one script by SelectMany, one per
        // click of the width's button.
        run.Run("Editor", EditorScript.Script(EditorScript.New("RunJump"), EditorScript.Select(0, 0),
            new[] { "hold W", "axis Mouse X 0.05", "axis Mouse Y 0.1", "frames 4", "axis Mouse X 0", "axis Mouse Y 0", "release W", "frames 2" },
            EditorScript.Place("SignFiller", 0, 1), Enumerable.Repeat(new[] { "mouse 1082 290", "click", "frames 2" }, 5).SelectMany(c => c),
            EditorScript.Place("SignFiller", 5, 2), new[] { "press play", "frames 40", "screen", "axis Horizontal 1", "frames 40", "screen",
                "axis Horizontal 0", "hold Space", "frames 20", "screen", "frames 30", "screen" }));
        // The spawn at y 4 falls to 2.8 on the floor whose top is 2; walking right stops at 4.6
        // against the block at 5; Space lifts the player above 4.5, and it lands back at 4.6.
        Assert.Contains("prop SignFiller_3 at (0, 1, 0) sg 0 width=6 height=1", run.Screens[0]);
        Assert.Contains("player: (2, 2.8, 0) grounded movement enabled", run.Screens[0]);
        Assert.Contains("player: (4.6, 2.8, 0) grounded", run.Screens[1]);
        Assert.True(Player(run.Screens[2])[1] > 4.5f && run.Screens[2].Contains("in air"));
        Assert.Contains("player: (4.6, 2.8, 0) grounded", run.Screens[3]);
    }

    [Fact]
    public void KeyUnlocksTheDoorOnTheWayToTheCrate()
    {
        // Walks left, takes the key with E, then walks left 150 frames through the door it
        // unlocks.
        HostRun run = Game("Meadow", "axis Horizontal -1", "frames 30", "axis Horizontal 0", "tap E", "frames 3", "axis Horizontal -1", "frames 150", "screen");
        string screen = run.LastScreen;
        Assert.Contains("isDestroyed=True", screen);
        Assert.Contains("Door_10 at (-9, 1, 0) sg 0 doorOpen=True", screen);
        Assert.Contains("player: (-13.1, 0.8, 0) grounded", screen);
        Assert.Contains("sound: event:/Props/KeyUnlock @ Key_8", screen);
    }

    [Fact]
    public void LaserFailsThenRespawnAtTheCheckPointResetsTheProps()
    {
        // Respawn is sent straight to GameManager; after it the player stands at x 37 and the
        // piston is back in its delaying state.
        HostRun run = Game("Ridge", "axis Horizontal 1", "frames 140", "screen", "axis Horizontal 0", "send GameManager Respawn", "frames 3", "screen");
        Assert.Contains("state: failedLevel", run.Screens[0]);
        Assert.Contains("ui: RetryCanvas shown", run.Screens[0]);
        Assert.Contains("movement disabled", run.Screens[0]);
        Assert.Contains("state: playing", run.Screens[1]);
        Assert.DoesNotContain("RetryCanvas", run.Screens[1]);
        Assert.Equal(37f, Player(run.Screens[1])[0]);
        Assert.Contains("(53.5, 0, 0) sg 0 state=delaying canMove=True pistonTransform.position=(53.5, -0.5, 0)", run.Screens[1]);
    }

    [Fact]
    public void ChosenLevelCrossesIntoTheLinkedLevelAndKey0GoesBackToTheChoice()
    {
        HostRun run = new HostRun();
        // Screens: the chooser, Meadow after loading, after 240 frames of walking right, and after
        // Alpha0.
        run.Run("Game", "frames 2", "screen", "press Meadow", "frames 10", "screen", "axis Horizontal 1", "frames 240", "screen",
            "axis Horizontal 0", "tap Alpha0", "frames 3", "screen");
        Assert.Contains("mode: play  state: notSpawned", run.Screens[0]);
        Assert.Contains("gui: Button    [128, 144, 512 x 576] \"Meadow\"", run.Screens[0]);
        Assert.Contains("gui: Button    [640, 144, 512 x 576] \"Ridge\"", run.Screens[0]);
        Assert.Contains("level: Meadow (current, sign group 0)", run.Screens[1]);
        Assert.Contains("DoorPortal_7 at (10, 1, 0) sg 0 mode=start doorUnlocked=True", run.Screens[1]);
        Assert.Contains("level: Ridge (current, sign group 0)", run.Screens[2]);
        // Past 32.5 in Ridge means the player came through into the linked level.
        Assert.True(Player(run.Screens[2])[0] > 32.5f);
        Assert.Contains("mode: play  state: notSpawned", run.Screens[3]);
        Assert.DoesNotContain("level:", run.Screens[3]);
        Assert.Contains("\"Ridge\"", run.Screens[3]);
    }

    [Fact]
    public void ClimbedIntoTheLinkedLevelItsSignGroupIsEnteredAndItsSavedLinkIsJoined()
    {
        // Meadow's vertical portal (prop 7) climbs to Ridge's (prop 4) in Ridge's second sign group, where a Link joins two door portals.
        HostRun run = new HostRun();
        // Levels written to the data folder are found before the shipped ones, so these two
        // replace Meadow and Ridge for this run.
        run.WriteLevel("Meadow", "LevelData|0|1|Group|0|0|0\nSpawn|0|2|0|0|0|0|@0|0|1\nSignGroupBounds|-10|-2|0|0|0|0|@1|0|20|12\n" +
            "SignFiller|-10|-1|0|0|0|0|@2|0|20|1\nVerticalPortal|0|1|0|0|0|0|@7|0|@-1|0|1|10|False\n");
        // Ridge's groups A and B sit at x 40 and 60; Meadow's IDs go up to 7, so Ridge's IDs are
        // raised by 7 and door portal 7 becomes DoorPortal_14, at 60 + 6 = 66.
        run.WriteLevel("Ridge", "LevelData|0|2|A|40|0|0|B|60|0|0\nSpawn|0|2|0|0|0|0|@0|0|1\nSignGroupBounds|-10|-2|0|0|0|0|@1|0|20|12\n" +
            "SignGroupBounds|-10|-2|0|0|0|0|@2|1|30|12\nSignFiller|-10|-1|0|0|0|0|@3|1|30|1\nVerticalPortal|0|4|0|0|0|0|@4|1|@-1|1|1|10|False\n" +
            "SignFiller|-1|3|0|0|0|0|@5|1|3|1\nTrigger|5|0.5|0|0|0|0|@6|1|1|1|False|False|@7\nDoorPortal|6|1|0|0|0|0|@7|1|@9|True|0|10|False\n" +
            "DoorPortal|12|1|0|0|0|0|@8|1|@9|False|0|10|False\nLink|0|0|0|0|0|0|@9|1|@7|@8\n");
        run.Run("Game", "frames 2", "press Meadow", "frames 20", "tap S", "frames 5", "axis Vertical 1", "frames 400", "axis Vertical 0", "frames 5", "screen",
            "axis Horizontal 1", "frames 60", "screen", "frames 60", "screen");
        Assert.DoesNotContain("[Exception]", run.Output);
        Assert.Contains("level: Ridge (current, sign group 1)", run.Screens[0]);
        // Ridge's portal at (0, 4) in group B is (60, 4) in the world; the filler under it has its
        // top at 4, so the player stands at 4.8.
        Assert.Contains("player: (60, 4.8, 0) grounded", run.Screens[0]);
        Assert.Contains("DoorPortal_14 at (66, 1, 0) sg 1 mode=normal doorUnlocked=True inTransit=True", run.Screens[1]);
        // Portal B at x 12 in group B is at 72 in the world.
        Assert.True(Player(run.Screens[2])[0] > 72.5f);
    }

    [Fact]
    public void CameraFollowsThePlayerAndTakesTheCameraSettingsOffset()
    {
        HostRun run = Game("Meadow", "frames 60", "screen", "axis Horizontal 1", "frames 45", "axis Horizontal 0", "frames 120", "screen");
        // The camera sits at the player's position minus the offset: (0, 0.8, 0) - (0, 0, 15) =
        // (0, 0.8, -15); with the camera settings, y 0.8 - 2 = -1.2 and z is -20.
        Assert.Contains("camera: CameraFollow at (0, 0.8, -15) perspective offset (0, 0, 15)", run.Screens[0]);
        Assert.Contains("camera: CameraFollow at (" + Player(run.Screens[1])[0].ToString(CultureInfo.InvariantCulture) + ", -1.2, -20) perspective offset (0, 2, 20)", run.Screens[1]);
    }
}
