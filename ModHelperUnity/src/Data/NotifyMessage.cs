/*
 * A message text with a seconds countdown that OnFrame reduces by each frame's elapsed time until
 * it reaches zero or less.
 */
namespace ModHelperUnity.Data
{
    public class NotifyMessage
    {
        private readonly string msg;
        private float durationInSec;

        public NotifyMessage(string msg, float durationInSec)
        {
            // Null or whitespace-only text is stored as empty; other text keeps its original
            // whitespace.
            this.msg = string.IsNullOrEmpty(msg?.Trim()) ? string.Empty : msg;
            this.durationInSec = durationInSec;
        }

        public string GetMessage() => msg;
        public bool IsFinished() => durationInSec <= 0;
        public void OnFrame(float dtInSec)
        {
            if (IsFinished()) { return; }
            durationInSec -= dtInSec;
        }
    }
}
