// Stand-in for the game's own types, which these machines lack: only the members the plugin
// calls, and what the start needs to play the game's part. The methods the plugin patches do
// only their plain part, and are never inlined, so a patch is always reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class ZNet
{
    public static ZNet instance;
    public static World World;
    public bool m_isServer, m_isDedicated;

    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_isDedicated;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer) { }
}

public class World
{
    public long m_uid;
}

public class ZNetPeer
{
    public ZRpc m_rpc = new ZRpc();
    public bool m_server;
}

public class ZRpc
{
    /// <summary>Each call made, kept for the other side to read.</summary>
    public readonly List<(string method, object[] args)> m_invoked = new List<(string, object[])>();
    readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();

    public void Invoke(string method, params object[] args) => m_invoked.Add((method, args));
    public void Register<T>(string method, Action<ZRpc, T> handler) => _handlers[method] = handler;

    /// <summary>The other side calls a method with a value; one never registered is ignored.</summary>
    public void Receive<T>(string method, T value)
    {
        if (_handlers.TryGetValue(method, out Delegate handler)) ((Action<ZRpc, T>)handler)(this, value);
    }
}

/// <summary>Ints and strings written as bytes, and read back in the order they were written.</summary>
public class ZPackage
{
    readonly MemoryStream _data = new MemoryStream();
    int _read;

    public void Write(int value) => Append(BitConverter.GetBytes(value));

    public void Write(string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        Write(bytes.Length);
        Append(bytes);
    }

    public int ReadInt()
    {
        int value = BitConverter.ToInt32(_data.GetBuffer(), _read);
        _read += 4;
        return value;
    }

    public string ReadString()
    {
        int length = ReadInt();
        string value = Encoding.UTF8.GetString(_data.GetBuffer(), _read, length);
        _read += length;
        return value;
    }

    void Append(byte[] bytes) => _data.Write(bytes, 0, bytes.Length);
}

public class Game
{
    public static Game instance;
    public PlayerProfile m_playerProfile;
    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class PlayerProfile
{
    readonly string _name;
    readonly long _id;

    public PlayerProfile(string name, long id) { _name = name; _id = id; }

    public string GetName() => _name;
    public long GetPlayerID() => _id;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public long m_playerID;
    public bool m_sleeping;

    /// <summary>The game shows it on its HUD; here it is printed.</summary>
    public void Message(MessageHud.MessageType type, string text) => Console.WriteLine("[" + type + "] " + text);
    public bool IsSleeping() => m_sleeping;
    public long GetPlayerID() => m_playerID;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath() { }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Chat
{
    public static Chat instance;
    public bool m_focus;
    public bool HasFocus() => m_focus;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
}

public class Hud
{
    public static Hud instance;
    public GameObject m_rootObject = new GameObject();
}

/// <summary>The game's console: of its commands, only `pos`, which adds the local player's position.</summary>
public class Terminal
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryRunCommand(string text)
    {
        if (text.Trim() != "pos" || Player.m_localPlayer == null) return;
        Vector3 p = Player.m_localPlayer.transform.position;
        AddString($"Player position (X,Y,Z): {p.x:0.0}, {p.y:0.0}, {p.z:0.0}");
    }

    /// <summary>The game adds the line to the console's window; here it is printed.</summary>
    public void AddString(string text) => Console.WriteLine("console: " + text);
}

public class ZNetScene
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnZDODestroyed(ZDO zdo) { }
}

public class ZDO
{
    public int m_prefab;
    public Vector3 m_position;
    readonly Dictionary<int, long> _longs = new Dictionary<int, long>();

    public int GetPrefab() => m_prefab;
    public Vector3 GetPosition() => m_position;
    public void Set(int hash, long value) => _longs[hash] = value;
    public long GetLong(int hash, long defaultValue) => _longs.TryGetValue(hash, out long value) ? value : defaultValue;
}

public static class ZDOVars
{
    public static readonly int s_owner = "owner".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
}

public static class StringExtensions
{
    /// <summary>FNV-1a over the string's characters: the same number in every run, which string.GetHashCode is not.</summary>
    public static int GetStableHashCode(this string s)
    {
        uint hash = 2166136261;
        foreach (char c in s) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public class WearNTear : MonoBehaviour
{
    public bool m_removed;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Remove() { m_removed = true; }
}

public class TeleportWorld : MonoBehaviour { }

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;
    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
}
