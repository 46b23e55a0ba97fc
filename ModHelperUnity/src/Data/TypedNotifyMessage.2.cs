/*
 * Holds one notification's text, type string and three timing values, all taken from the
 * constructor arguments. Text and type are fixed after construction, while the three durations
 * remain writable fields.
 */
using EventsIO.Interfaces;

namespace ModHelperUnity.Data
{
    //data of notification message typed with notification type
    public class TypedNotifyMessage
    {
        public readonly string message; //notification message
        public readonly string messageType; //notification type

        public float showMessageDuration;
        public float showFadeAnimationDuration;
        public float hideFadeAnimationDuration;

        //constructor with message and notification type
        public TypedNotifyMessage(string message, string messageType, float showMessageDuration,
            float showFadeAnimationDuration,
            float hideFadeAnimationDuration)
        {
            // Trim is used only for the blank test: null or whitespace-only text becomes empty,
            // but "  hi " is stored untrimmed.
            this.message = string.IsNullOrEmpty(message?.Trim()) ? string.Empty : message;
            this.messageType = messageType;
            this.showMessageDuration = showMessageDuration;
            this.showFadeAnimationDuration = showFadeAnimationDuration;
            this.hideFadeAnimationDuration = hideFadeAnimationDuration;
        }
    }
}
