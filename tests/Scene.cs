using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh scene for a test: the engine's objects forgotten, a root canvas, an empty persistentDataPath.</summary>
public class Scene : IDisposable
{
    public readonly GameObject Canvas;
    public readonly string DataPath;

    public Scene()
    {
        Engine.Reset();
        UnityEngine.Random.InitState(1);
        DataPath = Path.Combine(Path.GetTempPath(), "memtest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Canvas = new GameObject("Canvas");
        Canvas.AddComponent<Canvas>();
    }

    /// <summary>The repository's root folder.</summary>
    public static string Root
    {
        get
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Memory.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    /// <summary>WebResources with the built asset bundle, as AppMain adds it.</summary>
    internal WebResources LoadBundle()
    {
        var res = Canvas.AddComponent<WebResources>();
        res.assetBundle = AssetBundle.LoadFromFile(Path.Combine(Root, "build", "scenes.unity3d"));
        return res;
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
