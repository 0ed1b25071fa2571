using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;

namespace MeldeTix.Tests;

/// <summary>Each test starts the game and the plugin as the start does, in a config folder of its own, with Ada in world 42.</summary>
public abstract class PluginTest : IDisposable
{
    protected readonly StringWriter Output = new StringWriter();

    protected PluginTest()
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        Console.SetOut(Output);
        Host.Start();
        Host.Play("join 42 Ada 7");
    }

    public void Dispose()
    {
        Host.Plugin.gameObject.SendMessage("OnDestroy");
        Directory.Delete(Paths.ConfigPath, true);
    }

    protected static List<(string text, Rect rect, Color color)> Draw()
    {
        Host.Play("draw");
        return GUI.drawn;
    }

    protected static string Config() => File.ReadAllText(Path.Combine(Paths.ConfigPath, MeldeTixPlugin.Guid + ".cfg"));
}
