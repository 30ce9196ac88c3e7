// Stand-in for Unity's QualitySettings and SystemInfo (and DeviceType), written for this project.
// Quality levels are Unity's six default presets; SystemInfo reads this machine through .NET, and gives
// for the graphics device what Unity reports when it runs without one (its null device).
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class QualitySettings
    {
        sealed class Level
        {
            public int antiAliasing, vSyncCount, masterTextureLimit;
            public float shadowDistance;
        }

        // Unity's default levels: anti-aliasing, vSync count, texture limit (1 = half size), shadow distance.
        static readonly Level[] levels =
        {
            new Level { antiAliasing = 0, vSyncCount = 0, masterTextureLimit = 1, shadowDistance = 15f },
            new Level { antiAliasing = 0, vSyncCount = 0, masterTextureLimit = 0, shadowDistance = 20f },
            new Level { antiAliasing = 0, vSyncCount = 1, masterTextureLimit = 0, shadowDistance = 20f },
            new Level { antiAliasing = 0, vSyncCount = 1, masterTextureLimit = 0, shadowDistance = 40f },
            new Level { antiAliasing = 2, vSyncCount = 1, masterTextureLimit = 0, shadowDistance = 70f },
            new Level { antiAliasing = 2, vSyncCount = 1, masterTextureLimit = 0, shadowDistance = 150f },
        };
        static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int current = levels.Length - 1; // the desktop default

        public static string[] names { get { return (string[])levelNames.Clone(); } }

        public static int GetQualityLevel()
        {
            return current;
        }

        // As in Unity, the values below are the current level's: setting one changes that level, and
        // choosing a level brings its values. applyExpensiveChanges only tells Unity whether to rebuild
        // the render surfaces for a new anti-aliasing; there are none here, so it changes no value.
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            current = Mathf.Clamp(index, 0, levels.Length - 1);
        }

        public static int antiAliasing
        {
            get { return levels[current].antiAliasing; }
            set { levels[current].antiAliasing = value; }
        }

        public static int vSyncCount
        {
            get { return levels[current].vSyncCount; }
            set { levels[current].vSyncCount = value; }
        }

        public static float shadowDistance
        {
            get { return levels[current].shadowDistance; }
            set { levels[current].shadowDistance = value; }
        }

        public static int masterTextureLimit
        {
            get { return levels[current].masterTextureLimit; }
            set { levels[current].masterTextureLimit = value; }
        }
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        static string cpuInfo;

        public static string deviceUniqueIdentifier { get; } = Hash(Environment.MachineName + "/" + Environment.UserName);
        public static string deviceModel { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : string.Empty); }
        }

        // Unity's null graphics device (no GPU).
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static bool graphicsMultiThreaded { get { return false; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int maxTextureSize { get { return 0; } }

        public static int processorCount { get { return Environment.ProcessorCount; } }

        public static string processorType
        {
            get
            {
                return CpuInfo("model name") ?? CpuInfo("Processor") ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")
                    ?? RuntimeInformation.ProcessArchitecture.ToString();
            }
        }

        /// <summary>In MHz; 0 where the system does not tell it.</summary>
        public static int processorFrequency
        {
            get
            {
                const string maxFreq = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";
                if (File.Exists(maxFreq) && long.TryParse(File.ReadAllText(maxFreq).Trim(), out long kHz))
                    return (int)(kHz / 1000);
                return double.TryParse(CpuInfo("cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out double mhz) ? (int)Math.Round(mhz) : 0;
            }
        }

        /// <summary>In MB.</summary>
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        static string CpuInfo(string key)
        {
            if (cpuInfo == null)
                cpuInfo = File.Exists("/proc/cpuinfo") ? File.ReadAllText("/proc/cpuinfo") : string.Empty;
            foreach (string line in cpuInfo.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim() == key)
                    return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        static string Hash(string text)
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
