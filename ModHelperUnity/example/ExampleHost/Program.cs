using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// "preload": runs the preloader in the game folder. Otherwise plays the game: loads the engine
/// library from Game_Data/Managed, touches Application and runs frames.
/// </summary>
static class Program {
  static void Main(string[] args) {
    ModHelper.UtilitySettings.BaseFolder = "ModData";
    var managed = Path.Combine(Directory.GetCurrentDirectory(), "Game_Data", "Managed");
    AppDomain.CurrentDomain.AssemblyResolve += (s, e) => {
      var path = Path.Combine(managed, new AssemblyName(e.Name).Name + ".dll");
      return File.Exists(path) ? Assembly.LoadFrom(path) : null;
    };
    if (args.Length > 0 && args[0] == "preload") ModHelperUnity.Preloader.Main();
    else Play();
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  static void Play() {
    StubEngine.InstallMainThread();
    Console.WriteLine($"engine: {typeof(Application).Assembly.Location}");
    // The first use of Application runs the static constructor the patcher added: Loader.Init.
    Console.WriteLine($"data path: {Application.dataPath}");
    var shown = false;
    for (var frame = 0; frame < 440; frame++) {
      StubEngine.RunFrame(0.05f);
      Thread.Sleep(50);
      if (GUI.drawnThisFrame && (!shown || frame % 25 == 0)) {
        Console.WriteLine($"frame {frame}: alpha {GUI.lastColor.a:F2} {GUI.lastLabelRect} {GUI.lastLabelText}");
      } else if (shown && !GUI.drawnThisFrame) {
        Console.WriteLine($"frame {frame}: notice hidden");
        break;
      }
      shown = GUI.drawnThisFrame;
    }
    Console.WriteLine(File.ReadAllText(Path.Combine("ModData", "interactive_mod_log.txt")));
  }
}
