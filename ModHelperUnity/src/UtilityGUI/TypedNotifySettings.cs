using ModHelper;
using System;
using UnityEngine;

namespace ModHelperUnity.UtilityGUI {
  /// <summary>
  /// Object keeping settings for current fade class. Can be saved to file using Utility
  /// </summary>
  public class TypedNotifySettings {

    /// <summary>
    /// When true, OnGUI draws nothing while the queue keeps running.
    /// </summary>
    public bool isDisableNotify = false;

    /// <summary>
    /// Representation objects as string
    /// </summary>
    public override string ToString() {
      // Without parameters the text contains only the not-found notice.
      if (notifyParameters == null) return $"TypedNotifySettings: not found notifyParameters";
      var info = $"isDisableNotify={isDisableNotify}";
      foreach (var single in notifyParameters) {
        // Each entry is joined on new lines after a "notifyParameters:" header; null entries add
        // an empty line.
        info = string.Join(Environment.NewLine, info, "notifyParameters:", single?.ToString());
      }
      return info;
    }

    /// <summary>
    /// Settings for displaying messages by type
    /// </summary>
    public ModHelperUnity.Data.TypedNotifyParameters[] notifyParameters = new ModHelperUnity.Data.TypedNotifyParameters[0];
  }
}
