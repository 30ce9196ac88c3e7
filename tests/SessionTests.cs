/*
 * Checks that a played session is zipped, sent to a local upload server and then deleted, and that
 * a failed upload keeps the session folder for a later run to send as a recovered session.
 * UploadServerRun reserves a free loopback port when constructed. Configure writes that address
 * into a run's Settings.txt, so it must come before the game runs. Start launches the stub server,
 * and it must come before any upload is expected to land, which is why the second test calls it
 * only after the first run. Received and ReceivedZip then read what arrived in the server's
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Xunit;

/// <summary>The upload server of stubs/, on a free port of 127.0.0.1, keeping the files in its own folder.</summary>
public sealed class UploadServerRun : IDisposable
{
    public readonly int Port;
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "uploads-" + Guid.NewGuid().ToString("N"));
    Process process;

    public UploadServerRun()
    {
        // Port 0 makes the system choose a free port; the listener is stopped at once so the stub
        // server can bind that port itself.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
    }

    public void Start()
    {
        // Picks the stub build matching the tests' own build: a base directory such as
        // bin/Release/... selects the Release server.
        string configuration = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // ArgumentList passes each item as a separate argument, so a temp folder path with spaces
        // needs no quoting.
        foreach (string arg in new[] { Path.Combine(HostRun.Root, "stubs", "UploadServer", "bin", configuration, "net10.0", "UploadServer.dll"), "--port", Port.ToString(), "--dir", Folder })
            start.ArgumentList.Add(arg);
        process = Process.Start(start);
        // Reading the first output line blocks until the server reports it is listening, so no
        // upload is attempted before it can accept one.
        Assert.StartsWith("Upload server listening", process.StandardOutput.ReadLine());
    }

    /// <summary>Points the game of a data folder at this server (the GameSession setting).</summary>
    public void Configure(HostRun run)
    {
        // Overwrites the whole settings file; the game later adds SysInfoUploaded to this same
        // file, which the first test reads back.
        File.WriteAllText(Path.Combine(run.DataFolder, "Settings.txt"), "[GameSession]\nUploadServer=http://127.0.0.1:" + Port + "/\n");
    }

    /// <summary>The names of the files received, found in the server's folder.</summary>
    public string[] Received(string pattern)
    {
        // Returns bare file names, so callers that need the content combine them with Folder
        // again.
        return Directory.GetFiles(Folder, pattern).Select(Path.GetFileName).ToArray();
    }

    /// <summary>The entries of a zip the server received: name and text.</summary>
    public (string name, string text)[] ReceivedZip(string name)
    {
        using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(Folder, name)))
            return zip.Entries.Where(e => e.Length > 0).Select(e => (e.FullName, new StreamReader(e.Open()).ReadToEnd())).ToArray();
    }

    public void Dispose()
    {
        // process is null when Start was never called; the server is killed only while it still
        // runs, and the wait covers both cases.
        if (process != null && !process.HasExited)
            process.Kill();
        process?.WaitForExit();
    }
}

public class SessionTests
{
    static XElement[] LevelSessions(string sessionXml)
    {
        // Each LevelSession child of the root is one level played in the session.
        return XDocument.Parse(sessionXml).Root.Elements("LevelSession").ToArray();
    }

    static string[] SessionFolders(HostRun run)
    {
        string sessions = Path.Combine(run.DataFolder, "Assets", "Session");
        // A missing Session folder counts as no folders, so the tests can assert emptiness whether
        // the game deleted the folders or never made them.
        return Directory.Exists(sessions) ? Directory.GetDirectories(sessions) : new string[0];
    }

    [Fact]
    public void PlayedLevelWithSurveyIsZippedUploadedAndDeleted()
    {
        using (UploadServerRun server = new UploadServerRun())
        {
            HostRun run = new HostRun();
            server.Start();
            server.Configure(run);
            run.WriteLevel("SurveyLevel", File.ReadAllText(Path.Combine(HostRun.Root, "examples", "SurveyLevel.txt")));
            run.Run("Editor", OptionsTests.Example("session.txt"));

            // Screen 0 shows the survey after completing the level, screen 1 the chosen answers,
            // and screen 2 the survey closed.
            Assert.Contains("gui: Box       [424, 144, 432 x 432] \"Survey\"", run.Screens[0]);
            Assert.Contains("state: completedLevel", run.Screens[0]);
            foreach (string chosen in new[] { "\"[3]\"", "\"[4]\"", "\"Nice level\"" })
                Assert.Contains(chosen, run.Screens[1]);
            Assert.DoesNotContain("\"Survey\"", run.Screens[2]);
            Assert.Contains(", quit)", run.Output);

            // A single zip holds both the SysInfo file and the session XML.
            string zipName = Assert.Single(server.Received("*_GameSession_*.zip"));
            var entries = server.ReceivedZip(zipName);
            Assert.Contains(entries, e => e.name.Contains("_Sysinfo_"));
            XElement level = Assert.Single(LevelSessions(entries.Single(e => e.name.Contains("_GameSession_")).text));
            Assert.Equal("SurveyLevel", (string)level.Element("levelName"));
            Assert.Equal("completed", (string)level.Element("levelStatus"));
            Assert.Equal(3, (int)level.Element("difficulty"));
            Assert.Equal(4, (int)level.Element("funFactor"));
            Assert.Equal("Nice level", (string)level.Element("comment"));
            Assert.Equal(15, (int)level.Element("fpsDrop"));
            // The average frame rate depends on timing, so only a range is checked, while the drop
            // count is exact.
            Assert.InRange((int)level.Element("fpsAverage"), 16, 59);
            Assert.Equal(1, (int)level.Element("jumpCount"));
            Assert.InRange((int)level.Element("duration"), 2, 4);

            // After a successful upload the session folder is gone and the SysInfo is marked as
            // sent.
            Assert.Empty(SessionFolders(run));
            Assert.Contains("SysInfoUploaded=True", File.ReadAllText(Path.Combine(run.DataFolder, "Settings.txt")));
        }
    }

    [Fact]
    public void FailedUploadKeepsTheFilesAndTheNextStartSendsThemAsRecovered()
    {
        using (UploadServerRun server = new UploadServerRun())
        {
            HostRun run = new HostRun();
            // The address is configured but nothing listens on the port yet, so the upload fails.
            server.Configure(run);
            // Server down: the level left for the editor is saved uncompleted, the upload fails and the files stay.
            run.Run("Editor", OptionsTests.PlayNewLevel.Concat(new[] { "frames 30", "press editor", "frames 5", "quit" }).ToArray());
            Assert.Contains("[Log] Message: UPLOAD FAILED", run.Output);
            string folder = Assert.Single(SessionFolders(run));
            string kept = File.ReadAllText(Directory.GetFiles(folder, "*_GameSession_*.xml").Single());
            // Two level sessions are kept, both uncompleted.
            Assert.Equal(new[] { "uncompleted", "uncompleted" }, LevelSessions(kept).Select(l => (string)l.Element("levelStatus")));
            Assert.Single(Directory.GetFiles(folder, "*_Sysinfo_*.xml"));

            // Server up: the kept folder goes first, as the recovered session, then this session with its SysInfo.
            server.Start();
            run.Run("Editor", "frames 2", "quit");
            var recovered = server.ReceivedZip(Assert.Single(server.Received("*_recoveredSession.zip")));
            // The recovered zip holds the kept folder under its own name, and one entry matches
            // the kept XML exactly.
            Assert.Contains(recovered, e => e.name.StartsWith(Path.GetFileName(folder) + "/") && e.text == kept);
            Assert.Single(server.Received("*_GameSession_*.zip"));
            Assert.Empty(SessionFolders(run));

            // SysInfo is sent once: the next session is its XML alone.
            run.Run("Editor", "frames 2", "quit");
            // No zip this time: the session arrives as a plain XML file with no level sessions,
            // since no level was played.
            string xml = Assert.Single(server.Received("*_GameSession_*.xml"));
            Assert.Empty(LevelSessions(File.ReadAllText(Path.Combine(server.Folder, xml))));
        }
    }
}
