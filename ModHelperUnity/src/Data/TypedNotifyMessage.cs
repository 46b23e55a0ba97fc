/*
 * Carries one notification's text and type label, with three mutable durations: how long it stays
 * shown, how long it fades in and how long it fades out.
 */
namespace ModHelperUnity.Data
{
    public class TypedNotifyMessage
    {
        public readonly string message, messageType;
        public float showMessageDuration;
        public float showFadeAnimationDuration;
        public float hideFadeAnimationDuration;

        public TypedNotifyMessage(
            string message,
            string messageType,
            float showMessageDuration,
            float showFadeAnimationDuration,
            float hideFadeAnimationDuration
        )
        {
            // The trim is used only for the emptiness check, so null or blank text becomes empty
            // and any other text is stored untrimmed.
            this.message = string.IsNullOrEmpty(message?.Trim()) ? string.Empty : message;
            this.messageType = messageType;
            this.showMessageDuration = showMessageDuration;
            this.showFadeAnimationDuration = showFadeAnimationDuration;
            this.hideFadeAnimationDuration = hideFadeAnimationDuration;
        }
    }
}
