// The start: registers the game's scenes, loads the one asked for and runs frames while it reads the
// input script (the stand-in for keyboard and mouse), printing the screen when asked.
//   dotnet run --project host -- <Scene> <input-script> [--data <folder>]
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

static class Program
{
    /// <summary>
    /// 60 * 60 = 3600 frames: the most frames the "quit" command runs while waiting for
    /// Engine.HasQuit, so the loop ends even if quitting never completes.
    /// </summary>
    const int quitFrameLimit = 60 * 60;

    static int Main(string[] args)
    {
        // "--data" takes the next argument as the folder, the first other argument is the scene
        // and the second is the script, and any further ones are ignored; e.g. "Game --data d
        // in.txt" gives scene Game, folder d and script in.txt.
        string scene = null, script = null, data = "data";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
                data = args[++i];
            else if (scene == null)
                scene = args[i];
            else if (script == null)
                script = args[i];
        }
        // The scenes must be registered before HasScene can know the name; a missing argument or
        // an unknown scene prints the usage and exits with code 2.
        Scenes.Register();
        if (scene == null || script == null || !Engine.HasScene(scene))
        {
            System.Console.Error.WriteLine("usage: dotnet run --project host -- <MainMenu|Editor|Game> <input-script> [--data <folder>]");
            return 2;
        }
        if (!File.Exists(script))
        {
            System.Console.Error.WriteLine("no input script " + script);
            return 2;
        }
        // The folder is made absolute and created before the scene is loaded, and it stays in
        // place for the whole run.
        Engine.DataPath = Path.GetFullPath(data);
        Directory.CreateDirectory(Engine.DataPath);
        Engine.LoadSceneNow(scene);

        // Every line is counted, blank and "#" lines too, so an error names the script's own line.
        int lineNumber = 0;
        foreach (string rawLine in File.ReadAllLines(script))
        {
            lineNumber++;
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            // A malformed command raises one of the three caught exception types, which ends the
            // run with code 2 and "script:line: message"; any other exception is not caught here.
            try
            {
                // Run returns false only after "quit"; the HasQuit check below also stops the
                // script when a frame of any other command ended the game.
                if (!Run(line))
                    break;
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
            {
                System.Console.Error.WriteLine(script + ":" + lineNumber + ": " + e.Message);
                return 2;
            }
            if (Engine.HasQuit)
                break;
        }
        System.Console.WriteLine("== end (frame " + Engine.FrameCount + (Engine.HasQuit ? ", quit" : "") + ")");
        return 0;
    }

    /// <summary>Runs one command of the input script; false when the start should end.</summary>
    static bool Run(string line)
    {
        // Only the first space splits, so "send Player Jump 3" gives the command "send" and the
        // rest "Player Jump 3"; Main never passes an empty line.
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "frames":
                Frames(int.Parse(rest, CultureInfo.InvariantCulture));
                return true;
            case "hold":
                Input.HoldKey(Key(rest));
                return true;
            case "release":
                Input.ReleaseKey(Key(rest));
                return true;
            case "tap":
                Input.TapKey(Key(rest));
                return true;
            case "axis":
                // The axis name may contain spaces and the value follows the last one: "axis Mouse
                // X 0.5" sets "Mouse X" to 0.5; with no space Substring(0, -1) throws an
                // ArgumentException that Main reports.
                int space = rest.LastIndexOf(' ');
                Input.SetAxis(rest.Substring(0, space), float.Parse(rest.Substring(space + 1), CultureInfo.InvariantCulture));
                return true;
            case "mouse":
                string[] xy = rest.Split(' ');
                if (xy.Length < 2)
                    throw new ArgumentException("mouse X Y");
                Input.SetMousePosition(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                return true;
            case "click":
                // "click" with no number uses 0.
                Input.Click(rest.Length > 0 ? int.Parse(rest, CultureInfo.InvariantCulture) : 0);
                return true;
            case "press":
                // The control is looked up among those drawn on screen; the mouse is moved to its
                // ClickPoint before the click so the click lands on it.
                DrawnControl control = GUI.FindDrawnControl(rest);
                if (control == null)
                    throw new InvalidOperationException("no control \"" + rest + "\" on screen");
                Input.SetMousePosition(control.ClickPoint.x, control.ClickPoint.y);
                Input.Click();
                return true;
            case "type":
                Input.TypeText(rest);
                return true;
            case "send":
                Send(rest);
                return true;
            case "screen":
                ScreenPrinter.Print();
                return true;
            case "quit":
                // Quit is requested first, then up to quitFrameLimit frames run until HasQuit; the
                // script ends either way.
                Application.Quit();
                for (int i = 0; i < quitFrameLimit && !Engine.HasQuit; i++)
                    Engine.RunFrame();
                return false;
            default:
                throw new ArgumentException("unknown command \"" + words[0] + "\"");
        }
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.HasQuit; i++)
            Engine.RunFrame();
    }

    static KeyCode Key(string name)
    {
        // Key names ignore case ("space" parses as KeyCode.Space), and an unknown name throws an
        // ArgumentException.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    /// <summary>What a UI button does: calls a method of a component on a named object, with an optional argument.</summary>
    static void Send(string rest)
    {
        // Splitting into at most three words keeps the argument whole, spaces included.
        string[] words = rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2)
            throw new ArgumentException("send OBJECT METHOD [ARG]");
        GameObject target = GameObject.Find(words[0]) ?? throw new InvalidOperationException("no active object \"" + words[0] + "\"");
        foreach (Component component in target.GetComponents<Component>())
            foreach (MethodInfo method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] parameters = method.GetParameters();
                // The first public instance method, taking components in GetComponents order and
                // methods in GetMethods order, whose name matches and which takes one parameter
                // when an argument is given (else none) is invoked, and then Send returns.
                if (method.Name != words[1] || parameters.Length != (words.Length > 2 ? 1 : 0))
                    continue;
                // The text argument is converted to the parameter's type with the invariant
                // culture, e.g. "2.5" to a float.
                object[] arguments = parameters.Length == 0 ? new object[0]
                    : new[] { Convert.ChangeType(words[2], parameters[0].ParameterType, CultureInfo.InvariantCulture) };
                try
                {
                    method.Invoke(component, arguments);
                }
                catch (TargetInvocationException e)
                {
                    // An exception thrown inside the called method is logged and not rethrown, so
                    // the script goes on.
                    UnityEngine.Debug.LogException(e.InnerException);
                }
                return;
            }
        throw new InvalidOperationException("no method " + words[1] + " on \"" + words[0] + "\"");
    }
}
