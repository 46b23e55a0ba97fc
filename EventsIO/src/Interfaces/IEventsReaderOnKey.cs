namespace EventsIO.Interfaces
{
    /// <summary>
    /// Reads a file of events and processes them all at once, e.g. on a key press.
    /// </summary>
    public interface IEventsReaderOnKey
    {
        void ReadAndProcessAllOnKey(string path);
    }
}
