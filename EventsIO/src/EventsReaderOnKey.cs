using System;
using EventsIO.Interfaces;

namespace EventsIO
{
    /// <summary>
    /// Reads a file of event lines and processes every event at once; the file is kept, so the same
    /// events can be run again.
    /// </summary>
    public class EventsReaderOnKey : EventsReaderOnFrame, IEventsReaderOnKey
    {
        public EventsReaderOnKey(Action<IEventsData> processEvent, IEventsDataParser parser,
            Action<string> log = null, Action<string> errorLog = null)
            : base(null, processEvent, parser, log, errorLog)
        {
        }

        public void ReadAndProcessAllOnKey(string path)
        {
            ReaderLog($"read events on key from {path}");
            foreach (var data in Parse(ReadAll(path, false)))
                Process(data);
        }
    }
}
