using System;
using System.Collections.Generic;

namespace ModHelper
{
    /// <summary>
    /// Reads one "key=value" per line: the key ends at the first '=', both sides are trimmed.
    /// Blank lines are skipped; a line without '=' is logged and skipped; a repeated key keeps the
    /// last value.
    /// </summary>
    public class HelperDictManager : Interfaces.IDictManager
    {
        private readonly Interfaces.ILogger logger;

        public HelperDictManager(Interfaces.ILogger logger = null)
        {
            this.logger = logger;
        }

        public Dictionary<string, string> ParseDict(string data)
        {
            var dict = new Dictionary<string, string>();
            foreach (var line in (data ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                if (line.Trim().Length == 0)
                    continue;
                int i = line.IndexOf('=');
                if (i < 0)
                {
                    logger?.Log($"HelperDictManager: no '=' in line {line}");
                    continue;
                }
                dict[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return dict;
        }
    }
}
