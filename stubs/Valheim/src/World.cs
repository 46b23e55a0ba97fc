// Stand-in for the game's world: its singletons (net, scene prefabs, object database, weather,
// zones, HUDs, console, game) and StubWorld (stand-in only), which starts and stops a single-player
// world with the prefabs listed in prefabs.data. Written from the mod's calls.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// STAND-IN ONLY: starts the world as loading a save would (Start) and leaves it (Stop). Prints
/// each thing a player would notice as "[game] ...".
/// </summary>
public static class StubWorld
{
    private static readonly List<GameObject> s_objects = new List<GameObject>();

    /// <summary>Makes the singletons and the prefabs, spawns the local player at the origin and loads scene "main".</summary>
    public static Player Start()
    {
        Make<ZNet>();
        var scene = Make<ZNetScene>();
        var db = Make<ObjectDB>();
        var env = Make<EnvMan>();
        Make<ZoneSystem>();
        Make<MessageHud>();
        Make<Console>();
        Make<EnemyHud>();
        Make<Game>();
        Load(scene, db, env);
        var player = Object.Instantiate(scene.GetPrefab("Player"), Vector3.zero, Quaternion.identity).GetComponent<Player>();
        Player.m_localPlayer = player;
        var inventory = player.GetInventory();
        inventory.AddItem("Wood", 20, 1, 0, 0L, "");
        inventory.AddItem("SwordIron", 1, 1, 0, 0L, "").m_durability = 40f;
        SceneManager.LoadScene("main");
        Say("world started");
        return player;
    }

    /// <summary>Leaves the game (Game.OnDestroy), then destroys the rest of the world.</summary>
    public static void Stop()
    {
        if (Game.instance != null)
            Object.Destroy(Game.instance.gameObject);
        foreach (var nview in Object.FindObjectsOfType<ZNetView>())
            Object.Destroy(nview.gameObject);
        foreach (var go in s_objects)
            Object.Destroy(go);
        s_objects.Clear();
        SceneManager.LoadScene("start");
        Say("world stopped");
    }

    internal static void Say(string text) => System.Console.WriteLine("[game] " + text);
    internal static string F(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);
    internal static string NameOf(GameObject go) => go.name.Replace("(Clone)", "");

    private static T Make<T>() where T : Component
    {
        var go = new GameObject("_" + typeof(T).Name);
        s_objects.Add(go);
        return go.AddComponent<T>();
    }

    /// <summary>Reads prefabs.data, found beside this assembly or the application.</summary>
    private static void Load(ZNetScene scene, ObjectDB db, EnvMan env)
    {
        var path = new[] { Path.GetDirectoryName(typeof(StubWorld).Assembly.Location), System.AppDomain.CurrentDomain.BaseDirectory }
            .Select(dir => Path.Combine(dir, "prefabs.data")).FirstOrDefault(File.Exists);
        var drops = new Dictionary<CharacterDrop, string>();
        foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
        {
            var parts = line.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            string name = parts[0], kind = parts[1];
            var number = parts.Length > 2 ? float.Parse(parts[2], CultureInfo.InvariantCulture) : 0f;
            if (kind == "statuseffect")
            {
                db.m_StatusEffects.Add(new StatusEffect { name = name });
                continue;
            }
            if (kind == "environment")
            {
                env.m_environments.Add(new EnvSetup { m_name = name });
                continue;
            }
            var go = StubEngine.NewPrefab(name);
            go.AddComponent<ZNetView>();
            if (kind == "character" || kind == "humanoid" || kind == "player")
            {
                var c = kind == "player" ? go.AddComponent<Player>() : kind == "humanoid" ? go.AddComponent<Humanoid>() : go.AddComponent<Character>();
                c.m_name = name;
                c.m_health = number;
                if (parts.Length > 3)
                    drops[go.AddComponent<CharacterDrop>()] = parts[3];
            }
            else if (kind == "item" || kind == "fish")
            {
                var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
                shared.m_name = name;
                shared.m_maxStackSize = System.Math.Max(1, (int)number);
                go.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = go;
                if (kind == "fish")
                    go.AddComponent<Fish>();
                db.m_items.Add(go);
            }
            else if (kind == "projectile")
            {
                var p = go.AddComponent<Projectile>();
                p.m_damage.m_blunt = p.m_damage.m_fire = number / 2f;
            }
            else if (kind == "piece")
            {
                go.AddComponent<Piece>();
                if (number > 0f)
                    go.AddComponent<WearNTear>().m_health = number;
            }
            scene.m_prefabs.Add(go);
        }
        foreach (var d in drops)
            d.Key.m_drops.Add(new CharacterDrop.Drop { m_prefab = scene.GetPrefab(d.Value) });
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static bool isModded;

    private void Awake() => instance = this;

    /// <summary>Runs when the player leaves the game.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
        StubWorld.Say("left the game");
    }
}

/// <summary>The session: this peer is the server. Awake makes ZDOMan and ZRoutedRpc.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private double m_netTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        ZDOMan.instance = new ZDOMan();
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    private void OnDestroy()
    {
        instance = null;
        ZRoutedRpc.instance = null;
        ZDOMan.instance = null;
    }

    private void Update() => m_netTime += Time.deltaTime;

    /// <summary>
    /// Always true in this stub; the game answers whether this instance hosts the session, which is
    /// false on a client.
    /// </summary>
    public bool IsServer() => true;
    public double GetTimeSeconds() => m_netTime;

    public void SetNetTime(double time)
    {
        StubWorld.Say($"time {StubWorld.F(m_netTime)} -> {StubWorld.F(time)}");
        m_netTime = time;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();

    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
    public GameObject GetPrefab(int hash) => m_prefabs.Find(p => p.name.GetStableHashCode() == hash);
    /// <summary>
    /// Only destroys the object here; the game's version also destroys the network record of an
    /// object this peer owns.
    /// </summary>
    public void Destroy(GameObject go) => Object.Destroy(go);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    public GameObject GetItemPrefab(string name) => m_items.Find(p => p.name == name);
    public StatusEffect GetStatusEffect(string name) => m_StatusEffects.Find(s => s.name == name);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(s => s.name.GetStableHashCode() == nameHash);
}

public class EnvSetup
{
    public string m_name = "";
}

/// <summary>Weather: m_debugEnv forces an environment by name; empty is the normal weather.</summary>
public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public List<EnvSetup> m_environments = new List<EnvSetup>();
    public string m_debugEnv = "";
    private string m_currentEnv = "";

    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    private void Update()
    {
        var wanted = m_debugEnv ?? "";
        if (wanted == m_currentEnv)
            return;
        m_currentEnv = wanted;
        StubWorld.Say("weather: " + (m_environments.Find(e => e.m_name == wanted)?.m_name ?? "default"));
    }
}

/// <summary>Flat ground at y = 0, with water (ground below m_waterLevel) at x &gt; 20 within 30 units of the origin.</summary>
public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 0f;

    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    public float GetSolidHeight(Vector3 p) => p.x > 20f && new Vector3(p.x, 0f, p.z).magnitude < 30f ? m_waterLevel - 3f : 0f;
}

public class Heightmap
{
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1, Center = 2
    }

    public static MessageHud instance;

    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    public void ShowMessage(MessageType type, string text, int amount = 0) =>
        StubWorld.Say($"{(type == MessageType.Center ? "center" : "top-left")} message: {text}");

    /// <summary>
    /// Shown only on this peer here, whereas the game sends the message to every connected player.
    /// </summary>
    public void MessageAll(MessageType type, string text) => ShowMessage(type, text);
}

/// <summary>The in-game console: InputText runs the line in m_input. "devcommands" toggles cheats, "s text" says text in chat.</summary>
public class Console : MonoBehaviour
{
    public static Console instance;
    public Text m_input;
    private bool m_cheat;

    private void Awake()
    {
        instance = this;
        m_input = gameObject.AddComponent<Text>();
    }

    private void OnDestroy() => instance = null;

    public bool IsCheatsEnabled() => m_cheat;

    private void InputText()
    {
        var text = m_input.text;
        StubWorld.Say("console: " + text);
        // Only this line and "s " lines are acted on; any other text is just printed, where the
        // game's console would run its command.
        if (text == "devcommands")
        {
            m_cheat = !m_cheat;
            StubWorld.Say("cheats " + (m_cheat ? "on" : "off"));
        }
        else if (text.StartsWith("s "))
        {
            StubWorld.Say("chat: " + text.Substring(2));
        }
    }
}

/// <summary>Shows a name hud for each non-player character within 30 units of the local player.</summary>
public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public Text m_name;
        internal string m_shown;
    }

    public static EnemyHud instance;
    private readonly float m_maxShowDistance = 30f;
    private Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    private void Update()
    {
        var player = Player.m_localPlayer;
        foreach (var c in Character.GetAllCharacters())
        {
            if (player != null && !c.IsPlayer() && IsClose(c, player))
                ShowHud(c, false);
        }
        foreach (var c in m_huds.Keys.ToList())
        {
            var hud = m_huds[c];
            if (c == null || player == null || !IsClose(c, player))
            {
                Destroy(hud.m_gui);
                m_huds.Remove(c);
            }
            else if (hud.m_name.text != hud.m_shown)
            {
                hud.m_shown = hud.m_name.text;
                StubWorld.Say("hud: " + hud.m_shown);
            }
        }
    }

    private bool IsClose(Character c, Player player) => Vector3.Distance(c.transform.position, player.transform.position) <= m_maxShowDistance;

    private void ShowHud(Character c, bool isMount)
    {
        if (m_huds.ContainsKey(c))
            return;
        var gui = new GameObject("EnemyHud");
        gui.transform.SetParent(transform);
        var name = gui.AddComponent<Text>();
        name.text = c.m_name;
        m_huds[c] = new HudData { m_character = c, m_gui = gui, m_name = name };
    }
}
