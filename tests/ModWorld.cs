using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EventsIO;
using UnityEngine;
using valheim_mod;
using WebSocketSharp;
using WebSocketSharp.Server;

/// <summary>
/// Test helper: the plug-in loaded once per run as the host loads it (a GameObject with
/// BepInExPlugin: Awake, then Start on the first frame; Harmony patches must be applied once), a
/// companion app server on 127.0.0.1 at the port written to ChaosWebSocketConfig.txt in the
/// plug-in's folder, debug mode on (a .debug file), and a fresh game world for each test.
/// </summary>
public static class ModWorld
{
    public const string Room = "/valheim";
    public static string Folder => Path.GetDirectoryName(typeof(BepInExPlugin).Assembly.Location);
    public static int Port;
    public static WebSocketServer Server;
    /// <summary>What the server answers to the mod's config request.</summary>
    public static string SettingsJson = "{}";
    /// <summary>What was printed from loading the plug-in until its first connection.</summary>
    public static string LoadOutput;
    private static GameObject plugin;

    public class AppBehavior : WebSocketBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.Data.Contains("\"config\""))
                Send(Envelope("config", SettingsJson));
        }
    }

    public static string Envelope(string type, string data) =>
        Newtonsoft.Json.JsonConvert.SerializeObject(new { type, data });

    public static WebSocketSessionManager Sessions => Server.WebSocketServices[Room].Sessions;

    /// <summary>Loads the plug-in on the first call; then leaves the world, if any, and starts a new one.</summary>
    public static Player Start()
    {
        if (plugin == null)
        {
            LoadOutput = Output(() =>
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                File.WriteAllText(Path.Combine(Folder, "ChaosWebSocketConfig.txt"), Port.ToString());
                // Debug mode (debug log lines and hotkeys) is read once, when the plug-in loads.
                File.WriteAllText(Path.Combine(Folder, ".debug"), "");
                Server = new WebSocketServer(IPAddress.Loopback, Port);
                Server.AddWebSocketService<AppBehavior>(Room);
                Server.Start();
                plugin = new GameObject("plugin");
                UnityEngine.Object.DontDestroyOnLoad(plugin);
                plugin.AddComponent<BepInExPlugin>();
                StubEngine.RunFrame(0.01f);
                StubWorld.Start();
                Connect();
                Frames(3);
            });
            return Player.m_localPlayer;
        }
        // Other tests point BaseFolder elsewhere, and may have left the game (StubEngine.Reset)
        // while they did: the mod reinitialises from its own folder when this leaves the game.
        ModHelper.UtilitySettings.BaseFolder = Folder;
        if (Game.instance == null)
            StubWorld.Start();
        StubWorld.Stop();
        return StubWorld.Start();
    }

    /// <summary>Runs frames of dt until the condition holds (at most 15 s of real time).</summary>
    public static void FramesUntil(Func<bool> condition, float dt = 1f)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > 15)
                throw new TimeoutException("condition not reached");
            StubEngine.RunFrame(dt);
            Thread.Sleep(10);
        }
    }

    public static void Frames(int count, float dt = 0.1f)
    {
        for (var i = 0; i < count; i++)
            StubEngine.RunFrame(dt);
    }

    /// <summary>Frames until the mod is connected to the server (it retries every 8 s of frames).</summary>
    public static void Connect() => FramesUntil(() => InteractiveMod.IsAppConnected && Sessions.Count > 0);

    /// <summary>The companion app sends a config message; frames run until the mod holds it.</summary>
    public static void UseSettings(string json)
    {
        Connect();
        // Until the answer to the mod's own request is in, Settings is a new default at each read.
        FramesUntil(() => InteractiveMod.Settings == InteractiveMod.Settings, 0.01f);
        var before = InteractiveMod.Settings;
        Sessions.Broadcast(Envelope("config", json));
        FramesUntil(() => InteractiveMod.Settings != before && InteractiveMod.Settings == InteractiveMod.Settings, 0.01f);
    }

    /// <summary>Runs a command line through the console as an event of user runs it.</summary>
    public static bool Run(string line, string user = "viewer") =>
        InteractiveMod.console.RunCommand(line, new EventsData { EventID = "test", Username = user, Lang = "en" },
            InteractiveMod.ProcessStandardCommand);

    /// <summary>What the action printed (the game's stand-in prints what a player notices).</summary>
    public static string Output(Action action)
    {
        var old = System.Console.Out;
        var writer = new StringWriter();
        System.Console.SetOut(writer);
        try { action(); }
        finally { System.Console.SetOut(old); }
        return writer.ToString();
    }
}
