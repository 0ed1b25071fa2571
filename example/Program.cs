// The start. The mod loader and the engine are not on these machines, so this does their part and
// no more: it loads the plugin as the loader does, sets the game's singletons that the plugin
// reads, then plays one of the game's events a line from standard input and prints what came back.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using MeldeTix;
using UnityEngine;

/// <summary>
/// Keeps the plugin and the last connected peer in statics, so each input line acts on the state
/// that earlier lines left.
/// </summary>
public static class Host
{
    const string Usage = "usage: join <world-uid> <character> <player-id> [client|server|dedicated] | leave | at <x> <z> | face <degrees>"
        + " | key <KeyCode> | chat|sleep|hud on|off | cursor free|locked | mouse down|drag|up <button> <x> <y> | draw | restart"
        + " | die | grave <owner-id> <x> <z> | console <text> | portal <creator-id> | connect | verdict <text>";

    public static MeldeTixPlugin Plugin;
    /// <summary>
    /// Kept so that a later verdict reaches the handler registered on this peer; it is null before
    /// any connect, and verdict then does nothing.
    /// </summary>
    static ZNetPeer _server;

    static void Main()
    {
        Start();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Console.WriteLine("> " + line);
            Play(line);
        }
    }

    /// <summary>The game before any world is entered, and the plugin loaded into it.</summary>
    public static void Start()
    {
        // Set before Load, so they exist when the plugin's Awake runs inside AddComponent.
        Game.instance = new Game();
        Player.m_localPlayer = new GameObject().AddComponent<Player>();
        GameCamera.instance = new GameObject().AddComponent<GameCamera>();
        Hud.instance = new Hud();
        Chat.instance = new Chat();
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        Load();
    }

    // The loader's part: the plugin's entry, then its component, whose Awake applies the patches.
    static void Load()
    {
        var info = new PluginInfo { Metadata = typeof(MeldeTixPlugin).GetCustomAttribute<BepInPlugin>(), Location = typeof(MeldeTixPlugin).Assembly.Location };
        // An indexer write rather than Add, so Load after restart overwrites the entry instead of
        // throwing on the same GUID.
        Chainloader.PluginInfos[info.Metadata.GUID] = info;
        // AddComponent runs Awake before it returns, so the patches are in place when Load ends.
        Plugin = new GameObject().AddComponent<MeldeTixPlugin>();
    }

    public static void Play(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are skipped without printing usage.
        if (w.Length == 0 || w[0].StartsWith('#')) return;
        Player me = Player.m_localPlayer;
        try
        {
            switch (w[0])
            {
                case "join":
                    // "join 42 Ada 7 server" gives world 42, a profile named Ada with id 7, and a
                    // server that is not dedicated; with no fifth word the mode is client.
                    long uid = long.Parse(w[1]), id = long.Parse(w[3]);
                    string mode = w.Length > 4 ? w[4] : "client";
                    if (mode is not ("client" or "server" or "dedicated")) throw new FormatException();
                    ZNet.instance = new ZNet { m_isServer = mode != "client", m_isDedicated = mode == "dedicated" };
                    ZNet.World = new World { m_uid = uid };
                    me.m_playerID = id;
                    Game.instance.m_playerProfile = new PlayerProfile(w[2], id);
                    break;
                case "leave": ZNet.instance = null; ZNet.World = null; break;
                // The second number is z, so "at 3 4" puts the player at (3, 0, 4).
                case "at": me.transform.position = new Vector3(F(w[1]), 0, F(w[2])); break;
                case "face": GameCamera.instance.transform.eulerAngles = new Vector3(0, F(w[1]), 0); break;
                case "key":
                    // The key is down for one Update only, so each line is one press; an unknown
                    // key name throws ArgumentException and prints usage.
                    Input.down.Add(Enum.Parse<KeyCode>(w[1]));
                    Plugin.gameObject.SendMessage("Update");
                    Input.down.Clear();
                    break;
                case "chat": Chat.instance.m_focus = On(w[1]); break;
                case "sleep": me.m_sleeping = On(w[1]); break;
                case "hud": Hud.instance.m_rootObject.activeSelf = On(w[1]); break;
                case "cursor":
                    Cursor.visible = w[1] switch { "free" => true, "locked" => false };
                    Cursor.lockState = Cursor.visible ? CursorLockMode.None : CursorLockMode.Locked;
                    break;
                case "mouse":
                    var ev = new Event
                    {
                        type = w[1] switch { "down" => EventType.MouseDown, "drag" => EventType.MouseDrag, "up" => EventType.MouseUp },
                        button = int.Parse(w[2]),
                        mousePosition = new Vector2(F(w[3]), F(w[4])),
                    };
                    // Event.Use sets the type to Used, so the type read back after OnGUI tells
                    // whether the plugin took the event.
                    Event.current = ev;
                    Plugin.gameObject.SendMessage("OnGUI");
                    Console.WriteLine(ev.type == EventType.Used ? "taken" : "not taken");
                    break;
                case "draw":
                    // Cleared first so only this repaint's draws are listed.
                    GUI.drawn.Clear();
                    Event.current = new Event { type = EventType.Repaint };
                    Plugin.gameObject.SendMessage("OnGUI");
                    if (GUI.drawn.Count == 0) Console.WriteLine("nothing drawn");
                    // A null text means DrawTexture; "0.#" drops a trailing zero, so 892 prints as
                    // 892.
                    foreach (var (text, r, c) in GUI.drawn)
                        Console.WriteLine($"{(text == null ? "texture" : "label \"" + text + "\"")} at {r.x:0.#},{r.y:0.#} {r.width:0.#}x{r.height:0.#}"
                            + $" colour {c.r:0.##} {c.g:0.##} {c.b:0.##} {c.a:0.##}");
                    break;
                // The stub's OnDeath is empty, so any output comes from the plugin's patch on it.
                case "die": me.OnDeath(); break;
                case "grave":
                    var grave = new ZDO { m_prefab = "Player_tombstone".GetStableHashCode(), m_position = new Vector3(F(w[2]), 0, F(w[3])) };
                    grave.Set(ZDOVars.s_owner, long.Parse(w[1]));
                    new ZNetScene().OnZDODestroyed(grave);
                    break;
                // The rest of the line, joined again with single spaces, is the console command.
                case "console": new Terminal().TryRunCommand(string.Join(' ', w[1..])); break;
                case "portal":
                    var portal = new ZDO();
                    portal.Set(ZDOVars.s_creator, long.Parse(w[1]));
                    var piece = new GameObject();
                    piece.AddComponent<TeleportWorld>();
                    piece.AddComponent<ZNetView>().m_zdo = portal;
                    WearNTear wear = piece.AddComponent<WearNTear>();
                    // The stub's Remove only sets m_removed, so "portal still there" means its
                    // body never ran.
                    wear.Remove();
                    Console.WriteLine(wear.m_removed ? "portal removed" : "portal still there");
                    break;
                case "connect":
                    _server = new ZNetPeer { m_server = true };
                    // Before any join ZNet.instance is null, so nothing is called and "no report
                    // sent" is printed.
                    ZNet.instance?.OnNewConnection(_server);
                    if (_server.m_rpc.m_invoked.Count == 0) Console.WriteLine("no report sent");
                    // The server's side: the report as it reads it from the package.
                    foreach (var (method, args) in _server.m_rpc.m_invoked)
                    {
                        // Read in the order written, as ZPackage needs: version, count, then three
                        // strings per plugin.
                        var pkg = (ZPackage)args[0];
                        int version = pkg.ReadInt(), count = pkg.ReadInt();
                        Console.WriteLine($"{method}: version {version}, {count} plugins");
                        for (int i = 0; i < count; i++) Console.WriteLine($"  {pkg.ReadString()} {pkg.ReadString()} {pkg.ReadString()}");
                    }
                    break;
                case "verdict": _server?.m_rpc.Receive("DAL_ModVerdict", string.Join(' ', w[1..])); break;
                case "restart":
                    // The old component gets OnDestroy but stays on its object; the new one comes
                    // on a fresh GameObject.
                    Plugin.gameObject.SendMessage("OnDestroy");
                    Load();
                    break;
                default: throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException or SwitchExpressionException)
        {
            // Only these types print usage; other exceptions, including the plugin's, escape Play
            // unwrapped, because SendMessage invokes with DoNotWrapExceptions.
            Console.WriteLine(Usage);
        }
    }

    /// <summary>
    /// Invariant culture, so "1.5" reads the same under any locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    /// <summary>
    /// Any word but on or off throws SwitchExpressionException and prints usage.
    /// </summary>
    static bool On(string s) => s switch { "on" => true, "off" => false };
}
