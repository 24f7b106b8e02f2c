using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh scene for a test: the engine's objects forgotten, a root canvas, an empty persistentDataPath.</summary>
public class Scene : IDisposable
{
    public readonly GameObject Canvas;
    /// <summary>One folder for the process: AppConfig's paths are fixed once, as on the phone; each test starts it empty.</summary>
    static readonly string dataPath = Path.Combine(Path.GetTempPath(), "memtest-" + Environment.ProcessId);
    public string DataPath { get { return dataPath; } }

    public Scene()
    {
        // Engine state is cleared first so that nothing left by an earlier test is found under the
        // new canvas.
        Engine.Reset();
        // A fixed seed means any effect that draws random numbers gets the same values on every
        // run.
        UnityEngine.Random.InitState(1);
        // The folder is deleted and made again rather than reused, so each test starts empty while
        // the path stays the same.
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        Directory.CreateDirectory(DataPath);
        // This is set on every test because a test may point it elsewhere (ResCloudSave moves it
        // to a subfolder), and this puts it back.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Canvas = new GameObject("Canvas");
        Canvas.AddComponent<Canvas>();
    }

    /// <summary>The repository's root folder (the one above this file's folder).</summary>
    public static string Root { get { return Path.GetDirectoryName(Folder()); } }
    /// <summary>
    /// The compiler fills in file with this source file's path, so Root follows the checkout and
    /// not the working directory.
    /// </summary>
    static string Folder([System.Runtime.CompilerServices.CallerFilePath] string file = "") { return Path.GetDirectoryName(file); }

    /// <summary>WebResources with the built asset bundle, as AppMain adds it.</summary>
    internal WebResources LoadBundle()
    {
        var res = Canvas.AddComponent<WebResources>();
        // The bundle is read from the build folder under Root, so it has to be built before these
        // tests run.
        res.www = new WWW("file:///" + Path.Combine(Root, "build", "scenes.unity3d"));
        res.assetBundle = res.www.assetBundle;
        return res;
    }

    /// <summary>The lines of main.prefab below node, put on target as the scene holds them (the Player's layout=).</summary>
    public static void Layout(GameObject target, string node)
    {
        var lines = File.ReadAllLines(Path.Combine(Root, "src", "Bundle", "main.prefab"))
            .Where(l => l.StartsWith(node + "/")).Select(l => l.Substring(node.Length + 1));
        UnityEngine.Layout.Apply(target.transform, string.Join("\n", lines));
    }

    public void Dispose()
    {
        Engine.Reset();
        // A failed delete is ignored because the next Scene deletes the folder again before using
        // it.
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}

/// <summary>What a tap, typing and Escape do, each followed by a frame, for the tests of the app's screens.</summary>
public abstract class SceneTests
{
    protected static void Click(Transform t) { t.GetComponent<UnityEngine.UI.Button>().Press(); Engine.Frame(); }
    protected static void Type(Transform t, string text) { t.GetComponent<UnityEngine.UI.InputField>().Type(text); Engine.Frame(); }
    protected static string Text(Transform t) { return t.GetComponent<UnityEngine.UI.Text>().text; }
    protected static void Escape() { Input.PressKey(KeyCode.Escape); Engine.Frame(); }
}
