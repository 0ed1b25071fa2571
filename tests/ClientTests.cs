/*
 * Plays console, portal and connect lines through Host and checks the plugin's client-side rules
 * from the printed output: when pos is refused, which portals may be removed, and what the mod
 * report and the verdict produce.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BepInEx;
using BepInEx.Bootstrap;
using Xunit;

namespace MeldeTix.Tests;

public class ClientTests : PluginTest
{
    [Fact]
    public void PosIsRefusedOnAClientInAnyCaseWithArgumentsAndRunsOnTheServerOrWithNoWorld()
    {
        Host.Play("console POS 1 2");
        Host.Play("join 42 Ada 7 server");
        // Joined as server, and then with no world, pos runs both times and shows the origin,
        // since the player never moved.
        Host.Play("console pos");
        Host.Play("leave");
        Host.Play("console pos");
        const string ran = "console: Player position (X,Y,Z): 0.0, 0.0, 0.0";
        Assert.Equal(["console: pos is turned off on this server: you are lost.", ran, ran],
            Output.ToString().Split('\n').Where(l => l.StartsWith("console: ")));
    }

    [Fact]
    public void AnotherCreatorsPortalStaysWhileOnesOwnOrOneWithNoCreatorGoes()
    {
        // 7 is the player id the tests join with, 99 is someone else, and 0 means no creator.
        Host.Play("portal 99");
        Host.Play("portal 7");
        Host.Play("portal 0");
        string[] lines = Output.ToString().Split('\n');
        Assert.Equal(["portal still there", "portal removed", "portal removed"], lines.Where(l => l.StartsWith("portal ")));
        Assert.Contains("[Center] This portal belongs to someone else.", lines);
    }

    [Fact]
    public void ConnectingReportsEveryPluginSortedWithItsHashAndLogsTheVerdict()
    {
        string other = Path.Combine(Paths.ConfigPath, "other.dll");
        File.WriteAllText(other, "abc");
        Chainloader.PluginInfos["a.first"] = new PluginInfo { Metadata = new BepInPlugin("a.first", "A", "1.0"), Location = other };
        // A file that does not exist leaves the hash empty, hence the trailing space.
        Chainloader.PluginInfos["z.last"] = new PluginInfo { Metadata = new BepInPlugin("z.last", "Z", "2.0.1"), Location = "missing.dll" };
        string mine = Chainloader.PluginInfos[MeldeTixPlugin.Guid].Location;
        Host.Play("connect");
        // Listed in GUID order, not insertion order, each with the hash of the file at its
        // Location.
        Assert.Contains("DAL_ModReport: version 1, 3 plugins\n"
            + "  a.first 1.0 ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad\n"
            + "  com.braderix.meldetix 0.3.2 " + Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(mine))) + "\n"
            + "  z.last 2.0.1 \n", Output.ToString());
        // The same plugins, each as its GUID, then "  # " and its version.
        Assert.EndsWith("a.first  # 1.0\ncom.braderix.meldetix  # 0.3.2\nz.last  # 2.0.1\n",
            File.ReadAllText(Path.Combine(Paths.ConfigPath, "MeldeTix", "my-mods.txt")));
        Host.Play("verdict Refused: z.last");
        Assert.Contains("[Warning:MeldeTix] Refused: z.last", Output.ToString());
    }
}
