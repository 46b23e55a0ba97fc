// Stand-in for the Unity engine: immediate-mode GUI, textures, fonts and resources, written from
// the callers. Nothing is rendered; GUI keeps what was drawn last so a run can print the screen.
using System;

namespace UnityEngine {
  public enum TextAnchor {
    UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
  }

  public class GUIStyleState {
    public Color textColor { get; set; } = Color.black;
  }

  public class GUIStyle {
    public int fontSize { get; set; }
    public TextAnchor alignment { get; set; }
    public bool richText { get; set; }
    public bool wordWrap { get; set; }
    public float fixedWidth { get; set; }
    public float fixedHeight { get; set; }
    public Font font { get; set; }
    public RectOffset padding { get; set; } = new RectOffset();
    public GUIStyleState normal { get; set; } = new GUIStyleState();

    public GUIStyle() { }

    public GUIStyle(GUIStyle other) {
      fontSize = other.fontSize;
      alignment = other.alignment;
      richText = other.richText;
      wordWrap = other.wordWrap;
      fixedWidth = other.fixedWidth;
      fixedHeight = other.fixedHeight;
      font = other.font;
      padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
      normal = new GUIStyleState { textColor = other.normal.textColor };
    }
  }

  public class GUISkin : Object {
    public GUIStyle label { get; set; } = new GUIStyle { normal = new GUIStyleState { textColor = Color.white } };
  }

  public static class GUI {
    public static Color color { get; set; } = Color.white;
    public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
    public static GUISkin skin { get; set; } = new GUISkin();

    // Stand-in only: what was drawn last, and whether anything was drawn in the current frame
    // (cleared by StubEngine.RunFrame).
    public static string lastLabelText;
    public static Rect lastLabelRect;
    public static GUIStyle lastLabelStyle;
    public static Rect lastTextureRect;
    public static Texture lastTexture;
    public static Color lastColor;
    public static bool drawnThisFrame;

    public static void DrawTexture(Rect position, Texture image) {
      lastTextureRect = position;
      lastTexture = image;
      lastColor = color;
      drawnThisFrame = true;
    }

    public static void Label(Rect position, string text) => Label(position, text, skin.label);

    public static void Label(Rect position, string text, GUIStyle style) {
      lastLabelRect = position;
      lastLabelText = text;
      lastLabelStyle = style;
      lastColor = color;
      drawnThisFrame = true;
    }
  }

  public class Texture : Object {
    public virtual int width { get; set; }
    public virtual int height { get; set; }
  }

  public class Texture2D : Texture {
    public Texture2D(int width, int height) {
      this.width = width;
      this.height = height;
    }

    /// <summary>
    /// Reads the size of PNG data (from its IHDR); other data gives the engine's 8x8 error image.
    /// </summary>
    public bool LoadImage(byte[] data) {
      var png = data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'
        && data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R';
      width = png ? BigEndian(data, 16) : 8;
      height = png ? BigEndian(data, 20) : 8;
      return png;
    }

    private static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
  }

  public class Font : Object {
    public Font() { }
    public Font(string name) { this.name = name; }

    public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
  }

  public static class Resources {
    /// <summary>
    /// Stand-in: the game has no resources, so nothing is found.
    /// </summary>
    public static T Load<T>(string path) where T : Object => null;
    public static Object Load(string path) => null;
  }
}
