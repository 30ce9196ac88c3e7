using UnityEngine;
using Xunit;

public class SettingsTests
{
    class ActionWatcher : MonoBehaviour
    {
        public int downFrames;

        void Update()
        {
            if (InputManager.GetButtonDown("Action"))
                downFrames++;
        }
    }

    [Fact]
    public void RebindingChangesWhichKeyTheActionAnswers()
    {
        ActionWatcher watcher = new GameObject("Watcher").AddComponent<ActionWatcher>();
        InputManager.RebindInput("Action", KeyCode.X);

        Input.TapKey(KeyCode.E);
        Engine.RunFrame();
        Engine.RunFrame();
        Assert.Equal(0, watcher.downFrames);

        Input.TapKey(KeyCode.X);
        Engine.RunFrame();
        Engine.RunFrame();
        Assert.Equal(1, watcher.downFrames);
        Assert.Equal("X", InputManager.GetInput("Action"));
        InputManager.RebindInput("Action", KeyCode.E);
    }
}
