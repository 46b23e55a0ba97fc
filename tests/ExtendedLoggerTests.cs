/*
 * Runs ExtendedLogger in three base-folder states: no flag file, a .debug file, then
 * .debug_bepInEx as well. In each pass the four lines must stay out of interactive_mod_log.txt
 * until Flush and then all appear there with their level word. The captured console echo must
 * always hold the plain line, and must hold the three debug lines only when .debug_bepInEx exists.
 */
using System;
using System.IO;
using ModHelper;
using valheim_mod;
using Xunit;

public class ExtendedLoggerTests
{
    [Fact]
    public void EveryLineReachesTheFileOnFlush_DebugLinesAreEchoedOnlyWithDebugBepInExFile()
    {
        ModWorld.Start(); // the loaded plug-in sets the echo's log source, BepInExPlugin.loggerHook
        var dir = Path.Combine(Path.GetTempPath(), "xlog_" + Guid.NewGuid().ToString("N"));
        var file = Path.Combine(dir, "interactive_mod_log.txt");
        Directory.CreateDirectory(dir);
        try
        {
            UtilitySettings.BaseFolder = dir;
            foreach (var flag in new[] { null, ".debug", ".debug_bepInEx" })
            {
                // Flag files are never deleted between passes, so the last pass runs with both
                // .debug and .debug_bepInEx present.
                if (flag != null)
                    File.WriteAllText(Path.Combine(dir, flag), "");
                // Removing the log first lets the check after logging prove that nothing reached
                // the file before Flush.
                File.Delete(file);
                var logger = new ExtendedLogger();
                var echo = ModWorld.Output(() =>
                {
                    logger.Log("line a");
                    logger.LogDebugInfo("line b");
                    logger.LogDebugWarning("line c");
                    logger.LogDebugError("line d");
                });
                Assert.False(File.Exists(file));
                logger.Flush();
                var text = File.ReadAllText(file);
                Assert.Contains(" line a", text);
                Assert.Contains("info line b", text);
                Assert.Contains("warning line c", text);
                Assert.Contains("error line d", text);
                Assert.Contains($"[Info : {BepInExPlugin.pluginName}] line a", echo);
                var isEcho = flag == ".debug_bepInEx";
                Assert.Equal(isEcho, echo.Contains($"[Info : {BepInExPlugin.pluginName}] line b"));
                Assert.Equal(isEcho, echo.Contains($"[Warning : {BepInExPlugin.pluginName}] line c"));
                Assert.Equal(isEcho, echo.Contains($"[Error : {BepInExPlugin.pluginName}] line d"));
            }
        }
        finally
        {
            // Points the setting back at the shared test folder before the temporary directory is
            // deleted, so later tests do not write into it.
            UtilitySettings.BaseFolder = ModWorld.Folder;
            Directory.Delete(dir, true);
        }
    }
}
