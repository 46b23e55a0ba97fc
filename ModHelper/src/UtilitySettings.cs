/*
 * Central place for the settings file location and for loading settings. Paths are built from the
 * settable BaseFolder, which the logging and translation helpers also use for their files.
 * LoadSettings deserializes the file into T and falls back to a new default instance when that
 * fails.
 */
using System;
using System.IO;
using EventsIO.Interfaces;

namespace ModHelper
{
    public class UtilitySettings
    {
        public static string CommandUpdateSettingsID { get { return "command_update_parameters"; } }
        public static string SettingsFileName { get { return "settings.txt"; } }
        /// <summary>
        /// HelperLog and HelperLanguages combine this with their paths in their constructors, so a
        /// later change affects only objects created afterward.
        /// </summary>
        public static string BaseFolder { get; set; } = "ChaosTricks_InteractiveModData";
        public static string SettingsPath
        {
            get { return Path.Combine(BaseFolder, SettingsFileName); }
        }

        public static T LoadSettings<T>(Interfaces.ILogger logger)
            where T : class
        {
            string path = string.Empty;
            try
            {
                path = SettingsPath;
                var data = UtilityJson.Generate(logger).FromFile<T>(path);
                if (logger != null) logger.Log("Settings loaded.");
                return data;
            }
            catch(FileNotFoundException)
            {
                if (logger != null) logger.Log($"Can't load settings. File not found at {path}. Using standard.");
            }
            catch(Exception e)
            {
                if (logger != null) logger.Log($"error: {e}. \n Can't load settings. Using standard.");
            }
            // in error case:
            T result = default(T);
            try
            {
                // Needs a public parameterless constructor; if this throws too, the method returns
                // null.
                result = Activator.CreateInstance<T>();
            }
            catch(Exception e)
            {
                if (logger != null) logger.Log($"error: {e}. \n Can't create default data class.");
            }
            return result;
        }
    }
}
