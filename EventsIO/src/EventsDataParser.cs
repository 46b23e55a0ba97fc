using EventsIO.Interfaces;

namespace EventsIO
{
    /// <summary>
    /// An event line is "id;username;lang". Username and lang may be left out; a blank line or a
    /// blank id is no event.
    /// </summary>
    public class EventsDataParser : IEventsDataParser
    {
        public IEventsData ParseEvent(string line)
        {
            var parts = (line ?? "").Split(';');
            var id = parts[0].Trim();
            if (id.Length == 0)
                return null;
            return new EventsData
            {
                EventID = id,
                Username = parts.Length > 1 ? parts[1].Trim() : "",
                Lang = parts.Length > 2 ? parts[2].Trim() : ""
            };
        }
    }
}
