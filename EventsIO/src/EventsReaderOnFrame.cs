/*
 * Drives a file-based event feed from a frame loop. Each call to the per-frame method first waits
 * out initDelay. When the check timer runs out, it pulls lines with ReadAll, turns them into
 * events with Parse and queues them. On the same call it hands at most one queued event to Process
 * once the delay timer has run out. Errors in reading, parsing and handling are caught and sent to
 * errorLog, so a bad line or a throwing handler does not stop later frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EventsIO.Interfaces;

namespace EventsIO
{
    /// <summary>
    /// Reads event lines from a file on the frame loop: after initDelay, every checkPeriod it reads
    /// and empties the file, and hands the parsed events to processEvent one at a time, at least
    /// delay apart. Times are in the units of the dt passed each frame.
    /// </summary>
    public class EventsReaderOnFrame
    {
        protected readonly string path;
        protected readonly Action<IEventsData> processEvent;
        protected readonly IEventsDataParser parser;
        protected readonly Action<string> log;
        protected readonly Action<string> errorLog;
        protected readonly float checkPeriod;
        protected readonly float delay;
        /// <summary>
        /// Not readonly because the frame method counts it down in place; once it is zero or below,
        /// every later call goes past the wait.
        /// </summary>
        protected float initDelay;

        /// <summary>
        /// Both timers start at 0, so the first frame after the wait reads the file and, if that
        /// yields events, processes one at once.
        /// </summary>
        private float checkTimer;
        private float delayTimer;
        private readonly Queue<IEventsData> events = new Queue<IEventsData>();

        public EventsReaderOnFrame(string path, Action<IEventsData> processEvent, IEventsDataParser parser,
            Action<string> log = null, Action<string> errorLog = null, float checkPeriod = 2f, float delay = 1f,
            float initDelay = 0.5f)
        {
            this.path = path;
            this.processEvent = processEvent;
            this.parser = parser;
            this.log = log;
            this.errorLog = errorLog;
            this.checkPeriod = checkPeriod;
            this.delay = delay;
            this.initDelay = initDelay;
        }

        protected void ReaderLog(string msg)
        {
            log?.Invoke(msg);
        }

        protected void ReaderLogError(string msg)
        {
            errorLog?.Invoke(msg);
        }

        /// <summary>
        /// The file's lines, the file emptied when isClearFile; null when there are none.
        /// </summary>
        public virtual string[] ReadAll(string path, bool isClearFile = true)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                var lines = File.ReadAllLines(path);
                // If this write throws, the catch returns null and the lines already read in this
                // call are dropped.
                if (isClearFile)
                    File.WriteAllText(path, string.Empty);
                // An empty file gives null just as a missing one does, and Parse treats null as no
                // lines.
                return lines.Length > 0 ? lines : null;
            }
            catch (Exception e)
            {
                ReaderLogError($"ReadAll {path} error: {e}");
                return null;
            }
        }

        protected List<IEventsData> Parse(string[] lines)
        {
            var result = new List<IEventsData>();
            foreach (var line in lines ?? new string[0])
            {
                try
                {
                    var data = parser.ParseEvent(line);
                    // A null from the parser skips the line with no log entry; a throw is logged
                    // and the next line is still parsed.
                    if (data != null)
                        result.Add(data);
                }
                catch (Exception e)
                {
                    ReaderLogError($"parse event '{line}' error: {e}");
                }
            }
            return result;
        }

        protected void Process(IEventsData data)
        {
            try
            {
                processEvent?.Invoke(data);
            }
            catch (Exception e)
            {
                ReaderLogError($"process event '{data.EventID}' error: {e}");
            }
        }

        public virtual void ReadAndProcessAllWithDelayOnFrame(float dt)
        {
            if (initDelay > 0f)
            {
                // The frame that ends the wait does nothing else: with initDelay 0.5 and dt 0.2 it
                // goes 0.3, 0.1, -0.1, and the first check runs on the fourth frame.
                initDelay -= dt;
                return;
            }

            checkTimer -= dt;
            if (checkTimer <= 0f)
            {
                // Reset to checkPeriod rather than added to it, so overshoot is lost: with
                // checkPeriod 2 and dt 0.3, checks come every 7 frames, 2.1 apart.
                checkTimer = checkPeriod;
                foreach (var data in Parse(ReadAll(path)))
                    events.Enqueue(data);
            }

            // It keeps falling while the queue is empty, so after a quiet spell the first new
            // event is processed on the frame it is read.
            delayTimer -= dt;
            if (events.Count > 0 && delayTimer <= 0f)
            {
                delayTimer = delay;
                // At most one event leaves per frame, however large dt is compared with delay.
                Process(events.Dequeue());
            }
        }
    }
}
