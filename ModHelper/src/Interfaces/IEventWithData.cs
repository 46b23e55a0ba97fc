/*
 * Event whose Execute variant also receives an IEventsData value.
 */
using EventsIO.Interfaces;

namespace ModHelper.Interfaces
{
    public interface IEventWithData : IEvent
    {
        bool Execute(IEventsData data);
    }
}
