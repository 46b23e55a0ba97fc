using ModHelper;
using System.IO;
using UnityEngine;

namespace ModHelperUnity {
  /// <summary>
  /// Additional methods for the graphical interface
  /// </summary>
  public static class UtilityUI {
    /// <summary>
    /// Reference resolution; sizes and fonts are scaled relative to 2560x1440.
    /// </summary>
    public static int StandardScreenWidth { get { return 2560; } }
    public static int StandardScreenHeight { get { return 1440; } }

    /// <summary>
    /// Text Color Formatter
    /// </summary>
    /// <param name="text">Text</param>
    /// <param name="color">Color</param>
    /// <returns>Colored text</returns>
    public static string GetColoredText(string text, Color32 color) {
      // Produces 8 hex digits, for example white gives "FFFFFFFF", so the tag carries alpha too.
      var fixedHex = ColorUtility.ToHtmlStringRGBA(color);

      return $"<color=#{fixedHex}>{text}</color>";
    }

    /// <summary>
    /// Download image
    /// </summary>
    /// <param name="imageFileName">Image name</param>
    /// <returns>Texture</returns>
    public static Texture2D LoadImage(string imageFileName) {
      // The path is relative to the mod base folder. A missing file throws here.
      var data = File.ReadAllBytes(Path.Combine(ModHelper.UtilitySettings.BaseFolder, imageFileName));
      // Size 2x2 is a placeholder; LoadImage resizes the texture to the image data.
      var tex = new Texture2D(2, 2);
      tex.LoadImage(data);
      return tex;
    }

    /// <summary>
    /// Calculates the scaling coefficient relative to a constant
    /// </summary>
    /// <param name="baseScreenSize">Standard screen width relative to which to calculate</param>
    /// <param name="currentScreenSize">Current screen width</param>
    /// <returns>Zoom factor</returns>
    public static float CalcScreenFactor(int baseScreenSize, int currentScreenSize) {
      if (baseScreenSize != currentScreenSize) {
        // For example 1920 / 2560 = 0.75. Multiplying by 1f first avoids integer division.
        return 1f * currentScreenSize / baseScreenSize;
      }
      return 1.0f;
    }
  }
}
