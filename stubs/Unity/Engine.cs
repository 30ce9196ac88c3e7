// Stand-in for the part of Unity's player that runs the scripts: the frame loop (Start, FixedUpdate,
// physics, Update, Invoke, coroutines, LateUpdate, OnGUI, end of frame), scenes, Time, Application and
// Debug. Written for this project; the start program (host/) drives it through Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The stand-in's own entry points for the start program: frames, scenes, data folder.</summary>
    public static partial class Engine
    {
        /// <summary>A frame's time: 1/60 s, or 1/Application.targetFrameRate when that is above 0.</summary>
        public static float FrameTime { get { return Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f; } }

        internal sealed class Invocation
        {
            public readonly string methodName;
            public float time;
            public readonly float repeatRate;

            public Invocation(string methodName, float time, float repeatRate)
            {
                this.methodName = methodName;
                this.time = time;
                this.repeatRate = repeatRate;
            }
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<Scene> loadedScenes = new List<Scene>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static int loadingDepth;
        static string pendingScene;
        internal static bool quitRequested;
        internal static bool quitCancelled;
        internal static bool inFixedStep;
        internal static float time;
        internal static float fixedTime;
        internal static Scene SceneForNewObjects = new Scene("Untitled");
        internal static readonly Scene DontDestroyOnLoadScene = new Scene("DontDestroyOnLoad");

        /// <summary>Folder returned by Application.dataPath (level files, settings, sessions).</summary>
        public static string DataPath = Directory.GetCurrentDirectory();
        /// <summary>Folder that holds the Resources (prefabs and data the game loads by name).</summary>
        public static string ResourcesPath = FindResources();
        /// <summary>Where Debug output goes: (kind, message).</summary>
        public static Action<string, string> LogHandler = (kind, message) => Console.WriteLine("[" + kind + "] " + message);
        public static int FrameCount { get; private set; }
        /// <summary>True once Application.Quit was asked and no OnApplicationQuit cancelled it.</summary>
        public static bool HasQuit { get; private set; }

        static string FindResources()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "Resources")))
                        return Path.Combine(dir.FullName, "Resources");
            return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
        }

        public static void RegisterScene(string name, Action build)
        {
            sceneBuilders[name] = build;
        }

        public static bool HasScene(string name)
        {
            return sceneBuilders.ContainsKey(name);
        }

        /// <summary>Every game object in the loaded scenes, in creation order.</summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed)
                    yield return go;
        }

        /// <summary>Objects built between BeginLoading and EndLoading get Awake and OnEnable at the end, as a scene or prefab does.</summary>
        internal static void BeginLoading()
        {
            loadingDepth++;
        }

        internal static void EndLoading()
        {
            if (--loadingDepth > 0)
                return;
            Component[] pending = pendingAwake.ToArray();
            pendingAwake.Clear();
            foreach (Component c in pending)
                if (c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    AwakeAndEnable(mb);
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c.gameObject.isPrefabAsset || !(c is MonoBehaviour mb))
                return;
            behaviours.Add(mb);
            if (loadingDepth > 0)
                pendingAwake.Add(mb);
            else if (mb.gameObject.activeInHierarchy)
                AwakeAndEnable(mb);
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                Send(mb, "OnEnable");
        }

        internal static void OnActiveChanged(GameObject go, bool active)
        {
            if (loadingDepth > 0 || go.isPrefabAsset)
                return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed)
                    continue;
                if (active)
                    AwakeAndEnable(mb);
                else
                {
                    mb.StopAllCoroutines();
                    if (mb.enabled && mb.awoken)
                        Send(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    OnActiveChanged(child.gameObject, active);
        }

        internal static void OnEnabledChanged(Behaviour b, bool enabled)
        {
            if (loadingDepth > 0 || !(b is MonoBehaviour mb) || !mb.gameObject.activeInHierarchy)
                return;
            if (enabled)
                AwakeAndEnable(mb);
            else if (mb.awoken)
                Send(mb, "OnDisable");
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            string key = type.FullName + ":" + name + ":" + parameterCount;
            if (methodCache.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameterCount)
                    {
                        found = m;
                        break;
                    }
                if (found != null)
                    break;
            }
            methodCache[key] = found;
            return found;
        }

        /// <summary>Calls a message (Update, OnTriggerEnter2D...) on a behaviour if it has one; an exception is logged, as Unity does.</summary>
        public static bool Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
            if (m == null)
                return false;
            try
            {
                m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        /// <summary>Sends a message to every behaviour of a game object.</summary>
        public static void SendToObject(GameObject go, string message, params object[] args)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    Send(mb, message, args);
        }

        static IEnumerable<MonoBehaviour> ActiveBehaviours()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.isActiveAndEnabled)
                    yield return mb;
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in ActiveBehaviours())
                if (mb.isActiveAndEnabled)
                    Send(mb, message);
        }

        // Hooks filled in by the input, physics and GUI parts of the stand-in.
        static partial void InputBeginFrame();
        static partial void InputEndFrame();
        static partial void PhysicsFixedStep();
        static partial void GUIBeginFrame();
        static partial void GUIBeforeOnGUI();
        static partial void GUIEndFrame();

        /// <summary>Runs one frame of 1/60 s in Unity's order.</summary>
        public static void RunFrame()
        {
            FrameCount++;
            time += FrameTime;
            InputBeginFrame();

            foreach (MonoBehaviour mb in ActiveBehaviours())
                if (!mb.started && mb.awoken)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }

            while (fixedTime + Time.fixedDeltaTime <= time + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                inFixedStep = true;
                Broadcast("FixedUpdate");
                PhysicsFixedStep();
                inFixedStep = false;
            }

            Broadcast("Update");

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy)
                    continue;
                foreach (Invocation inv in mb.invocations.ToArray())
                {
                    if (inv.time > time + 1e-5f || !mb.invocations.Contains(inv))
                        continue;
                    if (inv.repeatRate > 0f)
                        inv.time += inv.repeatRate;
                    else
                        mb.invocations.Remove(inv);
                    MethodInfo m = FindMethod(mb.GetType(), inv.methodName, 0);
                    if (m == null)
                        Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.methodName + " couldn't be called.");
                    else
                        Send(mb, inv.methodName);
                }
                foreach (Coroutine c in mb.coroutines.ToArray())
                    if (!c.finished && c.lastStepFrame < FrameCount && c.Ready())
                        c.Step();
            }

            Broadcast("LateUpdate");

            GUIBeginFrame();
            // In this stub, OnGUI runs once a frame with a single Event. Unity calls it several
            // times a frame, once per GUI event such as layout, repaint and input.
            foreach (MonoBehaviour mb in ActiveBehaviours())
                if (FindMethod(mb.GetType(), "OnGUI", 0) != null)
                {
                    GUIBeforeOnGUI();
                    Send(mb, "OnGUI");
                }
            GUIEndFrame();

            EndOfFrame();
            InputEndFrame();
        }

        static void EndOfFrame()
        {
            foreach (KeyValuePair<Object, float> entry in destroyQueue.ToArray())
                if (entry.Value <= time + 1e-5f)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }

            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadSceneNow(scene);
            }

            if (quitRequested)
            {
                quitRequested = false;
                quitCancelled = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (!mb.destroyed)
                        Send(mb, "OnApplicationQuit");
                if (!quitCancelled)
                    HasQuit = true;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time + delay));
        }

        /// <summary>
        /// Unlike Unity, which refuses to destroy a Transform and logs an error, this stub destroys
        /// the Transform's whole game object when given one.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
                go.transform.parentInternal?.children.RemoveAll(x => ReferenceEquals(x, go.transform));
                go.transform.parentInternal = null;
            }
            else if (obj is Transform t)
                DestroyNow(t.gameObject);
            else if (obj is Component c)
                DestroyComponent(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                DestroyGameObject(child.gameObject);
            foreach (Component c in go.components.ToArray())
                DestroyComponent(c);
            go.destroyed = true;
            objects.RemoveAll(x => ReferenceEquals(x, go));
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.isActiveAndEnabled && mb.awoken)
                    Send(mb, "OnDisable");
                if (mb.awoken)
                    Send(mb, "OnDestroy");
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            if (!(c is Transform))
                c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
        }

        internal static void RequestSceneLoad(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pendingScene = name;
        }

        /// <summary>Unloads the loaded scenes (but what DontDestroyOnLoad keeps) and builds the named one.</summary>
        public static void LoadSceneNow(string name)
        {
            foreach (Scene s in loadedScenes.ToArray())
                UnloadSceneNow(s);
            Scene scene = new Scene(name);
            SceneForNewObjects = scene;
            BeginLoading();
            sceneBuilders[name]();
            EndLoading();
            scene.isLoaded = true;
            loadedScenes.Add(scene);
            SceneManager.sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }

        internal static void UnloadSceneNow(Scene scene)
        {
            foreach (GameObject go in objects.ToArray())
                if (go.scene == scene && go.transform.parentInternal == null)
                    DestroyNow(go);
            scene.isLoaded = false;
            loadedScenes.Remove(scene);
            SceneManager.sceneUnloaded?.Invoke(scene);
        }

        internal static Scene FindLoadedScene(string name)
        {
            return loadedScenes.Find(s => s.name == name);
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float time { get { return Engine.inFixedStep ? Engine.fixedTime : Engine.time; } }
        /// <summary>
        /// In this stub, every frame lasts exactly Engine.FrameTime. So deltaTime and
        /// smoothDeltaTime are constant between fixed steps, while in Unity they follow the real
        /// time that frames take.
        /// </summary>
        public static float deltaTime { get { return Engine.inFixedStep ? fixedDeltaTime : Engine.FrameTime; } }
        public static float smoothDeltaTime { get { return Engine.FrameTime; } }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.BelowNormal;

        /// <summary>
        /// In this stub, this is Engine.DataPath, which is the working directory unless the start
        /// program sets it. Unity returns the project's Assets folder in the editor, or the
        /// player's data folder.
        /// </summary>
        public static string dataPath { get { return Engine.DataPath; } }

        /// <summary>
        /// This only records the request. At the end of the frame, every behaviour that is not
        /// destroyed gets OnApplicationQuit, and Engine.HasQuit is set unless CancelQuit was
        /// called. Nothing here stops further frames from running, unlike a Unity player, which
        /// exits.
        /// </summary>
        public static void Quit()
        {
            Engine.quitRequested = true;
        }

        public static void CancelQuit()
        {
            Engine.quitCancelled = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.LogHandler("Log", message?.ToString() ?? "Null");
        }

        public static void LogWarning(object message)
        {
            Engine.LogHandler("Warning", message?.ToString() ?? "Null");
        }

        public static void LogError(object message)
        {
            Engine.LogHandler("Error", message?.ToString() ?? "Null");
        }

        public static void LogException(Exception exception)
        {
            Engine.LogHandler("Exception", exception.ToString());
        }

        // Gizmo lines are drawn only in Unity's scene view, which the stand-in does not have.
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// This stub's Scene is a class compared by reference, where Unity's is a struct.
    /// FindLoadedScene can therefore give null, and each load makes a new Scene even when the name
    /// is the same.
    /// </summary>
    public sealed class Scene
    {
        public readonly string name;
        public bool isLoaded { get; internal set; }

        internal Scene(string name)
        {
            this.name = name;
        }
    }

    public static class SceneManager
    {
        /// <summary>
        /// These are plain public fields here, not events as in Unity. Any code can overwrite them
        /// with = or invoke them, and they stay null until a handler is added.
        /// </summary>
        public static UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static UnityAction<Scene> sceneUnloaded;

        /// <summary>Loads the scene at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.RequestSceneLoad(sceneName);
        }

        public static bool UnloadScene(string sceneName)
        {
            Scene scene = Engine.FindLoadedScene(sceneName);
            if (scene == null)
                return false;
            Engine.UnloadSceneNow(scene);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }
}
