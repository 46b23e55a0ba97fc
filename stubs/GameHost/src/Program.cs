// Stand-in for the game started with the plug-in loader: loads the plug-ins of a folder as the
// loader does, starts the game's stand-in world, runs frames in real time, presses the keys named
// on standard input and leaves the game at the end. What the player would notice is printed by
// the game's stand-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using UnityEngine;

namespace GameHost
{
    internal static class Program
    {
        /// <summary>Loaded from the host's folder only: a plug-in's own copy would be other types.</summary>
        private static readonly string[] HostAssemblies = { "UnityEngine", "assembly_valheim", "BepInEx" };

        private static int Main(string[] args)
        {
            string plugins = null;
            double seconds = 60;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--plugins")
                    plugins = args[i + 1];
                else if (args[i] == "--seconds")
                    seconds = double.Parse(args[i + 1], CultureInfo.InvariantCulture);
            }
            if (plugins == null || !Directory.Exists(plugins))
            {
                System.Console.Error.WriteLine("usage: GameHost.exe --plugins DIR [--seconds N]");
                return 2;
            }
            plugins = Path.GetFullPath(plugins);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var name = new AssemblyName(e.Name).Name;
                var file = Path.Combine(plugins, name + ".dll");
                return !IsHostAssembly(name) && File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            StubEngine.InstallMainThread();
            var pluginObjects = LoadPlugins(plugins);
            StubEngine.RunFrame(0f);
            StubWorld.Start();

            var lines = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = System.Console.In.ReadLine()) != null)
                    lines.Enqueue(line);
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            var last = 0.0;
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(50);
                if (lines.TryDequeue(out var keys) && !string.IsNullOrWhiteSpace(keys))
                    Press(keys);
                var now = clock.Elapsed.TotalSeconds;
                StubEngine.RunFrame((float)(now - last));
                last = now;
            }

            StubWorld.Stop();
            foreach (var go in pluginObjects)
                UnityEngine.Object.Destroy(go);
            return 0;
        }

        private static bool IsHostAssembly(string name) => HostAssemblies.Contains(name, StringComparer.OrdinalIgnoreCase);

        /// <summary>Each non-abstract BaseUnityPlugin with BepInPlugin gets its own GameObject.</summary>
        private static List<GameObject> LoadPlugins(string folder)
        {
            var objects = new List<GameObject>();
            // Plug-ins start in file-name order here, whereas BepInEx's own loader orders them by
            // their declared dependencies.
            foreach (var file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
            {
                if (IsHostAssembly(Path.GetFileNameWithoutExtension(file)))
                {
                    System.Console.WriteLine($"[host] skipped {Path.GetFileName(file)}: the host's own is used");
                    continue;
                }
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception e)
                {
                    System.Console.WriteLine($"[host] can't load {Path.GetFileName(file)}: {e.Message}");
                    continue;
                }
                foreach (var type in types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
                {
                    var info = type.GetCustomAttribute<BepInPlugin>();
                    if (info == null)
                        continue;
                    System.Console.WriteLine($"[host] loading {info.Name} {info.Version}");
                    // Each plug-in gets its own GameObject named after it, whereas BepInEx adds
                    // all plug-ins as components of one shared manager GameObject.
                    var go = new GameObject(info.Name);
                    go.AddComponent(type);
                    objects.Add(go);
                }
            }
            return objects;
        }

        /// <summary>"LeftControl+Keypad5": KeyCode names joined by '+', held and down next frame.</summary>
        private static void Press(string line)
        {
            var keys = new List<KeyCode>();
            foreach (var part in line.Split('+').Select(p => p.Trim()))
            {
                if (Enum.TryParse(part, true, out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key))
                    keys.Add(key);
                else
                    System.Console.Error.WriteLine($"[host] unknown key '{part}'");
            }
            if (keys.Count > 0)
            {
                System.Console.WriteLine("[host] pressed " + string.Join("+", keys));
                StubEngine.Press(keys.ToArray());
            }
        }
    }
}
