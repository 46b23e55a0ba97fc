namespace ModHelperUnity.Data
{
    //Message which displaying for current moment
    public class NotifyMessage
    {
        private readonly string msg; //message text
        private float duration; //message display duration

        //constructor with message text and display duration
        public NotifyMessage(string msg, float duration)
        {
            // Null or whitespace-only text becomes empty, so GetMessage never returns null.
            this.msg = string.IsNullOrEmpty(msg?.Trim()) ? string.Empty : msg;
            this.duration = duration;
        }

        //returns message, displaying at moment
        public string GetMessage() => msg;

        //returns true if message display duration has over
        public bool IsFinished() => duration <= 0;

        //each frame duration will descreses by delta time delpended
        public void OnFrame(float dt)
        {
            // The duration stops being reduced once it reaches zero or less, so a finished message
            // stays finished.
            if (IsFinished())
                return;

            // With a duration of 5 and dt 0.5, the message finishes after ten frames.
            duration -= dt;
        }
    }
}
