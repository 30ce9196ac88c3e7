/*
 * Drives the level editor through scripted input and checks the text screens and level files it
 * leaves behind. EditorScript turns editor actions into lines of that script (mouse pixels,
 * clicks, button presses, frame waits) and reads results back out of screen dumps and saved
 * levels. Each test joins pieces into one script, runs it in the Editor scene through HostRun,
 * then asserts on run.Screens (one per "screen" line, in order), run.Output and the files under
 * run.DataFolder. Some tests call Run twice on one HostRun, so the second script loads what the
 * first saved. The pixel helpers place world points correctly only while the editor camera is at
 * (0, 0), so a test that pans or loads a level lands props elsewhere.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Input-script pieces for the editor (world point (x, y) is at pixel (640 + 36x, 360 + 36y)).</summary>
public static class EditorScript
{
    /// <summary>
    /// Opens the New dialog, clicks its text field, types the name and presses CREATE. The click
    /// pixel (640, 342) is GUI point (640, 378) once flipped against the 720-pixel height, which
    /// falls inside the field drawn at [496, 360, 288 x 36]. The frame waits let the editor act on
    /// each input before the next one.
    /// </summary>
    public static string[] New(string name)
    {
        return new[] { "frames 2", "press New", "frames 15", "mouse 640 342", "click", "frames 2", "type " + name, "press CREATE", "frames 15" };
    }

    public static string Mouse(float x, float y)
    {
        // Worked example: Mouse(5, 3) gives "mouse 820 468", and Mouse(4, -3) gives "mouse 784
        // 252".
        return "mouse " + (640 + 36 * x) + " " + (360 + 36 * y);
    }

    public static string[] Place(string prop, float x, float y)
    {
        // Opens the Props list, picks the prop, closes the list again and then places the prop
        // with a Shift+left click at the world point. LeftShift is released at the end, so a
        // following Select is a plain select unless the test holds Shift again.
        return new[] { "press Props", "frames 2", "press " + prop, "frames 2", "press Props", "frames 2", "hold LeftShift", Mouse(x, y), "click", "frames 3", "release LeftShift", "frames 2" };
    }

    public static string[] Select(float x, float y)
    {
        // Uses mouse button 1 rather than the left click that Place uses; holding LeftShift around
        // it adds or removes the prop from the selection, as RightClickShiftAndASelect checks.
        return new[] { Mouse(x, y), "click 1", "frames 3" };
    }

    public static string[] Press(params string[] texts)
    {
        // Each press is followed by two frames so the GUI redraws before the next button is looked
        // up by its text; Press("+", "+") gives four lines.
        return texts.SelectMany(t => new[] { "press " + t, "frames 2" }).ToArray();
    }

    /// <summary>A click at a GUI point (top-left origin, as the screen prints rects).</summary>
    public static string[] At(float x, float y)
    {
        // The flip turns a rect's top-down y into the script's bottom-up mouse y: At(1136, 520)
        // gives "mouse 1136 200".
        return new[] { "mouse " + x + " " + (720 - y), "click", "frames 2" };
    }

    /// <summary>
    /// Save asks for confirmation, and the level is written only after YES, as
    /// SaveWritesTheLevelOnlyWithYes checks.
    /// </summary>
    public static readonly string[] Save = { "press Save", "frames 2", "press YES", "frames 3" };

    public static string[] Script(params IEnumerable<string>[] parts)
    {
        // Flattens the pieces in order into one script; arrays, lists and Save can be mixed
        // because each is an IEnumerable<string>.
        return parts.SelectMany(p => p).ToArray();
    }

    public static string LevelFile(HostRun run, string name)
    {
        // Reads the saved level straight from the data folder, so it throws if the level was never
        // written.
        return File.ReadAllText(Path.Combine(run.DataFolder, "Levels", name + ".txt"));
    }

    /// <summary>The whole line of a screen that starts so.</summary>
    public static string Line(string screen, string start)
    {
        // Gives null when no line starts so; tests use that to check that nothing is selected.
        return screen.Split('\n').FirstOrDefault(l => l.StartsWith(start));
    }

    /// <summary>The parameters after prop ID and sign group of the last line of that prefab.</summary>
    public static string Params(string file, string prefab)
    {
        // A level line holds the prefab name, six position and rotation numbers, the "@" prop ID
        // and the sign group, so Skip(9) leaves only the parameters: "Wall|4|2|0|0|0|90|@3|0|1|0"
        // gives "1|0". Matching on prefab + "|" keeps "Door" from taking DoorPortal lines. Last
        // picks the line written last, which is the placed one where New has already made a prop
        // of that kind (SignGroupBounds, PuzzleCamAnchor); it throws when no line matches.
        string[] data = file.Split('\n').Last(l => l.StartsWith(prefab + "|")).Split('|');
        return string.Join("|", data.Skip(9));
    }
}

/// <summary>
/// Basic editing: creating a level, placing, selecting, moving, rotating and deleting props. New
/// makes Spawn_0, SignGroupBounds_1 and PuzzleCamAnchor_2, so the first prop a test places gets ID
/// 3.
/// </summary>
public class EditorTests
{
    [Fact]
    public void NewRefusesShortNamesAndMakesTheWorkingLevel()
    {
        HostRun run = new HostRun();
        // New("abc") is refused and the dialog stays open with "abc" in its field, so one more
        // click there and typing "d" make the four-letter name "abcd".
        run.Run("Editor", EditorScript.Script(EditorScript.New("abc"), new[] { "screen", "mouse 640 342", "click", "frames 2", "type d", "press CREATE", "frames 15", "screen" }));
        Assert.DoesNotContain("level:", run.Screens[0]);
        Assert.Contains("TextField [496, 360, 288 x 36] \"abc\"", run.Screens[0]);
        Assert.False(File.Exists(Path.Combine(run.DataFolder, "Levels", "abc.txt")));
        Assert.Contains("level: abcd (current, sign group 0)  working file: abcd.txt", run.Screens[1]);
        Assert.Contains("\"Loaded Level:  abcd.txt\"", run.Screens[1]);
        Assert.Contains("prop Spawn_0 at (0, 0, 0)", run.Screens[1]);
        Assert.Contains("prop SignGroupBounds_1 at (0, 0, 0) sg 0 bounds=4 x 4", run.Screens[1]);
        string file = EditorScript.LevelFile(run, "abcd");
        // Props shown at (0, 0, 0) are saved at -2|-2, and the same 2 shows in other saves of this
        // file format, such as a Crate placed at (5, 3) saved as 3|1.
        Assert.StartsWith("LevelData|0|1|Group|2|2|0\n", file);
        Assert.Contains("\nSpawn|-2|-2|0|0|0|0|@0|0|1\n", file);
        Assert.Contains("\nSignGroupBounds|-2|-2|0|0|0|0|@1|0|4|4\n", file);
    }

    [Fact]
    public void PropsArePlacedFromEachListOnTheGrid()
    {
        HostRun run = new HostRun();
        // The screen is taken after Exit is placed and before PathLink, so Exit is both the active
        // prop and the selected one; PathLink is checked only in the file, where its two unset
        // links are written as @-1.
        run.Run("Editor", EditorScript.Script(EditorScript.New("Place"), EditorScript.Place("Crate", 5, 3), EditorScript.Place("SignFiller", 8, 2),
            EditorScript.Place("Exit", 11, 4), new[] { "screen" }, EditorScript.Place("PathLink", 14, 4), EditorScript.Save));
        string screen = run.LastScreen;
        Assert.Equal("@-1|@-1", EditorScript.Params(EditorScript.LevelFile(run, "Place"), "PathLink"));
        Assert.Contains("\"ActiveProp: Exit\"", screen);
        Assert.Contains("prop Crate_3 at (5, 3, 0) sg 0", screen);
        Assert.Contains("prop SignFiller_4 at (8, 2, 0) sg 0 width=1 height=1", screen);
        Assert.Contains("prop Exit_5 at (11, 4, 0) sg 0", screen);
        Assert.Contains("selected: Exit_5", screen);
    }

    [Fact]
    public void RightClickShiftAndASelect()
    {
        HostRun run = new HostRun();
        // Five screens in turn: Crate alone; Shift adds Door; Shift on Crate again takes it out,
        // leaving Door; A selects every prop, New's three included; a plain select of Crate
        // followed by a Shift select of it leaves nothing selected.
        run.Run("Editor", EditorScript.Script(EditorScript.New("Select"), EditorScript.Place("Crate", 5, 3), EditorScript.Place("Door", 8, 3),
            EditorScript.Select(5, 3), new[] { "screen", "hold LeftShift" }, EditorScript.Select(8, 3), new[] { "screen" },
            EditorScript.Select(5, 3), new[] { "release LeftShift", "screen", "tap A", "frames 2", "screen" },
            EditorScript.Select(5, 3), new[] { "hold LeftShift" }, EditorScript.Select(5, 3), new[] { "release LeftShift", "screen" }));
        string[] screens = run.Screens;
        Assert.Equal("selected: Crate_3", EditorScript.Line(screens[0], "selected:"));
        foreach (string shown in new[] { "\"Crate_3   PID: 3\"", "\"   SGID: 0\"", "\"Position: (5.0, 3.0, 0.0)\"", "\"Rotation: (0.0, 0.0, 0.0)\"", "\"No properties\"" })
            Assert.Contains(shown, screens[0]);
        Assert.Equal("selected: Crate_3, Door_4", EditorScript.Line(screens[1], "selected:"));
        Assert.Contains("\"Selected Props: 2\"", screens[1]);
        Assert.Equal("selected: Door_4", EditorScript.Line(screens[2], "selected:"));
        Assert.Contains("\"Open Right\" off", screens[2]);
        Assert.Equal("selected: Spawn_0, SignGroupBounds_1, PuzzleCamAnchor_2, Crate_3, Door_4", EditorScript.Line(screens[3], "selected:"));
        Assert.Null(EditorScript.Line(screens[4], "selected:"));
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void MoveSnapsRotateByAngleSnapsAndDelete()
    {
        HostRun run = new HostRun();
        // Holding W drags the selection with the mouse axes: 0.043 and 0.02 over three frames move
        // the Wall from (5, 3) by 1.29 and 0.6 to (6.29, 3.6), and releasing W snaps it to (6, 4).
        // E turns it to 270 and two Q taps bring it to 90 (270 + 90 + 90 = 450). On the Door, E
        // leaves the rotation unchanged and X deletes it. Elevator and Crate are each edited or
        // deleted and then placed again at the same point, and play runs the saved level.
        run.Run("Editor", EditorScript.Script(EditorScript.New("Move"), EditorScript.Place("Wall", 5, 3), EditorScript.Place("Door", 9, 3),
            EditorScript.Select(5, 3), new[] { "hold W", "axis Mouse X 0.043", "axis Mouse Y 0.02", "frames 3", "screen",
                "axis Mouse X 0", "axis Mouse Y 0", "release W", "frames 2", "tap E", "frames 2", "screen", "tap Q", "frames 2", "tap Q", "frames 2", "screen" },
            EditorScript.Select(9, 3), new[] { "tap E", "frames 2", "screen", "tap X", "frames 2", "screen" },
            EditorScript.Place("Elevator", 12, 3), EditorScript.Press("Landing Spot_0  0", "+", "+", "+", "+", "+", "Landing Spot_1  0"), new[] { "tap X", "frames 2" },
            EditorScript.Place("Elevator", 12, 3), new[] { "screen" }, EditorScript.Place("Crate", 15, 3), new[] { "tap X", "frames 2" },
            EditorScript.Place("Crate", 15, 3), EditorScript.Place("SignGroupBounds", 12, 8), new[] { "tap X", "frames 2" }, EditorScript.Save,
            EditorScript.Press("play"), new[] { "frames 12", "screen" }));
        string[] screens = run.Screens;
        Assert.Contains("prop Wall_3 at (6.29, 3.6, 0) sg 0", screens[0]);
        Assert.Contains("prop Wall_3 at (6, 4, 0) rotated 270 sg 0", screens[1]);
        Assert.Contains("\"Rotation: (0.0, 0.0, 270.0)\"", screens[1]);
        Assert.Contains("prop Wall_3 at (6, 4, 0) rotated 90 sg 0", screens[2]);
        Assert.Contains("prop Door_4 at (9, 3, 0) sg 0", screens[3]);
        Assert.DoesNotContain("Rotation:", screens[3]);
        Assert.DoesNotContain("Door_4", screens[4]);
        string file = EditorScript.LevelFile(run, "Move");
        // The snapped (6, 4) is saved as 4|2, and the 90-degree turn is the sixth number.
        Assert.Contains("\nWall|4|2|0|0|0|90|@3|0|1|0\n", file);
        Assert.DoesNotContain("Door", file);
        Assert.Contains("\"Landing Spot_0  0\"", screens[5]);
        Assert.Equal("0|0", EditorScript.Params(file, "Elevator"));
        Assert.StartsWith("LevelData|0|1|Group|2|2|0\n", file);
        Assert.Contains("\nCrate|13|1|", file);
        Assert.Contains("Crate_5 at (15, 2.1, 0)", screens[6]);
        Assert.DoesNotContain("Exception", run.Output);
    }
}

/// <summary>
/// Property panels of each prop kind: what their buttons change on screen and which parameters are
/// saved.
/// </summary>
public class EditorPropertiesTests
{
    // Each kind of prop: where it is placed, what is done in its properties, what they then show and what is saved.
    static readonly (string prop, float x, float y, string[] edit, string[] shown, string saved)[] kinds =
    {
        ("AI", 1, 1, EditorScript.Press(">"), new[] { "\"WalkLimit: 4\"" }, "4"),
        ("ConveyorBelt", 4, 1, EditorScript.Press(">", "Left Endcap", "Direction Right"), new[] { "\"Length: 2\"", "\"Left Endcap\" off", "\"Direction Right\" off" }, "2|False|True|False|5"),
        ("Door", 8, 1, EditorScript.Press("Open Right", "OpenOnPlay"), new[] { "\"Open Right\" on", "\"OpenOnPlay\" on" }, "True|True"),
        ("JumpPad", 11, 1, EditorScript.At(1136, 520), new[] { "\"Force: 17.5\"" }, "17.5"),
        ("Key", 14, 1, EditorScript.Press("Destroy"), new[] { "\"Destroy\" on" }, "True"),
        ("Laser", 1, 4, EditorScript.Press("Start On Play"), new[] { "\"Start On Play\" off", "isOn=False" }, "False"),
        ("Piston", 4, 4, EditorScript.Press("Loop On Play", "+", "both", "Skip First Delay"), new[] { "\"Loop On Play\" off", "\"Length: 5\"", "\"BOTH\"", "\"Skip First Delay\" on" }, "20|0|False|2|5|2|0|True"),
        ("Platform", 8, 4, EditorScript.Press(">", "Right Endcap"), new[] { "\"Length: 2\"", "\"Right Endcap\" off" }, "2|True|False"),
        ("VerticalPortal", 11, 4, EditorScript.Press("exit", "Start", "Exit Symbol"), new[] { "\"EXIT\"", "\"Current Mode:  start\"", "\"Exit Symbol\" on" }, "@-1|1|1|10|True"),
        ("Filler", 14, 4, EditorScript.Press(">"), new[] { "\"Height: 2\"" }, "1|2"),
        ("SignFiller", 1, 7, EditorScript.Press(">"), new[] { "\"Height: 2\"" }, "1|2"),
        ("Wall", 4, 7, EditorScript.Press(">", "Brick", "Thin"), new[] { "\"Length: 2\"", "\"Thin\"" }, "2|1"),
        ("NonResetZone", 8, 7, EditorScript.Press(">"), new[] { "\"Height: 2\"" }, "1|2"),
        ("CheckPoint", 11, 7, EditorScript.Press("Add", "Group"), new[] { "signGroupsToReset=[Group]" }, "Group"),
        ("Exit", 14, 7, EditorScript.Press("Enable Survey"), new[] { "\"Enable Survey\" on" }, "True"),
        ("Prompt", 1, 9, EditorScript.Press("Enable On Play", "Move", "Jump"), new[] { "\"Enable On Play\" on", "\"Jump\"" }, "1|True"),
        ("Text", 4, 9, EditorScript.Script(EditorScript.Press("Display On Start"), EditorScript.At(1064, 540), new[] { "type Hello world", "frames 2" }), new[] { "\"Display On Start\" off", "TextArea  [920, 432, 288 x 216] \"Hello world\"" }, "Hello world|False"),
        ("SignGroupBounds", 8, 9, EditorScript.At(1082, 486), new[] { "\"Height: 2\"" }, "1|2"),
        ("PuzzleCamAnchor", 11, 9, EditorScript.At(1172, 442.8f), new[] { "\"Zoom: 46\"" }, "46"),
    };

    /// <summary>
    /// All kinds are placed first and then each is selected, edited and shown, so run.Screens[i]
    /// belongs to kinds[i], and the level is saved once at the end.
    /// </summary>
    [Fact]
    public void EachKindsPropertiesChangeWhatItShowsAndWhatIsSaved()
    {
        List<string> script = new List<string>(EditorScript.New("Kinds"));
        foreach (var kind in kinds)
            script.AddRange(EditorScript.Place(kind.prop, kind.x, kind.y));
        foreach (var kind in kinds)
            script.AddRange(EditorScript.Script(EditorScript.Select(kind.x, kind.y), kind.edit, new[] { "screen" }));
        HostRun run = new HostRun();
        run.Run("Editor", EditorScript.Script(script, EditorScript.Save));
        string file = EditorScript.LevelFile(run, "Kinds");
        for (int i = 0; i < kinds.Length; i++)
        {
            Assert.Contains("\"" + kinds[i].prop + "_", run.Screens[i]);
            foreach (string shown in kinds[i].shown)
                Assert.Contains(shown, run.Screens[i]);
            Assert.Equal(kinds[i].saved, EditorScript.Params(file, kinds[i].prop));
        }
    }

    [Fact]
    public void LinksArePickedWithAddAndKeptThroughSaveAndLoad()
    {
        // IDs run Trigger_3, Door_4, Elevator_5, ButtonProp_6, Piston_7, DoorPortal_8 at (3, 6)
        // and DoorPortal_9 at (9, 6), and Link_10 appears once the portals are set up. Links are
        // saved as "@" and the target's ID: the Trigger's @4|@5 point at Door_4 and Elevator_5,
        // the ButtonProp's @7 at Piston_7. The second half loads the saved level and checks that
        // the Trigger and a portal still show those links.
        HostRun run = new HostRun();
        run.Run("Editor", EditorScript.Script(EditorScript.New("Links"), EditorScript.Place("Trigger", 2, 2), EditorScript.Place("Door", 5, 2),
            EditorScript.Place("Elevator", 8, 2), EditorScript.Place("ButtonProp", 11, 2), EditorScript.Place("Piston", 14, 2),
            EditorScript.Place("DoorPortal", 3, 6), EditorScript.Place("DoorPortal", 9, 6),
            EditorScript.Select(8, 2), EditorScript.Press("Landing Spot_0  0", "+", ">"),
            EditorScript.Select(2, 2), EditorScript.Press("lever", "is world", "key effect", "Add"), EditorScript.Select(5, 2), EditorScript.Press("Add"), EditorScript.Select(8, 2),
            EditorScript.At(1118, 572.4f), EditorScript.Press("Landing Spot_0  0", "Landing Spot_1  1", "Back"), new[] { "screen" },
            EditorScript.Select(11, 2), EditorScript.Press("is world", "Add"), EditorScript.Select(14, 2),
            EditorScript.Select(9, 6), EditorScript.Press("Open left", "None"), EditorScript.Select(3, 6), new[] { "screen" }, EditorScript.Save,
            EditorScript.Press("Load", "Links"), EditorScript.Select(2, 2), new[] { "screen" }, EditorScript.Select(3, 6), new[] { "screen" }));
        string[] screens = run.Screens;
        foreach (string shown in new[] { "\"LEVER\"", "\"IS WORLD\"", "\"KEY EFFECT\"", "\"Door_4\"", "\"Elevator_5\"", "\"Add\"" })
            Assert.Contains(shown, screens[0]);
        Assert.Contains("\"Link_10\"", screens[1]);
        Assert.Contains("prop Link_10 at (0, 0, 0) sg 0 linkMode=normal portalA=DoorPortal_9 portalB=DoorPortal_8", screens[1]);
        string file = EditorScript.LevelFile(run, "Links");
        Assert.Equal("1|1|True|True|True|@4|@5|1", EditorScript.Params(file, "Trigger"));
        Assert.Equal("0|0|1", EditorScript.Params(file, "Elevator"));
        Assert.Equal("True|@7", EditorScript.Params(file, "ButtonProp"));
        // These two lines are matched on their prop ID and sign group fields (@8|0 and @9|0),
        // since Params gives only the last DoorPortal; both portals carry @10, Link_10's ID.
        Assert.Contains("|@8|0|@10|True|0|10|False\n", file);
        Assert.Contains("|@9|0|@10|False|0|10|False\n", file);
        // "@9|@8" is portalA then portalB, as the screens show portalA=DoorPortal_9
        // portalB=DoorPortal_8.
        Assert.Equal("@9|@8", EditorScript.Params(file, "Link"));
        foreach (string shown in new[] { "\"Trigger_3   PID: 3\"", "\"LEVER\"", "\"IS WORLD\"", "\"Door_4\"", "\"Elevator_5\"" })
            Assert.Contains(shown, screens[2]);
        Assert.Contains("\"Link_10\"", screens[3]);
        Assert.Contains("prop DoorPortal_8 at (3, 6, 0) sg 0 mode=normal doorUnlocked=True", screens[3]);
        Assert.Contains("linkMode=preConnected portalA=DoorPortal_9 portalB=DoorPortal_8", screens[3]);
    }
}

/// <summary>
/// Level-wide tools: sign groups, the Save confirmation, loading, the camera modes and play mode.
/// </summary>
public class EditorLevelTests
{
    [Fact]
    public void SignGroupsAreMadeSetRenamedSelectedMovedIntoAndRemoved()
    {
        HostRun run = new HostRun();
        // New SignGroup makes Group1 with its own bounds, SignGroupBounds_3, and the Crate placed
        // next goes into it. The Crate is then moved back to group 0, typing Top after the
        // existing name renames the group to Group1Top, and SEL with W drags the whole group: 0.1
        // and 0.06 over three frames give 3 and 1.8, which snap to (3, 2).
        run.Run("Editor", EditorScript.Script(EditorScript.New("Groups"), EditorScript.Press("CurrentSignGroup: Group", "New SignGroup"),
            EditorScript.Place("Crate", 5, 3), new[] { "screen" }, EditorScript.At(1078.4f, 198), EditorScript.Place("Wall", 8, 2),
            EditorScript.Select(5, 3), EditorScript.At(1208, 378), EditorScript.Press("Group"), EditorScript.At(1161.2f, 234), new[] { "type Top", "frames 2" },
            EditorScript.Press("SEL"), new[] { "hold W", "axis Mouse X 0.1", "axis Mouse Y 0.06", "frames 3", "axis Mouse X 0", "axis Mouse Y 0", "release W", "frames 2", "screen" },
            EditorScript.Save));
        string[] screens = run.Screens;
        string file = EditorScript.LevelFile(run, "Groups");
        Assert.StartsWith("LevelData|0|2|Group|2|2|0|Group1Top|4|2|0\n", file);
        Assert.Contains("\nSignGroupBounds|-1|0|0|0|0|0|@3|1|1|1\n", file);
        Assert.Contains("\nCrate|3|1|0|0|0|0|@4|0\n", file);
        Assert.Contains("\"CurrentSignGroup: Group1\"", screens[0]);
        Assert.Contains("sign group 1 \"Group1\" at (0, 0, 0), 2 props", screens[0]);
        Assert.Contains("prop SignGroupBounds_3 at (0, 0, 0) sg 1 bounds=1 x 1", screens[0]);
        Assert.Contains("prop Crate_4 at (5, 3, 0) sg 1", screens[0]);
        Assert.Contains("sign group 0 \"Group\" at (0, 0, 0), 4 props", screens[1]);
        Assert.Contains("sign group 1 \"Group1Top\" at (3, 2, 0), 1 props", screens[1]);
        Assert.Contains("prop SignGroupBounds_3 at (3, 2, 0) sg 1", screens[1]);
        Assert.Contains("prop Crate_4 at (5, 3, 0) sg 0", screens[1]);
        Assert.Contains("prop Wall_5 at (8, 2, 0) sg 0", screens[1]);

        // The second Run on the same HostRun loads Groups and removes sign group 1 with RM, which
        // takes its bounds with it, and saving leaves a header with one group again.
        run.Run("Editor", EditorScript.Script(new[] { "frames 2" }, EditorScript.Press("Load", "Groups", "CurrentSignGroup: Group", "RM"), new[] { "screen" }, EditorScript.Save));
        Assert.Contains("sign group 0 \"Group\" at (2, 2, 0), 4 props", run.LastScreen);
        Assert.DoesNotContain("sign group 1", run.LastScreen);
        Assert.DoesNotContain("SignGroupBounds_3", run.LastScreen);
        Assert.StartsWith("LevelData|0|1|Group|2|2|0\n", EditorScript.LevelFile(run, "Groups"));
    }

    [Fact]
    public void SaveWritesTheLevelOnlyWithYes()
    {
        HostRun run = new HostRun();
        // New has already written the level, so after NO the file exists but has no Crate; the
        // second Run loads it and saves with YES.
        run.Run("Editor", EditorScript.Script(EditorScript.New("Answer"), EditorScript.Place("Crate", 5, 3), EditorScript.Press("Save"), new[] { "screen" },
            EditorScript.Press("NO"), new[] { "screen" }));
        Assert.Contains("\"Save Level?\"", run.Screens[0]);
        Assert.Contains("\"YES\"", run.Screens[0]);
        Assert.DoesNotContain("\"NO\"", run.Screens[1]);
        Assert.DoesNotContain("Crate", EditorScript.LevelFile(run, "Answer"));

        run.Run("Editor", EditorScript.Script(new[] { "frames 2" }, EditorScript.Press("Load", "Answer"), EditorScript.Place("Crate", 5, 3), EditorScript.Save));
        Assert.Contains("\nCrate|3|1|0|0|0|0|@3|0\n", EditorScript.LevelFile(run, "Answer"));
    }

    [Fact]
    public void LoadListsTheCreatedLevelsAndMovesTheCameraToTheSpawn()
    {
        HostRun run = new HostRun();
        // A spawn id left free (2) and a door portal written without its exit symbol.
        run.WriteLevel("Far", "LevelData|1|1|Group|0|0|0\nSpawn|2|4|0|0|0|0|@3|0|3\nSpawn|7|4|0|0|0|0|@0|0|1\nSignGroupBounds|0|0|0|0|0|0|@1|0|4|4\n" +
            "Crate|3|1|0|0|0|0|@2|0\nDoorPortal|5|1|0|0|0|0|@4|0|@-1|True|0|10\n");
        run.WriteLevel("Near", "LevelData|0|1|Group|0|0|0\nSpawn|1|1|0|0|0|0|@0|0|1\n");
        // Load lists the level files as buttons 36 pixels apart from y 360, Far then Near. Loading
        // Far puts the camera at (7, 4), the position of its second Spawn line, and the Spawn then
        // placed at pixel (784, 252), four units right and three down of the centre, lands at (11,
        // 1) because the camera is at (7, 4).
        run.Run("Editor", EditorScript.Script(new[] { "frames 2" }, EditorScript.Press("Load"), new[] { "screen" }, EditorScript.Press("Far"), new[] { "screen" },
            EditorScript.Place("Spawn", 4, -3), new[] { "screen" }));
        Assert.Contains("\"Cancel\"", run.Screens[0]);
        Assert.Contains("Button    [0, 360, 288 x 36] \"Far\"", run.Screens[0]);
        Assert.Contains("Button    [0, 396, 288 x 36] \"Near\"", run.Screens[0]);
        Assert.Contains("level: Far (current, sign group 0)  working file: Far.txt", run.Screens[1]);
        Assert.Contains("prop Crate_2 at (3, 1, 0) sg 0", run.Screens[1]);
        Assert.Contains("prop DoorPortal_4 at (5, 1, 0) sg 0 mode=normal doorUnlocked=False inTransit=False openLeft=True", run.Screens[1]);
        Assert.Contains("prop Spawn_6 at (11, 1, 0) sg 0 id=4", run.Screens[2]);
        Assert.Contains("camera: Camera at (7, 4, -10) size 10", run.Screens[1]);
        Assert.DoesNotContain("\"Near\"", run.Screens[1]);
    }

    [Fact]
    public void SnapsGridCameraModeAndEditorCameraPanAndZoom()
    {
        HostRun run = new HostRun();
        // Before any level exists, the Snaps Grid button turns grid snapping off, a Mouse2 drag of
        // 0.01 and 0.02 for one frame pans the camera to (-1, -2), and scrolling 0.05 gives it
        // size 15. In the Cameras level the mode button is labelled with the camera in use:
        // pressing "editor" switches to the puzzle camera over the PuzzleCamAnchor at (100, 100),
        // and scrolling -0.5 takes its size from 20 to 15, which the anchor keeps as its zoom and
        // the file saves.
        run.Run("Editor", EditorScript.Script(new[] { "frames 2" }, EditorScript.Press("Snaps Grid"), new[] { "hold Mouse2", "axis Mouse X 0.01", "axis Mouse Y 0.02", "frames 1",
            "axis Mouse X 0", "axis Mouse Y 0", "release Mouse2", "axis Mouse ScrollWheel 0.05", "frames 1", "axis Mouse ScrollWheel 0", "frames 1", "screen" },
            EditorScript.New("Cameras"), EditorScript.Press("editor"), new[] { "screen", "axis Mouse ScrollWheel -0.5", "frames 1", "axis Mouse ScrollWheel 0", "frames 1", "screen" },
            EditorScript.Press("puzzle"), new[] { "screen" }, EditorScript.Save));
        string[] screens = run.Screens;
        Assert.Contains("\"Snaps Grid\" off", screens[0]);
        Assert.Contains("camera: Camera at (-1, -2, -10) size 15", screens[0]);
        Assert.Contains("Button    [848, 0, 216 x 36] \"puzzle\"", screens[1]);
        Assert.Contains("camera: PuzzleCamera at (100, 100, -50) size 20", screens[1]);
        Assert.DoesNotContain("camera: Camera", screens[1]);
        Assert.Contains("prop PuzzleCamAnchor_2 at (100, 100, 0) sg 0 zoom=15", screens[2]);
        Assert.Contains("camera: PuzzleCamera at (100, 100, -50) size 15", screens[2]);
        Assert.Contains("Button    [848, 0, 216 x 36] \"editor\"", screens[3]);
        Assert.Contains("camera: Camera at (", screens[3]);
        Assert.DoesNotContain("camera: PuzzleCamera", screens[3]);
        Assert.Equal("15", EditorScript.Params(EditorScript.LevelFile(run, "Cameras"), "PuzzleCamAnchor"));
    }

    [Fact]
    public void PlaySavesAndPlaysTheLevelAndEditorReloadsTheWorkingFile()
    {
        HostRun run = new HostRun();
        // Play saves the level and runs it: the Crate is no longer at (5, 3), the AI can move and
        // the camera follows. Back in the editor the working file is reloaded, so the Crate is at
        // its placed point, the AI's canMove is off and the camera is at (0, 0, -10).
        run.Run("Editor", EditorScript.Script(EditorScript.New("Play"), EditorScript.Place("Crate", 5, 3), EditorScript.Place("AI", 9, 1),
            EditorScript.Press("play"), new[] { "frames 30", "screen" }, EditorScript.Press("editor"), new[] { "screen" },
            EditorScript.Press("play"), new[] { "tap Alpha0", "frames 5" }, EditorScript.Press("editor"), new[] { "screen" }));
        string[] screens = run.Screens;
        Assert.Contains("mode: play  state: playing", screens[0]);
        Assert.Contains("Button    [568, 72, 144 x 36] \"editor\"", screens[0]);
        Assert.Contains("camera: CameraFollow", screens[0]);
        Assert.DoesNotContain("prop Crate_3 at (5, 3, 0)", screens[0]);
        Assert.Contains("mode: editor  state: editing", screens[1]);
        Assert.Contains("prop Crate_3 at (5, 3, 0) sg 0", screens[1]);
        Assert.Contains("canMove=True", screens[0]);
        Assert.Contains("prop AI_4 at (9, 1, 0) sg 0 canMove=False", screens[1]);
        Assert.Contains("camera: Camera at (0, 0, -10)", screens[1]);
        // Key 0 went back to the start scene: its editor GUIs are drawn once, not beside the destroyed ones.
        Assert.Single(screens[2].Split('\n'), l => l.EndsWith("\"CurrentSignGroup: Group\""));
        Assert.Contains("\nCrate|3|1|0|0|0|0|@3|0\n", EditorScript.LevelFile(run, "Play"));
    }
}
