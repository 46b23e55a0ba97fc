using System;
using System.Collections.Generic;
using System.IO;

namespace ModHelper
{
    public static class HelperGroups
    {
        /// <summary>
        /// Each file in BaseFolder/folder is a group named after the file without its extension,
        /// one item a line (trimmed, blank lines skipped). Files whose names differ only in their
        /// extension add to one group. A null searchPattern takes every file. A missing folder
        /// gives no groups; an unreadable file is logged and skipped.
        /// </summary>
        public static Dictionary<string, List<string>> GenerateGroupsFromFiles(string folder, string searchPattern = null, Interfaces.ILogger logger = null)
        {
            var groups = new Dictionary<string, List<string>>();
            string dir = Path.Combine(UtilitySettings.BaseFolder, folder);
            if (!Directory.Exists(dir))
            {
                logger?.Log($"HelperGroups: folder {dir} not found");
                return groups;
            }
            string[] files = Directory.GetFiles(dir, searchPattern ?? "*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                try
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (!groups.TryGetValue(name, out var items))
                        groups[name] = items = new List<string>();
                    foreach (var line in File.ReadAllLines(file))
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                            items.Add(line.Trim());
                    }
                    logger?.Log($"HelperGroups: group '{name}' has {items.Count} items");
                }
                catch (Exception e)
                {
                    logger?.Log($"HelperGroups read {file} error: {e}");
                }
            }
            return groups;
        }
    }
}
