// Stand-in for Unity's immediate-mode GUI (GUI, Event), written for this project. OnGUI runs once a frame;
// on the frame of a left mouse-button down, the first control drawn whose visible rect holds the mouse takes
// the click. Groups and scroll views offset and clip what is drawn inside them. The focused text field (the
// last one clicked, known by its rect on screen) receives the text typed through Input.TypeText. Every control
// drawn is recorded, so that the start program can show the screen (GUI.DrawnControls).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public sealed class Event
    {
        /// <summary>The event being handled; set only while OnGUI runs, as in Unity.</summary>
        public static Event current { get; internal set; }

        /// <summary>The key pressed on this frame (the first, if several), else KeyCode.None.</summary>
        public KeyCode keyCode { get; set; }
    }

    /// <summary>Stand-in only: one control drawn in a frame, as a person would see it.</summary>
    public sealed class DrawnControl
    {
        /// <summary>Button, Label, Box, Toggle, TextField, TextArea or Slider.</summary>
        public string Kind { get; internal set; }
        /// <summary>On the screen, top-left origin, in pixels.</summary>
        public Rect Rect { get; internal set; }
        /// <summary>The part of Rect left by the groups and scroll views around it (empty when scrolled out of sight).</summary>
        public Rect VisibleRect { get; internal set; }
        /// <summary>Caption (Button, Label, Box, Toggle) or value (TextField, TextArea); empty for a Slider.</summary>
        public string Text { get; internal set; }
        /// <summary>Toggle: 1 on, 0 off. Slider: its value.</summary>
        public float Value { get; internal set; }
        public float Min { get; internal set; }
        public float Max { get; internal set; }
        /// <summary>A text field that has the keyboard focus.</summary>
        public bool Focused { get; internal set; }

        public bool Visible { get { return VisibleRect.width > 0f && VisibleRect.height > 0f; } }
        public bool TakesClicks { get { return Kind != "Label" && Kind != "Box"; } }
        /// <summary>The centre of the visible part, in Input's coordinates (bottom-left origin) for Input.SetMousePosition.</summary>
        public Vector2 ClickPoint { get { return new Vector2(VisibleRect.center.x, Screen.height - VisibleRect.center.y); } }

        public override string ToString()
        {
            string s = Kind.PadRight(9) + " [" + N(Rect.x) + ", " + N(Rect.y) + ", " + N(Rect.width) + " x " + N(Rect.height) + "]";
            if (Kind == "Slider")
                s += " " + N(Value) + " (" + N(Min) + " .. " + N(Max) + ")";
            else
                s += " \"" + Text.Replace("\n", "\\n") + "\"";
            if (Kind == "Toggle")
                s += Value != 0f ? " on" : " off";
            if (Focused)
                s += " (focused)";
            if (!Visible)
                s += " (hidden)";
            return s;
        }

        static string N(float f) { return f.ToString("0.###", CultureInfo.InvariantCulture); }
    }

    public static class GUI
    {
        struct Clip
        {
            public Vector2 offset;
            public Rect rect;
        }

        static readonly Stack<Clip> clips = new Stack<Clip>();
        static List<DrawnControl> drawing = new List<DrawnControl>();
        static List<DrawnControl> drawn = new List<DrawnControl>();
        static bool clickPending;
        static Vector2 mouse;
        static Rect? focus;

        public static bool changed { get; set; }

        /// <summary>Stand-in only: the controls drawn in the last completed frame, in drawing order.</summary>
        public static IReadOnlyList<DrawnControl> DrawnControls { get { return drawn; } }

        /// <summary>Stand-in only: the last visible control of the last frame with this text, one that takes clicks
        /// first (Button, Toggle, text field), else a Label or Box; null when there is none.</summary>
        public static DrawnControl FindDrawnControl(string text)
        {
            DrawnControl any = null;
            for (int i = drawn.Count - 1; i >= 0; i--)
            {
                DrawnControl c = drawn[i];
                if (!c.Visible || c.Text != text)
                    continue;
                if (c.TakesClicks)
                    return c;
                any = any ?? c;
            }
            return any;
        }

        static Clip Top { get { return clips.Peek(); } }

        static Rect Intersect(Rect a, Rect b)
        {
            float x = Math.Max(a.xMin, b.xMin), y = Math.Max(a.yMin, b.yMin);
            return new Rect(x, y, Math.Max(0f, Math.Min(a.xMax, b.xMax) - x), Math.Max(0f, Math.Min(a.yMax, b.yMax) - y));
        }

        // Records a control; answers whether it takes this frame's click.
        static bool Draw(string kind, Rect position, string text, out DrawnControl control)
        {
            Rect abs = new Rect(position.x + Top.offset.x, position.y + Top.offset.y, position.width, position.height);
            control = new DrawnControl { Kind = kind, Rect = abs, VisibleRect = Intersect(abs, Top.rect), Text = text ?? string.Empty };
            drawing.Add(control);
            if (!clickPending || !control.TakesClicks || !control.VisibleRect.Contains(mouse))
                return false;
            clickPending = false;
            if (kind != "TextField" && kind != "TextArea")
                focus = null;
            return true;
        }

        public static void Label(Rect position, string text)
        {
            Draw("Label", position, text, out _);
        }

        public static void Box(Rect position, string text)
        {
            Draw("Box", position, text, out _);
        }

        public static bool Button(Rect position, string text)
        {
            if (!Draw("Button", position, text, out _))
                return false;
            changed = true;
            return true;
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            if (Draw("Toggle", position, text, out DrawnControl control))
            {
                value = !value;
                changed = true;
            }
            control.Value = value ? 1f : 0f;
            return value;
        }

        public static string TextField(Rect position, string text)
        {
            return DoTextField("TextField", position, text, -1);
        }

        public static string TextField(Rect position, string text, int maxLength)
        {
            return DoTextField("TextField", position, text, maxLength);
        }

        public static string TextArea(Rect position, string text)
        {
            return DoTextField("TextArea", position, text, -1);
        }

        static string DoTextField(string kind, Rect position, string text, int maxLength)
        {
            text = text ?? string.Empty;
            if (Draw(kind, position, text, out DrawnControl control))
                focus = control.Rect;
            control.Focused = focus.HasValue && Same(focus.Value, control.Rect);
            if (control.Focused && Input.typedText != null)
            {
                string typed = text + Input.typedText;
                Input.typedText = null;
                if (maxLength >= 0 && typed.Length > maxLength)
                    typed = typed.Substring(0, maxLength);
                if (typed != text)
                {
                    text = typed;
                    changed = true;
                }
                control.Text = text;
            }
            return text;
        }

        static bool Same(Rect a, Rect b)
        {
            return Mathf.Abs(a.x - b.x) < 0.01f && Mathf.Abs(a.y - b.y) < 0.01f && Mathf.Abs(a.width - b.width) < 0.01f && Mathf.Abs(a.height - b.height) < 0.01f;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (Draw("Slider", position, null, out DrawnControl control))
            {
                float fraction = position.width > 0f ? Mathf.Clamp01((mouse.x - control.Rect.x) / position.width) : 0f;
                value = leftValue + fraction * (rightValue - leftValue);
                changed = true;
            }
            control.Value = value;
            control.Min = leftValue;
            control.Max = rightValue;
            return value;
        }

        public static void BeginGroup(Rect position)
        {
            Vector2 at = new Vector2(position.x + Top.offset.x, position.y + Top.offset.y);
            clips.Push(new Clip { offset = at, rect = Intersect(new Rect(at.x, at.y, position.width, position.height), Top.rect) });
        }

        public static void EndGroup()
        {
            PopClip("EndGroup");
        }

        /// <summary>Returns the scroll position, kept within the content; the content (viewRect) is drawn shifted
        /// by the view's position minus the scroll position and clipped to the view.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Math.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Math.Max(0f, viewRect.height - position.height));
            Vector2 at = new Vector2(position.x + Top.offset.x, position.y + Top.offset.y);
            Rect visible = Intersect(new Rect(at.x, at.y, position.width, position.height), Top.rect);
            Vector2 offset = new Vector2(Mathf.Round(at.x - scrollPosition.x - viewRect.x), Mathf.Round(at.y - scrollPosition.y - viewRect.y));
            clips.Push(new Clip { offset = offset, rect = visible });
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            PopClip("EndScrollView");
        }

        static void PopClip(string caller)
        {
            if (clips.Count > 1)
                clips.Pop();
            else
                Debug.LogError("GUI Error: " + caller + " called without a matching Begin call");
        }

        internal static void BeginFrame()
        {
            clickPending = Input.GetMouseButtonDown(0);
            Vector3 m = Input.mousePosition;
            mouse = new Vector2(m.x, Screen.height - m.y);
            drawing = new List<DrawnControl>();
            Event.current = new Event { keyCode = Input.frameKey };
        }

        internal static void BeforeOnGUI()
        {
            clips.Clear();
            clips.Push(new Clip { offset = Vector2.zero, rect = new Rect(0f, 0f, Screen.width, Screen.height) });
            changed = false;
            Event.current.keyCode = Input.frameKey;
        }

        internal static void EndFrame()
        {
            // A click that landed on no control leaves no text field focused.
            if (clickPending)
                focus = null;
            clickPending = false;
            drawn = drawing;
            Event.current = null;
        }
    }

    public static partial class Engine
    {
        static partial void GUIBeginFrame() { GUI.BeginFrame(); }
        static partial void GUIBeforeOnGUI() { GUI.BeforeOnGUI(); }
        static partial void GUIEndFrame() { GUI.EndFrame(); }
    }
}
