/*
 * Records play-test data for one run of the game. On construction it uploads and deletes session
 * folders left over from earlier runs, creates a new timestamped folder and opens an XML session
 * file in it. Level, survey and FPS-drop events drive a LevelSession that snapshots global
 * counters on entry and stores the differences when the level ends. Each finished level is
 * appended to the file as a fragment. Because the file is built by raw appends,
 * CreateSessionFileStart must run first and CreateSessionFileEnd last, to close the root element.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Ionic.Zip; // zip library
using Debug = UnityEngine.Debug;

[XmlRoot("Session")]
public class Session {
    /// <summary>
    /// Captures hardware, graphics and screen details at construction; SaveSysInfo writes it to its
    /// own file.
    /// </summary>
    public class SysInfo {
        public string deviceUniqueIdentifier;
        public string deviceModel;     
        public DeviceType deviceType;

        public string graphicsDeviceName;
        public int graphicsDeviceID;
        public string graphicsDeviceVendor;
        public int graphicsDeviceVendorID;
        public string graphicsDeviceVersion;
        public int graphicsMemorySize;
        public bool graphicsMultiThreaded;
        public int graphicsShaderLevel;
        public int maxTextureSize;

        public string processorType;
        public int processorCount;
        public int processorFrequency;
        public int systemMemorySize;

        public string os;

        public Vector2 screenResolution;
        public bool fullSceen;

        public SysInfo() {
            deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
            deviceModel = SystemInfo.deviceModel;     
            deviceType = SystemInfo.deviceType;
            os = SystemInfo.operatingSystem;

            graphicsDeviceName = SystemInfo.graphicsDeviceName;
            graphicsDeviceID = SystemInfo.graphicsDeviceID;
            graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
            graphicsDeviceVendorID = SystemInfo.graphicsDeviceVendorID;
            graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
            graphicsMemorySize = SystemInfo.graphicsMemorySize;
            graphicsMultiThreaded = SystemInfo.graphicsMultiThreaded;
            graphicsShaderLevel = SystemInfo.graphicsShaderLevel;
            maxTextureSize = SystemInfo.maxTextureSize;

            processorType = SystemInfo.processorType;
            processorCount = SystemInfo.processorCount;
            processorFrequency = SystemInfo.processorFrequency;
            systemMemorySize = SystemInfo.systemMemorySize;

            screenResolution = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
            fullSceen = Screen.fullScreen;
        }
    }

    /// <summary>
    /// Holds the results of one visit to one level. The fields ending in S hold the counter values
    /// seen on entry.
    /// </summary>
    public class LevelSession {
        public enum status { inProgress, completed, uncompleted };

        public string levelName;
        public string timeStamp;
        public status levelStatus;

        public int duration;
        public int deathCount;
        public int resetCount;
        public int PMEnterCount;
        public int jumpCount;
        /// <summary>
        /// -1 means no drop was reported. FPSDrop overwrites it, so the last drop in the level is
        /// kept.
        /// </summary>
        public float fpsDrop;
        public int fpsAverage;

        // Survey data
        public int difficulty;
        public int funFactor;
        public string comment;

        // Variables to help record single session values. These are not saved into the xml file
        [XmlIgnore]
        public int durationS;
        [XmlIgnore]
        public int deathCountS;
        [XmlIgnore]
        public int resetCountS;
        [XmlIgnore]
        public int PMEnterCountS;
        [XmlIgnore]
        public int jumpCountS;

        public LevelSession() : this("Notset") {
        }

        /// <summary>
        /// The counters are running totals for the whole game, so they are sampled here and
        /// subtracted in UpdateValues. Creating a LevelSession also starts average-FPS recording.
        /// </summary>
        public LevelSession(string levelName) {
            this.levelName = levelName;
            timeStamp = DateTime.Now.ToString();

            levelStatus = status.inProgress;

            durationS = ((int)Time.time);
            deathCountS = GameManager.deathCount;
            resetCountS = PuzzleMode.resetCount;
            PMEnterCountS = PuzzleMode.PMEnterCount;
            jumpCountS = PlayerMotor.jumpCount;

            fpsDrop = -1;
            Options.GetFPSMenu.StartRecordingAverageFPS();
            fpsAverage = -1;

            difficulty = -1;
            funFactor = -1;
        }

        /// <summary>
        /// The survey menu is reset after copying so the next level starts with defaults.
        /// </summary>
        public void UpdateSurveyValues() {
            SurveyMenu.SurveyInfo surveyInfo = Options.GetSurveyMenu.GetSurveyInfo;
            difficulty = surveyInfo.difficulty;
            funFactor = surveyInfo.funFactor;
            comment = surveyInfo.comment;
            Options.GetSurveyMenu.ResetToDefault();
        }

        /// <summary>
        /// Each count is the change since entry: a deathCount of 5 on entry and 8 now gives 3. Time
        /// is truncated to whole seconds, so entering at 12.7 and leaving at 70.2 gives 70 - 12 =
        /// 58.
        /// </summary>
        public void UpdateValues() {
            duration = ((int)Time.time) - durationS;
            deathCount = GameManager.deathCount - deathCountS;
            resetCount = PuzzleMode.resetCount - resetCountS;
            PMEnterCount = PuzzleMode.PMEnterCount - PMEnterCountS;
            jumpCount = PlayerMotor.jumpCount - jumpCountS;
            fpsDrop = Mathf.RoundToInt(fpsDrop);
            fpsAverage = Options.GetFPSMenu.StopRecordingAverageFPS();
        }
    }

    /// <summary>
    /// The constructor appends the new folder name, so afterwards this points at the current
    /// session's folder, which StartSessionUpload reads and deletes.
    /// </summary>
    [XmlIgnore]
    public static string savePath = Application.dataPath + "/Assets/Session/";

	[XmlIgnore]
	public LevelSession currentLevelSession;

    [XmlIgnore]
    private string currentLevelSessionFileName = string.Empty;

	/// <summary>
	/// Two digits each for day, month, hour and minute, so runs started within the same minute
	/// share folder and file names.
	/// </summary>
	[XmlIgnore]
	private string dateTimeFormat = "ddMMHHmm";

	public Session() {
        if (!Directory.Exists(savePath)) {
            Directory.CreateDirectory(savePath);
        }
        DirectoryInfo rootDir = new DirectoryInfo(savePath);
        DirectoryInfo[] subDir = rootDir.GetDirectories();
        // Any subfolder already here is a session that was never uploaded. All of them go up as
        // one zip and are deleted only on success, so they are retried on the next run.
        if (subDir.Length > 0) {
            string[] subDirPaths = new string[subDir.Length];
            for (int i = 0; i < subDir.Length; i++) {
                subDirPaths[i] = subDir[i].FullName;
            }
            byte[] encodedBytes = ZipUtil.ZipDirectories(subDirPaths);
            FileUploader.UploadFile(SystemInfo.deviceUniqueIdentifier + "_recoveredSession.zip", encodedBytes);
            if (FileUploader.uploadStatus == FileUploader.UploadStatus.succeeded) {
                for (int i = 0; i < subDir.Length; i++) {
                    Debug.Log("Deleted: " + subDir[i].FullName);
                    subDir[i].Delete(true);
                }
            }
        }
        savePath = savePath + "GameSession_" + DateTime.Now.ToString(dateTimeFormat) + "/";
        if (!Directory.Exists(savePath)) {
            Directory.CreateDirectory(savePath);
        }

        CreateSessionFileStart(savePath);

        // System info is written only when a saved GameSession dictionary exists and says it has
        // not been uploaded yet. StartSessionUpload sets that flag.
        if (LevelSave.DictionaryAvailable("GameSession") && !Boolean.Parse(LevelSave.GetLoadedDictionaryString("GameSession")["SysInfoUploaded"])) {
            SaveSysInfo(savePath, new SysInfo());
        }
        EventManager.StartListening(Events.LevelEntered, LevelEntered);
        EventManager.StartListening(Events.LevelExited, LevelExited);
        EventManager.StartListening(Events.SurveyFinished, SurveyFinished);
        EventManager.StartListening(Events.FPSDrop, FPSDrop);
    }

    public void LevelEntered() {
        currentLevelSession = new LevelSession(Level.GetCurrentLevelName());
    }

    /// <summary>
    /// Only a level still in progress is saved, marked uncompleted. After SurveyFinished it is
    /// already completed, so leaving the level does not write it twice.
    /// </summary>
    public void LevelExited() {
        if (currentLevelSession.levelStatus == LevelSession.status.inProgress) {
            currentLevelSession.UpdateValues();
            currentLevelSession.levelStatus = LevelSession.status.uncompleted;
            SaveLevelSession(currentLevelSession);
        }
    }

    public void SurveyFinished() {
        currentLevelSession.UpdateValues();
        currentLevelSession.UpdateSurveyValues();
        currentLevelSession.levelStatus = LevelSession.status.completed;
        SaveLevelSession(currentLevelSession);
    }

    /// <summary>
    /// currentLevelSession is null if no level was entered. Closing the root element makes the file
    /// complete XML, so nothing should be appended afterwards.
    /// </summary>
    public void PrepForAppQuit() {
        if (currentLevelSession != null && currentLevelSession.levelStatus == LevelSession.status.inProgress) {
            currentLevelSession.UpdateValues();
            currentLevelSession.levelStatus = LevelSession.status.uncompleted;
            SaveLevelSession(currentLevelSession);
        }
        CreateSessionFileEnd();
    }

    public void FPSDrop() {
        currentLevelSession.fpsDrop = Options.GetFPSMenu.FPS;
    }

    /// <summary>
    /// The empty namespace mapping stops xsi and xsd attributes from being added, and with no
    /// declaration the result can sit inside the open Session element.
    /// </summary>
    public string SerializeToXMLFragment(object input) {
        XmlSerializer ser = new XmlSerializer(input.GetType());
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add(string.Empty, string.Empty);
        StringBuilder sb = new StringBuilder();
        XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true });
        ser.Serialize(writer, input, ns);
        return sb.ToString();
    }

    /// <summary>
    /// Only the declaration goes through XmlDocument. The opening Session tag and a Machine element
    /// are appended as text, and the root is left open for SaveLevelSession.
    /// </summary>
    public void CreateSessionFileStart(string path) {
        XmlDocument document = new XmlDocument();
        XmlNode xmlDeclarationNode = document.CreateXmlDeclaration("1.0", null, null);
        document.AppendChild(xmlDeclarationNode);

        currentLevelSessionFileName = path + SystemInfo.deviceUniqueIdentifier + "_GameSession_" + DateTime.Now.ToString(dateTimeFormat) + ".xml";
        File.WriteAllText(currentLevelSessionFileName, document.OuterXml); // .NET refuses to Save a document without a root element

        using (StreamWriter sw = File.AppendText(currentLevelSessionFileName)) {
            sw.Write("<Session>");
            sw.Write("<Machine>" + SystemInfo.deviceUniqueIdentifier + "</Machine>");
        }
    }

    public void SaveLevelSession(LevelSession ls) {
        using (StreamWriter sw = File.AppendText(currentLevelSessionFileName)) {
            sw.Write(SerializeToXMLFragment(ls));
        }
    }

    public void CreateSessionFileEnd() {
        using (StreamWriter sw = File.AppendText(currentLevelSessionFileName)) {
            sw.Write("</Session>");
        }
    }

    public void SaveSysInfo(string path, SysInfo sysInfo) {
        XmlSerializer ser = new XmlSerializer(typeof(SysInfo));
        using (FileStream file = new FileStream(path + SystemInfo.deviceUniqueIdentifier + "_Sysinfo_" + DateTime.Now.ToString(dateTimeFormat) + ".xml", FileMode.Create)) {
            ser.Serialize(file, sysInfo);
        }
    }

    /// <summary>
    /// Runs as a coroutine. Ending the session first closes the XML file so the upload holds
    /// complete data. A single file is sent as is; several, such as the session and system info
    /// files, are zipped together.
    /// </summary>
    public IEnumerator StartSessionUpload() {
        DirectoryInfo dirInfo = new DirectoryInfo(savePath);
        if (dirInfo.GetFiles().Length > 0) {
            PrepForAppQuit();
            string filename;
            byte[] encodedBytes;
            if (dirInfo.GetFiles().Length == 1) {
                filename = dirInfo.GetFiles()[0].Name;
                encodedBytes = File.ReadAllBytes(dirInfo.GetFiles()[0].FullName);
            } else {
                filename = SystemInfo.deviceUniqueIdentifier + "_GameSession_" + DateTime.Now.ToString(dateTimeFormat) + ".zip";
                encodedBytes = ZipUtil.ZipDirectories(new string[] { savePath });
            }
            MessageMenu.DisplayMessage("Uploading Session Data", 2);
            yield return new WaitForSeconds(1f);
            FileUploader.UploadFile(filename, encodedBytes);

            // On success the folder is deleted and the flag saved, so system info is not collected
            // again.
            if (FileUploader.uploadStatus == FileUploader.UploadStatus.succeeded) {
                Directory.Delete(savePath, true);
                Dictionary<string, string> dic = new Dictionary<string, string>(1);
                dic.Add("SysInfoUploaded", "True");
                LevelSave.QueueDictionary("GameSession", dic, true);
            }
            // The application quits whether or not the upload succeeded. An empty folder skips all
            // of this, and the game keeps running.
            yield return new WaitForSeconds(2f);
            Application.Quit();
        }
        yield break;
    }
}
