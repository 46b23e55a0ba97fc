/*
 * Main clears its log, records the folder holding the running assembly, hooks assembly resolution
 * and then runs the Patcher, which reads that folder through GetAssemblyModFolderFullPath; before
 * Main runs, that path is null.
 */
using ModHelper.Interfaces;
using System;
using System.IO;
using System.Reflection;

namespace ModHelperUnity {
  public class Preloader {
    private static readonly ILogger logger = new ModHelper.HelperLog("preloader_log.txt");
    private static string baseFolderFullPath;

    public static string GetAssemblyModFolderFullPath() {
      return baseFolderFullPath;
    }

    public static void Main() {
      logger.LogClear();
      logger.Log($"Preloader main");

      baseFolderFullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      // Registered before patching, so assemblies the patcher needs are found by simple name as
      // .dll files in the mod folder; a missing file or a failed load yields null.
      AppDomain.CurrentDomain.AssemblyResolve += ModAssemblyResolve;

      var patcher = new Patcher();
      patcher.ExecutePatch();
    }

    private static Assembly ModAssemblyResolve(object sender, ResolveEventArgs args) {
      try {
        var assemblyPath = Path.Combine(GetAssemblyModFolderFullPath(), new AssemblyName(args.Name).Name + ".dll");
        logger.Log(assemblyPath);

        if (File.Exists(assemblyPath)) {
          return Assembly.LoadFrom(assemblyPath);
        }
      } catch (Exception e) {
        logger.Log($"error: {e}");
      }
      return null;
    }
  }
}
