/*
 * Runs a different console command for the same event depending on the current game tier. The
 * constructor loads a table from "tier_commands.data" in the settings base folder: event id to
 * tier to command line. It logs the whole table, and falls back to an empty table if loading
 * fails. When triggered with event data, the command looks up the event's entry for GameProxy's
 * current tier and passes that command line to the mod console with the same data.
 * IsValidPostCheck lets a caller validate every stored command line in one pass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using ModHelper;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using System.IO;

namespace valheim_mod.Commands
{
    public class TierCommand : IConsoleCommandWithData
    {
        /// <summary>
        /// Outer key is the event id, inner key the tier, value the command line to run.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, string>> hashGroups;

        public virtual string Id => "tier_command";

        public TierCommand()
        {
            try
            {
                var jsonUtil = UtilityJson.Generate(LoggerFactory.Logger);
                string fullPath = Path.Combine(UtilitySettings.BaseFolder, "tier_commands.data");
                hashGroups = jsonUtil.FromFile<Dictionary<string, Dictionary<string, string>>>(fullPath);

                StringBuilder sb = new StringBuilder();
                foreach (var commands in hashGroups)
                {
                    sb.Append("\nevent="+commands.Key);
                    foreach (var tierLocations in commands.Value)
                    {
                        sb.Append("\n\ttier=" + tierLocations.Key + ", commands=" + tierLocations.Value);
                    }
                }
                LoggerFactory.Logger.Log($"TierCommand read commands:{sb}");
            }
            catch (Exception e)
            {
                // An empty table makes every lookup yield an empty command instead of failing.
                hashGroups = new Dictionary<string, Dictionary<string, string>>();
                LoggerFactory.Logger.Log($"TierCommand error: {e}");
            }
        }

        public Dictionary<string, string> GetTierCommands(string eventID)
        {
            // A blank or unknown event id returns a new empty dictionary, never null.
            if (string.IsNullOrWhiteSpace(eventID) || !hashGroups.ContainsKey(eventID))
            {
                return new Dictionary<string, string>();
            }
            return hashGroups[eventID];
        }

        /// <summary>
        /// The result is the empty string when the event has no entries or lacks the current tier.
        /// For example, if event "e" maps only tier "1" and the current tier is "2", the tier is
        /// logged as missing and "" is returned.
        /// </summary>
        public string GetTierCommand(string eventID)
        {
            var commands = GetTierCommands(eventID);
            var tier = GameProxy.GetCurrentTier();
            LoggerFactory.Logger.Log("TierCommand tier "+ tier);

            if (commands.Count == 0)
            {
                LoggerFactory.Logger.Log("TierCommand event " + eventID + " error: can't find tier commands");
                return string.Empty;
            }

            if (!commands.ContainsKey(tier))
            {
                LoggerFactory.Logger.Log("TierCommand event " + eventID + " error: can't find the tier "+tier);
                return string.Empty;
            }

            return commands[tier];
        }


        /// <summary>
        /// Only the overload that takes event data does anything; the plain call reports failure.
        /// </summary>
        public virtual bool Execute(IEnumerable<string> args)
        {
            return false;
        }

        public virtual bool Execute(IEnumerable<string> args, IEventsData data)
        {
            TriggerCommand(data);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        /// <summary>
        /// Every stored command line is checked and logged, even after the first failure. A null
        /// validator marks every entry invalid. An empty table returns true.
        /// </summary>
        public bool IsValidPostCheck(Func<string, bool> validator)
        {
            bool isValid = true;
            foreach (var hash in hashGroups)
            {
                foreach (var locations in hash.Value)
                {
                    string message = "TierCommand check: event=" + hash.Key + ", tier=" + locations.Key+ ", cmd_value="+locations.Value;
                    LoggerFactory.Logger.Log(message);
                    if (validator == null || !validator(locations.Value))
                    {
                        isValid = false;
                        LoggerFactory.Logger.LogDebugError("TierCommand invalid: event=" + hash.Key + ", tier=" + locations.Key);
                    }
                }
            }
            return isValid;
        }

        public void TriggerCommand(IEventsData data)
        {
            // A missing entry gives "", so Trim is safe here and an empty command line reaches
            // RunCommand.
            string command = GetTierCommand(data.EventID).Trim();
            LoggerFactory.Logger.Log("TierCommand triggers: "+command);
            InteractiveMod.console.RunCommand(command, data, InteractiveMod.ProcessStandardCommand);
        }
    }
}
