namespace EventsIO.Interfaces
{
    /// <summary>
    /// Turns one line of text into an event; null when the line holds none.
    /// </summary>
    public interface IEventsDataParser
    {
        IEventsData ParseEvent(string line);
    }
}
