using System;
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
}
