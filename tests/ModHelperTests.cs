/*
 * Tests the helper data classes: translations from JSON and from the langs.data line format, the
 * event manager that gathers IEvent implementations by interface, enum and bool parsing, the line
 * logger, settings loading and the JSON reader. The marker interfaces and event classes at the top
 * give HelperEventManager known implementations to find. FreshBaseFolder points the static
 * UtilitySettings.BaseFolder at a new temp folder for tests that use files there. The top-level
 * ListLogger collects logged objects into a caller-owned list for assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModHelper;
using ModHelper.Interfaces;
using Xunit;

/// <summary>
/// The two alpha events are expected to be the only IAlphaEvent implementations the manager finds.
/// </summary>
public interface IAlphaEvent : IEvent { }
public class AlphaSpawn : IAlphaEvent { public string Id => "alpha_spawn"; public bool Execute() => true; }
public class AlphaHeal : IAlphaEvent { public string Id => "alpha_heal"; public bool Execute() => true; }
/// <summary>
/// These two ids differ only in case, to show the manager keeps one when ids clash.
/// </summary>
public interface IDupEvent : IEvent { }
public class DupLower : IDupEvent { public string Id => "dup"; public bool Execute() => true; }
public class DupUpper : IDupEvent { public string Id => "DUP"; public bool Execute() => true; }

/// <summary>
/// These defaults must survive when JSON omits a field or can't be read: name "default", level 3.
/// </summary>
public class TestSettings
{
    public string name = "default";
    public int level = 3;
}

public class ModHelperTests
{
    /// <summary>
    /// A byte-based enum, which the parser reads by name, unlike int-based ones.
    /// </summary>
    enum ByteEnum : byte { First, Second }

    /// <summary>A manager handing out a fixed list, to feed HelperEventManager's copy constructor.</summary>
    class ListManager : IEventManager<IEvent>
    {
        public List<IEvent> Events = new List<IEvent>();
        /// <summary>
        /// GetEvent always returns null; only the collection is read.
        /// </summary>
        public IEvent GetEvent(string eventID, bool isLogError = false) => null;
        public IEnumerable<IEvent> GetEventsCollection() => Events;
    }

    /// <summary>
    /// Each call makes a new GUID-named temp folder and leaves it in place, with BaseFolder still
    /// pointing at it after the test.
    /// </summary>
    static string FreshBaseFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "modhelper_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        UtilitySettings.BaseFolder = dir;
        return dir;
    }

    /// <summary>
    /// Lookup trims and ignores case, so "HELLO " finds hello, and the language can be an enum or a
    /// code string.
    /// </summary>
    [Fact]
    public void FormattedTranslationsComeFromJsonFileAndString()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "{\"hello\": {\"ru\": \"привет\", \"en\": \"hi\"}}");
        var trans = new HelperLanguagesFormatted(null);
        trans.InitFromFile(path);
        Assert.Equal("hi", trans.GetTrans("HELLO ", Languages.en));
        Assert.Equal("привет", trans.GetTrans("hello", "ru"));
        trans.InitFromString("{\"bye\": {\"ru\": \"пока\", \"en\": \"bye\"}}");
        Assert.Equal("пока", trans.GetTrans("bye", Languages.ru));
    }

    [Fact]
    public void FormattedTranslationRules()
    {
        var trans = new HelperLanguagesFormatted(null);
        Assert.Equal("trans_error", trans.GetTrans("hello", "en")); // nothing loaded yet
        trans.InitFromString("{\"hello\": {\"ru\": \"привет\", \"en\": \"hi\"}}");
        // An id not in the loaded data also yields "trans_error".
        Assert.Equal("trans_error", trans.GetTrans("missing", "en"));
        Assert.Equal("hi", trans.GetTrans("hello", "de")); // an unknown language falls to English
        trans.InitFromString("not json");
        Assert.Equal("trans_error", trans.GetTrans("hello", "en")); // a failed load drops the old one
    }

    /// <summary>
    /// Each line is key=ru text%lang%en text, and both CRLF and LF endings work. A blank line is
    /// skipped and spaces around the parts are trimmed, so "bye = пока%lang%bye" gives the key bye.
    /// Lookup ignores case.
    /// </summary>
    [Fact]
    public void LanguagesComeFromLangsDataInBaseFolder()
    {
        var dir = FreshBaseFolder();
        File.WriteAllText(Path.Combine(dir, "langs.data"), "hello=привет%lang%hi\r\n\r\nbye = пока%lang%bye\n");
        var trans = new HelperLanguages(null);
        Assert.Equal("привет", trans.GetTrans("Hello", Languages.ru));
        Assert.Equal("bye", trans.GetTrans("bye", "en"));
    }

    /// <summary>
    /// After the key and '=', a line must split into exactly two non-empty texts. half, plain,
    /// three and the line without '=' are skipped, while ok still loads.
    /// </summary>
    [Fact]
    public void LanguagesRejectItemsNotInTheLangForm()
    {
        var dir = FreshBaseFolder();
        File.WriteAllText(Path.Combine(dir, "langs.data"),
            "ok=да%lang%yes\nhalf=только%lang%\nplain=text\nthree=a%lang%b%lang%c\nno equals sign\n");
        var trans = new HelperLanguages(null);
        Assert.Equal("yes", trans.GetTrans("ok", "en"));
        foreach (var key in new[] { "half", "plain", "three", "missing" })
            Assert.Equal("trans_error", trans.GetTrans(key, "en"));
        // A langs file that doesn't exist leaves every lookup at "trans_error".
        Assert.Equal("trans_error", new HelperLanguages(null, "absent.data").GetTrans("ok", "en"));
    }

    /// <summary>
    /// Lookup trims and ignores case, and a missing id returns null even with error logging on and
    /// a null logger. Given another manager, only its events implementing IAlphaEvent are kept, as
    /// the same instances, so DupLower is dropped.
    /// </summary>
    [Fact]
    public void EventManagerFindsEventsByIdInAnyCaseAndFiltersAnotherManager()
    {
        var manager = new HelperEventManager<IAlphaEvent>(null);
        Assert.Equal(new[] { "alpha_heal", "alpha_spawn" }, manager.GetEventsCollection().Select(e => e.Id).OrderBy(s => s));
        Assert.IsType<AlphaSpawn>(manager.GetEvent(" ALPHA_Spawn "));
        Assert.Null(manager.GetEvent("missing", true));

        var heal = new AlphaHeal();
        var other = new ListManager { Events = { heal, new DupLower() } };
        var filtered = new HelperEventManager<IAlphaEvent>(null, other);
        Assert.Same(heal, Assert.Single(filtered.GetEventsCollection()));
    }

    /// <summary>
    /// dup and DUP clash once case is ignored. The manager logs an error starting
    /// "HelperEventManager error", keeps a single event, and any casing finds it.
    /// </summary>
    [Fact]
    public void EventManagerSurvivesADuplicateIdKeepingOneOfThem()
    {
        var log = new List<object>();
        var manager = new HelperEventManager<IDupEvent>(new ListLogger(log));
        var only = Assert.Single(manager.GetEventsCollection());
        Assert.Same(only, manager.GetEvent("Dup"));
        Assert.Contains(log, l => l.ToString().StartsWith("HelperEventManager error"));
    }

    [Fact]
    public void ParseReadsEnumsAndBools()
    {
        // "1" parses to Languages.en, and bool text is read without regard to case.
        var parse = new HelperParse();
        Assert.True(parse.TryParseEnum("1", out Languages lang));
        Assert.Equal(Languages.en, lang);
        Assert.True(parse.TryParseBool("TRUE", out bool b));
        Assert.True(b);
    }

    [Fact]
    public void ParseEnumByNumberOrByNameByUnderlyingTypeAndBoolByNumber()
    {
        // An int-based enum parses only from a defined number, so "en" and the undefined 7 both
        // fail. On failure the out value is the fallback given, or Languages.ru when none is
        // given.
        var parse = new HelperParse();
        // int-based: by number only, defined values only
        Assert.False(parse.TryParseEnum("en", out Languages lang, Languages.en));
        Assert.Equal(Languages.en, lang);
        Assert.False(parse.TryParseEnum("7", out lang));
        Assert.Equal(Languages.ru, lang);
        // byte-based: by name only, any case
        Assert.True(parse.TryParseEnum("SECOND", out ByteEnum be));
        Assert.Equal(ByteEnum.Second, be);
        Assert.False(parse.TryParseEnum("1", out be));

        // Bools also parse from numbers, with nonzero meaning true. "yes" fails and yields the
        // fallback true.
        Assert.True(parse.TryParseBool("2", out bool b) && b);
        Assert.True(parse.TryParseBool("0", out b) && !b);
        Assert.False(parse.TryParseBool("yes", out b, true));
        Assert.True(b);
    }

    /// <summary>
    /// HelperLog writes each call at once, unbuffered. Each line is an H:MM:SS or HH:MM:SS time, a
    /// space and the object's text, so Log(42) gives "42".
    /// </summary>
    [Fact]
    public void LogAppendsTimestampedLinesInBaseFolderAndClears()
    {
        var dir = FreshBaseFolder();
        var log = new HelperLog("log.txt");
        log.Log("first");
        log.Log(42);
        var lines = File.ReadAllLines(Path.Combine(dir, "log.txt"));
        Assert.Equal(2, lines.Length);
        Assert.Matches(@"^\d{1,2}:\d\d:\d\d first$", lines[0]);
        Assert.Matches(@"^\d{1,2}:\d\d:\d\d 42$", lines[1]);
        log.LogClear();
        Assert.Equal("", File.ReadAllText(Path.Combine(dir, "log.txt")));
    }

    /// <summary>
    /// Fields missing from settings.txt keep their class defaults, so level stays 3.
    /// </summary>
    [Fact]
    public void SettingsLoadFromSettingsTxtInBaseFolder()
    {
        var dir = FreshBaseFolder();
        File.WriteAllText(Path.Combine(dir, "settings.txt"), "{\"name\": \"from file\"}");
        var settings = UtilitySettings.LoadSettings<TestSettings>(null);
        Assert.Equal(("from file", 3), (settings.name, settings.level));
    }

    /// <summary>
    /// A missing file logs "File not found". Both a missing file and a broken one (read here with a
    /// null logger) give an instance holding the defaults.
    /// </summary>
    [Fact]
    public void SettingsFallBackToDefaultsWhenMissingOrBroken()
    {
        var dir = FreshBaseFolder();
        var log = new List<object>();
        var missing = UtilitySettings.LoadSettings<TestSettings>(new ListLogger(log));
        Assert.Equal(("default", 3), (missing.name, missing.level));
        Assert.Contains(log, l => l.ToString().Contains("File not found"));

        File.WriteAllText(Path.Combine(dir, "settings.txt"), "{ broken");
        var broken = UtilitySettings.LoadSettings<TestSettings>(null);
        Assert.Equal(("default", 3), (broken.name, broken.level));
    }

    /// <summary>
    /// The reader fills public fields from a file and builds a dictionary from a string.
    /// </summary>
    [Fact]
    public void JsonReadsObjectsFromFileAndString()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "{\"name\": \"file\", \"level\": 7}");
        var json = UtilityJson.Generate(null);
        var fromFile = json.FromFile<TestSettings>(path);
        Assert.Equal(("file", 7), (fromFile.name, fromFile.level));
        var fromString = json.FromString<Dictionary<string, int>>("{\"a\": 1, \"b\": 2}");
        Assert.Equal(2, fromString["b"]);
    }
}

/// <summary>Collects logged objects for assertions.</summary>
public class ListLogger : ILogger
{
    readonly List<object> lines;
    public ListLogger(List<object> lines) { this.lines = lines; }
    /// <summary>
    /// Locks the shared list around each change, so logging from several threads can't interleave
    /// on it.
    /// </summary>
    public void Log(object obj) { lock (lines) lines.Add(obj); }
    public void LogClear() { lock (lines) lines.Clear(); }
}
