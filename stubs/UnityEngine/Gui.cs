// Stand-in for the Unity engine: immediate-mode GUI; a label prints its text on the first frame it shows.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static readonly Dictionary<string, int> shown = new Dictionary<string, int>();

        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Draws nothing, unlike Unity, which draws the texture; the stub's labels only print their
        /// text.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }

        public static void Label(Rect position, string text, GUIStyle style) { Show(text); }

        internal static void Show(string text)
        {
            int frame = Time.frameCount, last;
            if (!shown.TryGetValue(text, out last) || last < frame - 1) Console.WriteLine("[GUI] " + text);
            shown[text] = frame;
        }
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            func(id);
            return screenRect;
        }

        public static void Label(string text) { GUI.Show(text); }
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }
    }
}
