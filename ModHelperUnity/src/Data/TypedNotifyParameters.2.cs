using System;
using UnityEngine;

namespace ModHelperUnity.Data
{
    //Parameters  of notification loaded from config
    public class TypedNotifyParameters
    {
        public string imageFileName = string.Empty; //file name of notification background
        public string type = "default"; //notification type

        /// <summary>
        /// Defaults to false, so a type is shown unless its config turns it off.
        /// </summary>
        public bool isDisable; //if true component is disabled and does not displayed
        public string messageTemplate = "%name% %message%"; //template of displayed message

        public string fontPath = "";
        public float showMessageDuration = 5.0f;
        public float showFadeAnimationDuration = 1.0f;

        public float hideFadeAnimationDuration = 1.0f;

        public float delayAfterNotify = 1.0f;

        public float notifyHorisontalOffset;

        /// <summary>
        /// Defaults to -0.45, so notifications sit below the offset origin unless the config moves
        /// them.
        /// </summary>
        public float notifyVerticalOffset = -0.45f;

        //size of displayed text
        public int fontSize = 19;
        /// <summary>
        /// Only this initializer sets the fields by name (bottom, top, left, right), so it does not
        /// depend on the constructor's left, right, top, bottom order.
        /// </summary>
        public Padding textPadding = new Padding { bottom = 20, top = 20, left = 24, right = 24 };
        //color of nickname part of notification
        public Color32 nicknameTextColor = new Color32(65, 160, 94, 255);
        //color of message part of notification
        public Color32 messageTextColor = new Color32(65, 160, 94, 255);
        //list of events, which should be displayed on screen
        public string[] events = new string[0];

        /// <summary>
        /// Writes one "name: value" line per setting, for logging a loaded config.
        /// </summary>
        public override string ToString()
        {
            // Events are joined with newlines, so each event lands on its own line after "events:
            // ", and an empty array leaves just "events: ".
            return string.Join(Environment.NewLine,
                $"imageFileName: {imageFileName}",
                $"type: {type}",
                $"showMessageDuration: {showMessageDuration}",
                $"showFadeAnimationDuration: {showFadeAnimationDuration}",
                $"hideFadeAnimationDuration: {hideFadeAnimationDuration}",
                $"delayAfterNotify: {delayAfterNotify}",
                $"notifyHorisontalOffset: {notifyHorisontalOffset}",
                $"notifyVerticalOffset: {notifyVerticalOffset}",
                $"textPadding: {textPadding}",
                $"fontSize: {fontSize}",
                $"isDisable: {isDisable}",
                $"nicknameTextColor: {nicknameTextColor}",
                $"messageTextColor: {messageTextColor}",
                "events: " + string.Join(Environment.NewLine, events),
                $"fontPath: {fontPath}");
        }
    }

    //Helper class of padding parameters - unity rect offset from left to right, from top to bottom
    public class Padding
    {
        //default constructor for deserialisation purposes
        public Padding(){}

        /// <summary>
        /// Arguments run left, right, top, bottom, matching the order RectOffset takes them.
        /// </summary>
        public Padding(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left;
        public int right;
        public int top;
        public int bottom;

        /// <summary>
        /// Builds a new RectOffset on each call, so changing the returned rect leaves this Padding
        /// unchanged.
        /// </summary>
        public RectOffset GetRect() =>
            new RectOffset(
                left: left,
                right: right,
                top: top,
                bottom: bottom);

        public override string ToString() =>
            $"left: {left}, right: {right}, top: {top}, bottom: {bottom}";
    }
}
