/*
 * Plain mutable record with settable EventID, Username and Lang, implementing IEventsData.
 */
using EventsIO.Interfaces;

namespace EventsIO
{
    public class EventsData : IEventsData
    {
        public string EventID { get; set; }
        public string Username { get; set; }
        public string Lang { get; set; }
    }
}
