/*
 * Exercises the helper runtime classes (the schedule manager's timers and periodic tasks, the
 * command console, the buffered file logger, the formatted command map and item groups) against a
 * private temp folder. Each test instance makes a fresh folder in its constructor and points the
 * static UtilitySettings.BaseFolder at it. Dispose restores the old value and deletes the folder,
 * so classes that read files find only what the test wrote. ScheduleManager tests drive time
 * purely through OnUpdate deltas in seconds. The console tests use fake commands that record the
 * args and data they receive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EventsIO;
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using Xunit;

public class ModHelperClassesTests : IDisposable
{
    /// <summary>
    /// Keeps each logged object's ToString, with null staying null, so tests can search the text.
    /// Inside this class it hides the top-level ListLogger that takes a shared list.
    /// </summary>
    class ListLogger : ILogger
    {
        public readonly List<string> lines = new List<string>();
        public void Log(object obj) { lines.Add(obj?.ToString()); }
        public void LogClear() { lines.Clear(); }
    }

    /// <summary>
    /// Both Execute overloads record the args, but only the data overload stores the data and
    /// returns withData, so a true result with withData set shows the data path ran.
    /// IsValidCommandArgs accepts at most two args.
    /// </summary>
    class Cmd : IConsoleCommandWithData
    {
        public string id = "cmd";
        public bool withData;
        public List<string> gotArgs;
        public IEventsData gotData;
        public bool ran;
        public string Id => id;
        public bool Execute(IEnumerable<string> args) { ran = true; gotArgs = args.ToList(); return true; }
        public bool Execute(IEnumerable<string> args, IEventsData data) { ran = true; gotArgs = args.ToList(); gotData = data; return withData; }
        public bool IsValidCommandArgs(IEnumerable<string> args) { return args.Count() <= 2; }
    }

    /// <summary>
    /// This command takes no event data and always returns false. It throws when an arg is "boom",
    /// to check that a throwing command doesn't escape RunCommand.
    /// </summary>
    class PlainCmd : IConsoleCommand
    {
        public List<string> gotArgs;
        public string Id => "plain";
        public bool Execute(IEnumerable<string> args) { gotArgs = args.ToList(); if (gotArgs.Contains("boom")) throw new Exception("boom"); return false; }
        public bool IsValidCommandArgs(IEnumerable<string> args) { return true; }
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this captures the setting before the
    /// temp folder is swapped in, and Dispose can put it back.
    /// </summary>
    readonly string oldBase = UtilitySettings.BaseFolder;
    /// <summary>
    /// A GUID-named folder under the system temp path, unique to each test instance.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "mh_" + Guid.NewGuid().ToString("N"));
    readonly ListLogger logger = new ListLogger();

    public ModHelperClassesTests()
    {
        Directory.CreateDirectory(dir);
        UtilitySettings.BaseFolder = dir;
    }

    public void Dispose()
    {
        UtilitySettings.BaseFolder = oldBase;
        // The recursive delete also removes any files the test left in the folder.
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// rain lasts 1 s, and appending 2 s under the same id stretches it to 3 s while keeping only
    /// the first finish action. At 1.5 s the task still exists, at 2.5 s it hasn't fired, and at
    /// 3.5 s first is 1, second stays 0 and the task is gone. The two timers with no id are not
    /// merged: both fire by 1.5 s.
    /// </summary>
    [Fact]
    public void TimerAppendedUnderRunningIdAddsDurationAndNullIdsAreIndependent()
    {
        var sm = new ScheduleManager(logger);
        int first = 0, second = 0, anonymous = 0;
        sm.AppendTimerTask(new TimerTaskData { id = "rain", duration = 1f, finishAction = () => first++ });
        sm.AppendTimerTask(new TimerTaskData { id = "rain", duration = 2f, finishAction = () => second++ }, false);
        sm.NewTimerTask(new TimerTaskData { duration = 1f, finishAction = () => anonymous++ }, false);
        sm.NewTimerTask(new TimerTaskData { duration = 1f, finishAction = () => anonymous++ }, false);
        sm.OnUpdate(1.5f);
        Assert.Equal(2, anonymous);
        Assert.True(sm.IsTaskExists("rain"));
        sm.OnUpdate(1f);
        Assert.Equal(0, first);
        sm.OnUpdate(1f);
        Assert.Equal((1, 0), (first, second));
        Assert.False(sm.IsTaskExists("rain"));
    }

    /// <summary>
    /// The first 0.3 s update is under one 0.4 s period, so road is still 0. road then fires once
    /// per 0.4 s update for 3 triggers and ends, and since the count stops at 3 the appended +100
    /// action never runs. triggerTimes 0 makes short end without running, while the zero-period
    /// frame task runs on every update (1 + 10 = 11) and stays registered.
    /// </summary>
    [Fact]
    public void PeriodicTaskRunsItsTriggersThenEnds()
    {
        var sm = new ScheduleManager(logger);
        int road = 0, none = 0, frames = 0;
        sm.AppendPeriodicTask(new PeriodicTaskData { id = "road", period = 0.4f, triggerTimes = 2, isInfiniteRepeates = false, periodicAction = () => road++ });
        // Appending under the running id adds its triggers: 2 + 1.
        sm.AppendPeriodicTask(new PeriodicTaskData { id = "road", period = 0.4f, triggerTimes = 1, isInfiniteRepeates = false, periodicAction = () => road += 100 });
        sm.AppendPeriodicTask(new PeriodicTaskData { id = "short", period = 0.4f, triggerTimes = 0, isInfiniteRepeates = false, periodicAction = () => none++ });
        sm.NewPeriodicTask(new PeriodicTaskData { id = "frame", period = 0, periodicAction = () => frames++ });
        sm.OnUpdate(0.3f);
        Assert.Equal(0, road);
        for (int i = 0; i < 10; i++)
            sm.OnUpdate(0.4f);
        Assert.Equal((3, 0, 11), (road, none, frames));
        Assert.False(sm.IsTaskExists("road"));
        Assert.False(sm.IsTaskExists("short"));
        Assert.True(sm.IsTaskExists("frame"));
    }

    /// <summary>
    /// FinishAllImmediatly runs the pending init timer's finish action once, right away. The late
    /// task that this action adds is dropped together with waves, so the 200 s update runs nothing
    /// periodic and no id remains.
    /// </summary>
    [Fact]
    public void FinishAllImmediatlyRunsPendingTimersAndDropsEverything()
    {
        var sm = new ScheduleManager(logger);
        int finished = 0, periodic = 0;
        sm.NewPeriodicTask(new PeriodicTaskData { id = "waves", period = 0, periodicAction = () => periodic++ });
        sm.NewTimerTask(new TimerTaskData
        {
            id = "init", duration = 100f, finishAction = () =>
            {
                finished++;
                sm.NewPeriodicTask(new PeriodicTaskData { id = "late", period = 0, periodicAction = () => periodic++ });
            }
        });
        sm.FinishAllImmediatly();
        sm.OnUpdate(200f);
        Assert.Equal((1, 0), (finished, periodic));
        Assert.False(sm.IsTaskExists("waves") || sm.IsTaskExists("init") || sm.IsTaskExists("late"));
    }

    /// <summary>
    /// Both zero-period tasks run once on the first 0.5 s update. On the second, the three 1 s
    /// timers finish and end's action stops a and removes b before they run again, so each count
    /// stays 1. The first timer throws; its message is logged, and the timers after it, including
    /// after, still finish.
    /// </summary>
    [Fact]
    public void FinishActionsStopPeriodicTasksAndAFailingActionStopsNoOther()
    {
        var sm = new ScheduleManager(logger);
        int a = 0, b = 0, after = 0;
        sm.NewPeriodicTask(new PeriodicTaskData { id = "a", period = 0, periodicAction = () => a++ }, false);
        sm.NewPeriodicTask(new PeriodicTaskData { id = "b", period = 0, periodicAction = () => b++ }, false);
        sm.NewTimerTask(new TimerTaskData { duration = 1f, finishAction = () => throw new InvalidOperationException("bad") });
        sm.NewTimerTask(new TimerTaskData
        {
            id = "end", duration = 1f, finishAction = () =>
            {
                sm.FinishImmediatlyPeriodicTask("a");
                sm.RemovePeriodicTask("b");
            }
        });
        sm.NewTimerTask(new TimerTaskData { duration = 1f, finishAction = () => after++ });
        sm.OnUpdate(0.5f);
        sm.OnUpdate(0.5f);
        sm.OnUpdate(0.5f);
        Assert.Equal((1, 1, 1), (a, b, after));
        Assert.False(sm.IsTaskExists("a") || sm.IsTaskExists("b"));
        Assert.Contains(logger.lines, l => l.Contains("bad"));
    }

    /// <summary>
    /// Two commands share the id "cmd", and the args and data are expected on withData, the later
    /// registration. The double space in "cmd  10 x" yields no empty arg. A command without data
    /// support gets only its args and RunCommand returns its false result; a command that throws
    /// also yields false.
    /// </summary>
    [Fact]
    public void ConsoleDispatchesWithAndWithoutEventData()
    {
        var console = new UtilityConsole(logger);
        var withData = new Cmd { withData = true };
        var plain = new PlainCmd();
        console.RegisterCommand(new Cmd());
        console.RegisterCommand(withData);
        console.RegisterCommand(plain);
        var data = new EventsData { EventID = "e", Username = "Bob", Lang = "en" };
        Assert.True(console.RunCommand("cmd  10 x", data, null));
        Assert.Equal(new[] { "10", "x" }, withData.gotArgs);
        Assert.Same(data, withData.gotData);
        Assert.False(console.RunCommand("plain a", data, null));
        Assert.Equal(new[] { "a" }, plain.gotArgs);
        Assert.False(console.RunCommand("plain boom", data, null));
    }

    /// <summary>
    /// Cmd accepts at most two args, so three make the line invalid, and RunCommand refuses it
    /// without calling Execute. A blank line or a null line is rejected too.
    /// </summary>
    [Fact]
    public void ConsoleRejectsInvalidArgsAndEmptyLines()
    {
        var console = new UtilityConsole(logger);
        var cmd = new Cmd();
        console.RegisterCommand(cmd);
        Assert.False(console.IsValidCommandLine("cmd 1 2 3"));
        Assert.False(console.RunCommand("cmd 1 2 3", null, s => { }));
        Assert.False(cmd.ran);
        Assert.True(console.IsValidCommandLine("cmd 1 2"));
        Assert.False(console.IsValidCommandLine(" "));
        Assert.False(console.RunCommand(null, null, s => { }));
    }

    /// <summary>
    /// No command has the id spawn, yet the line counts as valid. RunCommand passes the whole
    /// unsplit line to the standard callback and returns true.
    /// </summary>
    [Fact]
    public void ConsoleHandsUnknownLinesToTheStandardCommand()
    {
        var console = new UtilityConsole(logger);
        console.RegisterCommand(new Cmd());
        var standard = new List<string>();
        Assert.True(console.IsValidCommandLine("spawn Troll 2"));
        Assert.True(console.RunCommand("spawn Troll 2", null, standard.Add));
        Assert.Equal(new[] { "spawn Troll 2" }, standard);
    }

    /// <summary>
    /// With a buffer of three, nothing reaches dir/log.txt until the third logged line;
    /// LogDebugInfo lines neither count nor appear. Each written line ends with a space and the
    /// text. Flush appends the pending fourth line after the first three, and LogClear empties the
    /// file.
    /// </summary>
    [Fact]
    public void BufferedLoggerWritesWhenFullAndOnFlushAndDropsDebugLines()
    {
        var path = Path.Combine(dir, "log.txt");
        var log = new BufferedLogger(3, "log.txt");
        log.Log("one");
        log.LogDebugInfo("hidden");
        log.Log("two");
        Assert.False(File.Exists(path));
        log.Log("three");
        Assert.Equal(3, File.ReadAllLines(path).Length);
        Assert.EndsWith(" one", File.ReadAllLines(path)[0]);
        log.Log("four");
        log.Flush();
        Assert.EndsWith(" four", File.ReadAllLines(path)[3]);
        log.LogClear();
        Assert.Equal("", File.ReadAllText(path));
    }

    /// <summary>
    /// The file maps event ids to command lines, and lookup trims and ignores case, so "
    /// spawn_troll " finds Spawn_Troll. Loading a file that isn't there leaves an empty map,
    /// returns null for old ids and logs something.
    /// </summary>
    [Fact]
    public void CommandManagerMapsEventIdsAndAMissingFileLeavesItEmpty()
    {
        var path = Path.Combine(dir, "commands.data");
        File.WriteAllText(path, "{\"Spawn_Troll\": \"spawn Troll 1\", \"rain\": \"meteor_rain 20000\"}");
        var cm = new HelperCommandManagerFormatted(logger);
        cm.InitFromFile(path);
        Assert.Equal("spawn Troll 1", cm.GetCommandData(" spawn_troll "));
        Assert.Equal(2, cm.GetCommands().Length);

        cm.InitFromFile(Path.Combine(dir, "missing.data"));
        Assert.Empty(cm.GetCommands());
        Assert.Null(cm.GetCommandData("rain"));
        Assert.NotEmpty(logger.lines);
    }

    /// <summary>
    /// Groups are read from the items folder under the base folder, and with no such folder the
    /// result is empty. Each file becomes a group named after the file without its extension. Blank
    /// lines are skipped and entries are trimmed.
    /// </summary>
    [Fact]
    public void ItemGroupsComeFromFilesInTheItemsFolder()
    {
        Assert.Empty(HelperGroups.GenerateGroupsFromFiles("items", null, logger));
        Directory.CreateDirectory(Path.Combine(dir, "items"));
        File.WriteAllLines(Path.Combine(dir, "items", "weapons.txt"), new[] { "SwordIron", "", " AxeBronze " });
        var groups = HelperGroups.GenerateGroupsFromFiles("items", null, logger);
        Assert.Equal(new[] { "weapons" }, groups.Keys);
        Assert.Equal(new[] { "SwordIron", "AxeBronze" }, groups["weapons"]);
    }
}
