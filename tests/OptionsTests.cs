/*
 * Checks that options menu settings survive a restart: one HostRun plays an example script that
 * opens the menu, changes settings and closes it, then a second run in the same data folder must
 * show the same values.
 */
using System.IO;
using System.Linq;
using Xunit;

public class OptionsTests
{
    // A level made in the editor (Spawn and SignGroupBounds), played.
    public static readonly string[] PlayNewLevel = { "frames 2", "press New", "frames 2", "mouse 640 342", "click", "frames 2", "type Level1", "frames 1", "press CREATE", "frames 30", "press play", "frames 10" };

    /// <summary>
    /// Reads a script from the examples folder under the repository root.
    /// </summary>
    public static string[] Example(string name)
    {
        return File.ReadAllLines(Path.Combine(HostRun.Root, "examples", name));
    }

    [Fact]
    public void SettingsChangedInTheOptionsMenuAreKeptForTheNextRun()
    {
        HostRun run = new HostRun();
        run.Run("Editor", Example("options.txt"));
        string open = run.Screens[0], closed = run.Screens[1];
        Assert.Contains("state: optionsMenu", open);
        Assert.Contains("movement disabled", open);
        foreach (string shown in new[] { "\"Master Volume: 50%\"", "\"Show FPS\" on", "\"Jump: W\"", "\"FPS: 60\"" })
            Assert.Contains(shown, open);
        Assert.Contains("state: playing", closed);
        Assert.Contains("movement enabled", closed);
        Assert.DoesNotContain("\"Options\"", closed);

        // Same HostRun, so the same DataFolder holds what the first run saved; Escape closes the
        // menu before the second screen.
        run.Run("Editor", Example("options-again.txt").Concat(new[] { "tap Escape", "frames 2", "screen" }).ToArray());
        foreach (string shown in new[] { "\"Master Volume: 50%\"", "\"Show FPS\" on", "\"Jump: W\"", "\"FPS: 60\"" })
            Assert.Contains(shown, run.Screens[0]);
        Assert.Contains("state: playing", run.Screens[1]);
        Assert.DoesNotContain("\"Options\"", run.Screens[1]);
    }
}
