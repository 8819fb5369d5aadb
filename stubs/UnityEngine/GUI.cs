// Stands in for Unity 4's immediate-mode GUI, GUITexture and Gizmos: nothing is drawn but the labels' texts are kept; sizes are estimated from the text.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text = "";
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        private int Size { get { return fontSize > 0 ? fontSize : 13; } }
        public float lineHeight { get { return Mathf.Round(Size * 1.2f); } }
        /// <summary>Half the font size per character, one line high.</summary>
        public Vector2 CalcSize(GUIContent content) { return new Vector2((content.text ?? "").Length * Size * 0.5f, lineHeight); }
    }

    public static class GUI
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;
        /// <summary>The texts of the labels drawn in the last frame's OnGUI pass (what `show` prints).</summary>
        public static readonly System.Collections.Generic.List<string> Labels = new System.Collections.Generic.List<string>();
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Labels.Add(content.text); }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Rect pixelInset;
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
