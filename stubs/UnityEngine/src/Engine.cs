// Stand-in for the Unity engine: the frame loop (StubEngine, stand-in only), input, time,
// application, screen and console, written from the callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
  /// <summary>
  /// STAND-IN ONLY, not a Unity API: the control a host (a test, an example, the game's stand-in)
  /// uses to run the stand-in engine.
  /// </summary>
  public static class StubEngine {
    private static readonly List<GameObject> scene = new List<GameObject>();
    private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
    private static MainThreadContext context;

    internal static List<GameObject> Scene => scene.ToList();
    internal static void AddToScene(GameObject go) {
      if (!go.inScene) { go.inScene = true; scene.Add(go); }
    }
    internal static void RemoveFromScene(GameObject go) {
      go.inScene = false;
      scene.Remove(go);
    }

    /// <summary>
    /// A GameObject outside the scene (an asset): its components get no Awake, no Update, and
    /// FindObjectsOfType does not see them. Instantiate it to get a live copy.
    /// </summary>
    public static GameObject NewPrefab(string name) => new GameObject(name, false);

    /// <summary>
    /// Keys held and down during the next RunFrame only.
    /// </summary>
    public static void Press(params KeyCode[] keys) => pressed.UnionWith(keys);

    /// <summary>
    /// Makes the calling thread the main thread: it gets a SynchronizationContext whose posted work
    /// RunFrame runs.
    /// </summary>
    public static void InstallMainThread() {
      if (context == null) context = new MainThreadContext();
      context.thread = Thread.CurrentThread;
      SynchronizationContext.SetSynchronizationContext(context);
    }

    /// <summary>
    /// One frame: Start (once), Update, OnGUI on each enabled MonoBehaviour of live scene objects,
    /// then the work posted to the main thread.
    /// </summary>
    public static void RunFrame(float dt) {
      if (context == null || SynchronizationContext.Current != context) InstallMainThread();
      Time.deltaTime = dt;
      Time.time += dt;
      Time.frameCount++;
      Input.NextFrame(pressed);
      pressed.Clear();
      GUI.drawnThisFrame = false;

      foreach (var mb in Live().Where(x => !x.started).ToList()) {
        if (mb.enabled && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
      }
      foreach (var name in new[] { "Update", "OnGUI" }) {
        foreach (var mb in Live().Where(x => x.started).ToList()) {
          if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, name);
        }
      }
      context.RunPosted();
    }

    /// <summary>
    /// Destroys every scene object but those kept with DontDestroyOnLoad, and forgets pressed keys (for tests).
    /// </summary>
    public static void Reset() {
      foreach (var go in Scene.Where(g => !g.keptOnLoad)) Object.Destroy(go);
      pressed.Clear();
      Input.NextFrame(pressed);
    }

    private static IEnumerable<MonoBehaviour> Live() =>
      Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.awoken);

    internal static void Wake(GameObject go) {
      if (!go.inScene || !go.activeInHierarchy) return;
      foreach (var mb in go.components.OfType<MonoBehaviour>().Where(m => !m.awoken).ToList()) {
        mb.awoken = true;
        Call(mb, "Awake");
      }
      foreach (var child in go.transform.children.ToList()) Wake(child.gameObject);
    }

    /// <summary>
    /// Calls a message method by name (any visibility, base types too); errors are printed.
    /// </summary>
    internal static void Call(MonoBehaviour mb, string name) {
      var key = (mb.GetType(), name);
      if (!methods.TryGetValue(key, out var m)) {
        for (var t = key.Item1; m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
          m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        }
        methods[key] = m;
      }
      try {
        m?.Invoke(mb, null);
      } catch (TargetInvocationException e) {
        Debug.LogException(e.InnerException);
      }
    }

    private class MainThreadContext : SynchronizationContext {
      internal Thread thread;
      private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

      public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

      public override void Send(SendOrPostCallback d, object state) {
        if (Thread.CurrentThread == thread) { d(state); return; }
        using (var done = new ManualResetEventSlim()) {
          Post(s => { try { d(s); } finally { done.Set(); } }, state);
          done.Wait();
        }
      }

      internal void RunPosted() {
        for (var n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--) {
          try {
            work.Item1(work.Item2);
          } catch (Exception e) {
            Debug.LogException(e);
          }
        }
      }
    }
  }

  public static class Time {
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static int frameCount { get; internal set; }
  }

  public static class Input {
    private static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();

    internal static void NextFrame(IEnumerable<KeyCode> keys) {
      before = held;
      held = new HashSet<KeyCode>(keys);
    }

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
  }

  public enum KeyCode {
    None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
    Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Delete = 127,
    Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
    KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
    UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
    F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
    Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
  }

  /// <summary>
  /// No static constructor and no static field initialisers: a patcher may add a type initializer.
  /// Stand-in: the data folder is "&lt;working directory&gt;/&lt;game&gt;_Data" of the first one found.
  /// </summary>
  public class Application {
    private static string dataFolder;

    public static string dataPath => dataFolder ?? (dataFolder =
      Directory.GetDirectories(Directory.GetCurrentDirectory(), "*_Data").FirstOrDefault() ?? Directory.GetCurrentDirectory());
  }

  public static class Screen {
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
  }

  /// <summary>
  /// Prints to the console, as the engine's console would show it.
  /// </summary>
  public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
  }
}
