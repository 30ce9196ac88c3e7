/*
 * Maps action names such as "Jump" to Unity key codes and answers button queries through that map.
 * When an action has no binding, the name is passed to Unity as a key name instead. The static
 * constructor fills in the default bindings before any member is used. The whole map can be read
 * out or replaced when settings are saved and loaded, and mouse and axis queries pass straight
 * through to Unity's Input.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputManager : MonoBehaviour {
    public enum InputType { keyboard, PS4Controller, steamController }

    private static InputType currentInputType = InputType.keyboard;

    /// <summary>
    /// GetInputDictionary hands out this same instance, so editing the returned dictionary changes
    /// the live bindings.
    /// </summary>
    private static Dictionary<string, KeyCode> reboundInputs = new Dictionary<string,KeyCode>();

    static InputManager() {
        RebindInput("Action", KeyCode.E);
        RebindInput("Jump", KeyCode.Space);
        RebindInput("Pee", KeyCode.Q);
        RebindInput("Drop", KeyCode.S);
        RebindInput("Escape", KeyCode.Escape);
        RebindInput("PuzzleMode", KeyCode.F);
    }

    public static InputType CurrentInputType {
        get { return currentInputType; }
    }

    /// <summary>
    /// Return current binding for the provided key.
    /// e.g. GetInput("Jump") return "Space" by default.
    /// </summary>
    public static string GetInput(string key) {
        // An unbound name gives the empty string rather than throwing.
        if (reboundInputs.ContainsKey(key)) {
            return reboundInputs[key].ToString();
        }
        return string.Empty;
    }

    public static Dictionary<string, KeyCode> GetInputDictionary() {
        return reboundInputs;
    }

    /// <summary>
    /// The given dictionary replaces the defaults outright. Any action missing from it loses its
    /// binding, and GetButton then treats that name as a key name.
    /// </summary>
    public static void SetInputDictionary(Dictionary<string, KeyCode> values) {
        reboundInputs = values;
    }

    public static void RebindInput(string inputName, KeyCode newKeyCode) {
        if (reboundInputs.ContainsKey(inputName)) {
            reboundInputs[inputName] = newKeyCode;
        } else {
            reboundInputs.Add(inputName, newKeyCode);
        }
    }

    public static Vector3 mousePosition { get { return Input.mousePosition; } }

    public static bool GetMouseButton(int button) {
        return Input.GetMouseButton(button);
    }

    public static bool GetMouseButtonDown(int button) {
        return Input.GetMouseButtonDown(button);
    }

    public static bool GetMouseButtonUp(int button) {
        return Input.GetMouseButtonUp(button);
    }

    /// <summary>
    /// A bound action is checked by its key code. Otherwise the name itself goes to Input.GetKey,
    /// for example "space".
    /// </summary>
    public static bool GetButton(string buttonName) {
        if (reboundInputs.ContainsKey(buttonName)) {
            return Input.GetKey(reboundInputs[buttonName]);
        }
        return Input.GetKey(buttonName);
    }

    public static bool GetButtonDown(string buttonName) {
        if (reboundInputs.ContainsKey(buttonName)) {
            return Input.GetKeyDown(reboundInputs[buttonName]);
        }
        return Input.GetKeyDown(buttonName);
    }

    public static bool GetButtonUp(string buttonName) {
        if (reboundInputs.ContainsKey(buttonName)) {
            return Input.GetKeyUp(reboundInputs[buttonName]);
        }
        return Input.GetKeyUp(buttonName);
    }

    public static float GetAxis(string axisName) {
        return Input.GetAxis(axisName);
    }

    public static float GetAxisRaw(string axisName) {
        return Input.GetAxisRaw(axisName);
    }
}
