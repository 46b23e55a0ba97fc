/*
 * Settings for one notification type: image, message template, font, timing, screen offsets, text
 * padding, colours, an on/off flag and a list of event names. Every field is public and
 * pre-filled, so any field not assigned keeps the value shown here. ToString writes each field on
 * its own line for logging.
 */
using UnityEngine;

namespace ModHelperUnity.Data
{
    public class TypedNotifyParameters
    {
        public string imageFileName = string.Empty;
        public string type = "default";
        public string messageTemplate = "%name% %message%";
        public string fontPath = "";
        public float showMessageDuration = 5f;
        public float showFadeAnimationDuration = 1f;
        public float hideFadeAnimationDuration = 1f;
        public float delayAfterNotify = 1f;
        public float notifyHorizontalOffset = 0f;
        public float notifyVerticalOffset = -0.45f;
        public int fontSize = 19;
        /// <summary>
        /// Each instance gets its own Padding: 24 on the left and right, 20 on the top and bottom.
        /// </summary>
        public Padding textPadding = new Padding { bottom = 20, top = 20, left = 24, right = 24 };
        public Color32 nicknameTextColor = new Color32(65, 160, 94, 255);
        public Color32 messageTextColor = new Color32(65, 160, 94, 255);
        public bool isDisable = false;
        /// <summary>
        /// Starts empty, so ToString prints nothing after the label. When there are entries, each
        /// name goes on its own line inside the events entry.
        /// </summary>
        public string[] events = new string[] { };

        public override string ToString()
        {
            return string.Join(System.Environment.NewLine,
                $"imageFileName: {imageFileName}",
                $"type: {type}",
                $"showMessageDuration: {showMessageDuration}",
                $"showFadeAnimationDuration: {showFadeAnimationDuration}",
                $"hideFadeAnimationDuration: {hideFadeAnimationDuration}",
                $"delayAfterNotify: {delayAfterNotify}",
                $"notifyHorizontalOffset: {notifyHorizontalOffset}",
                $"notifyVerticalOffset: {notifyVerticalOffset}",
                $"textPadding: {textPadding}",
                $"fontSize: {fontSize}",
                $"isDisable: {isDisable}",
                $"nicknameTextColor: {nicknameTextColor}",
                $"messageTextColor: {messageTextColor}",
                $"events: {string.Join(System.Environment.NewLine, events)}",
                $"fontPath: {fontPath}"
            );
        }
    }
}
