/*
 * Drives the MainMenu scene through scripted commands: loading the editor, quitting early, and a
 * malformed command that ends the run with an error.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void MainMenuOpensTheEditorAndQuits()
    {
        HostRun run = new HostRun();
        run.Run("MainMenu", "frames 1", "send MainMenu LoadScene Editor", "frames 2", "screen");
        Assert.Contains("mode: editor", run.LastScreen);

        run.Run("MainMenu", "frames 1", "send MainMenu Quit", "frames 5", "screen");
        // Quitting ends the run at frame 2, so the later screen command never runs.
        Assert.Contains("== end (frame 2, quit)", run.Output);
        Assert.Empty(run.Screens);

        run.Run("MainMenu", "frames 1", "mouse 5", "screen");
        Assert.Equal(2, run.ExitCode);
        Assert.Contains(":2: mouse X Y", run.Output);
    }
}
