/*
 * An options menu that is a single live instance reached through static members, which need Awake
 * to have set the instance. Start applies the saved audio, graphics and input settings through the
 * managers. Update moves the game state to and from the options menu on Escape, and OnGUI draws
 * the menu only while Open has set menuOpen. Any change made in the menu during one OnGUI call
 * ends that call with SaveSettings, which queues all three dictionaries and writes the file once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The options menu (audio, graphics, key bindings), opened while playing, and the menus it holds
/// (FPS, survey). Settings are applied through the managers and kept in LevelSave's dictionaries.
/// </summary>
public class Options : MonoBehaviour
{
    public FPSMenu fpsMenu;
    public SurveyMenu surveyMenu;

    /// <summary>
    /// Set by the last Options to run Awake; until one has, the static members throw a
    /// NullReferenceException.
    /// </summary>
    private static Options instance;
    private bool menuOpen;
    /// <summary>
    /// The action waiting for a new key, or null when none is.
    /// </summary>
    private string rebinding;
    private Vector2 bindingsScroll;

    public static FPSMenu GetFPSMenu
    {
        get { return instance.fpsMenu; }
    }

    public static SurveyMenu GetSurveyMenu
    {
        get { return instance.surveyMenu; }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        LoadSettings();
    }

    public static void Open()
    {
        instance.menuOpen = true;
        // Opening clears any rebind left pending from before.
        instance.rebinding = null;
    }

    public static void Close()
    {
        instance.menuOpen = false;
    }

    /// <summary>Applies the settings kept from the last run (or their defaults).</summary>
    static void LoadSettings()
    {
        if (LevelSave.DictionaryAvailable("Audio"))
        {
            AudioManager.SetAudioDictionary(LevelSave.GetLoadedDictionaryString("Audio"));
        }
        if (LevelSave.DictionaryAvailable("Graphics"))
        {
            GraphicsManager.SetGraphicsDictionary(LevelSave.GetLoadedDictionaryString("Graphics"));
        }
        if (LevelSave.DictionaryAvailable("Input"))
        {
            Dictionary<string, KeyCode> inputs = InputManager.GetInputDictionary();
            foreach (KeyValuePair<string, string> binding in LevelSave.GetLoadedDictionaryString("Input"))
            {
                // Each saved binding replaces its entry, and actions missing from the file keep
                // their current keys; Enum.Parse here is case-sensitive and throws on an unknown
                // name.
                inputs[binding.Key] = (KeyCode)System.Enum.Parse(typeof(KeyCode), binding.Value);
            }
            InputManager.SetInputDictionary(inputs);
        }
    }

    static void SaveSettings()
    {
        // The first two are only queued; the third is saved with saveNow, so one write holds all
        // three, and this order is needed for the first two to be written too.
        LevelSave.QueueDictionary("Audio", AudioManager.GetAudioDictionary(), false);
        LevelSave.QueueDictionary("Graphics", GraphicsManager.GetGraphcisDictionary(), false);
        Dictionary<string, string> inputs = new Dictionary<string, string>();
        foreach (KeyValuePair<string, KeyCode> binding in InputManager.GetInputDictionary())
        {
            inputs.Add(binding.Key, binding.Value.ToString());
        }
        LevelSave.QueueDictionary("Input", inputs, true);
    }

    void Update()
    {
        // Escape is ignored while a key is awaited, so that key can be bound without the menu
        // toggling.
        if (InputManager.GetButtonDown("Escape") && rebinding == null)
        {
            if (GameManager.GetGameState() == GameState.playing)
            {
                GameManager.SetGameState(GameState.optionsMenu);
            }
            else if (GameManager.GetGameState() == GameState.optionsMenu)
            {
                GameManager.SetGameState(GameState.previous);
            }
        }
    }

    void OnGUI()
    {
        if (!menuOpen)
        {
            return;
        }
        // All sizes scale with the screen height, so the menu keeps its shape on any resolution.
        float sch = Screen.height;
        bool changed = false;
        GUI.BeginGroup(new Rect(Screen.width * 0.5f - sch * 0.45f, sch * 0.1f, sch * 0.9f, sch * 0.8f));
        GUI.Box(new Rect(0f, 0f, sch * 0.9f, sch * 0.8f), "Options");

        // Audio
        GUI.Label(new Rect(sch * 0.02f, sch * 0.05f, sch * 0.25f, sch * 0.05f), "Master Volume: " + Mathf.RoundToInt(AudioManager.GetMasterVolume() * 100) + "%");
        float volume = GUI.HorizontalSlider(new Rect(sch * 0.27f, sch * 0.05f, sch * 0.2f, sch * 0.05f), AudioManager.GetMasterVolume(), 0f, 1f);
        if (volume != AudioManager.GetMasterVolume())
        {
            // The volume is stored in steps of 0.05: a slider value of 0.73 gives 14.6, then 15,
            // then 0.75.
            AudioManager.SetMasterVolume(Mathf.Round(volume * 20f) / 20f);
            changed = true;
        }
        bool mute = GUI.Toggle(new Rect(sch * 0.5f, sch * 0.05f, sch * 0.2f, sch * 0.05f), AudioManager.IsMutingAll(), "Mute All");
        if (mute != AudioManager.IsMutingAll())
        {
            AudioManager.MuteAll(mute);
            changed = true;
        }

        // Graphics
        changed |= Stepper(sch * 0.11f, "Quality Preset", GraphicsManager.GetPresetLevels(), 0, QualitySettings.names.Length - 1, GraphicsManager.SetPresetLevel);
        changed |= Stepper(sch * 0.16f, "Anti-Aliasing", GraphicsManager.GetAntiAniasingLevel(), 0, 3, GraphicsManager.SetAntiAliasingLevel);
        changed |= Stepper(sch * 0.21f, "Texture Level", GraphicsManager.GetTextureResolutionLevel(), 0, 3, GraphicsManager.SetTextureResolutionLevel);
        bool vSync = GUI.Toggle(new Rect(sch * 0.02f, sch * 0.26f, sch * 0.2f, sch * 0.05f), GraphicsManager.GetVSyncCount() > 0, "VSync");
        if (vSync != GraphicsManager.GetVSyncCount() > 0)
        {
            GraphicsManager.SetVSyncCount(vSync ? 1 : 0);
            changed = true;
        }
        bool showFPS = GUI.Toggle(new Rect(sch * 0.25f, sch * 0.26f, sch * 0.2f, sch * 0.05f), GraphicsManager.ShowFPS(), "Show FPS");
        if (showFPS != GraphicsManager.ShowFPS())
        {
            GraphicsManager.SetShowFPS(showFPS);
            changed = true;
        }
        GUI.Label(new Rect(sch * 0.02f, sch * 0.31f, sch * 0.25f, sch * 0.05f), "Shadow Distance: " + GraphicsManager.GetShadowDistance());
        // Shadow distance is a whole number from 0 to 150.
        float shadowDistance = Mathf.Round(GUI.HorizontalSlider(new Rect(sch * 0.27f, sch * 0.31f, sch * 0.2f, sch * 0.05f), GraphicsManager.GetShadowDistance(), 0f, 150f));
        if (shadowDistance != GraphicsManager.GetShadowDistance())
        {
            GraphicsManager.SetShadowDistance(shadowDistance);
            changed = true;
        }

        // Key bindings
        Dictionary<string, KeyCode> inputs = InputManager.GetInputDictionary();
        string[] actions = new string[inputs.Count];
        inputs.Keys.CopyTo(actions, 0);
        // The scroll content is 0.05 screen heights per action, so the list scrolls once it is
        // taller than the view.
        bindingsScroll = GUI.BeginScrollView(new Rect(sch * 0.02f, sch * 0.37f, sch * 0.86f, sch * 0.33f), bindingsScroll, new Rect(0f, 0f, sch * 0.8f, sch * 0.05f * actions.Length));
        for (int i = 0; i < actions.Length; i++)
        {
            GUI.Label(new Rect(0f, sch * 0.05f * i, sch * 0.25f, sch * 0.05f), actions[i] + ": " + inputs[actions[i]]);
            if (GUI.Button(new Rect(sch * 0.3f, sch * 0.05f * i, sch * 0.25f, sch * 0.05f), rebinding == actions[i] ? "Press a key..." : "Rebind " + actions[i]))
            {
                rebinding = actions[i];
            }
        }
        GUI.EndScrollView();
        // Checked on every OnGUI event while waiting; the first event carrying a key code binds
        // it, and events without one carry KeyCode.None.
        if (rebinding != null && Event.current.keyCode != KeyCode.None)
        {
            InputManager.RebindInput(rebinding, Event.current.keyCode);
            rebinding = null;
            changed = true;
        }

        if (GUI.Button(new Rect(sch * 0.35f, sch * 0.72f, sch * 0.2f, sch * 0.06f), "Close"))
        {
            // Close only returns to the previous state; menuOpen is not changed here.
            GameManager.SetGameState(GameState.previous);
        }
        GUI.EndGroup();

        if (changed)
        {
            SaveSettings();
        }
    }

    /// <summary>
    /// Draws a value with "-" and "+" buttons and steps it by one at most per call, never past min
    /// or max; it returns true only when set was called.
    /// </summary>
    bool Stepper(float y, string label, int value, int min, int max, System.Action<int> set)
    {
        float sch = Screen.height;
        GUI.Label(new Rect(sch * 0.02f, y, sch * 0.25f, sch * 0.05f), label + ": " + value);
        if (GUI.Button(new Rect(sch * 0.27f, y, sch * 0.1f, sch * 0.05f), label + " -") && value > min)
        {
            set(value - 1);
            return true;
        }
        if (GUI.Button(new Rect(sch * 0.38f, y, sch * 0.1f, sch * 0.05f), label + " +") && value < max)
        {
            set(value + 1);
            return true;
        }
        return false;
    }
}
