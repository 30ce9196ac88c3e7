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
}
