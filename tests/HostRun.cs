using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>Runs the start program (host/) on an input script in a fresh data folder and keeps its output.</summary>
public sealed class HostRun
{
    /// <summary>
    /// Found once per process.
    /// </summary>
    public static readonly string Root = FindRoot();

    public readonly string DataFolder;
    public string Output { get; private set; }
    public int ExitCode { get; private set; }

    public HostRun()
    {
        // Each HostRun gets a new folder. Every Run of it shares that folder, so a later run sees
        // the levels an earlier run saved.
        DataFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
    }

    static string FindRoot()
    {
        DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test binaries to the folder holding Game.slnx. If none is found,
        // Parent gives null and the loop throws.
        while (!File.Exists(Path.Combine(dir.FullName, "Game.slnx")))
            dir = dir.Parent;
        return dir.FullName;
    }

    /// <summary>Runs a scene with the script's lines; returns the output.</summary>
    public string Run(string scene, params string[] script)
    {
        string scriptFile = Path.Combine(DataFolder, "script-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllLines(scriptFile, script);
        // The host is taken from the same configuration as the tests' own build, so it must be
        // built there.
        string configuration = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
        string host = Path.Combine(Root, "host", "bin", configuration, "net10.0", "Host.dll");
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Root,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (string arg in new[] { host, scene, scriptFile, "--data", DataFolder })
            start.ArgumentList.Add(arg);
        using (Process process = Process.Start(start))
        {
            // Stderr is read in the background while stdout is read to the end, so neither full
            // pipe can stall the child. The two are joined, not interleaved.
            var error = process.StandardError.ReadToEndAsync();
            Output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            ExitCode = process.ExitCode;
        }
        return Output;
    }

    /// <summary>Writes a level file to the data folder, where the game looks for it first.</summary>
    public void WriteLevel(string levelName, string text)
    {
        Directory.CreateDirectory(Path.Combine(DataFolder, "Levels"));
        File.WriteAllText(Path.Combine(DataFolder, "Levels", levelName + ".txt"), text);
    }

    /// <summary>Writes a level to the data folder, loads it in the editor, presses play and runs the script; returns the output.</summary>
    public string PlayFromEditor(string levelName, IEnumerable<string> level, params string[] script)
    {
        WriteLevel(levelName, string.Join("\n", level));
        return Run("Editor", new[] { "frames 2", "press Load", "frames 2", "press " + levelName, "frames 2", "press play" }.Concat(script).ToArray());
    }

    /// <summary>The screens printed by the last run, in order.</summary>
    public string[] Screens
    {
        // Each screen runs from "== screen" to the next "\n==\n". A screen without that end makes
        // Substring throw.
        get { return Output.Split("== screen").Skip(1).Select(s => s.Substring(0, s.IndexOf("\n==\n", StringComparison.Ordinal))).ToArray(); }
    }

    public string LastScreen
    {
        get { return Screens.Last(); }
    }
}
