/*
 * Draws the current queued notification with Unity's immediate-mode GUI: a background texture
 * chosen by message type with a rich-text label on top, both faded by one alpha value. The base
 * class's stage hooks are overridden so the show and hide stages set a target alpha and each
 * stage's frame update moves the alpha towards it. OnGUI then reads that alpha, the current
 * message and its parameters every frame to lay out, scale and tint the drawing.
 */
using ModHelper.Interfaces;
using ModHelperUnity.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModHelperUnity.UtilityGUI {
  /// <summary>
  /// Unity Implementation. Class for showing various messages on the screen using OnGUI method
  /// </summary>
  public class TypedNotifyOnGUI : TypedNotifyBase {
    // seethrough coefficient. 0 - display is object invisible, 1 - full visible
    private float currentAlpha;
    /// <summary>
    /// Value that currentAlpha moves towards: 1 from the start of the show stage, 0 from the start
    /// of the hide stage.
    /// </summary>
    private float targetAlpha;

    protected Dictionary<string, Font> fonts;

    /// <summary>
    /// Runs before PostInit, when Settings is still null, so this loop gets an empty array;
    /// GetFont loads a font of the mod's resources when it is first asked for.
    /// </summary>
    public TypedNotifyOnGUI() {
      fonts = new Dictionary<string, Font>();

      var notifyParametersList = Settings?.notifyParameters ?? new TypedNotifyParameters[0];
      foreach (var sets in notifyParametersList) {
        try {
          var fontPath = sets.fontPath;

          if (!fonts.ContainsKey(fontPath)) {
            var fontInsideOfMod = Resources.Load<Font>(fontPath);
            if (fontInsideOfMod != null) {
              fonts.Add(fontPath, fontInsideOfMod);
            }
          }
        } catch (Exception e) {
          logger?.Log($"loading font error: {e}");
        }
      }
    }

    /// <summary>
    /// Resource fonts are cached under the bare path and OS fonts under path plus size, since an OS
    /// font is built for one size; for path Arial and size 22 the OS key is Arial_22. Returns null
    /// when loading throws.
    /// </summary>
    protected Font GetFont(string path, int size) {
      try {
        if (fonts.ContainsKey(path)) {
          return fonts[path];
        }

        string unitedFontPosition = $"{path}_{size}";
        if (fonts.ContainsKey(unitedFontPosition)) {
          return fonts[unitedFontPosition];
        } else {
          var fontInsideOfMod = Resources.Load<Font>(path);
          if (fontInsideOfMod != null) {
            fonts.Add(path, fontInsideOfMod);
            return fontInsideOfMod;
          }

          var osFont = Font.CreateDynamicFontFromOSFont(path, size);
          if (osFont != null) {
            fonts.Add(unitedFontPosition, osFont);
          }
          return osFont;
        }
      } catch (Exception e) {
        logger?.Log($"finding font error: {e}");
      }
      return null;
    }

    // Animation: Stages

    /// <summary>
    /// Move the transparency towards the target value
    /// </summary>
    protected virtual void SetupAlpha(float baseDuration) {
      // change transparency
      if (!Mathf.Approximately(currentAlpha, targetAlpha)) {
        // The step is deltaTime over the duration, so a full 0 to 1 change takes about
        // baseDuration seconds; with 0.5 s at 60 fps each frame moves about 0.033. A zero duration
        // makes the step infinite and the alpha jumps straight to the target.
        currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, Time.deltaTime / baseDuration);
      }
    }

    protected override void UpdateProcessShowAnimation() {
      // Rates come from CurrentNotifyParameters, not CurrentMessage, whose durations the base
      // class counts down to zero.
      SetupAlpha(CurrentNotifyParameters.showFadeAnimationDuration);

      base.UpdateProcessShowAnimation();
    }

    protected override void UpdateProcessNoAnimationStage() {
      SetupAlpha(CurrentNotifyParameters.showMessageDuration);

      base.UpdateProcessNoAnimationStage();
    }

    protected override void UpdateProcessHideAnimation() {
      SetupAlpha(CurrentNotifyParameters.hideFadeAnimationDuration);

      base.UpdateProcessHideAnimation();
    }

    // Animation: Start/Finish

    /// <summary>
    /// Begin displaying the message
    /// </summary>
    protected override void StartShowAnimation() {
      base.StartShowAnimation();

      // currentAlpha is not reset, so the fade starts from its present value.
      targetAlpha = 1;
    }

    /// <summary>
    /// Start displaying hidden message animation
    /// </summary>
    protected override void StartHideAnimation() {
      base.StartHideAnimation();

      targetAlpha = 0;
    }

    /// <summary>
    /// Handle alpha canalle for text
    /// </summary>
    /// <param name="text">Text</param>
    /// <returns>Handled text</returns>
    protected string GetFadedText(string text) {
      // Alpha becomes two hex digits that replace every FF> in the text, the alpha ending of
      // colour tags; at alpha 0.5, 127 gives 7F.
      string hexAlpha = ((int)(255 * currentAlpha)).ToString("X2");
      return text.Replace("FF>", hexAlpha + ">");
    }

    protected override void OnGUI() {
      base.OnGUI();

      var notifyParameters = CurrentNotifyParameters;
      if (!Settings.isDisableNotify && CurrentMessage != null && notifyParameters != null && !notifyParameters.isDisable) {
        // reserve matrix
        Matrix4x4 tempMatrix = GUI.matrix;

        // reserve color
        Color tempColor = GUI.color;

        var alphaColor = tempColor;
        // adjust the color according to the transparency coefficient
        alphaColor.a = currentAlpha;
        GUI.color = alphaColor;

        // Message
        Texture2D backgroundImage = GetMessageTexture(CurrentMessage.messageType);
        // Scale is relative to 2560 by 1440; on 1920 by 1080 both factors are 0.75, so an 800 by
        // 200 background draws at 600 by 150.
        float scaleX = UtilityUI.CalcScreenFactor(UtilityUI.StandardScreenWidth, Screen.width);
        float scaleY = UtilityUI.CalcScreenFactor(UtilityUI.StandardScreenHeight, Screen.height);
        var notifyBackgroundWidth = backgroundImage.width * scaleX;
        var notifyBackgroundHeight = backgroundImage.height * scaleY;
        // An offset of 0 centres the box in the free space; on that screen 1320 pixels are free
        // across, giving x 660, and an offset of 0.5 puts it flush right at 1320.
        var notifyBackgroundRect = new Rect {
          x = (Screen.width - notifyBackgroundWidth) * (0.5f + notifyParameters.notifyHorizontalOffset),
          y = (Screen.height - notifyBackgroundHeight) * (0.5f + notifyParameters.notifyVerticalOffset),
          width = notifyBackgroundWidth,
          height = notifyBackgroundHeight
        };

        // Font size follows the smaller factor and padding the larger; a size of 30 at 0.75
        // becomes 22.
        var min = Math.Min(scaleX, scaleY);
        var max = Math.Max(scaleX, scaleY);
        var fontSize = (int)(notifyParameters.fontSize * min);

        var notifyTextStyle = new GUIStyle(GUI.skin.label) {
          fontSize = fontSize,
          alignment = TextAnchor.MiddleCenter,
          richText = true,
          fixedWidth = notifyBackgroundWidth,
          fixedHeight = notifyBackgroundHeight
        };

        var font = GetFont(notifyParameters.fontPath, fontSize);
        if (font != null) {
          notifyTextStyle.font = font;
        }

        notifyTextStyle.padding.top = (int)(notifyParameters.textPadding.top * max);
        notifyTextStyle.padding.bottom = (int)(notifyParameters.textPadding.bottom * max);
        notifyTextStyle.padding.left = (int)(notifyParameters.textPadding.left * max);
        notifyTextStyle.padding.right = (int)(notifyParameters.textPadding.right * max);

        notifyTextStyle.normal.textColor = alphaColor;

        GUI.DrawTexture(notifyBackgroundRect, backgroundImage);
        GUI.Label(notifyBackgroundRect, GetFadedText(CurrentMessage.message), notifyTextStyle);

        // restore old matrix and color
        GUI.matrix = tempMatrix;
        // Restoring keeps the fade tint from affecting other GUI drawing later in the frame.
        GUI.color = tempColor;
      }
    }
  }
}
