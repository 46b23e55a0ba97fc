using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EventsIO;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using ModHelperUnity.UtilityGUI;
using Mono.Cecil;
using Mono.Cecil.Cil;
using UnityEngine;
using Xunit;

/// <summary>
/// Called by the generated mod's Awake.
/// </summary>
public static class ModProbe
{
    /// <summary>
    /// Managed thread id of the last generated Awake, compared with the test thread to show that
    /// Awake ran on the thread that runs frames.
    /// </summary>
    public static int awakeThread;
    public static void Awoken() => awakeThread = Thread.CurrentThread.ManagedThreadId;
}

/// <summary>
/// ModHelperUnity on the Unity stand-in (stubs/UnityEngine), frames run by StubEngine.
/// </summary>
public class ModHelperUnityTests
{
    // One data folder for all: Preloader and Loader keep the log path of their first use.
    private static readonly string Base = NewDir();

    /// <summary>
    /// Each call makes a new, unique folder under the temp path, named with a GUID without dashes,
    /// so runs never see each other's files.
    /// </summary>
    private static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mhu_" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// File.ReadAllText throws when the log does not exist yet, so this is read only after a step
    /// that writes it.
    /// </summary>
    private static string Log(string name) => File.ReadAllText(Path.Combine(Base, name));

    private static void InDir(string dir, Action action)
    {
        var old = Environment.CurrentDirectory;
        Environment.CurrentDirectory = dir;
        try { action(); } finally { Environment.CurrentDirectory = old; }
    }

    /// <summary>
    /// Only a PNG header: the stand-in reads the size from IHDR.
    /// </summary>
    private static byte[] Png(int w, int h) => new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }
        .Concat(BitConverter.GetBytes(w).Reverse()).Concat(BitConverter.GetBytes(h).Reverse()).ToArray();

    private static string CopyEngine(string dir, string fileName)
    {
        var path = Path.Combine(Directory.CreateDirectory(dir).FullName, fileName);
        File.Copy(typeof(Application).Assembly.Location, path);
        return path;
    }

    private static string CctorCall(string engine)
    {
        using (var asm = AssemblyDefinition.ReadAssembly(engine))
        {
            var cctor = asm.MainModule.GetType("UnityEngine.Application").Methods.SingleOrDefault(m => m.Name == ".cctor");
            var call = cctor?.Body.Instructions.First(i => i.OpCode == OpCodes.Call).Operand as MethodReference;
            return call == null ? null : call.DeclaringType.FullName + "." + call.Name;
        }
    }

    [Fact]
    public void PreloaderPatchesTheGameEngineOnceWithABackup()
    {
        UtilitySettings.BaseFolder = Base;
        var game = NewDir();
        // An empty Game.exe beside Game_Data is what the patcher log reports as "Found game Game".
        File.WriteAllText(Path.Combine(game, "Game.exe"), "");
        var engine = CopyEngine(Path.Combine(game, "Game_Data", "Managed"), "UnityEngine.dll");
        var original = File.ReadAllBytes(engine);

        InDir(game, Preloader.Main);
        // The backup must hold the unpatched bytes, and the patched file must have the Loader call
        // in its type initializer.
        Assert.Equal(original, File.ReadAllBytes(engine + ".bak"));
        Assert.Equal("ModHelperUnity.Loader.Init", CctorCall(engine));
        Assert.Contains("Found game Game", Log("patcher_log.txt"));

        var patched = File.ReadAllBytes(engine);
        // A second run must leave both the patched file and the backup byte for byte the same.
        InDir(game, Preloader.Main);
        Assert.Equal(patched, File.ReadAllBytes(engine));
        Assert.Equal(original, File.ReadAllBytes(engine + ".bak"));
        Assert.Contains("already been patched", Log("patcher_log.txt"));

        // A folder with no game only gets a log line.
        InDir(NewDir(), Preloader.Main);
        Assert.Contains("didn't find any games to patch", Log("patcher_log.txt"));
    }

    [Fact]
    public void PatcherTakesUnstrippedLibsAloneAndTheCoreModuleFirst()
    {
        UtilitySettings.BaseFolder = Base;
        var dir = NewDir();
        File.WriteAllText(Path.Combine(dir, "Game.exe"), "");
        var game = CopyEngine(Path.Combine(dir, "Game_Data", "Managed"), "UnityEngine.dll");
        // With UnstrippedLibs present, only its CoreModule gets the call; its UnityEngine.dll and
        // the Game_Data copy stay without a type initializer.
        var core = CopyEngine(Path.Combine(dir, "UnstrippedLibs"), "UnityEngine.CoreModule.dll");
        var unity = CopyEngine(Path.Combine(dir, "UnstrippedLibs"), "UnityEngine.dll");

        InDir(dir, Preloader.Main);
        Assert.Equal("ModHelperUnity.Loader.Init", CctorCall(core));
        Assert.Null(CctorCall(unity));
        Assert.Null(CctorCall(game));
    }

    // Loader: the mod assembly is made here and given through AssemblyResolve.
    private static byte[] modAssembly;

    /// <summary>
    /// An assembly "InteractiveMod" with one MonoBehaviour whose Awake calls Awoken.
    /// </summary>
    private static byte[] ModAssembly(string className)
    {
        // Builds a public class in the empty namespace, derived from MonoBehaviour. Its
        // constructor calls the base constructor, and its private Awake calls ModProbe.Awoken. The
        // result is written to bytes.
        var asm = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("InteractiveMod", new Version(1, 0)), "InteractiveMod", ModuleKind.Dll);
        var m = asm.MainModule;
        var type = new TypeDefinition("", className, Mono.Cecil.TypeAttributes.Public, m.ImportReference(typeof(MonoBehaviour)));
        var ctor = new MethodDefinition(".ctor", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.HideBySig
            | Mono.Cecil.MethodAttributes.SpecialName | Mono.Cecil.MethodAttributes.RTSpecialName, m.TypeSystem.Void);
        // The base constructor call is needed so that the emitted constructor is a valid
        // MonoBehaviour constructor.
        ctor.Body.GetILProcessor().Emit(OpCodes.Ldarg_0);
        ctor.Body.GetILProcessor().Emit(OpCodes.Call, m.ImportReference(typeof(MonoBehaviour).GetConstructor(Type.EmptyTypes)));
        ctor.Body.GetILProcessor().Emit(OpCodes.Ret);
        // A private Awake is enough because StubEngine.Call looks up non-public declared methods
        // up to MonoBehaviour.
        var awake = new MethodDefinition("Awake", Mono.Cecil.MethodAttributes.Private, m.TypeSystem.Void);
        awake.Body.GetILProcessor().Emit(OpCodes.Call, m.ImportReference(typeof(ModProbe).GetMethod(nameof(ModProbe.Awoken))));
        awake.Body.GetILProcessor().Emit(OpCodes.Ret);
        type.Methods.Add(ctor);
        type.Methods.Add(awake);
        m.Types.Add(type);
        using (var ms = new MemoryStream())
        {
            asm.Write(ms);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Matches on the simple name only, so any version resolves. Null lets other handlers or the
    /// normal load go on.
    /// </summary>
    private static Assembly ResolveMod(object sender, ResolveEventArgs args) =>
        new AssemblyName(args.Name).Name == "InteractiveMod" ? Assembly.Load(modAssembly) : null;

    /// <summary>
    /// Runs in its own domain: a domain keeps the first assembly loaded under a name.
    /// </summary>
    private static void InitWithOtherClass()
    {
        // A new domain has its own statics, so the folder is passed in through domain data and set
        // again here.
        UtilitySettings.BaseFolder = (string)AppDomain.CurrentDomain.GetData("base");
        modAssembly = ModAssembly("OtherMod");
        AppDomain.CurrentDomain.AssemblyResolve += ResolveMod;
        Loader.Init();
    }

    [Fact]
    public void LoaderAddsTheModBehaviourToAKeptObjectOnTheMainThread()
    {
        // With class OtherMod under the name InteractiveMod, Init must log "Init failed".
        // Unloading the domain drops that assembly before the real one is loaded here.
        var domain = AppDomain.CreateDomain("other mod", null, AppDomain.CurrentDomain.SetupInformation);
        domain.SetData("base", Base);
        domain.DoCallBack(InitWithOtherClass);
        AppDomain.Unload(domain);
        Assert.Contains("Init failed", Log("interactive_mod_log.txt"));

        UtilitySettings.BaseFolder = Base;
        // Clears scene objects left by other tests, then makes this thread the one whose posted
        // work RunFrame runs.
        StubEngine.Reset();
        StubEngine.InstallMainThread();
        AppDomain.CurrentDomain.AssemblyResolve += ResolveMod;
        try
        {
            modAssembly = ModAssembly("InteractiveMod");
            Loader.Init();
            // retries every 5 s; the task closes after its third pass
            var watch = Stopwatch.StartNew();
            // Three 5 s passes take about 15 s, so the 25 s cap leaves room. Each 0.05 s frame
            // sleeps 20 ms of real time so that background work can post.
            while (!Log("interactive_mod_log.txt").Contains("Background task closed") && watch.Elapsed.TotalSeconds < 25)
            {
                StubEngine.RunFrame(0.05f);
                Thread.Sleep(20);
            }
        }
        finally
        {
            // Removed even on failure, so later tests do not resolve the mod.
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveMod;
        }
        var log = Log("interactive_mod_log.txt");
        Assert.Contains("Loader init success", log);
        Assert.Contains("Background task closed", log);
        Assert.DoesNotContain("Init failed", log);
        // Exactly one InteractiveMod must be in the scene, on an active object.
        var mod = Assert.Single(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(), b => b.GetType().Name == "InteractiveMod");
        Assert.True(mod.gameObject.activeInHierarchy);
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, ModProbe.awakeThread);
        StubEngine.Reset();
    }

    private class Translation : ITranslation
    {
        /// <summary>
        /// Only "gift" and "%template_day%" are mapped; any other key is returned unchanged.
        /// </summary>
        public string GetTrans(string key, string lang) => key == "gift" ? "a gift" : key == "%template_day%" ? "today" : key;
        public string GetTrans(string key, Languages lang) => GetTrans(key, lang.ToString());
        public void InitFromString(string data) { }
        public void InitFromFile(string path) { }
    }

    private static TypedNotifyOnGUI NewNotify()
    {
        UtilitySettings.BaseFolder = Base;
        // A 400x100 background for the info type, written before the settings that name it.
        File.WriteAllBytes(Path.Combine(Base, "info.png"), Png(400, 100));
        // Three types: info with an image, font 40 and horizontal offset 0.25; gift, bound to the
        // 'gift' event with a template; and hidden, which is disabled. Single quotes become double
        // quotes to make valid JSON.
        File.WriteAllText(Path.Combine(Base, "notify_settings.data"), @"{'notifyParameters': [
            {'type': 'info', 'imageFileName': 'info.png', 'fontSize': 40, 'notifyHorizontalOffset': 0.25, 'notifyVerticalOffset': 0,
             'showFadeAnimationDuration': 0.2, 'showMessageDuration': 0.5, 'hideFadeAnimationDuration': 0.2, 'delayAfterNotify': 0.1},
            {'type': 'gift', 'events': ['gift'], 'fontSize': 20, 'messageTemplate': '%name% sent %message% %template_day%',
             'showFadeAnimationDuration': 0.2, 'showMessageDuration': 0.5, 'hideFadeAnimationDuration': 0.2, 'delayAfterNotify': 0.1},
            {'type': 'hidden', 'isDisable': true, 'showFadeAnimationDuration': 0.2, 'showMessageDuration': 0.5, 'hideFadeAnimationDuration': 0.2}
            ]}".Replace('\'', '"'));
        // Resets before the new HUD object so that no earlier notice component still draws.
        StubEngine.Reset();
        var notify = new GameObject("hud").AddComponent<TypedNotifyOnGUI>();
        notify.PostInit(new HelperLog("notify_log.txt"));
        return notify;
    }

    /// <summary>
    /// Runs frames; one entry per frame: the label drawn in it (text null when nothing was drawn).
    /// </summary>
    private static List<(string text, float alpha, GUIStyle style)> Frames(int count)
    {
        var frames = new List<(string, float, GUIStyle)>();
        for (var i = 0; i < count; i++)
        {
            StubEngine.RunFrame(0.05f);
            // RunFrame clears drawnThisFrame, so a frame with no label gives null. Only the last
            // label drawn in a frame is kept.
            frames.Add(GUI.drawnThisFrame ? (GUI.lastLabelText, GUI.lastColor.a, GUI.lastLabelStyle) : (null, 0f, null));
        }
        return frames;
    }

    /// <summary>
    /// Collapses runs of equal text and drops gaps, for example [null, a, a, null, b] gives [a, b].
    /// </summary>
    private static List<string> Shown(List<(string text, float alpha, GUIStyle style)> frames) =>
        frames.Select(f => f.text).Where((t, i) => t != null && (i == 0 || frames[i - 1].text != t)).ToList();

    [Fact]
    public void TypedNoticesShowOneAtATimeWithFadeAndTheirTypeSettings()
    {
        var notify = NewNotify();
        notify.AddNotifyToQueue("first", "info");
        notify.AddNotifyToQueue("second", "info");
        // Each notice takes 0.2 + 0.5 + 0.2 + 0.1 s, about 20 frames, so 60 frames show both and
        // end blank.
        var frames = Frames(60);

        Assert.Equal(new[] { "first", "second" }, Shown(frames));
        var alphas = frames.Where(f => f.text == "first").Select(f => f.alpha).ToList();
        var top = alphas.IndexOf(1f);
        Assert.Equal(0f, alphas[0]);
        Assert.True(top > 0 && alphas.Last() < 1f, string.Join(" ", alphas));
        // Pairs each alpha up to the first 1 with the next one, so the fade-in must rise strictly.
        Assert.True(alphas.Take(top).Zip(alphas.Skip(1), (a, b) => a < b).All(x => x));
        Assert.Null(frames.Last().text);
        // the faded alpha is not left on later GUI drawing
        Assert.Equal(1f, GUI.color.a);
        // per-type settings at 1920x1080 (0.75 of 2560x1440): font, background image and offset
        Assert.Equal(30, frames.First(f => f.text == "first").style.fontSize);
        Assert.Equal(400, GUI.lastTexture.width);
        // The image is 400x100 × 0.75 = 300x75, drawn at x = 1620 × 0.75 = 1215 and y = 1005 × 0.5
        // = 502.5.
        Assert.Equal(new Rect((1920 - 300) * 0.75f, (1080 - 75) * 0.5f, 300, 75), GUI.lastTextureRect);

        // a type not configured takes the first entry, with a blank background
        notify.AddNotifyToQueue("stray", "nosuchtype");
        frames = Frames(30);
        Assert.Equal(30, frames.First(f => f.text == "stray").style.fontSize);
        // The blank background is 2 pixels wide, not the info image.
        Assert.Equal(2, GUI.lastTexture.width);
    }

    [Fact]
    public void TypedNoticeFromEventDataIsTranslatedByItsEventType()
    {
        var notify = NewNotify();
        notify.AddNotifyToQueue(new EventsData { EventID = "gift", Username = "bob", Lang = "en" }, new Translation());
        var frames = Frames(30);

        var full = frames.First(f => f.alpha == 1f);
        // Text is upper-cased, and the name and message are coloured. The font is 20 × 0.75 = 15.
        Assert.Equal("<COLOR=#41A05EFF>BOB</COLOR> SENT <COLOR=#41A05EFF>A GIFT</COLOR> TODAY", full.text);
        Assert.Equal(15, full.style.fontSize);
        // The first frame drawn has alpha 00 in the colour tags, so the fade applies to the rich
        // text too.
        Assert.Contains("<COLOR=#41A05E00>BOB", frames.First(f => f.text != null).text);
    }

    [Fact]
    public void ClearedStoppedAndDisabledNoticesDrawNothing()
    {
        var notify = NewNotify();
        // a stopped notice is not shown again; the next one follows
        notify.AddNotifyToQueue("stopped", "info");
        notify.AddNotifyToQueue("next", "info");
        // 5 frames is 0.25 s, within the first notice's showing.
        Assert.Equal("stopped", Frames(5).Last().text);
        notify.StopCurrentNotify();
        Assert.Equal(new[] { "next" }, Shown(Frames(30)));
        // clearing the queue lets the notice on screen end; one added later is shown
        notify.AddNotifyToQueue("showing", "info");
        notify.AddNotifyToQueue("waiting", "info");
        Assert.Equal("showing", Frames(5).Last().text);
        notify.ClearNotifyQueue();
        Assert.Equal(new[] { "showing" }, Shown(Frames(30)));
        notify.AddNotifyToQueue("later", "info");
        Assert.Equal(new[] { "later" }, Shown(Frames(30)));

        notify.AddNotifyToQueue("a", "info");
        notify.AddNotifyToQueue("b", "info");
        Assert.Equal("a", Frames(5).Last().text);
        notify.ClearNotifyQueue();
        notify.StopCurrentNotify();
        // Clearing and then stopping leaves nothing to draw.
        Assert.All(Frames(40), f => Assert.Null(f.text));

        notify.AddNotifyToQueue("quiet", "hidden");
        notify.AddNotifyToQueue("c", "info");
        // The disabled type is skipped, and the next notice still follows.
        Assert.Equal(new[] { "c" }, Shown(Frames(90)));
    }

    [Fact]
    public void MathUtilityFindsGroundNearAPositionAndRandomValues()
    {
        var pos = new Vector3(0.5f, -0.5f, 0.5f);
        for (var i = 0; i < 20; i++)
        {
            // Twenty random tries, each checked the same way.
            var p = MathUtility.FindRandomSpawnPointNearPositionFixY(pos, 3f, 6f, 1f, LayerMask.GetMask("Default"));
            // on the ground (y = 0) raised by the offset, at the random point's whole-unit x/z
            Assert.Equal(1f, p.y);
            Assert.Equal((float)Math.Floor(p.x), p.x);
            Assert.Equal((float)Math.Floor(p.z), p.z);
            var flat = Vector3.Distance(new Vector3(p.x, 0, p.z), new Vector3(pos.x, 0, pos.z));
            // Flooring moves x and z by up to 1 each, so the flat distance can be off by up to √2;
            // 1.5 covers that.
            Assert.InRange(flat, 3f - 1.5f, 6f + 1.5f);
        }

        var v = MathUtility.GetRandomVector(new Vector3(-1, 2, 3), new Vector3(1, 4, 3));
        Assert.InRange(v.x, -1f, 1f);
        Assert.InRange(v.y, 2f, 4f);
        // Equal bounds for z give exactly that value.
        Assert.Equal(3f, v.z);

        var signs = Enumerable.Range(0, 200).Select(_ => MathUtility.GetSign()).Distinct().OrderBy(s => s);
        // 200 draws must give both signs and never 0.
        Assert.Equal(new[] { -1, 1 }, signs);

        var obj = new GameObject("obj").transform;
        var target = new GameObject("target").transform;
        target.position = new Vector3(10, 0, 0);
        MathUtility.LookAt(obj, target);
        // The target lies along +x, so forward must point right.
        Assert.True(Vector3.Distance(Vector3.right, obj.forward) < 1e-4f);
    }

    [Fact]
    public void UtilityUIColorsTextLoadsImagesAndScales()
    {
        UtilitySettings.BaseFolder = Base;
        // 65, 160 and 94 are 41, A0 and 5E in hex; 255 gives FF.
        Assert.Equal("<color=#41A05EFF>hi</color>", UtilityUI.GetColoredText("hi", new Color32(65, 160, 94, 255)));

        File.WriteAllBytes(Path.Combine(Base, "img.png"), Png(64, 32));
        var tex = UtilityUI.LoadImage("img.png");
        Assert.Equal((64, 32), (tex.width, tex.height));
        Assert.Throws<FileNotFoundException>(() => UtilityUI.LoadImage("missing.png"));

        // 1920 / 2560 = 0.75, and equal sizes give 1.
        Assert.Equal(0.75f, UtilityUI.CalcScreenFactor(2560, 1920));
        Assert.Equal(1f, UtilityUI.CalcScreenFactor(1440, 1440));
    }
}
