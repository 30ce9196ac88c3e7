/*
 * Wraps Unity's QualitySettings and Screen in static getters and setters for the options menus,
 * and turns the settings into a string dictionary for saving and back. GetGraphcisDictionary reads
 * each setting as a string, and SetGraphicsDictionary parses the same keys and passes them to the
 * setters. The FPS flag lives in a static field and is forwarded to the FPS menu, while the
 * current resolution index is cached after the first scan.
 */
using UnityEngine;
using System.Collections.Generic;

public class GraphicsManager : MonoBehaviour {
    private static bool showFPS;
    private static int currentScreenResolutionIndex = -1;

    private static GraphicsManager instance;

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// The anti-aliasing entry holds the 0-3 menu level, not the sample count, so it reads back
    /// through SetAntiAliasingLevel.
    /// </summary>
    public static Dictionary<string, string> GetGraphcisDictionary() {
        Dictionary<string, string> values = new Dictionary<string, string>();
        values.Add("PresetLevel", GetPresetLevels().ToString());
        values.Add("AntiAliasingLevel", GetAntiAniasingLevel().ToString());
        values.Add("VSyncCount", GetVSyncCount().ToString());
        values.Add("ShadowDistance", GetShadowDistance().ToString());
        values.Add("TextureResLevel", GetTextureResolutionLevel().ToString());
        values.Add("IsWindowed", (!IsFullscreen()).ToString());
        values.Add("ShowFPS", showFPS.ToString());
        return values;
    }

    /// <summary>
    /// The preset goes first because changing the quality level replaces the other quality
    /// settings, so the later calls override it with the saved values. A missing key or a value
    /// that does not parse throws.
    /// </summary>
    public static void SetGraphicsDictionary(Dictionary<string, string> dictionary) {
        SetPresetLevel(int.Parse(dictionary["PresetLevel"]));
        SetAntiAliasingLevel(int.Parse(dictionary["AntiAliasingLevel"]));
        SetVSyncCount(int.Parse(dictionary["VSyncCount"]));
        SetShadowDistance(float.Parse(dictionary["ShadowDistance"]));
        SetTextureResolutionLevel(int.Parse(dictionary["TextureResLevel"]));
        SetWindowed(bool.Parse(dictionary["IsWindowed"]));
        SetShowFPS(bool.Parse(dictionary["ShowFPS"]));
    }

    public static int GetPresetLevels() {
        return QualitySettings.GetQualityLevel();
    }

    /// <summary>
    /// Names look like "1920x1080", in Screen.resolutions order. The index of the entry matching
    /// the current width and height is cached. If several match, the last one wins, and if none
    /// does, the cached value is left unchanged.
    /// </summary>
    public static List<string> GetScreenResolutionList() {
        Resolution[] resolutions = Screen.resolutions;
        List<string> resolutionNames = new List<string>(resolutions.Length);
        for (int i = 0; i < resolutions.Length; i++) {
            resolutionNames.Add(resolutions[i].width + "x" + resolutions[i].height);
            if (resolutions[i].width == Screen.currentResolution.width) {
                if (resolutions[i].height == Screen.currentResolution.height) {
                    currentScreenResolutionIndex = i;
                } 
            }
        }
        return resolutionNames;
    }

    /// <summary>
    /// -1 means not yet found, so the list is built only to fill the cache. It stays -1 if no
    /// resolution matches.
    /// </summary>
    public static int GetCurrentScreenResolutionIndex() {
        if (currentScreenResolutionIndex == -1) {
            // Populates the currentScreenResolutionIndex var
            GetScreenResolutionList();
        }
        return currentScreenResolutionIndex;
    }

    /// <summary>
    /// 0 samples map to level 0, 2 to 1 and 4 to 2, and any other count, such as 8, maps to 3.
    /// </summary>
    public static int GetAntiAniasingLevel() {
        if (QualitySettings.antiAliasing == 0) {
            return 0;
        } else if (QualitySettings.antiAliasing == 2) {
            return 1;
        } else if (QualitySettings.antiAliasing == 4) {
            return 2;
        } else {
            return 3;
        }
    }

    public static int GetVSyncCount() {
        return QualitySettings.vSyncCount;
    }

    public static float GetShadowDistance() {
        return QualitySettings.shadowDistance;
    }

    public static int GetTextureResolutionLevel() {
        return QualitySettings.masterTextureLimit;
    }

    public static bool ShowFPS() {
        return showFPS;
    }

    public static bool IsFullscreen() {
        return Screen.fullScreen;
    }

    public static void SetPresetLevel(int level) {
        QualitySettings.SetQualityLevel(level, true);
    }

    public static void SetScreenResolution(int screenResIndex) {
        
    }

    /// <summary>
    /// Level 1 becomes 2 samples and 3 becomes 8. A value outside 0-3 leaves the setting as it was.
    /// </summary>
    public static void SetAntiAliasingLevel(int value) {
        if (value == 0) {
            QualitySettings.antiAliasing = 0;
        } else if (value == 1) {
            QualitySettings.antiAliasing = 2;
        } else if (value == 2) {
            QualitySettings.antiAliasing = 4;
        } else if (value == 3) {
            QualitySettings.antiAliasing = 8;
        }
    }

    public static void SetVSyncCount(int count) {
        Debug.Log("Set vSync count " + count);
        QualitySettings.vSyncCount = count;
    }

    public static void SetShadowDistance(float distance) {
        QualitySettings.shadowDistance = distance;
    }

    public static void SetTextureResolutionLevel(int level) {
        QualitySettings.masterTextureLimit = level;
    }

    public static void SetWindowed(bool value) {
    }

    /// <summary>
    /// The flag is kept here so GetGraphcisDictionary can save it.
    /// </summary>
    public static void SetShowFPS(bool value) {
        showFPS = value;
        Options.GetFPSMenu.ShowFPS(value);
    }
}
