using ModHelper.Interfaces;
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ModHelperUnity {
  public class Patcher {
    private readonly string nameModDll = "ModHelperUnity.dll";
    private readonly string nameMod = "ModHelperUnity"; // name of mod

    private readonly string unstrippedFolderName = "UnstrippedLibs";

    private readonly ILogger logger = new ModHelper.HelperLog("patcher_log.txt"); // logger

    /// <summary>
    /// Patch the Unity engine library found in the managed folder
    /// </summary>
    /// <param name="managedDir">Managed folder of the game</param>
    /// <param name="gameName">Game name</param>
    /// <returns>Whether a Unity engine library was found</returns>
    private bool ProcessManagedDir(string managedDir, string gameName) {
      // CoreModule is tried first; UnityEngine.dll is tried only if patching CoreModule fails.
      var nameCoreModule = @"UnityEngine.CoreModule.dll";
      var nameUnity = @"UnityEngine.dll";
      var unityCoreModuleOutputDll = Path.GetFullPath(Path.Combine(managedDir, nameCoreModule));
      var unityOutputDll = Path.GetFullPath(Path.Combine(managedDir, nameUnity));

      // Returns false only when the folder or both engine libraries are missing, so callers can
      // tell "no game here" apart from "patch failed".
      if (!Directory.Exists(managedDir) ||
            (!File.Exists(unityOutputDll) && !File.Exists(unityCoreModuleOutputDll))) {
        return false;
      }

      if (!string.IsNullOrEmpty(gameName)) {
        logger.Log($"Found game {gameName}");
      }

      logger.Log($"Target managed {managedDir}");

      logger.Log($"Try to patching {nameCoreModule}");
      if (!PatchUnityEngine(managedDir, unityCoreModuleOutputDll, nameCoreModule)) {
        logger.Log($"Try to patching {nameUnity}");
        if (!PatchUnityEngine(managedDir, unityOutputDll, nameUnity)) {
          logger.Log("Patching failed");
        }
      }

      // True even when patching failed; the result means only that a game was found.
      return true;
    }

    /// <summary>
    /// Search for file UnityEngine.dll near patcher.exe or patcher.dll
    /// </summary>
    internal void ExecutePatch() {
      try {
        logger.LogClear();
        logger.Log($"Patcher v{Assembly.GetExecutingAssembly().GetName().Version}");
        // If this folder exists in the working directory, it is patched alone and the game folders
        // are not scanned.
        if (Directory.Exists(unstrippedFolderName)) {
          ProcessManagedDir(unstrippedFolderName, null);
          return;
        }

        var found = false;
        // Every file name is tried as a game name; only names with a matching
        // "<name>_Data/Managed" folder count.
        foreach (var file in Directory.GetFiles(Directory.GetCurrentDirectory())) {
          var gameName = Path.GetFileNameWithoutExtension(file); // "Game.exe" => "Game"
          var gameData = Path.Combine(Environment.CurrentDirectory, $"{gameName}_Data"); // "Game_Data"
          var dataManagedDir = Path.Combine(gameData, "Managed");
          found |= ProcessManagedDir(dataManagedDir, gameName);
        }

        if (!found) {
          logger.Log("Error: didn't find any games to patch");
        }
      } catch (Exception e) {
        logger.Log($"Patcher unexpected error: {e}");
      }
    }

    /// <summary>
    /// Injection for UnityEngine module. Better to use it for both UnityEngine and UnityEngine.CoreModule because
    /// it seems replacing will work better on other modules
    /// </summary>
    /// <param name="managedDir">Managed folder of the game</param>
    /// <param name="unityOutputDll">Path to the library to patch</param>
    /// <param name="targetDllName">File name of the library to patch</param>
    /// <returns>Whether patching succeeded</returns>
    private bool PatchUnityEngine(string managedDir, string unityOutputDll, string targetDllName) {
      try {
        // The backup is taken only when patching is needed and is overwritten each time.
        var backupUnityOutputDll = Path.GetFullPath(Path.Combine(managedDir, $"{targetDllName}.bak"));
        logger.Log($"ReadAssembly");
        // InMemory;
        using (var unityOutputDllMS = new MemoryStream(File.ReadAllBytes(unityOutputDll))) {
          using (var unity = AssemblyDefinition.ReadAssembly(unityOutputDllMS)) {
            if (unity == null) {
              logger.Log($"{unityOutputDll} not found");
              return false;
            }

            if (IsNeedPatching(unity)) {
              logger.Log($"Need patch");

              // The mod library is read from the Preloader folder; Preloader.Main must run first
              // to set it.
              var modDllPath = Path.Combine(Preloader.GetAssemblyModFolderFullPath(), nameModDll);

              using (var unityHookHelperDllMS = new MemoryStream(File.ReadAllBytes(modDllPath))) // ModHelperUnity.dll
              {
                using (var unityHookHelperDll = AssemblyDefinition.ReadAssembly(unityHookHelperDllMS)) {
                  if (unityHookHelperDll == null) {
                    return false;
                  }

                  logger.Log($"Found mod dll: {unityHookHelperDll.FullName}");

                  logger.Log($"Try to backup into {backupUnityOutputDll}");
                  // The backup is taken after the mod library has loaded and before the engine
                  // file is modified.
                  File.Copy(unityOutputDll, backupUnityOutputDll, true);

                  InjectAssembly(unity, unityHookHelperDll);
                  unity.Write(unityOutputDll);
                }
              }
            }
          }
        }
      } catch (Exception e) {
        logger.Log($"Patcher error: {e}");
        return false;
      }

      // Also reached when no patch was needed, so an already patched library counts as success.
      logger.Log("Patching successful finished");
      return true;
    }

    /// <summary>
    /// Method that forces the Unity application to load the game mod
    /// </summary>
    /// <param name="unity">Unity engine assembly</param>
    /// <param name="injected">Mod assembly</param>
    private void InjectAssembly(AssemblyDefinition unity, AssemblyDefinition injected) {
      logger.Log($"InjectAssembly started");

      // First throws if the mod library has no Loader.Init, or the engine has no Application type;
      // PatchUnityEngine logs it.
      var loaderType = injected.MainModule.Types.First(x => x.Name == "Loader");
      var loaderInit = loaderType.Methods.First(x => x.Name == "Init");
      var loaderInitReference = unity.MainModule.ImportReference(loaderInit);

      logger.Log($"Try to find Application in unity");
      var applicationType = unity.MainModule.Types.First(x => x.Name == "Application");

      // Create ctor with call to Loader.Init
      var returnType = unity.MainModule.ImportReference(typeof(void));
      // These flags make the method a type initializer, which the runtime runs once before
      // Application is first used.
      var attr = Mono.Cecil.MethodAttributes.Private | Mono.Cecil.MethodAttributes.HideBySig | Mono.Cecil.MethodAttributes.SpecialName | Mono.Cecil.MethodAttributes.Static | Mono.Cecil.MethodAttributes.RTSpecialName;
      // The new type initializer calls Loader.Init and returns.
      var ctor = new MethodDefinition(".cctor", attr, returnType);

      var il = ctor.Body.GetILProcessor();
      var callInsert = il.Create(OpCodes.Call, loaderInitReference);
      il.Append(callInsert);
      il.Append(il.Create(OpCodes.Ret));

      // Add as method of some unity engine class
      applicationType.Methods.Add(ctor);

      logger.Log($"Injecting assembly finished");
    }

    /// <summary>
    /// Check the patch is done or not.
    /// </summary>
    /// <param name="unity">Unity engine assembly</param>
    /// <returns>Whether patching is needed</returns>
    private bool IsNeedPatching(AssemblyDefinition unity) {
      // check references to ModHelper
      if (unity.MainModule.AssemblyReferences.Any(x => x.Name.Contains(nameMod))) {
        logger.Log($"This assembly has already been patched");
        return false;
      }

      return true;
    }
  }
}
