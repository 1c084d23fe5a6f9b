// Stand-in for the Unity engine (UnityEngine.dll): IMGUI (GUI, GUILayout, GUIStyle, GUISkin) and the GUIInput recorder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }

        public int right { get; set; }

        public int top { get; set; }

        public int bottom { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }

        public Texture2D background { get; set; }

        internal GUIStyleState Copy()
        {
            return new GUIStyleState { textColor = textColor, background = background };
        }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
            hover = new GUIStyleState();
            active = new GUIStyleState();
            onNormal = new GUIStyleState();
            onHover = new GUIStyleState();
            onActive = new GUIStyleState();
            onFocused = new GUIStyleState();
            margin = new RectOffset();
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            onNormal = other.onNormal.Copy();
            onHover = other.onHover.Copy();
            onActive = other.onActive.Copy();
            onFocused = other.onFocused.Copy();
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            alignment = other.alignment;
            fontSize = other.fontSize;
        }

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }

        public RectOffset margin { get; set; }

        public GUIStyleState normal { get; set; }

        public GUIStyleState hover { get; set; }

        public GUIStyleState active { get; set; }

        public GUIStyleState onNormal { get; set; }

        public GUIStyleState onHover { get; set; }

        public GUIStyleState onActive { get; set; }

        public GUIStyleState onFocused { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle button { get; set; }

        public GUIStyle label { get; set; }

        public GUIStyle box { get; set; }

        internal static GUISkin CreateDefault()
        {
            var skin = new GUISkin();
            skin.button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
            skin.label = new GUIStyle { alignment = TextAnchor.UpperLeft };
            skin.box = new GUIStyle { alignment = TextAnchor.UpperCenter };
            skin.button.normal.textColor = Color.white;
            skin.label.normal.textColor = Color.white;
            skin.box.normal.textColor = Color.white;
            return skin;
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string m_Kind;
        internal readonly float m_Value;

        internal GUILayoutOption(string kind, float value)
        {
            m_Kind = kind;
            m_Value = value;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin s_Skin = GUISkin.CreateDefault();

        /// <summary>
        /// The skin can only be read in this stub, unlike Unity, where GUI.skin can also be set to
        /// change the skin used by later controls.
        /// </summary>
        public static GUISkin skin
        {
            get { return s_Skin; }
        }

        /// <summary>Draws the window: func is called at once with the id, and the rect comes back unchanged.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            GUIInput.Record("Window:" + text);
            func(id);
            return clientRect;
        }
    }

    /// <summary>Controls draw nothing: they are recorded in GUIInput.Drawn and answer its presses and texts.</summary>
    public static class GUILayout
    {
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption("Width", width);
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption("Height", height);
        }

        /// <summary>
        /// Layout options are ignored by every GUILayout call in this stub, unlike Unity, which
        /// uses them to size the group or control.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            GUIInput.Open("Horizontal");
        }

        public static void EndHorizontal()
        {
            GUIInput.Close("Horizontal");
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
            GUIInput.Open("Vertical");
        }

        public static void EndVertical()
        {
            GUIInput.Close("Vertical");
        }

        public static void BeginArea(Rect screenRect)
        {
            GUIInput.Open("Area");
        }

        public static void EndArea()
        {
            GUIInput.Close("Area");
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUIInput.Open("ScrollView");
            // The position comes back unchanged because this stub has no scrolling, unlike Unity,
            // which returns the position after the user has scrolled.
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GUIInput.Close("ScrollView");
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUIInput.Record("Label:" + text);
        }

        /// <summary>
        /// The style is ignored here, unlike Unity, which draws the label with it.
        /// </summary>
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIInput.Record("Label:" + text);
        }

        public static void Box(string text, params GUILayoutOption[] options)
        {
            GUIInput.Record("Box:" + text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUIInput.Record("Button:" + text);
            return GUIInput.TakePress(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            if (GUIInput.TakePress(text))
            {
                value = !value;
            }
            GUIInput.Record("Toggle:" + text + "=" + value);
            return value;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            int index = GUIInput.NextTextFieldIndex();
            string value = GUIInput.TakeText(index, text);
            GUIInput.Record("TextField#" + index + ":" + value);
            return value;
        }

        /// <summary>
        /// xCount is ignored in this stub, unlike Unity, which uses it as the number of buttons per
        /// row.
        /// </summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (GUIInput.TakePress(texts[i]))
                {
                    selected = i;
                    break;
                }
            }
            GUIInput.Record("SelectionGrid:" + string.Join("|", texts) + "=" + selected);
            return selected;
        }
    }

    /// <summary>
    /// Stand-in only: records the controls drawn by each OnGUI pass and plays input into the next
    /// ones, so a test can read the screen and press buttons or type into fields.
    /// </summary>
    public static class GUIInput
    {
        private static List<string> s_Drawn = new List<string>();
        private static readonly List<string> s_Presses = new List<string>();
        private static readonly Dictionary<int, string> s_NextTexts = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> s_Texts = new Dictionary<int, string>();
        private static readonly Dictionary<string, int> s_Open = new Dictionary<string, int>();
        private static int s_TextFieldIndex;

        /// <summary>
        /// One entry per control drawn in the last OnGUI pass, in drawing order: "Button:text",
        /// "Toggle:text=True", "TextField#0:value", "Label:text", "Box:text", "Window:title",
        /// "SelectionGrid:a|b|c=1". Values are the ones the controls returned.
        /// </summary>
        public static IReadOnlyList<string> Drawn
        {
            get { return s_Drawn.AsReadOnly(); }
        }

        /// <summary>
        /// The next Button or Toggle drawn with exactly this text reports a click once (Button
        /// returns true, Toggle the flipped value); in a SelectionGrid it selects that entry.
        /// </summary>
        public static void Press(string text)
        {
            s_Presses.Add(text);
        }

        /// <summary>In the next OnGUI pass, the TextField drawn at this 0-based index returns value once.</summary>
        public static void SetText(int index, string value)
        {
            s_NextTexts[index] = value;
        }

        /// <summary>Forgets pending presses and texts and the recorded controls.</summary>
        public static void Clear()
        {
            s_Drawn = new List<string>();
            s_Presses.Clear();
            s_NextTexts.Clear();
            s_Texts.Clear();
            s_Open.Clear();
            s_TextFieldIndex = 0;
        }

        internal static void BeginPass()
        {
            s_Drawn = new List<string>();
            s_TextFieldIndex = 0;
            s_Open.Clear();
            s_Texts.Clear();
            foreach (KeyValuePair<int, string> pair in s_NextTexts)
            {
                s_Texts[pair.Key] = pair.Value;
            }
            s_NextTexts.Clear();
        }

        internal static void EndPass()
        {
            s_Texts.Clear();
            foreach (KeyValuePair<string, int> pair in s_Open)
            {
                if (pair.Value != 0)
                {
                    Debug.LogError("GUI Error: Begin" + pair.Key + " and End" + pair.Key + " calls do not match (" + pair.Value + " left open)");
                }
            }
            s_Open.Clear();
        }

        internal static void Record(string entry)
        {
            s_Drawn.Add(entry);
        }

        internal static void Open(string group)
        {
            int depth;
            s_Open.TryGetValue(group, out depth);
            s_Open[group] = depth + 1;
        }

        internal static void Close(string group)
        {
            int depth;
            s_Open.TryGetValue(group, out depth);
            s_Open[group] = depth - 1;
        }

        internal static bool TakePress(string text)
        {
            return s_Presses.Remove(text);
        }

        internal static int NextTextFieldIndex()
        {
            return s_TextFieldIndex++;
        }

        internal static string TakeText(int index, string current)
        {
            string value;
            if (s_Texts.TryGetValue(index, out value))
            {
                s_Texts.Remove(index);
                return value;
            }
            return current;
        }
    }
}
