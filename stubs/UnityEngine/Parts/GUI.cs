// Stand-in for Unity's immediate-mode GUI and Gizmos (UnityEngine): the host never calls OnGUI, so controls draw nothing and report no input.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class GUIContent
    {
        public string text = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        // A style named by a string ("Box", "Label", ...) comes from the skin in Unity; here it is a default style.
        public static implicit operator GUIStyle(string name) => new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static bool Button(Rect position, string text) => false;
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static string TextArea(string text, params GUILayoutOption[] options) => text;
        /// <summary>
        /// Height and MaxWidth give an option that keeps no value, so a layout here never learns
        /// the size, whereas Unity's GUILayoutOption carries its kind and number.
        /// </summary>
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption();
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
