using System;
using System.Collections.Generic;
using System.Linq;

namespace ModHelper
{
    /// <summary>
    /// Maps event ids to command lines read from JSON, a flat object {"event_id": "command line"}.
    /// Ids match case-insensitively. Until a load succeeds it holds nothing.
    /// </summary>
    public class HelperCommandManagerFormatted : Interfaces.ICommandManager
    {
        protected Dictionary<string, string> commandsDict = new Dictionary<string, string>();
        protected readonly Interfaces.ILogger logger;

        public HelperCommandManagerFormatted(Interfaces.ILogger logger)
        {
            this.logger = logger;
        }

        public virtual void InitFromFile(string path)
        {
            try
            {
                SetDict(UtilityJson.Generate(logger).FromFile<Dictionary<string, string>>(path));
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(HelperCommandManagerFormatted)} {nameof(InitFromFile)} load error: {e}");
                commandsDict = new Dictionary<string, string>();
            }
        }

        public virtual void InitFromString(string data)
        {
            try
            {
                SetDict(UtilityJson.Generate(logger).FromString<Dictionary<string, string>>(data));
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(HelperCommandManagerFormatted)} {nameof(InitFromString)} load error: {e}");
                commandsDict = new Dictionary<string, string>();
            }
        }

        protected virtual void SetDict(Dictionary<string, string> source)
        {
            // A null parse result throws here; keys equal except for case throw too.
            commandsDict = new Dictionary<string, string>(source, StringComparer.OrdinalIgnoreCase);
            logger?.Log($"{nameof(HelperCommandManagerFormatted)}: found commands {commandsDict.Count}");
        }

        /// <summary>
        /// Returns null for a missing, null or unknown id; logs only when asked.
        /// </summary>
        public virtual string GetCommandData(string eventKey, bool isLogError = false)
        {
            try
            {
                return commandsDict[eventKey.Trim()];
            }
            catch (Exception e)
            {
                if (isLogError)
                    logger?.Log($"{nameof(HelperCommandManagerFormatted)} key {eventKey}, error: {e}");
                return null;
            }
        }

        public virtual string[] GetCommands()
        {
            return commandsDict.Values.ToArray();
        }
    }
}
