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
        Assert.Contains("== end (frame 2, quit)", run.Output);
        Assert.Empty(run.Screens);
    }

    [Fact]
    public void EditorStartsWithItsGui()
    {
        HostRun run = new HostRun();
        run.Run("Editor", "frames 2", "screen");
        string screen = run.LastScreen;
        foreach (string control in new[] { "\"v2.9\"", "Copyright", "Button    [568, 72, 144 x 36] \"play\"", "\"Save\"", "\"Load\"", "\"New\"", "\"Props\"", "\"Snaps Grid\" on", "\"editor\"", "Loaded Level:" })
            Assert.Contains(control, screen);
        Assert.Contains("mode: editor  state: editing", screen);
        Assert.Equal(0, run.ExitCode);
    }
}
