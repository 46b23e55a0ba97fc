/*
 * Writes mod messages through the inherited buffered log and mirrors them to the BepInEx logger.
 * Debug-level messages get a level prefix and reach BepInEx only when a .debug_bepInEx marker file
 * exists.
 */
using System.IO;
using BepInEx.Logging;
using ModHelper;

namespace valheim_mod
{
    public class ExtendedLogger : BufferedLogger
    {
        private readonly bool isDebugBepInEx;

        public ExtendedLogger() : base(50, "interactive_mod_log.txt")
        {
            // A null base folder becomes empty, so the marker files are then looked up relative to
            // the working directory.
            var folder = UtilitySettings.BaseFolder ?? "";
            isDebug = File.Exists(Path.Combine(folder, ".debug"));
            isDebugBepInEx = File.Exists(Path.Combine(folder, ".debug_bepInEx"));
        }

        public override void LogDebugError(object obj)
        {
            // Passing false keeps this buffered write from also being logged at BepInEx info
            // level.
            Log($"error {obj}", false);

            if (isDebugBepInEx)
                BepInExPlugin.loggerHook?.LogError(obj);
        }

        public override void LogDebugWarning(object obj)
        {
            Log($"warning {obj}", false);

            if (isDebugBepInEx)
                BepInExPlugin.loggerHook?.LogWarning(obj);
        }

        public override void LogDebugInfo(object obj)
        {
            Log($"info {obj}", false);

            if (isDebugBepInEx)
                BepInExPlugin.loggerHook?.LogInfo(obj);
        }

        public override void Log(object obj)
        {
            Log(obj, true);
        }

        public void Log(object obj, bool isNeedBepInExLog)
        {
            base.Log(obj);
            if (isNeedBepInExLog)
                BepInExPlugin.loggerHook?.LogInfo(obj);
        }
    }
}
