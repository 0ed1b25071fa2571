// Stand-in for the engine (UnityEngine), which these machines lack: only the members the plugin
// calls, and what the start needs to drive it. The renderer is not rebuilt: GUI.Label and
// GUI.DrawTexture add what they would draw to GUI.drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class GameObject
{
    readonly List<Component> _components = new List<Component>();
    public readonly Transform transform = new Transform();
    public bool activeSelf = true;

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        _components.Add(c);
        Send(c, "Awake");
        return c;
    }

    public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

    /// <summary>Calls the method of that name, public or not, on each component, as the engine calls Update, OnGUI and OnDestroy.</summary>
    public void SendMessage(string name)
    {
        // A method that no component has is skipped silently; Unity's SendMessage by default logs
        // an error when nothing receives it.
        foreach (Component c in _components.ToArray()) Send(c, name);
    }

    static void Send(Component c, string name) =>
        c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
            ?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
}

public class Component
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }

public class Transform
{
    public Vector3 position, eulerAngles;
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public float xMax => x + width;
    public float yMax => y + height;
    public Vector2 center => new Vector2(x + width / 2, y + height / 2);
    public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1, 1);
}

/// <summary>Translations only, which is all the plugin makes; the default is the identity.</summary>
public struct Matrix4x4
{
    public Vector3 translation;
    public static Matrix4x4 Translate(Vector3 v) => new Matrix4x4 { translation = v };
    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) =>
        Translate(new Vector3(a.translation.x + b.translation.x, a.translation.y + b.translation.y, a.translation.z + b.translation.z));
}

public class Texture { }

public class Texture2D : Texture
{
    public Texture2D(int width, int height) { }
    /// <summary>
    /// Pixels are thrown away here; Unity keeps them and uploads them on Apply.
    /// </summary>
    public void SetPixel(int x, int y, Color color) { }
    public void Apply() { }
}

public static class GUI
{
    public static GUISkin skin = new GUISkin();
    public static Color color = Color.white;
    public static Matrix4x4 matrix;

    /// <summary>What was drawn: the text (null for a texture), its rect moved by the matrix, and the colour.</summary>
    public static readonly List<(string text, Rect rect, Color color)> drawn = new List<(string, Rect, Color)>();

    /// <summary>
    /// The style is ignored here; Unity lays the text out with it.
    /// </summary>
    public static void Label(Rect position, string text, GUIStyle style) => Draw(text, position);
    public static void DrawTexture(Rect position, Texture image) => Draw(null, position);

    static void Draw(string text, Rect r) =>
        drawn.Add((text, new Rect(r.x + matrix.translation.x, r.y + matrix.translation.y, r.width, r.height), color));
}

public class GUISkin
{
    public GUIStyle label = new GUIStyle();
}

public class GUIStyle
{
    public TextAnchor alignment;
    public int fontSize;
    public FontStyle fontStyle;

    public GUIStyle() { }
    public GUIStyle(GUIStyle other) { alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; }
}

public enum TextAnchor { UpperLeft, MiddleCenter }
public enum FontStyle { Normal, Bold }

public class Event
{
    public static Event current;
    public EventType type;
    public Vector2 mousePosition;
    public int button;
    public void Use() => type = EventType.Used;
}

public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint, Used }

public static class Cursor
{
    public static bool visible = true;
    public static CursorLockMode lockState;
}

public enum CursorLockMode { None, Locked }

public static class Input
{
    /// <summary>The keys set down for this frame.</summary>
    public static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
    /// <summary>
    /// Stays true until the set is cleared, not just for the frame of the press as in Unity.
    /// </summary>
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
}

public enum KeyCode { F8 = 289, F9 = 290, F10 = 291 }

public static class Screen
{
    /// <summary>
    /// Fixed at 1920 by 1080, where Unity reports the real window size.
    /// </summary>
    public static int width = 1920, height = 1080;
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Round(float f) => (float)Math.Round(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
}
