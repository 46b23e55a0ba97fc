namespace EventsIO.Interfaces
{
    /// <summary>
    /// One event from the companion app: which event, who sent it and in which language.
    /// </summary>
    public interface IEventsData
    {
        string EventID { get; }
        string Username { get; }
        string Lang { get; }
    }
}
