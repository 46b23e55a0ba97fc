/*
 * Event with a string Id, run by a bool-returning Execute.
 */
namespace ModHelper.Interfaces
{
    public interface IEvent
    {
        string Id { get; }
        bool Execute();
    }
}
