using ModHelper.Interfaces;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace ModHelperUnity {
  /// <summary>
  /// Class for Interactive mod implementation
  /// </summary>
  public static class Loader {
    /// <summary>
    /// The assembly name and the class name must both match, ignoring case.
    /// </summary>
    private static readonly string AssemblyName;
    private static readonly string ClassMod;

    private static GameObject hookObj;

    /// <summary>
    /// Logger
    /// </summary>
    public static ModHelper.Interfaces.ILogger Logger { get; }

    // ctor
    static Loader() {
      AssemblyName = "InteractiveMod";
      ClassMod = AssemblyName;

      // Runs once per domain. It clears the log file, as Init does again.
      Logger = new ModHelper.HelperLog("interactive_mod_log.txt");
      Logger.LogClear();
    }

    public static GameObject HookObj { get; set; }

    /// <summary>
    /// Asynchronous task to add a mod component to a scene.
    /// </summary>
    /// <param name="type">Component type</param>
    /// <returns>Task</returns>
    public static async Task StartInitTask(Type type) {
      // Retries every 5 seconds. It stops after the third pass once the object exists, or after 11
      // passes, i.e. about 15 to 55 seconds.
      var counter = 0;
      do {
        await Task.Delay(5000); // 5 seconds delay
        if (hookObj == null) {
          Logger.Log("Background task: trying to create mod instance");

          // Created only while hookObj is null.
          hookObj = new GameObject();
          // Keeps the object across scene loads.
          UnityEngine.Object.DontDestroyOnLoad(hookObj); // prevent the unloading of the hook object
          hookObj.AddComponent(type); // add the InteractiveModBase component to the created GameObject
          hookObj.SetActive(true); // enable control of object hooking
        }

        ++counter;
      } while (counter <= 10 && !(hookObj != null && counter > 2)); // attempts limit

      Logger.Log("Background task closed");
    }

    public static void LoadAssembly() {
      Logger.Log($"Load mod assembly");

      // Loads by display name, so the assembly must be resolvable from the game's probing paths or
      // a resolve handler.
      var asm = AppDomain.CurrentDomain.Load(AssemblyName);
      var cts = new CancellationTokenSource();
      var token = cts.Token;

      // check for the mod type assembly and assembly name
      if (string.Equals(asm.GetName().Name, AssemblyName, StringComparison.OrdinalIgnoreCase)) {
        foreach (var type in asm.GetTypes()) {
          var isNameOk = string.Equals(type.Name, ClassMod, StringComparison.OrdinalIgnoreCase); // class name == dll name
          Type monoBehType = typeof(MonoBehaviour);
          // Only a type whose name equals the assembly name and that passes this check is used;
          // the first match wins.
          var isTypeOk = type.IsAssignableFrom(monoBehType) || type.IsSubclassOf(monoBehType);

          if (isNameOk && isTypeOk) {
            Logger.Log("Loader init success");

            // FromCurrentSynchronizationContext throws if the calling thread has no context; Init
            // catches it. The delays then resume on the Unity main thread, where GameObject
            // creation is allowed.
            Task.Factory.StartNew(async () => {
              try {
                await StartInitTask(type);
              } catch (Exception e) {
                Logger.Log($"LoadAssembly task error: {e}");
              }
            }, token, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

            // Only the first matching type is started.
            return;
          }
        }
      } else {
        Logger.Log("Wrong assembly mod name");
      }

      Logger.Log("Init failed");
    }

    /// <summary>
    /// The very first method to call by any HookHelper mod via a mechanism of assembly loading.
    /// (Currently known option is UMM - Unity Mod Manager)
    /// Logs into the Unity Application folder (where application .exe is located)
    /// (!) For UMM users: it's always the folder that contains "Unity Mod Manager" and your game .exe file only.
    /// </summary>
    public static void Init() {
      // Called from the static constructor injected into Application, so it runs once when that
      // class is first used.
      Logger.LogClear();
      Logger.Log("Loader triggered");
      // Any exception is logged and swallowed so the game start-up continues.
      try {
        LoadAssembly();
      } catch (Exception e) {
        Logger.Log($"ModHelperUnity.Init error: {e}");
      }
    }
  }
}
