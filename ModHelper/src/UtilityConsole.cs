using System;
using System.Collections.Generic;
using System.Linq;
using EventsIO.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Runs command lines "id arg1 arg2 ..." (split on spaces) through the registered commands.
    /// A line whose first word is no registered id belongs to the game's console and is handed
    /// to the standard command.
    /// </summary>
    public class UtilityConsole
    {
        protected readonly Dictionary<string, Interfaces.IConsoleCommand> commands =
            new Dictionary<string, Interfaces.IConsoleCommand>();
        protected readonly Interfaces.ILogger logger;

        public UtilityConsole(Interfaces.ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// A command registered again under the same id replaces the earlier one.
        /// </summary>
        public void RegisterCommand(Interfaces.IConsoleCommand command)
        {
            commands[command.Id] = command;
        }

        protected static string[] SplitLine(string line)
        {
            return line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// True for a registered id whose arguments are valid, and for any other non-empty line,
        /// since that one goes to the game's console.
        /// </summary>
        public bool IsValidCommandLine(string line)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(line))
                    return false;
                var parts = SplitLine(line);
                if (!commands.TryGetValue(parts[0], out var command))
                    return true;
                return command.IsValidCommandArgs(parts.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(UtilityConsole)} check '{line}' error: {e}");
                return false;
            }
        }

        /// <summary>
        /// Returns whether the line ran: a mod command's own result, false for invalid arguments,
        /// an empty line or an exception, and true once a non-mod line is handed to standardCommand.
        /// </summary>
        public bool RunCommand(string line, IEventsData data, Action<string> standardCommand)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    logger?.Log($"{nameof(UtilityConsole)}: empty command line");
                    return false;
                }
                var parts = SplitLine(line);
                if (!commands.TryGetValue(parts[0], out var command))
                {
                    if (standardCommand == null)
                        return false;
                    standardCommand(line);
                    return true;
                }
                var args = parts.Skip(1).ToArray();
                if (!command.IsValidCommandArgs(args))
                {
                    logger?.Log($"{nameof(UtilityConsole)}: invalid args of '{line}'");
                    return false;
                }
                if (command is Interfaces.IConsoleCommandWithData commandWithData)
                    return commandWithData.Execute(args, data);
                return command.Execute(args);
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(UtilityConsole)} run '{line}' error: {e}");
                return false;
            }
        }
    }
}
