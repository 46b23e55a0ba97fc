// Stand-in for the game's network layer (single player: this peer is the server and the only one):
// packages, object data (ZDO) and routed calls, written from the mod's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every run and machine.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in str)
                hash = (hash * 33) ^ c;
            return hash;
        }
    }
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);

    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }

    public long UserID { get; }
    public uint ID { get; }

    public bool IsNone() => UserID == 0L && ID == 0u;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>The shared data of one networked object: its id, prefab and named values.</summary>
public class ZDO
{
    public ZDOID m_uid;
    internal bool m_valid = true;
    private readonly int m_prefab;
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public ZDO(ZDOID uid, int prefab) { m_uid = uid; m_prefab = prefab; }

    public int GetPrefab() => m_prefab;
    public bool IsValid() => m_valid;

    public void Set(string name, string value) => m_values[name] = value;
    public void Set(string name, float value) => m_values[name] = value;
    public void Set(string name, long value) => m_values[name] = value;

    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => Get(name, defaultValue);
    public ZDOID GetZDOID(string name) => Get(name, ZDOID.None);

    private T Get<T>(string name, T defaultValue) => m_values.TryGetValue(name, out var v) && v is T t ? t : defaultValue;
}

/// <summary>Keeps the ZDOs of this session. Made by ZNet.Awake.</summary>
public class ZDOMan
{
    public static ZDOMan instance;
    private static long s_lastSessionID;
    /// <summary>This peer's id: the UserID of every ZDO made here; each session has its own.</summary>
    public readonly long m_sessionID = ++s_lastSessionID;
    private readonly Dictionary<ZDOID, ZDO> m_objects = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid = 1u;

    public ZDO CreateNewZDO(int prefab)
    {
        var zdo = new ZDO(new ZDOID(m_sessionID, m_nextUid++), prefab);
        m_objects[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objects.TryGetValue(id, out var zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null)
            return;
        zdo.m_valid = false;
        m_objects.Remove(zdo.m_uid);
    }
}

/// <summary>Ties a scene object to its ZDO: Awake registers a new one, OnDestroy drops it.</summary>
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = ZDOMan.instance?.CreateNewZDO(StubWorld.NameOf(gameObject).GetStableHashCode());
        StubWorld.Say($"spawned {StubWorld.NameOf(gameObject)} at {transform.position}");
    }

    private void OnDestroy()
    {
        ZDOMan.instance?.DestroyZDO(m_zdo);
        StubWorld.Say($"destroyed {StubWorld.NameOf(gameObject)}");
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => true;
    public void Destroy() => UnityEngine.Object.Destroy(gameObject);
}

/// <summary>Values written as bytes and read back in the same order.</summary>
public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Write(int data) => m_writer.Write(data);
    public void Write(uint data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);

    public int ReadInt() => m_reader.ReadInt32();
    public uint ReadUInt() => m_reader.ReadUInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }
}

/// <summary>
/// Named calls to peers. Single player: every call runs the handlers registered here, at once,
/// with a ZPackage argument read again from its bytes as a receiver would get it.
/// </summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public static long Everybody = 0L;
    private readonly Dictionary<string, List<Action<long, object[]>>> m_functions = new Dictionary<string, List<Action<long, object[]>>>();

    public void Register(string name, Action<long> f) => Add(name, (sender, args) => f(sender));

    public void Register<T>(string name, Action<long, T> f) =>
        Add(name, (sender, args) => f(sender, args.Length > 0 ? (T)Received(args[0]) : default(T)));

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (!m_functions.TryGetValue(methodName, out var handlers))
            return;
        foreach (var handler in handlers.ToList())
            handler(ZDOMan.instance?.m_sessionID ?? 0L, parameters ?? new object[0]);
    }

    private void Add(string name, Action<long, object[]> handler)
    {
        if (!m_functions.TryGetValue(name, out var handlers))
            m_functions[name] = handlers = new List<Action<long, object[]>>();
        handlers.Add(handler);
    }

    private static object Received(object arg) => arg is ZPackage pkg ? new ZPackage(pkg.GetArray()) : arg;
}
