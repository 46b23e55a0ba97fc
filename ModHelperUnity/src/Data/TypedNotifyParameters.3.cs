using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModHelperUnity.Data {
  /// <summary>
  /// Setting up messages by type model
  /// </summary>
  public class TypedNotifyParameters {
    /* Data to determine where the message should be displayed. To get a unique message view by specific donation.
     * type or events should be set.
     */

    // type of message, if two, then take the first one
    public string type;

    // List of events in which this message should be displayed
    public string[] events;

    // flag whether the message should be hidden on a send
    public bool isDisable = false;


    /* Display Settings
     * Decimal fractions in the category of 0 to 1 indicate the fractions of the screen that should be limited to something.
     */

    public float showMessageDuration = 1.0f; // duration of message visibility (in seconds)

    /// <summary>
    /// Also used as the fade rate base; zero makes the fade instant.
    /// </summary>
    public float showFadeAnimationDuration = 1.0f; // duration of the animation of the appearance of the message (in seconds)
    public float hideFadeAnimationDuration = 1.0f; // duration of the hide message animation (in seconds)

    /// <summary>
    /// Applied as 0.5 plus this value times the free space; see TypedNotifyOnGUI.OnGUI.
    /// </summary>
    public float notifyHorisontalOffset; // fraction of screen width that the message is to be shifted horizontally
    public float notifyVerticalOffset; // fraction of screen height by which the message is to be shifted vertically

    public float maxLengthNotifyWindow = 0.99f; // maximum width of the message box as a fraction of the screen width
    public float delayAfterNotify = 1.0f; // delay before sending the message (after the previous one)


    /* Text */
    public int fontSize = 30; // font size

    /// <summary>
    /// Tried first as a resource path, then as an OS font name.
    /// </summary>
    public string fontPath; // path to font file (eg /System/Library/Fonts/Helvetica.ttc);

    /// <summary>
    /// Scaled by the larger screen factor before use.
    /// </summary>
    public Extents textPadding = new Extents(); // inter-text margins (on all sides);

    /// <summary>
    /// %name% and %message% are replaced, then any %template_...% placeholders are replaced through
    /// translation.
    /// </summary>
    public string messageTemplate = @": PINK>%name%<b/></color> COLOR=#000000FF>%message%"; // message template

    public Color32 nicknameTextColor = Color.white; // nickname text color
    public Color32 messageTextColor = Color.white; // message text color

    public string imageFileName; // note image path (relative to base folder)

    public override string ToString() {
      return $@"
        type={type};
        fontSize={fontSize};
        imageFileName={imageFileName};
      ";
    }
  }
}
