/*
 * Plays face, key, chat, cursor, mouse, sleep and hud lines and checks the compass from what Draw
 * lists and what Config holds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace MeldeTix.Tests;

public class CompassTests : PluginTest
{
    [Fact]
    public void BarCentresTheCardinalUnderTheHeadingAndTextShowsItsDegrees()
    {
        Host.Play("face 90");
        Assert.Equal(Screen.width / 2f, Draw().Single(d => d.text == "E").rect.center.x);
        // Two presses go Bar, Dial, Text, so a single label remains: the cardinal and its degrees.
        Host.Play("key F8");
        Host.Play("key F8");
        Assert.Equal("E  90°", Draw().Single().text);
    }

    [Fact]
    public void StyleKeyCyclesBarDialTextAndIsIgnoredWhileTyping()
    {
        foreach (string style in new[] { "Dial", "Text", "Bar" })
        {
            Host.Play("key F8");
            Assert.Contains("Style = " + style, Config());
        }
        // With chat focused the key is ignored, and the style stays Bar.
        Host.Play("chat on");
        Host.Play("key F8");
        Assert.Contains("Style = Bar", Config());
    }

    [Fact]
    public void ToggleKeyHidesAndShows()
    {
        Host.Play("key F9");
        Assert.Empty(Draw());
        Host.Play("key F9");
        Assert.NotEmpty(Draw());
    }

    [Fact]
    public void DragWithTheCursorFreeSavesScreenFractionsAndMiddleClickPutsItHome()
    {
        // The cursor is still locked, so the click is not taken.
        Host.Play("mouse down 0 960 30");
        Assert.Contains("not taken", Output.ToString());
        Host.Play("cursor free");
        Host.Play("mouse down 0 960 30");
        Host.Play("mouse drag 0 1152 138");
        Host.Play("mouse up 0 1152 138");
        // The drag moved 192 by 108 pixels, one tenth of 1920 by 1080, and is saved as that
        // fraction.
        Assert.Contains("BarOffsetX = 0.1\nBarOffsetY = 0.1", Config());
        Rect background = Draw()[0].rect;
        Assert.Equal((892f, 122f), (background.x, background.y));
        // The middle button, index 2, puts both offsets back to 0.
        Host.Play("mouse down 2 1000 130");
        Assert.Contains("BarOffsetX = 0\nBarOffsetY = 0", Config());
    }

    [Fact]
    public void NothingIsDrawnWhileAsleepOrWithTheHudHidden()
    {
        Host.Play("sleep on");
        Assert.Empty(Draw());
        Host.Play("sleep off");
        Host.Play("hud off");
        Assert.Empty(Draw());
    }
}
