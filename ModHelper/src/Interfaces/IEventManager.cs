/*
 * Looks up one event by id, optionally logging errors, or lists all events.
 */
using EventsIO.Interfaces;
using System.Collections.Generic;

namespace ModHelper.Interfaces
{
    public interface IEventManager<CustomEvent>
    {
        CustomEvent GetEvent(string eventID, bool isLogError = false);
        IEnumerable<CustomEvent> GetEventsCollection();
    }
}
