/*
 * Console command variant whose Execute also receives an IEventsData value.
 */
using System.Collections.Generic;
using EventsIO.Interfaces;

namespace ModHelper.Interfaces
{
    public interface IConsoleCommandWithData : IConsoleCommand
    {
        bool Execute(IEnumerable<string> args, IEventsData data);
    }
}
