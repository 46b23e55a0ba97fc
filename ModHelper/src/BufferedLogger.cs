using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ModHelper
{
    /// <summary>
    /// Keeps log lines in memory and appends them to a file under BaseFolder once bufferSize of
    /// them wait, or on Flush. Lines may come from other threads (the socket's), so every access
    /// to the buffer and the file is locked.
    /// </summary>
    public class BufferedLogger : Interfaces.IDebugLogger
    {
        protected readonly string path;
        protected readonly int bufferSize;
        /// <summary>
        /// Debug lines are kept only when set; a subclass may set it after construction.
        /// </summary>
        protected bool isDebug;
        protected readonly List<string> buffer = new List<string>();
        protected readonly object locker = new object();

        public BufferedLogger(int bufferSize, string path)
        {
            this.bufferSize = bufferSize;
            this.path = Path.Combine(UtilitySettings.BaseFolder, path);
        }

        public virtual void Log(object obj)
        {
            // The time is taken when the line is logged, in HelperLog's form, not when it is written.
            string line = DateTime.Now.ToString("h:mm:ss ") + obj?.ToString();
            lock (locker)
            {
                buffer.Add(line);
                if (buffer.Count >= bufferSize)
                    Flush();
            }
        }

        public virtual void LogDebugInfo(object obj)
        {
            if (isDebug) Log($"info {obj}");
        }

        public virtual void LogDebugWarning(object obj)
        {
            if (isDebug) Log($"warning {obj}");
        }

        public virtual void LogDebugError(object obj)
        {
            if (isDebug) Log($"error {obj}");
        }

        /// <summary>
        /// Appends the waiting lines to the file and empties the buffer. A write that fails drops
        /// the lines, since the logger cannot report its own failure.
        /// </summary>
        public virtual void Flush()
        {
            lock (locker)
            {
                if (buffer.Count == 0)
                    return;
                try
                {
                    using (StreamWriter sw = new StreamWriter(path, true, Encoding.UTF8))
                        foreach (var line in buffer)
                            sw.WriteLine(line);
                }
                catch (Exception)
                {
                }
                buffer.Clear();
            }
        }

        /// <summary>
        /// Empties the file and drops the lines not yet written.
        /// </summary>
        public virtual void LogClear()
        {
            lock (locker)
            {
                buffer.Clear();
                new StreamWriter(path).Close();
            }
        }
    }
}
