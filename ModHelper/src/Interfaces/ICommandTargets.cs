/*
 * Contract exposing whether a command applies to all players.
 */
namespace ModHelper.Interfaces
{
    public interface ICommandTargets
    {
        bool IsAllPlayers { get; }
    }
}
