/*
 * Checks the level file format both through the host and in this process. A file written to a
 * fresh data folder is loaded in the editor and saved again, and must come back unchanged. Links
 * whose ends are @-1 must vanish without shifting the fields of the props after them. A second
 * copy loaded beside the first must have every prop ID and @ reference moved past the first copy's
 * IDs, while the first keeps its own; those in-process tests set static engine and game-manager
 * state and undo it in a finally block.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelFileTests
{
    // Every kind of prop that is saved, two sign groups, links between props (Trigger, ButtonProp, door portals),
    // written in the order the editor saves: the level's own props, then each sign group's props.
    public const string AllKinds = "LevelData|2|2|Group|0|0|0|Top|10|5|0\n" +
        "PuzzleCamAnchor|3|4|0|0|0|0|@2|0|46\nNonResetZone|6|5|0|0|0|0|@3|0|1|2\nSpawn|-1|0|0|0|0|0|@0|0|1\nSignGroupBounds|-2|-2|0|0|0|0|@1|0|4|4\n" +
        "AI|1|1|0|0|0|0|@4|0|4\nBackgroundProp|2|3|0|0|0|0|@5|0\nButtonProp|3|1|0|0|0|0|@6|0|True|@13\nCameraSettings|4|3|0|0|0|0|@7|0\n" +
        "CheckPoint|5|1|0|0|0|0|@8|0|Group|Top\nConveyorBelt|6|1|0|0|0|0|@9|0|2|False|True|False|5\nCrusher|7|3|0|0|0|0|@10|0\n" +
        "Door|8|1|0|0|0|0|@11|0|True|True\nDoorPortal|-2|6|0|0|0|0|@12|0|@28|True|0|10|False\nPiston|9|1|0|0|0|0|@13|0|20|0|False|2|5|2|0|True\n" +
        "Elevator|10|1|0|0|0|0|@14|0|0|0|1\nExit|11|3|0|0|0|0|@15|0|True\nFiller|12|1|0|0|0|0|@16|0|1|2\nJumpPad|1|5|0|0|0|0|@17|0|17.5\n" +
        "Key|2|5|0|0|0|0|@18|0|True\nLaser|3|5|0|0|0|0|@19|0|False\nPlatform|4|5|0|0|0|0|@20|0|2|True|False\nPrompt|5|5|0|0|0|0|@21|0|1|True\n" +
        "SignFiller|6|7|0|0|0|0|@22|0|1|2\nSignInnerCorner|7|5|0|0|0|0|@23|0\nStairs|8|5|0|0|0|0|@24|0\nText|9|5|0|0|0|0|@25|0|Hello world|False\n" +
        "Trigger|10|7|0|0|0|0|@26|0|1|1|True|True|True|@11|@14|1\nDoorPortal|4|8|0|0|0|0|@27|0|@28|False|0|10|True\nLink|0|0|0|0|0|0|@28|0|@27|@12\n" +
        "VerticalPortal|12|5|0|0|0|0|@29|0|@-1|1|1|10|True\nWall|1|8|0|0|0|90|@30|0|2|1\nAIBrain|2|9|0|0|0|0|@31|0\nAIPathNode|3|9|0|0|0|0|@32|0\n" +
        "SignGroupBounds|-2|-2|0|0|0|0|@33|1|4|4\nCrate|1|0|0|0|0|0|@34|1\nSignFiller|-1|-1|0|0|0|0|@35|1|3|1\n";

    [Fact]
    public void ALevelLoadedAndSavedAgainIsTheSame()
    {
        HostRun run = new HostRun();
        run.WriteLevel("All", AllKinds);
        // Presses Load, then the level's own button, prints a screen and saves, so the file
        // written back must equal AllKinds character for character, line order and trailing
        // newline included.
        run.Run("Editor", EditorScript.Script(new[] { "frames 2" }, EditorScript.Press("Load", "All"), new[] { "screen" }, EditorScript.Save));
        Assert.Equal(AllKinds, EditorScript.LevelFile(run, "All"));
        string screen = run.LastScreen;
        Assert.Contains("sign group 0 \"Group\" at (0, 0, 0), 31 props", screen);
        Assert.Contains("sign group 1 \"Top\" at (10, 5, 0), 3 props", screen);
        // Crate_34 is stored at (1, 0) in group 1, whose origin is (10, 5, 0), so its place in the
        // world is (11, 5, 0).
        Assert.Contains("prop Crate_34 at (11, 5, 0) sg 1", screen);
        Assert.Contains("prop Wall_30 at (1, 8, 0) rotated 90 sg 0", screen);
        Assert.Contains("prop Link_28 at (0, 0, 0) sg 0 linkMode=preConnected portalA=DoorPortal_27 portalB=DoorPortal_12", screen);
        // The CheckPoint line's two trailing fields come back as the names of the groups it
        // resets.
        Assert.Contains("prop CheckPoint_8 at (5, 1, 0) sg 0 signGroupsToReset=[Group, Top]", screen);
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void LinksSavedWithoutTheirEndsAreDroppedOnceTheLevelIsLoaded()
    {
        HostRun run = new HostRun();
        // Both Link and PathLink have @-1 for each end; the Door line after them ends with True
        // and False.
        run.WriteLevel("Unlinked", "LevelData|0|1|Group|0|0|0\nSpawn|0|0|0|0|0|0|@0|0|1\nLink|0|0|0|0|0|0|@1|0|@-1|@-1\nPathLink|1|0|0|0|0|0|@2|0|@-1|@-1\nDoor|2|0|0|0|0|0|@3|0|True|False\n");
        run.Run("Editor", EditorScript.Script(new[] { "frames 2" }, EditorScript.Press("Load", "Unlinked"), EditorScript.Select(2, 0), new[] { "screen" }));
        // The props after them keep their own parameters.
        Assert.DoesNotContain("Link_", run.LastScreen);
        // "Open Right" and "OpenOnPlay" match the Door line's True and False in that order.
        Assert.Contains("\"Open Right\" on", run.LastScreen);
        Assert.Contains("\"OpenOnPlay\" off", run.LastScreen);
    }
}

/// <summary>
/// Tests in this collection set static state such as Engine.DataPath and the loaded-level list, so
/// the collection turns off parallel runs.
/// </summary>
[CollectionDefinition("InProcessLevels", DisableParallelization = true)]
public class InProcessLevelsCollection
{
}

/// <summary>Levels loaded in this process, as the game loads a level beside another (Level.LoadLevel).</summary>
[Collection("InProcessLevels")]
public class LevelOffsetTests
{
    /// <summary>
    /// Builds one empty sign group per name in the level data, with the name's index and the origin
    /// at the same index; signGroupOrigins must hold at least as many entries as signGroupNames.
    /// </summary>
    static SignGroup[] Groups(LevelObject level)
    {
        return level.levelData.signGroupNames.Select((name, i) => SignGroup.CreateEmptySignGroup(name, i, level.levelData.signGroupOrigins[i])).ToArray();
    }

    [Fact]
    public void ALevelLoadedBesideAnotherHasItsIDsAndReferencesOffset()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "Levels"));
        File.WriteAllText(Path.Combine(folder, "Levels", "First.txt"), LevelFileTests.AllKinds);
        // Points the level loader at the temp folder, so LoadFile reads First.txt from its Levels
        // subfolder.
        Engine.DataPath = folder;
        // A name with no file gives null.
        Assert.Null(LevelSave.LoadFile("Missing", false));
        GameManager.InitialGameManager(GameMode.editor);

        // The same file is loaded twice: the first copy becomes the current level, the second is
        // loaded beside it through Level.LoadLevel.
        LevelObject first = LevelSave.LoadFile("First", true);
        GameManager.LoadLevel(first, new GameManager.levelLoadConfig { setAsCurrentLevel = true, signGroupList = Groups(first) });
        LevelObject second = LevelSave.LoadFile("First", false);
        // Renamed before loading, so it gets its own entry in Level.levelList and its props report
        // "Second".
        second.levelName = "Second";
        Prop[] props = Level.LoadLevel(second, Groups(second), false, false, null, null);
        try
        {
            // The second load, made with false, leaves the working file name that the first load
            // set.
            Assert.Equal("First.txt", LevelSave.workingLevelFileName);
            Assert.Equal(36, props.Length);
            // The first copy's highest ID is 35, so every ID and @ reference in the second is
            // raised by 35: Trigger 26 becomes 61, its Door @11 and Elevator @14 become 46 and 49,
            // Piston @13 becomes 48 and Link 28 becomes 63.
            Assert.Equal(35 + 26, props.First(p => p is Trigger).propID);
            Trigger trigger = (Trigger)props.First(p => p is Trigger);
            Assert.Equal(new[] { "Door_46", "Elevator_49" }, trigger.linkProp.Select(p => p.name).ToArray());
            Assert.Equal(new[] { 1 }, trigger.linkValues[1]);
            Assert.Equal("Second", trigger.linkProp[0].GetLevel());
            Assert.Equal("Piston_48", ((ButtonProp)props.First(p => p is ButtonProp)).linkProp[0].name);
            LinkPuzzle link = (LinkPuzzle)props.First(p => p is LinkPuzzle);
            Assert.Equal("Link_63", link.name);
            Assert.Equal(new[] { "DoorPortal_62", "DoorPortal_47" }, new[] { link.portalA.name, link.portalB.name });
            // A reference of @-1 stays unlinked instead of being offset.
            Assert.Null(((VerticalPortal)props.First(p => p is VerticalPortal)).link);
            Assert.Equal(new[] { "Group", "Top" }, ((CheckPoint)props.First(p => p is CheckPoint)).signGroupsToReset);
            Assert.Equal(new Vector3(11, 5, 0), props.First(p => p is Crate).transform.position);
            Assert.Equal(new[] { "Group", "Top" }, Level.levelList["Second"].GetSignGroupNames());
            // The first copy keeps its original IDs.
            Assert.Equal("Trigger_26", ((Trigger)Level.GetPropByPropID("First", 26)).name);
        }
        finally
        {
            // Unloads both copies even when an assertion fails, so the next test in the collection
            // starts with no levels.
            GameManager.UnloadAllLevels();
        }
    }
}
