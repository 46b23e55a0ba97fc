/*
 * Console command with an Id that validates and executes a sequence of arguments.
 */
using System.Collections.Generic;
using EventsIO.Interfaces;

namespace ModHelper.Interfaces
{
    public interface IConsoleCommand
    {
        string Id { get; }
        bool Execute(IEnumerable<string> args);
        bool IsValidCommandArgs(IEnumerable<string> args);
    }
}
