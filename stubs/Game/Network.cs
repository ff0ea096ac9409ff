// Stand-in for the game's networking (ZDO, ZDOMan, ZNet, ZNetView, ZRoutedRpc, ZPackage). Not the real game.
// One process is one peer (ZDOMan.GetSessionID). An RPC to this peer or to everybody runs this peer's handlers at
// once; an RPC to another peer is kept in a `Sent` list that the host reads, and the host plays the other peers by
// calling `Deliver(sender, method, args)`. The host may change the session id (ZDOMan.SetSessionID) and the server
// role (ZNet.m_isServer, ZNet.SetServerPeer, ZNet.m_players) between steps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: the same string gives the same number in every process.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public struct ZDOID
{
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }
}

public class ZDO
{
    public ZDOID m_uid;
    public uint DataRevision;
    private long m_owner;
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public ZDO(ZDOID uid, long owner)
    {
        m_uid = uid;
        m_owner = owner;
    }

    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
    public bool HasOwner() => m_owner != 0L;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();

    public void Set(int hash, string value) => SetValue(hash, value ?? "");
    public void Set(int hash, int value) => SetValue(hash, value);
    public void Set(int hash, float value) => SetValue(hash, value);

    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);

    private void SetValue(int hash, object value)
    {
        m_values[hash] = value;
        DataRevision++;
    }

    private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out var v) && v is T t ? t : defaultValue;
}

public class ZDOMan
{
    private static long s_sessionID = 1L;
    private static uint s_nextID;

    public static long GetSessionID() => s_sessionID;
    public static void SetSessionID(long sessionID) => s_sessionID = sessionID;

    internal static ZDO CreateNewZDO() => new ZDO(new ZDOID(s_sessionID, ++s_nextID), s_sessionID);
}

public static class ZDOVars
{
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_stack = "stack".GetStableHashCode();
    public static readonly int s_quality = "quality".GetStableHashCode();
}

public class ZNetPeer
{
    public long m_uid;
}

public class ZNet : MonoBehaviour
{
    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
    }

    public static ZNet instance;

    public bool m_isServer = true;
    public List<PlayerInfo> m_players = new List<PlayerInfo>();
    private ZNetPeer m_serverPeer;

    private void Awake()
    {
        instance = this;
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    private void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        ZRoutedRpc.instance = null;
    }

    public bool IsServer() => m_isServer;

    // The host connects this client to a server peer (0: not connected).
    public void SetServerPeer(long uid) => m_serverPeer = uid == 0L ? null : new ZNetPeer { m_uid = uid };

    public ZNetPeer GetServerPeer() => m_isServer ? null : m_serverPeer;

    public List<PlayerInfo> GetPlayerList() => m_players;
}

// An RPC this peer sent to another peer (or to everybody), as the host reads it.
public sealed class SentRpc
{
    public long Target;
    public string Method;
    public object[] Args;

    public override string ToString() => Target + " " + Method + "(" + string.Join(", ", Args) + ")";
}

// Registered RPC handlers of one peer object, and the one way an RPC travels.
internal sealed class RpcTable
{
    private readonly Dictionary<string, Action<long, object[]>> m_handlers = new Dictionary<string, Action<long, object[]>>();

    internal void Add(string name, Action<long, object[]> call) => m_handlers[name] = call;

    internal void Run(long sender, string name, object[] args)
    {
        if (m_handlers.TryGetValue(name, out var call)) call(sender, args ?? Array.Empty<object>());
    }

    internal void Send(List<SentRpc> sent, long target, string method, object[] args)
    {
        args ??= Array.Empty<object>();
        long self = ZDOMan.GetSessionID();
        if (target != self) sent.Add(new SentRpc { Target = target, Method = method, Args = args.Select(Copy).ToArray() });
        if (target == self || target == ZRoutedRpc.Everybody) Run(self, method, args);
    }

    // A package arrives as a fresh copy read from its start, as it would off the wire.
    private static object Copy(object value) => value is ZPackage p ? new ZPackage(p.GetArray()) : value;

    internal static T Arg<T>(object[] args, int i)
    {
        object v = i < args.Length ? Copy(args[i]) : null;
        if (v == null) return default;
        return v is T t ? t : (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
    }
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public const long Everybody = 0L;

    public readonly List<SentRpc> Sent = new List<SentRpc>();
    private readonly RpcTable m_functions = new RpcTable();

    public void Register(string name, Action<long> f) => m_functions.Add(name, (s, a) => f(s));
    public void Register<T>(string name, Action<long, T> f) => m_functions.Add(name, (s, a) => f(s, RpcTable.Arg<T>(a, 0)));

    // Without a target the call goes to the server (this peer when it is the server or not connected).
    public void InvokeRoutedRPC(string methodName, params object[] parameters) =>
        InvokeRoutedRPC(ZNet.instance?.GetServerPeer()?.m_uid ?? ZDOMan.GetSessionID(), methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        m_functions.Send(Sent, targetPeerID, methodName, parameters);

    // Host: another peer's RPC arrives here.
    public void Deliver(long sender, string methodName, params object[] parameters) =>
        m_functions.Run(sender, methodName, parameters);
}

public class ZNetView : MonoBehaviour
{
    [NonSerialized] public List<SentRpc> Sent = new List<SentRpc>();
    [NonSerialized] private ZDO m_zdo;
    [NonSerialized] private RpcTable m_functions = new RpcTable();

    private void Awake() => m_zdo = ZDOMan.CreateNewZDO();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();
    public bool HasOwner() => m_zdo != null && m_zdo.HasOwner();

    public void ClaimOwnership()
    {
        if (m_zdo != null) m_zdo.SetOwner(ZDOMan.GetSessionID());
    }

    // Network destroy: the object and its ZDO go.
    public void Destroy()
    {
        m_zdo = null;
        UnityEngine.Object.Destroy(gameObject);
    }

    public void Register(string name, Action<long> f) => m_functions.Add(name, (s, a) => f(s));
    public void Register<T>(string name, Action<long, T> f) => m_functions.Add(name, (s, a) => f(s, RpcTable.Arg<T>(a, 0)));
    public void Register<T, U>(string name, Action<long, T, U> f) =>
        m_functions.Add(name, (s, a) => f(s, RpcTable.Arg<T>(a, 0), RpcTable.Arg<U>(a, 1)));

    // To the owner; with no owner (0) to everybody.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (m_zdo != null) InvokeRPC(m_zdo.GetOwner(), method, parameters);
    }

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (m_zdo != null) m_functions.Send(Sent, targetID, method, parameters);
    }

    // Host: another peer's RPC for this object arrives here.
    public void Deliver(long sender, string method, params object[] parameters)
    {
        if (m_zdo != null) m_functions.Run(sender, method, parameters);
    }
}

// A binary package: Write appends, Read reads from the current position.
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

    public ZPackage(string base64) : this(Convert.FromBase64String(base64)) { }

    public void Write(int data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data ?? "");

    public int ReadInt() => m_reader.ReadInt32();
    public string ReadString() => m_reader.ReadString();

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }

    public string GetBase64() => Convert.ToBase64String(GetArray());
    public void SetPos(int pos) => m_stream.Position = pos;
}
