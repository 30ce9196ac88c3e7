/*
 * Tests input rebinding, master volume clamping and the mapping from anti-aliasing level to
 * samples, all through static managers. Each test restores the shared state at its end: Action
 * back to E, volume 1 unmuted, anti-aliasing level 1.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Counts the frames in which the Action button reported being pressed down.
    /// </summary>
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
        // E no longer triggers Action once it is rebound to X.
        Assert.Equal(0, watcher.downFrames);

        Input.TapKey(KeyCode.X);
        Engine.RunFrame();
        Engine.RunFrame();
        // One tap gives exactly one down frame across the two frames run.
        Assert.Equal(1, watcher.downFrames);
        Assert.Equal("X", InputManager.GetInput("Action"));
        InputManager.RebindInput("Action", KeyCode.E);
    }

    [Theory]
    [InlineData(1.7f, 1f)]
    [InlineData(-0.5f, 0f)]
    [InlineData(0.35f, 0.35f)]
    public void MasterVolumeIsClampedToZeroOne(float set, float kept)
    {
        AudioManager.SetMasterVolume(set);
        Assert.Equal(kept, AudioManager.GetMasterVolume());
        // The settings dictionary path clamps too: 1.7 becomes 1 and -0.5 becomes 0.
        AudioManager.SetAudioDictionary(new Dictionary<string, string> { { "MasterVolume", set.ToString() }, { "MuteAll", "True" } });
        Assert.Equal(kept, AudioManager.GetMasterVolume());
        Assert.True(AudioManager.IsMutingAll());
        AudioManager.SetAudioDictionary(new Dictionary<string, string> { { "MasterVolume", "1" }, { "MuteAll", "False" } });
    }

    [Theory]
    [InlineData(0, 0)]
    [InlineData(1, 2)]
    [InlineData(2, 4)]
    [InlineData(3, 8)]
    public void AntiAliasingLevelsMapToSamples(int level, int samples)
    {
        // Levels 1 to 3 map to 2, 4 and 8 samples, that is 2 to the power of the level, and level
        // 0 means 0 samples.
        GraphicsManager.SetAntiAliasingLevel(level);
        Assert.Equal(samples, QualitySettings.antiAliasing);
        Assert.Equal(level, GraphicsManager.GetAntiAniasingLevel());
        Assert.Equal(level.ToString(), GraphicsManager.GetGraphcisDictionary()["AntiAliasingLevel"]);
        GraphicsManager.SetAntiAliasingLevel(1);
    }
}
