/*
 * Plays deaths, graves and the clear key through Host and checks the markers saved per character
 * and world, and those drawn on the bar.
 */
using System.IO;
using System.Linq;
using BepInEx;
using MeldeTix.Logic;
using UnityEngine;
using Xunit;

namespace MeldeTix.Tests;

public class DeathTests : PluginTest
{
    /// <summary>
    /// The file is named by world uid, a dash and the character name, as in 42-Ada.
    /// </summary>
    static DeathMarkBook Saved(string file) =>
        DeathMarkBook.Parse(File.ReadAllText(Path.Combine(Paths.ConfigPath, "MeldeTix", file + ".txt")));

    [Fact]
    public void DeathsAreWrittenPerCharacterAndWorldNewestFirstThreeKept()
    {
        for (int x = 1; x <= 4; x++)
        {
            Host.Play($"at {x} 0");
            Host.Play("die");
        }
        // A Player that is not the local one dies and adds nothing.
        new GameObject().AddComponent<Player>().OnDeath();   // another player's
        Assert.Equal([4f, 3f, 2f], Saved("42-Ada").Items.Select(m => m.X));
        Host.Play("join 43 Ada 7");
        Host.Play("die");
        Assert.Single(Saved("43-Ada").Items);
    }

    [Fact]
    public void OwnEmptiedGraveClearsTheNearestMarkerWithin60mAndAnotherOwnersNone()
    {
        Host.Play("at 0 0");
        Host.Play("die");
        Host.Play("at 100 0");
        Host.Play("die");
        // Owner 8 is not the player, and (0, 61) is 61 m from the marker at 0, past 60, so neither
        // grave clears a marker.
        Host.Play("grave 8 100 0");
        Host.Play("grave 7 0 61");
        Assert.Equal(2, Host.Plugin.BookForTest.Items.Count);
        // From (60, 0) the marker at 100 is 40 m away and the one at 0 is 60 m away, so the one at
        // 100 goes.
        Host.Play("grave 7 60 0");
        Assert.Equal([0f], Saved("42-Ada").Items.Select(m => m.X));
        Assert.Contains("[TopLeft] Grave marker cleared", Output.ToString());
    }

    [Fact]
    public void ClearKeyClearsAndSavesButNotWhileTyping()
    {
        Host.Play("die");
        Host.Play("chat on");
        Host.Play("key F10");
        Assert.Single(Host.Plugin.BookForTest.Items);
        Host.Play("chat off");
        Host.Play("key F10");
        Assert.Empty(Saved("42-Ada").Items);
        Assert.Contains("[TopLeft] Death markers cleared", Output.ToString());
    }

    [Fact]
    public void BarDrawsEachDistanceAndPinsOneBehindToTheEdge()
    {
        Host.Play("at 0 -347");
        Host.Play("die");
        Host.Play("at 0 1234");
        Host.Play("die");
        Host.Play("at 0 0");
        var drawn = Draw();
        Assert.Equal(Screen.width / 2f, drawn.Single(d => d.text == "1.2 km").rect.center.x);
        // The marker 347 m behind shows as 350 m and is pinned to the edge with >.
        Assert.Equal(1220f, drawn.Single(d => d.text == "350 m >").rect.center.x, 2);
    }
}
