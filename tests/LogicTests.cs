/*
 * Unit tests of the plain logic with no game state: angle wrapping, ticks, the death-mark book,
 * drag clamping, marker placement and distance text.
 */
using System.Linq;
using MeldeTix.Logic;
using Xunit;

// The game's statics are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeldeTix.Tests;

public class LogicTests
{
    [Fact]
    public void AnglesWrapIntoTheirRanges()
    {
        Assert.Equal(330f, CompassMath.Normalize(-30f));
        Assert.Equal(0f, CompassMath.Normalize(720f));
        // The signed shortest turn from 10 to 350 is -20; exactly half a turn comes out as +180.
        Assert.Equal(-20f, CompassMath.Delta(10f, 350f));
        Assert.Equal(180f, CompassMath.Delta(0f, 180f));
        Assert.Equal("N", CompassMath.Cardinal(350f));
        // -90 wraps to 270, which is W.
        Assert.Equal("W", CompassMath.Cardinal(-90f));
        Assert.Equal(CompassStyle.Bar, CompassStyles.Next(CompassStyle.Text));
    }

    [Fact]
    public void TicksReachBothEdgesAndLabelTheCardinals()
    {
        // From -90 to 90 in steps of 15 makes 13 ticks; the five labelled ones fall 45 apart.
        var ticks = CompassMath.Ticks(0f, 90f, 15f);
        Assert.Equal(13, ticks.Count);
        Assert.Equal(-90f, ticks[0].Offset);
        Assert.Equal(90f, ticks[^1].Offset);
        Assert.Equal(["W", "NW", "N", "NE", "E"], ticks.Where(t => t.Major).Select(t => t.Label));
    }

    [Fact]
    public void BookKeepsTheNewestThreeAndRoundTrips()
    {
        var book = new DeathMarkBook();
        for (int i = 1; i <= 4; i++) book.Add(i + 0.1f, -i, 1000 + i);
        var back = DeathMarkBook.Parse(book.Serialize());
        Assert.Equal([4.1f, 3.1f, 2.1f], back.Items.Select(m => m.X));
        Assert.Equal(book.Items, back.Items);
    }

    [Fact]
    public void ParseSkipsWhatItCannotReadAndStopsAtCapacity()
    {
        // Read: 1|2|3, 7.5|8|9 and 1|1|1; skipped: the blank line, NaN, x, too few fields and too
        // many fields; 2|2|2 falls past the capacity of three.
        var book = DeathMarkBook.Parse("1|2|3\r\n\nNaN|0|1\nx|1|2\n1|2\n4|5|6|7\n7.5|8|9\n1|1|1\n2|2|2\n");
        Assert.Equal([1f, 7.5f, 1f], book.Items.Select(m => m.X));
    }

    [Fact]
    public void RemoveNearestTakesTheClosestWithinTheRadiusAndTheNewerOnATie()
    {
        var book = new DeathMarkBook();
        book.Add(10, 0, 1);
        book.Add(-10, 0, 2);
        book.Add(100, 0, 3);
        Assert.False(book.RemoveNearest(0, 50, 40));
        // At (0, 50) the nearest mark is about 51 away, beyond 40; at (0, 0) both marks at ±10 are
        // exactly 10 away, and the newer one, -10, is taken.
        Assert.True(book.RemoveNearest(0, 0, 10));
        Assert.Equal([100f, 10f], book.Items.Select(m => m.X));
    }

    [Fact]
    public void ClampKeepsTheBoxOnScreen()
    {
        float dx = float.NaN, dy = 500f;
        DragMath.Clamp(100, 0, 50, 800, 1000, 600, ref dx, ref dy);   // taller than the screen
        Assert.Equal((0f, 0f), (dx, dy));
        dx = -500f; dy = -5f;
        DragMath.Clamp(100, 10, 50, 20, 1000, 600, ref dx, ref dy);
        Assert.Equal((-100f, -5f), (dx, dy));
        Assert.Equal(0f, DragMath.FromFraction(float.NaN, 1000));
    }

    [Fact]
    public void PlacePinsMarkersOutsideTheSpanToTheNearerEdge()
    {
        // 180 off the heading goes to the +90 edge, and 260 (that is -100) to the -90 edge; from
        // 350 to 20 is 30, inside the span.
        var behind = MarkerMath.Place(0f, 180f, 90f);
        Assert.True(behind.PinnedToEdge);
        Assert.Equal(90f, behind.Offset);
        Assert.Equal(-90f, MarkerMath.Place(0f, 260f, 90f).Offset);
        var inside = MarkerMath.Place(350f, 20f, 90f);
        Assert.False(inside.PinnedToEdge);
        Assert.Equal(30f, inside.Offset, 3);
    }

    [Fact]
    public void FormatDistanceRoundsMetresAndSwitchesToKilometres()
    {
        // 347 rounds to the nearest ten, 996 reaches 1000 yet stays in metres, and 1234 shows as
        // 1.2 km.
        Assert.Equal("350 m", MeldeTixPlugin.FormatDistance(347f));
        Assert.Equal("1000 m", MeldeTixPlugin.FormatDistance(996f));
        Assert.Equal("1.2 km", MeldeTixPlugin.FormatDistance(1234f));
    }
}
