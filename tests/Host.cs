using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>The engine's part in the tests: a fresh play session over the shipped Assets.</summary>
public static class Host
{
    public static readonly string Assets = FindAssets();

    static string FindAssets()
    {
        for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var assets = Path.Combine(dir.FullName, "Assets");
            if (Directory.Exists(Path.Combine(assets, "Resources")))
                return assets;
        }
        throw new DirectoryNotFoundException("Assets");
    }

    /// <summary>Clears the scene and points the data folders at the shipped assets and a new persistent folder.</summary>
    public static void NewSession(TempFolder persistent)
    {
        Engine.Reset();
        Application.dataPath = Assets;
        Application.persistentDataPath = persistent.Path;
        Application.isEditor = true;
    }

    /// <summary>What the action wrote to the console, each line as "Type text".</summary>
    public static List<string> Logged(Action action)
    {
        var lines = new List<string>();
        Action<string, LogType> add = (text, type) => lines.Add(type + " " + text);
        UnityEngine.Debug.Logged += add;
        try
        {
            action();
        }
        finally
        {
            UnityEngine.Debug.Logged -= add;
        }
        return lines;
    }

    /// <summary>A new session over a copy of the shipped assets, which the test may change.</summary>
    public static void NewSessionOnCopy(TempFolder folder)
    {
        NewSession(folder);
        Application.dataPath = Path.Combine(folder.Path, "Assets");
        foreach (var file in Directory.GetFiles(Assets, "*", SearchOption.AllDirectories))
        {
            var copy = Application.dataPath + file.Substring(Assets.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
    }
}
