using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using EventsIO;
using ModHelper;
using Newtonsoft.Json.Linq;
using UnityEngine;
using valheim_mod;
using Xunit;

/// <summary>
/// The mod's settings, events, connection notices, reinit, hotkeys, key events and log end to
/// end: the plug-in as the host loads it, frames, and the companion app's websocket messages; then
/// every command line of commands.data on the local path.
/// </summary>
public class ModJobsTests
{
    private static string LogPath => Path.Combine(ModWorld.Folder, "interactive_mod_log.txt");

    /// <summary>What the action and the frames after it (dt 0.1) printed until the text was printed.</summary>
    private static string OutputUntil(string text, Action action)
    {
        var old = System.Console.Out;
        var writer = new StringWriter();
        System.Console.SetOut(writer);
        var synced = System.Console.Out; // writes from the socket's thread lock it
        string Printed() { lock (synced) return writer.ToString(); }
        try
        {
            action();
            ModWorld.FramesUntil(() => Printed().Contains(text), 0.1f);
        }
        finally { System.Console.SetOut(old); }
        return Printed();
    }

    private static int Count(string text, string pattern) => Regex.Matches(text, pattern).Count;

    /// <summary>The keys are held and down during one frame.</summary>
    private static void Press(params KeyCode[] keys)
    {
        StubEngine.Press(keys);
        StubEngine.RunFrame(0.1f);
    }

    private static GameObject Spawn(string prefab, Vector3 pos) =>
        UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), pos, Quaternion.identity);

    /// <summary>Runs a command line as the event of that id from user Bob runs it.</summary>
    private static bool RunEvent(string id, string line) =>
        InteractiveMod.console.RunCommand(line, new EventsData { EventID = id, Username = "Bob", Lang = "en" },
            InteractiveMod.ProcessStandardCommand);

    [Fact]
    public void ConfigMessageBecomesSettingsAndIsAllPlayersFalseActsOnTheLocalPlayerOnly()
    {
        ModWorld.Start();
        Spawn("Player", new Vector3(50f, 0f, 0f)); // another player's character
        try
        {
            ModWorld.UseSettings("{\"isAllPlayers\": false, \"hitpointsModifier\": 300}");
            Assert.False(InteractiveMod.Settings.isAllPlayers);
            Assert.Equal(300, InteractiveMod.Settings.hitpointsModifier);
            var local = ModWorld.Output(() => ModWorld.Run("test_spawn_projectile projectile_meteor"));
            Assert.Equal(1, Count(local, "projectile_meteor launched"));
            Assert.Contains("spawned projectile_meteor at (0.0, 1.0, 0.0)", local);
        }
        finally
        {
            ModWorld.UseSettings("{}");
        }
        var all = ModWorld.Output(() => ModWorld.Run("test_spawn_projectile projectile_meteor"));
        Assert.Equal(2, Count(all, "projectile_meteor launched"));
    }

    [Fact]
    public void EventsRunTheirCommandsWithTheEventsDataAndShowTheTranslatedNotice()
    {
        ModWorld.Start();
        if (Console.instance.IsCheatsEnabled())
            ModWorld.Start(); // the first load's world, where the mod turned cheats on already
        ModWorld.Connect();
        var output = OutputUntil("center message: Bob says hello", () =>
        {
            foreach (var line in new[] { "custom_spawn;Alice;en", "no_such_event;Alice;en", "chat_hello;Bob;en" })
                ModWorld.Sessions.Broadcast(ModWorld.Envelope("event", line));
        });
        // commands.data: "custom_spawn Boar 2 1 1 5 10", the spawns named after the event's user.
        Assert.Equal(2, Count(output, "spawned Boar"));
        Assert.Contains("[game] hud: Alice", output);
        Assert.Contains("[game] center message: Alice summons boars!", output);
        // The unknown id showed no notice; a line that is no mod command ran in the game's console
        // after devcommands.
        Assert.Equal(2, Count(output, "center message"));
        var say = output.IndexOf("[game] console: say Hello from the chat", StringComparison.Ordinal);
        Assert.InRange(output.IndexOf("[game] console: devcommands", StringComparison.Ordinal), 0, say);
    }

    [Fact]
    public void ConnectionNotices()
    {
        ModWorld.Start();
        var load = ModWorld.LoadOutput;
        Assert.True(load.IndexOf("world started") < load.IndexOf("[game] chat: Waiting until an integration"));
        Assert.Contains($"[game] chat: {BepInExPlugin.pluginName} connected!", load);
        ModWorld.Connect();
        // Frames of dt 0 keep the mod from retrying while the close is shown.
        var output = ModWorld.Output(() =>
        {
            foreach (var id in ModWorld.Sessions.IDs)
                ModWorld.Sessions.CloseSession(id);
            ModWorld.FramesUntil(() => !InteractiveMod.IsAppConnected, 0f);
            ModWorld.Frames(3, 0f);
        });
        Assert.Contains($"[game] chat: {BepInExPlugin.pluginName} disconnected!", output);
        Assert.Contains("[game] console: nonono", output);
        var settings = InteractiveMod.Settings;
        output = ModWorld.Output(() =>
        {
            ModWorld.Connect();
            ModWorld.FramesUntil(() => InteractiveMod.Settings != settings, 0.1f); // the answer to its request
            ModWorld.Frames(2);
        });
        Assert.Contains($"[game] chat: {BepInExPlugin.pluginName} connected!", output);
    }

    [Fact]
    public void LeavingTheGameReinitialisesTheMod()
    {
        ModWorld.Start();
        ModWorld.Run("custom_spawn Boar 1"); // a summon, drained every 1.8 s
        var console = InteractiveMod.console;
        NotifyController.instance.AddNotifyToQueue("left behind");
        var output = ModWorld.Output(() =>
        {
            UnityEngine.Object.Destroy(Game.instance.gameObject); // Game.OnDestroy
            ModWorld.Frames(30);
        });
        Assert.Contains("[game] left the game", output);
        Assert.DoesNotContain("Boar health", output);
        Assert.DoesNotContain("left behind", output);
        Assert.NotSame(console, InteractiveMod.console);
        Assert.Contains("player model", ModWorld.Output(() => ModWorld.Run("change_model")));
        StubWorld.Stop();
    }

    [Fact]
    public void DebugHotkeysReinitKillAllAndDumpToTheLog()
    {
        ModWorld.Start();
        Spawn("Boar", new Vector3(3f, 0f, 0f));
        var console = InteractiveMod.console;
        var output = ModWorld.Output(() =>
        {
            Press(KeyCode.Home);
            Press(KeyCode.Keypad9);
            Press(KeyCode.LeftControl, KeyCode.Keypad4);
            Press(KeyCode.LeftControl, KeyCode.Keypad7);
            Press(KeyCode.LeftControl, KeyCode.Keypad8);
        });
        Assert.NotSame(console, InteractiveMod.console);
        Assert.Contains("[game] Boar died", output);
        ((BufferedLogger)LoggerFactory.Logger).Flush();
        var log = File.ReadAllText(LogPath);
        Assert.Contains("env list:\nClear\n", log);
        Assert.Contains("prefab names list:\nWood\n", log);
        Assert.Contains("net prefab names list:\nPlayer\n", log);
        Assert.Contains("net status effect names list:\nRested\n", log);
        Assert.Contains("Close to others: True", log);
    }

    [Fact]
    public void CtrlKeypad5RunsTheEventsOfTheKeyEventsFile()
    {
        ModWorld.Start();
        var path = Path.Combine(ModWorld.Folder, "key_events.txt");
        File.WriteAllText(path, "change_model;Carol;en\nplayer_addskill;Dave;en\n");
        string output;
        try
        {
            output = OutputUntil("center message: Dave trains running", () =>
            {
                Press(KeyCode.Keypad5); // without Ctrl: nothing
                ModWorld.Frames(1);
                Press(KeyCode.LeftControl, KeyCode.Keypad5);
            });
        }
        finally
        {
            File.Delete(path);
        }
        Assert.Equal(1, Count(output, "player model"));
        Assert.Contains("[game] player skill Run +1", output);
        Assert.Contains("[game] center message: Carol changes the player's look", output);
    }

    [Fact]
    public void BufferedLogLinesReachTheLogFileWithinFiveSecondsOfFrames()
    {
        ModWorld.Start();
        var logger = (BufferedLogger)LoggerFactory.Logger;
        logger.Flush();
        var marker = "marker " + Guid.NewGuid();
        logger.Log(marker);
        Assert.DoesNotContain(marker, File.ReadAllText(LogPath));
        ModWorld.Frames(51); // 5.1 s
        Assert.Contains(marker, File.ReadAllText(LogPath));
    }

    [Fact]
    public void EveryCommandOfCommandsDataHasItsEffectOnTheLocalPath()
    {
        var front = @"spawned \w+ at \(0\.0, 1\.0, 3\.0\)";
        // Per event id of commands.data: what must be there first, and the effect.
        var setups = new Dictionary<string, Action<Player>>
        {
            ["kill_all"] = p => Spawn("Boar", new Vector3(3f, 0f, 0f)),
            ["items_removedrops"] = p => Spawn("Wood", new Vector3(0f, 0f, 2f)),
            ["full_heal_and_stamina"] = p => { p.SetHealth(50f); p.AddStamina(-50f); },
        };
        var checks = new Dictionary<string, Func<string, Player, bool>>
        {
            ["custom_spawn"] = (o, p) => Count(o, "spawned Boar") == 2 && o.Contains("hud: Bob"),
            ["custom_spawn_animal"] = (o, p) => Count(o, "spawned Deer") == 2,
            ["spawn_in_water"] = (o, p) => Count(o, @"spawned Neck at \(2\d\.") == 2, // water: 20 < x < 30
            ["change_model"] = (o, p) => o.Contains("player model 0 -> 1"),
            ["kill_all"] = (o, p) => o.Contains("Boar died"),
            ["god_mod"] = (o, p) => p.InGodMode(),
            ["weather"] = (o, p) => o.Contains("weather: Rain"),
            ["weather_roots"] = (o, p) => o.Contains("weather: GDKing"),
            ["acid_rain"] = (o, p) => o.Contains("weather: Bonemass"),
            ["meteor_rain"] = (o, p) => o.Contains("weather: Ashrain"),
            ["status_effect"] = (o, p) => o.Contains("player status effect Rested"),
            ["status_effect_poison"] = (o, p) => o.Contains("spawned oozebomb_explosion at (0.0, 0.0, 0.0)"),
            ["status_effect_burning"] = (o, p) => o.Contains("spawned aoe_nova at (0.0, 0.0, 0.0)"),
            ["status_effect_clear"] = (o, p) => o.Contains("player status effects cleared"),
            ["test_spawn_projectile"] = (o, p) => o.Contains("projectile_meteor launched"),
            ["spawn_meteor"] = (o, p) => o.Contains("projectile_meteor launched"),
            ["spawn_fx"] = (o, p) => o.Contains("spawned vfx_ghost_death at (0.0, 1.0, 0.0)"),
            ["spawn_single_fx"] = (o, p) => o.Contains("spawned vfx_offering at (0.0, 1.0, 0.0)"),
            ["spawn_damage_fx"] = (o, p) => o.Contains("spawned aoe_nova at (0.0, 1.0, 0.0)"),
            ["repair_all"] = (o, p) => p.GetInventory().GetAllItems().TrueForAll(i => i.m_durability == 100f),
            ["give_item"] = (o, p) => o.Contains("spawned Wood at (0.0, 1.0, 3.0)"),
            ["give_item_inv"] = (o, p) => o.Contains("inventory +50 Coins"),
            ["give_random_item"] = (o, p) => Count(o, front) == 1,
            ["items_rain"] = (o, p) => Regex.IsMatch(o, @"spawned (Wood|Stone|Coins) at \([-\d.]+, 13\.0,"),
            ["items_removedrops"] = (o, p) => o.Contains("destroyed Wood"),
            ["drop_inventory"] = (o, p) => o.Contains("inventory -20 Wood (dropped)") && p.GetInventory().GetAllItems().Count == 0,
            ["spawn_road"] = (o, p) => o.Contains("spawned paved_road"),
            ["full_heal_and_stamina"] = (o, p) => o.Contains("player health 50 -> 100") && o.Contains("player stamina 50 -> 100"),
            ["change_speed"] = (o, p) => o.Contains("player run speed 7 -> 14"),
            ["player_recall"] = (o, p) => o.Contains("console: recall"),
            ["player_addskill"] = (o, p) => o.Contains("player skill Run +1 = 2"),
            ["player_skiptime"] = (o, p) => o.Contains("-> 1020"),
            ["tier_enemy"] = (o, p) => Count(o, "spawned Boar") == 1, // tier 1: no armour
            ["chat_hello"] = (o, p) => o.Contains("console: say Hello from the chat"),
        };
        var commands = JObject.Parse(File.ReadAllText(Path.Combine(ModWorld.Folder, "commands.data")));
        ModWorld.Start();
        ModWorld.UseSettings("{\"isAllPlayers\": false}");
        var failed = new List<string>();
        try
        {
            foreach (var command in commands.Properties())
            {
                var player = ModWorld.Start();
                Assert.False(InteractiveMod.Settings.isAllPlayers);
                if (setups.TryGetValue(command.Name, out var setup))
                    setup(player);
                var ran = false;
                var output = ModWorld.Output(() =>
                {
                    ran = RunEvent(command.Name, (string)command.Value);
                    ModWorld.Frames(30);
                });
                if (!ran || !checks.TryGetValue(command.Name, out var check) || !check(output, player))
                    failed.Add($"{command.Name}: {command.Value}");
            }
        }
        finally
        {
            ModWorld.UseSettings("{}");
        }
        Assert.Empty(failed);
        Assert.Equal(checks.Count, commands.Count);
    }
}
