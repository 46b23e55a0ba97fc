using UnityEngine;

namespace ModHelperUnity.Data
{
    /// <summary>
    /// Message data model by type
    /// </summary>
    public class TypedNotifyMessage
    {
        /// <summary>
        /// Text with rich-text colour tags, as drawn by the label.
        /// </summary>
        public string message; // contents of message
        public string messageType; // message type

        /// <summary>
        /// These three are counted down to zero while the message is shown, so a message object
        /// cannot be shown twice with its full timing.
        /// </summary>
        public float showMessageDuration; // visibility duration (in seconds)
        public float showFadeAnimationDuration; // duration of animation (in seconds) of the message appearance
        public float hideFadeAnimationDuration; // duration of the hide animation (in seconds)

        public TypedNotifyMessage(string message, string messageType, float showMessageDuration,
                                                float showFadeAnimationDuration,
                                                float hideFadeAnimationDuration)
        {
            this.message = message;
            this.messageType = messageType;

            this.showMessageDuration = showMessageDuration;
            this.showFadeAnimationDuration = showFadeAnimationDuration;
            this.hideFadeAnimationDuration = hideFadeAnimationDuration;
        }
    }
}
