using BepInEx.Bootstrap;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MeldeTix;

// Each client sends the server the list of plugins it loaded -- id, version and a SHA-256 of the plugin file --
// once its connection to the server is made.  A verdict sent back by the server is written to the log.
internal static class ModReporter
{
    const string ReportRpc = "DAL_ModReport";
    const string VerdictRpc = "DAL_ModVerdict";
    const int ReportVersion = 1;

    struct Entry { public string Guid, Version, Hash; }

    /// <summary>
    /// Filled by the first Collect and reused on every later connection.
    /// </summary>
    static List<Entry> _cache;

    /// <summary>Everything the game loaded, scanned once: the set cannot change while the game is running, and hashing it is the only expensive part of sending the report.</summary>
    static List<Entry> Collect()
    {
        if (_cache != null) return _cache;
        var list = new List<Entry>();
        foreach (BepInEx.PluginInfo p in Chainloader.PluginInfos.Values)
        {
            // An unreadable plugin file leaves the hash empty, and the entry is still sent.
            string hash = "";
            try
            {
                using (var sha = SHA256.Create())
                using (var file = File.OpenRead(p.Location))
                {
                    byte[] digest = sha.ComputeHash(file);
                    var sb = new StringBuilder(digest.Length * 2);
                    foreach (byte b in digest) sb.Append(b.ToString("x2"));
                    hash = sb.ToString();
                }
            }
            catch (Exception) { /* unreadable: send the id alone */ }
            // Version goes as its string form; the sort below makes two clients with the same
            // plugins send identical lists.
            list.Add(new Entry { Guid = p.Metadata.GUID, Version = p.Metadata.Version.ToString(), Hash = hash });
        }
        list.Sort((a, b) => string.CompareOrdinal(a.Guid, b.Guid)); // a canonical order: the report is compared, not searched
        _cache = list;
        // Written once, alongside the first scan.
        WriteMyMods(list);
        return list;
    }

    /// <summary>The mods the game is running, written in the server's ModAllowlist.txt format so a server owner starts from a tick-box instead of a guess: copy the lines you want to allow.  New files are not scanned for while a game is running (the set cannot change), so a mod installed afterwards is picked up on the next launch.</summary>
    static void WriteMyMods(List<Entry> list)
    {
        try
        {
            var sb = new StringBuilder("# The mods this game is running, in the server's ModAllowlist.txt format. Copy the lines you want to allow.\n" +
                "# Any version is accepted unless a line says otherwise: add |1.2.3 after the id to require that version, or |1.2.3|sha256 to require the exact file.\n");
            foreach (var e in list) sb.Append(e.Guid).Append("  # ").Append(e.Version).Append('\n');
            string folder = Path.Combine(BepInEx.Paths.ConfigPath, "MeldeTix");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "my-mods.txt"), sb.ToString());
        }
        catch (Exception) { /* a read-only config folder must not cost the report anything */ }
    }

    // Client side, once per connection to the server.
    internal static void Send(ZNetPeer peer)
    {
        List<Entry> mods = Collect();
        var pkg = new ZPackage();
        // The format version goes first so the receiver can tell how to read the entries that
        // follow the count.
        pkg.Write(ReportVersion);
        pkg.Write(mods.Count);
        foreach (var e in mods) { pkg.Write(e.Guid); pkg.Write(e.Version); pkg.Write(e.Hash); }
        peer.m_rpc.Invoke(ReportRpc, pkg);

        // The server's verdict, if it sends one, goes to the log.
        peer.m_rpc.Register<string>(VerdictRpc, (_, reason) => MeldeTixPlugin.Log.LogWarning(reason));
    }
}

[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
internal static class ReportOnConnect
{
    static void Postfix(ZNet __instance, ZNetPeer peer)
    {
        // The client side only, and only for the peer that is the server.
        if (__instance == null || __instance.IsServer() || peer == null || !peer.m_server) return;
        try
        {
            ModReporter.Send(peer);
        }
        catch (Exception e)
        {
            MeldeTixPlugin.Log.LogWarning("Could not send the mod report: " + e.Message);
        }
    }
}
