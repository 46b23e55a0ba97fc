/*
 * Contract for a command identified only by a string Id.
 */
namespace ModHelper.Interfaces
{
    public interface ICommand
    {
        string Id { get; }
    }
}
