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

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
