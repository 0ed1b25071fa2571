using System.IO;
using BepInEx;
using BepInEx.Configuration;
using MeldeTix.Logic;
using HarmonyLib;
using UnityEngine;

namespace MeldeTix;

// Two things in one plugin: the heading compass, and last-death markers.
//
// The death markers are LOCAL: recorded on the client and kept under
// BepInEx/config/MeldeTix/ per character per world.  A dedicated server
// has no player and writes no markers.
[BepInPlugin(Guid, "MeldeTix", Version)]
public class MeldeTixPlugin : BaseUnityPlugin
{
    public const string Guid = "com.braderix.meldetix";
    public const string Version = "0.3.2";

    ConfigEntry<bool> _show;
    ConfigEntry<bool> _showDeaths;
    ConfigEntry<KeyCode> _toggleKey, _clearKey, _styleKey;
    ConfigEntry<CompassStyle> _style;
    Harmony _harmony;

    ConfigEntry<float> _barX, _barY, _dialX, _dialY, _textX, _textY;

    /// <summary>The death markers for the character that is playing: three, newest first.</summary>
    DeathMarkBook _book = new DeathMarkBook();

    // The HUD, drawn every frame.  Style them once, rather than allocating in OnGUI.
    GUIStyle _label, _major, _small;
    Texture2D _white;
    string _bookPath;
    /// <summary>
    /// Radius in world units, compared on x and z only; height is ignored.
    /// </summary>
    const float GraveMatchRadius = 60f;   // A player may respawn up to this far from a dropped corpse, in the open.

    bool _dragging;
    Vector2 _grab, _dragOffset;

    internal static MeldeTixPlugin Instance { get; private set; }

    internal static BepInEx.Logging.ManualLogSource Log => Instance.Logger;

    void Awake()
    {
        Instance = this;

        _show = Config.Bind("Compass", "ShowCompass", true,
            "Show the heading bar at the top of the screen. Personal preference; has no effect on anyone else.");
        _toggleKey = Config.Bind("Compass", "ToggleKey", KeyCode.F9, "Key that shows or hides the compass.");
        _style     = Config.Bind("Compass", "Style", CompassStyle.Bar,
                                 "Bar: a heading strip across the top. Dial: a round compass in the top-right corner. Text: just a line of text.");
        _styleKey  = Config.Bind("Compass", "StyleKey", KeyCode.F8,
                                 "Key that switches to the next style (Bar, Dial, Text). The choice is remembered.");

        _barX  = Config.Bind("Position", "BarOffsetX", 0f, "Where you dragged the Bar style, as a fraction of the screen width from its home position. Drag it with the mouse while the inventory is open; middle-click it to reset.");
        _barY  = Config.Bind("Position", "BarOffsetY", 0f, "Same, vertical (fraction of screen height).");
        _dialX = Config.Bind("Position", "DialOffsetX", 0f, "Same for the Dial style.");
        _dialY = Config.Bind("Position", "DialOffsetY", 0f, "Same for the Dial style, vertical.");
        _textX = Config.Bind("Position", "TextOffsetX", 0f, "Same for the Text style.");
        _textY = Config.Bind("Position", "TextOffsetY", 0f, "Same for the Text style, vertical.");

        _showDeaths = Config.Bind("Deaths", "ShowDeathMarkers", true,
            "Mark your last three deaths on the bar (red, newest brightest) with a rounded distance.");
        _clearKey = Config.Bind("Deaths", "ClearKey", KeyCode.F10, "Key that forgets all remembered death markers.");

        _harmony = new Harmony(Guid);
        _harmony.PatchAll(typeof(MeldeTixPlugin).Assembly);
    }

    void OnDestroy()
    {
        _harmony?.UnpatchAll(_harmony.Id);
    }

    /// <summary>
    /// Requires a live network, a process that is not a dedicated server, and a spawned local
    /// player. Everything that reads Player.m_localPlayer below relies on this check.
    /// </summary>
    static bool InWorld =>
        ZNet.instance != null && !ZNet.instance.IsDedicated() && Player.m_localPlayer != null;

    /// <summary>
    /// The world uid and character name pick the file, so each character in each world keeps its
    /// own book. With no profile the name is "unknown"; with no world the uid is 0.
    /// </summary>
    string PathFor()
    {
        string player = Game.instance != null && Game.instance.GetPlayerProfile() != null
            ? Game.instance.GetPlayerProfile().GetName() : "unknown";
        long world = ZNet.World != null ? ZNet.World.m_uid : 0;

        // A character's name is user input, and it goes in a filename: replace the characters
        // a filename cannot hold, so "../" or a colon cannot escape the config folder.
        foreach (char bad in Path.GetInvalidFileNameChars()) player = player.Replace(bad, '_');

        return Path.Combine(Paths.ConfigPath, "MeldeTix", world + "-" + player + ".txt");
    }

    /// <summary>
    /// Runs on every frame and every event, so a file is read only when the path changes, for
    /// example on switching character or world.
    /// </summary>
    void EnsureLoaded()
    {
        string wanted = PathFor();
        // The cached path is cleared in Update whenever the player is out of a world, so entering
        // one always reloads from disk.
        if (wanted == _bookPath) return;

        _bookPath = wanted;
        try
        {
            // Read as plain text: a bad file here only starts an empty book.
            _book = DeathMarkBook.Parse(File.Exists(wanted) ? File.ReadAllText(wanted) : "");
        }
        catch (System.Exception e)
        {
            Logger.LogWarning("Could not read death markers (" + e.Message + "); starting empty.");
            _book = new DeathMarkBook();
        }
    }

    /// <summary>
    /// Writes to a ".tmp" file first and then moves it into place, so a failed write leaves the
    /// previous book on disk. File.Move fails if the target exists, which is why the old file is
    /// deleted just before.
    /// </summary>
    void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_bookPath));
            string tmp = _bookPath + ".tmp";
            File.WriteAllText(tmp, _book.Serialize());
            if (File.Exists(_bookPath)) File.Delete(_bookPath);
            File.Move(tmp, _bookPath);
        }
        catch (System.Exception e)
        {
            Logger.LogWarning("Could not save death markers: " + e.Message);
        }
    }

    /// <summary>Called by the death patch with the player's position.</summary>
    internal void RecordDeath(Vector3 at)
    {
        // Loaded before adding, so a death cannot land in a book that belongs to another
        // character's file.
        EnsureLoaded();
        _book.Add(at.x, at.z, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        Save();
        Logger.LogInfo("Death marker saved (" + _book.Items.Count + " kept).");
    }

    internal void LogGraveProblem(System.Exception e)
    {
        Logger.LogWarning("Could not clear a grave marker: " + e.Message);
    }

    // Tests reach the one live book through this, so the file the game actually writes
    // is the thing under test, not a private copy of it.
    internal DeathMarkBook BookForTest { get { EnsureLoaded(); return _book; } }

    /// <summary>
    /// A grave of this player's has emptied, so its remains have gone: clear the nearest marker within reach.
    /// Usually that grave is where the player died; only when two graves lie within
    /// <see cref="GraveMatchRadius"/> of one another may the other marker be dropped.
    /// </summary>
    internal void GraveEmptied(Vector3 at)
    {
        // A grave can be destroyed while no player is in the world; with nothing to load, the
        // event is ignored.
        if (!InWorld) return;
        EnsureLoaded();
        if (!_book.RemoveNearest(at.x, at.z, GraveMatchRadius))
        {
            Logger.LogInfo("A grave of yours vanished but no marker was near it.");
            return;
        }
        Logger.LogInfo("Grave emptied: its marker was cleared (" + _book.Items.Count + " left).");
        Save();
        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, "Grave marker cleared");
    }

    void Update()
    {
        if (!InWorld)
        {
            // Forgetting the path forces EnsureLoaded to read the file again on the next world
            // entered.
            _bookPath = null;
            return;
        }

        bool typing = Chat.instance != null && Chat.instance.HasFocus();

        // The toggle key is not gated on chat focus, unlike the style and clear keys below.
        if (Input.GetKeyDown(_toggleKey.Value)) _show.Value = !_show.Value;

        if (Input.GetKeyDown(_styleKey.Value) && !typing)
        {
            _style.Value = CompassStyles.Next(_style.Value);
            _show.Value  = true;   // Changing style means wanting to see it.
        }

        // Clearing also saves at once, so the forgotten markers stay gone after a restart.
        if (Input.GetKeyDown(_clearKey.Value) && !typing)
        {
            EnsureLoaded();
            int had = _book.Items.Count;
            _book.Clear();
            Save();
            Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, had == 0 ? "No death markers to clear" : "Death markers cleared");
        }
    }

    void OnGUI()
    {
        if (!_show.Value || !InWorld || GameCamera.instance == null) return;

        // No compass while the player is asleep.
        if (Player.m_localPlayer.IsSleeping()) return;

        // The compass hides along with the game's own HUD.
        if (Hud.instance != null && !Hud.instance.m_rootObject.activeSelf) return;

        EnsureLoaded();

        if (_white == null)
        {
            _white = new Texture2D(1, 1);
            _white.SetPixel(0, 0, Color.white);
            _white.Apply();
        }
        if (_label == null)
        {
            _label = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 14 };
            _major = new GUIStyle(_label) { fontSize = 17, fontStyle = FontStyle.Bold };
            _small = new GUIStyle(_label) { fontSize = 12 };
        }

        Rect home = HomeRect(_style.Value);
        // While dragging, the live drag offset is used. Otherwise the saved fraction is turned
        // into pixels and clamped to the current screen size, so a resized window cannot leave the
        // compass off-screen.
        Vector2 off = CurrentOffset(_style.Value, home);
        Rect box = new Rect(home.x + off.x, home.y + off.y, home.width, home.height);

        // The cursor counts as free only when it is both visible and unlocked, for example with
        // the inventory open; only then can the compass be dragged.
        bool cursorFree = Cursor.visible && Cursor.lockState != CursorLockMode.Locked;
        Event ev = Event.current;

        // OnGUI runs once per event. Drawing is done only on Repaint, and input is handled only on
        // the other events.
        if (ev.type != EventType.Repaint)
        {
            // Mouse events arrive outside Repaint, so the drag is handled here, as they come.
            if (cursorFree) HandleMouse(ev, home, box);
            return;
        }

        float heading = CompassMath.Normalize(GameCamera.instance.transform.eulerAngles.y);
        Color oldColor = GUI.color;
        Matrix4x4 oldMatrix = GUI.matrix;

        // One renderer for all three, moved by the matrix rather than by rewriting every
        // draw call: the three differ in their geometry, not in how they are positioned.
        GUI.matrix = Matrix4x4.Translate(new Vector3(off.x, off.y, 0)) * oldMatrix;

        switch (_style.Value)
        {
            case CompassStyle.Dial: DrawDial(heading); break;
            case CompassStyle.Text: DrawText(heading); break;
            default:                DrawBar(heading);  break;
        }

        GUI.matrix = oldMatrix;

        // The frame is drawn only while the cursor is free, so there is something to grab.
        if (cursorFree)
        {
            GUI.color = _dragging ? new Color(1f, 0.85f, 0.4f, 0.9f) : new Color(1f, 1f, 1f, 0.35f);
            float t = 1.5f;
            GUI.DrawTexture(new Rect(box.x, box.y, box.width, t), _white);
            GUI.DrawTexture(new Rect(box.x, box.yMax - t, box.width, t), _white);
            GUI.DrawTexture(new Rect(box.x, box.y, t, box.height), _white);
            GUI.DrawTexture(new Rect(box.xMax - t, box.y, t, box.height), _white);

            GUI.color = new Color(1f, 1f, 1f, 0.8f);
            GUI.Label(new Rect(box.center.x - 150, Mathf.Min(box.yMax + 2, Screen.height - 20), 300, 18),
                "drag to move  ·  middle-click to reset", _small);
        }

        GUI.color = oldColor;
    }

    // --- layout ---------------------------------------------------------------------------------
    //
    // Each style's home is where it is drawn before any drag: the bar and the text across
    // a top-centre band, the dial in its top-right corner. Dragging it moves it from there.

    static Rect HomeRect(CompassStyle s)
    {
        float w = Screen.width;
        switch (s)
        {
            // The dial's card centre is at w - 102, and the card box spans centre ± (62 + 14),
            // giving x = w - 178 and width 152. The extra height below the card, 218 - 152, leaves
            // room for the distance legend.
            case CompassStyle.Dial: return new Rect(w - 62 - 40 - 62 - 14, 26, 152, 218);
            case CompassStyle.Text: return new Rect(w / 2 - 150, 14, 300, 80);
            default:                return new Rect(w / 2 - 260, 14, 520, 52);
        }
    }

    ConfigEntry<float> OffsetX(CompassStyle s)
    {
        switch (s) { case CompassStyle.Text: return _textX; case CompassStyle.Dial: return _dialX; default: return _barX; }
    }

    ConfigEntry<float> OffsetY(CompassStyle s)
    {
        switch (s) { case CompassStyle.Text: return _textY; case CompassStyle.Dial: return _dialY; default: return _barY; }
    }

    Vector2 CurrentOffset(CompassStyle s, Rect home)
    {
        // Saved offsets are fractions of the screen, so a layout dragged at one resolution keeps
        // its relative place at another.
        if (_dragging) return _dragOffset;
        float x = DragMath.FromFraction(OffsetX(s).Value, Screen.width);
        float y = DragMath.FromFraction(OffsetY(s).Value, Screen.height);
        DragMath.Clamp(home.x, home.y, home.width, home.height, Screen.width, Screen.height, ref x, ref y);
        return new Vector2(x, y);
    }

    // Drags the compass with the left button while the cursor is free; the middle button puts
    // the current style back at its home. The position is saved when the drag ends.
    void HandleMouse(Event ev, Rect home, Rect box)
    {
        CompassStyle s = _style.Value;
        Vector2 p = ev.mousePosition;
        bool over = box.Contains(p);

        if (ev.type == EventType.MouseDown && over)
        {
            if (ev.button == 0)
            {
                _dragging = true;
                // The grab point is kept relative to the box's corner so the compass does not jump
                // to the cursor. The drag starts from the box's current offset from home.
                _grab = p - new Vector2(box.x, box.y);
                _dragOffset = new Vector2(box.x - home.x, box.y - home.y);
                ev.Use();
                return;
            }
            if (ev.button == 2)
            {
                OffsetX(s).Value = 0f;
                OffsetY(s).Value = 0f;
                ev.Use();
                return;
            }
        }
        else if (ev.type == EventType.MouseDrag && _dragging)
        {
            // New offset is cursor minus grab minus home. It is clamped on every move so the box
            // can never be dragged off-screen.
            float x = p.x - _grab.x - home.x;
            float y = p.y - _grab.y - home.y;
            DragMath.Clamp(home.x, home.y, home.width, home.height, Screen.width, Screen.height, ref x, ref y);
            _dragOffset = new Vector2(x, y);
            ev.Use();
            return;
        }
        else if (ev.type == EventType.MouseUp && _dragging)
        {
            _dragging = false;
            // Stored only on release, so the config file is not written on every mouse-move.
            OffsetX(s).Value = DragMath.ToFraction(_dragOffset.x, Screen.width);
            OffsetY(s).Value = DragMath.ToFraction(_dragOffset.y, Screen.height);
            ev.Use();
        }
    }

    // --- the three presentations ----------------------------------------------------------------
    //
    // All of them answer the same questions: where am I heading, and which way and how far are my last deaths.

    void DrawBar(float heading)
    {
        float barHalf = 90f;
        // 520 / 180 ≈ 2.89 px per degree; a tick 45° off centre sits about 130 px from it.
        float pxPerDeg = 520f / (barHalf * 2f);   // the strip: 520 px wide, 90 deg half-span
        float cx = Screen.width / 2f;

        GUI.color = new Color(0f, 0f, 0f, 0.35f);
        GUI.DrawTexture(new Rect(cx - 260, 14, 520, 30), _white);

        foreach (CompassTick t in CompassMath.Ticks(heading, barHalf, 15f))
        {
            float px = cx + t.Offset * pxPerDeg;
            // Ticks fade from alpha 1 at the centre to 0.3 at either edge of the 90° half-span.
            float alpha = 1f - Mathf.Abs(t.Offset) / barHalf * 0.7f;

            GUI.color = new Color(1f, 0.93f, 0.75f, alpha);
            if (t.Major)
            {
                GUI.Label(new Rect(px - 20, 16, 40, 24), t.Label, _major);
            }
            else
            {
                GUI.DrawTexture(new Rect(px - 0.5f, 25, 1, 8), _white);
            }
        }

        // The lubber line: the facing direction, at the top centre of the bar.
        GUI.color = new Color(1f, 0.85f, 0.4f, 1f);
        GUI.DrawTexture(new Rect(cx - 1f, 15, 2, 5), _white);

        if (_showDeaths.Value) DrawDeaths(heading, barHalf, pxPerDeg, cx, 14);
    }

    // The round compass: cardinals and ordinals, dots between them, and the heading in degrees at the centre.
    void DrawDial(float heading)
    {
        const float r = 62f;                 // Radius of the card.
        // With r = 62 the card centre is 102 px from the right edge and, from cy = 26 + 14 + 62,
        // 102 px from the top.
        float cx = Screen.width - r - 40f;   // Centre of the card, not of the widened rect.
        float cy = 26 + 14 + r;

        GUI.color = new Color(0f, 0f, 0f, 0.35f);
        GUI.DrawTexture(new Rect(cx - r - 14, cy - r - 14, 152, 152), _white);

        for (int deg = 0; deg < 360; deg += 15)
        {
            CompassStyles.DialPoint(CompassMath.Delta(heading, deg), r, out float x, out float yOff);
            float px = cx + x, py = cy - yOff;

            if (deg % 45 == 0)
            {
                GUI.color = new Color(1f, 0.93f, 0.75f, 1f);
                GUI.Label(new Rect(px - 20, py - 12, 40, 24), CompassMath.Cardinal(deg), deg % 90 == 0 ? _major : _label);
            }
            else
            {
                GUI.color = new Color(1f, 0.93f, 0.75f, 0.6f);
                GUI.DrawTexture(new Rect(px - 1.5f, py - 1.5f, 3, 3), _white);
            }
        }

        // The lubber line: where the facing direction is, at the top of the card.
        GUI.color = new Color(1f, 0.85f, 0.4f, 1f);
        GUI.DrawTexture(new Rect(cx - 2, cy - r - 16, 4, 8), _white);
        GUI.Label(new Rect(cx - 30, cy - 11, 60, 22), Mathf.RoundToInt(heading) + "°", _small);

        if (!_showDeaths.Value) return;

        Vector3 me = Player.m_localPlayer.transform.position;
        var items = _book.Items;
        // Runs oldest first so the newest marker is painted last and sits on top.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            DeathMark m = items[i];
            float delta = CompassMath.Delta(heading, MarkerMath.Bearing(me.x, me.z, m.X, m.Z));
            CompassStyles.DialPoint(delta, r - 24f, out float x, out float yOff);   // just inside the card's labels
            // Index 0 is the newest. Alpha steps 1, 0.75, 0.5 must match the bar and text styles.
            float alpha = i == 0 ? 1f : i == 1 ? 0.75f : 0.5f;

            GUI.color = new Color(0.9f, 0.15f, 0.12f, alpha);
            GUI.DrawTexture(new Rect(cx + x - 5, cy - yOff - 5, 10, 10), _white);

            // The distances sit in a legend below the card, one line per marker.
            GUI.color = new Color(1f, 0.85f, 0.8f, alpha);
            // Legend rows start 18 px below the card and are 16 px apart, one per marker, in book
            // order.
            GUI.Label(new Rect(cx - 50, cy + r + 18 + i * 16, 100, 18),
                (i + 1) + "  " + FormatDistance(MarkerMath.Distance(me.x, me.z, m.X, m.Z)), _small);
        }
    }

    void DrawText(float heading)
    {
        float cx = Screen.width / 2f;
        GUI.color = new Color(1f, 0.93f, 0.75f, 1f);
        GUI.Label(new Rect(cx - 150, 14, 300, 26),
            CompassMath.Cardinal(heading) + "  " + Mathf.RoundToInt(heading) + "°", _major);

        if (!_showDeaths.Value) return;

        Vector3 me = Player.m_localPlayer.transform.position;
        var items = _book.Items;
        // Newest first, one 18 px line each below the heading.
        for (int i = 0; i < items.Count; i++)
        {
            DeathMark m = items[i];
            float alpha = i == 0 ? 1f : i == 1 ? 0.75f : 0.5f;
            GUI.color = new Color(1f, 0.6f, 0.55f, alpha);
            float b = MarkerMath.Bearing(me.x, me.z, m.X, m.Z);
            GUI.Label(new Rect(cx - 150, 40 + i * 18, 300, 18),
                "Grave " + (i + 1) + ": " + FormatDistance(MarkerMath.Distance(me.x, me.z, m.X, m.Z)) + " " + CompassMath.Cardinal(b), _small);
        }
    }

    // The death markers on the bar, one mark per death with its distance below it; a marker
    // outside the bar's span is pinned to the nearer edge.

    void DrawDeaths(float heading, float halfSpan, float pxPerDeg, float cx, float y)
    {
        Vector3 me = Player.m_localPlayer.transform.position;
        var items = _book.Items;
        for (int i = items.Count - 1; i >= 0; i--)   // Oldest first, so the newer one paints on top.
        {
            DeathMark m = items[i];
            float dist = MarkerMath.Distance(me.x, me.z, m.X, m.Z);
            float bearing = MarkerMath.Bearing(me.x, me.z, m.X, m.Z);
            BarPlacement p = MarkerMath.Place(heading, bearing, halfSpan);
            // The placement offset is in degrees, so it is scaled by the same px/deg as the ticks;
            // a pinned marker lands at ±90°, the bar's edge.
            float px = cx + p.Offset * pxPerDeg;
            float alpha = i == 0 ? 1f : i == 1 ? 0.75f : 0.5f;   // Newest is full strength; older ones fade

            // A red mark on the bar, in the direction of the death.
            GUI.color = new Color(0.9f, 0.15f, 0.12f, alpha);
            GUI.DrawTexture(new Rect(px - 5, y + 8, 10, 14), _white);
            GUI.color = new Color(1f, 0.85f, 0.8f, alpha);
            string label = FormatDistance(dist);
            // Where it is pinned, the readout still has to say which way it lies.
            if (p.PinnedToEdge) label = (p.Offset < 0 ? "< " + label : label + " >");
            GUI.Label(new Rect(px - 45, y + 31, 90, 18), label, _small);
        }
    }

    // A distance that fits the bar: rounded, with its unit.
    internal static string FormatDistance(float meters)
    {
        // Under 1000 m the distance is rounded to 10 m, so 347 shows "350 m" and 996 shows "1000
        // m". From 1000 m it shows one decimal in km, so 1234 shows "1.2 km".
        return meters < 1000f
            ? (Mathf.Round(meters / 10f) * 10f).ToString("F0") + " m"
            : (meters / 1000f).ToString("F1") + " km";
    }

}
