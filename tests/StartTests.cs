/*
 * Runs end-to-end launcher tests against a real server stub. A class fixture starts the stub once
 * as a child process and copies data and the built bundle into a temp folder. Each test instance
 * points the launcher's hosts at that stub through environment variables, gives itself a unique
 * device id, and restores the variables when disposed. Tests advance Unity frames until a
 * condition holds, click nodes by path, and then compare files on the client side with files on
 * the server side.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using PRIBETRO.DraviRia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The CloudServer as a child process on a free port, with a copy of stubs/CloudServer/data and of the built bundle.</summary>
public class CloudFixture : IDisposable
{
    /// <summary>
    /// Dir is a fresh temp folder for each fixture. Tests write under Data (per-device userdata,
    /// www, image), so the stub's own data folder is never changed.
    /// </summary>
    public readonly string Dir, Data, Bundle;
    /// <summary>
    /// Nothing listens on DeadPort, so hosts mapped to it behave like a server that is down.
    /// </summary>
    public readonly int Port, DeadPort;
    /// <summary>
    /// Holds the stub's stdout lines. It is a concurrent queue because OutputDataReceived fires on
    /// another thread while tests count request lines.
    /// </summary>
    public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
    readonly Process process;

    public CloudFixture()
    {
        Dir = Path.Combine(Path.GetTempPath(), "startv-" + Guid.NewGuid().ToString("N"));
        Data = Path.Combine(Dir, "data");
        Bundle = Path.Combine(Dir, "scenes.unity3d");
        Directory.CreateDirectory(Path.Combine(Data, "image"));
        foreach (var f in Directory.GetFiles(Path.Combine(Scene.Root, "stubs", "CloudServer", "data", "image")))
            File.Copy(f, Path.Combine(Data, "image", Path.GetFileName(f)));
        File.Copy(Path.Combine(Scene.Root, "build", "scenes.unity3d"), Bundle);
        Port = FreePort(); DeadPort = FreePort();
        // First tries the test output path with bin/Tests swapped for bin/CloudServer. If that
        // file is missing, it falls back to the stub's own bin folder, using the name of the
        // output folder's parent and net10.0.
        string dll = AppContext.BaseDirectory.Replace(Path.Combine("bin", "Tests"), Path.Combine("bin", "CloudServer")) + "CloudServer.dll";
        if (!File.Exists(dll)) dll = Path.Combine(Scene.Root, "stubs", "CloudServer", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "CloudServer.dll");
        // UseShellExecute must be false for standard output to be redirected.
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        // ArgumentList passes each argument as its own item, so temp paths with spaces arrive
        // intact.
        foreach (var a in new[] { dll, "--port", Port.ToString(), "--data", Data, "--bundle", Bundle }) psi.ArgumentList.Add(a);
        process = Process.Start(psi);
        // The handler is attached before BeginOutputReadLine so no early line is lost. A null Data
        // marks the end of the stream.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) Log.Enqueue(e.Data); };
        process.BeginOutputReadLine();
        // Polls with a TCP connect every 50 ms for up to 20 s; the first successful connect means
        // the stub is listening. On timeout it kills the process, deletes the folder and rethrows,
        // so the fixture fails.
        for (var end = DateTime.Now.AddSeconds(20); ; Thread.Sleep(50))
            try { using (new TcpClient("127.0.0.1", Port)) break; }
            catch (SocketException) { if (DateTime.Now > end) { Dispose(); throw; } }
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused loopback port, which is read back and released.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        try { return ((IPEndPoint)l.LocalEndpoint).Port; } finally { l.Stop(); }
    }

    public string Hosts(bool up) { int p = up ? Port : DeadPort; return "res.launcher.example=127.0.0.1:" + p + ",192.168.31.234=127.0.0.1:" + p; }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree. Both steps swallow their exception so disposal
        // itself never throws.
        try { process.Kill(true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

/// <summary>
/// xUnit builds a new instance for every test but shares one CloudFixture across them. The unique
/// device id keeps each test's userdata folder on the shared stub apart.
/// </summary>
public class StartTests : IClassFixture<CloudFixture>, IDisposable
{
    static readonly string[] Vars = { "UNITY_WWW_HOSTS", "UNITY_DEVICE_ID", "UNITY_OFFLINE" };
    /// <summary>
    /// Runs as a field initializer, before the constructor changes the variables, so it captures
    /// the values from outside the test.
    /// </summary>
    readonly string[] saved = Vars.Select(Environment.GetEnvironmentVariable).ToArray();
    readonly CloudFixture cloud;
    readonly string device = "dev-" + Guid.NewGuid().ToString("N");

    public StartTests(CloudFixture cloud) { this.cloud = cloud; Net(true); Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device); }
    public void Dispose() { for (int i = 0; i < Vars.Length; i++) Environment.SetEnvironmentVariable(Vars[i], saved[i]); }

    /// <summary>
    /// Setting a variable to null removes it, so offline false clears UNITY_OFFLINE rather than
    /// setting it empty.
    /// </summary>
    void Net(bool up, bool offline = false) { Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", cloud.Hosts(up)); Environment.SetEnvironmentVariable("UNITY_OFFLINE", offline ? "1" : null); }

    string UserFile(string name) { return Path.Combine(cloud.Data, "userdata", device, name); }
    // --- helpers: frames until a condition (downloads run in real time), nodes by path without creating them
    static void Until(Func<bool> done, string what)
    {
        // The condition is checked before each frame, so an already-true condition costs no frame.
        // The 2 ms sleeps give real-time downloads time to progress. After 10 s the assert fails
        // with the given label.
        for (var end = DateTime.Now.AddSeconds(10); !done(); Thread.Sleep(2)) { Assert.True(DateTime.Now < end, "timed out: " + what); Engine.Frame(); }
    }

    static Transform Node(Scene scene, string path)
    {
        Transform t = scene.Canvas.transform;
        foreach (var part in path.Split('/'))
        {
            // Each segment "#n" takes the n-th child by index and any other segment takes the
            // first child with that name. For example, "Handle/#0/Name" resolves to Handle's first
            // child, then that child's Name. The loop returns null at the first missing step.
            var kids = Enumerable.Range(0, t.childCount).Select(t.GetChild);
            if ((t = part.StartsWith("#") ? kids.ElementAtOrDefault(int.Parse(part.Substring(1))) : kids.FirstOrDefault(c => c.name == part)) == null) return null;
        }
        return t;
    }

    static string P(Scene scene, string name) { return Path.Combine(scene.DataPath, name); }
    /// <summary>
    /// Uses activeInHierarchy, so a node under an inactive parent counts as inactive.
    /// </summary>
    static bool Active(Scene scene, string path) { var t = Node(scene, path); return t != null && t.gameObject.activeInHierarchy; }

    static void Click(Scene scene, string path)
    {
        var go = Node(scene, path).gameObject;
        // Toggles are pressed directly and other objects get an event-system click. The frame
        // afterwards lets the click handlers run.
        if (go.GetComponents<Toggle>().Length > 0) go.GetComponents<Toggle>()[0].Press(); else EventSystem.Click(go);
        Engine.Frame();
    }

    static void Escape() { Input.PressKey(KeyCode.Escape); Engine.Frame(); Engine.Frame(); }
    /// <summary>
    /// Returns an empty string when there is no sprite, which the Until conditions compare against.
    /// </summary>
    static string SpriteName(Scene scene, string path) { var s = Node(scene, path).GetComponent<Image>().sprite; return s == null ? "" : s.name; }

    /// <summary>The launcher on its node below the root canvas, as the scene holds it; waits for the main panel.</summary>
    static void Launch(Scene scene, bool expectMain = true)
    {
        // Adding the VersionUpdate component is what starts the launcher. Pass expectMain false
        // when the main panel is not supposed to appear.
        scene.Canvas.transform.FindChild("VersionUpdate").gameObject.AddComponent<VersionUpdate>();
        if (expectMain) Until(() => Active(scene, "main(Clone)/MainPanel/Icons/Codes"), "main panel");
    }

    /// <summary>
    /// A minimal set with one group and one label. The first test checks that the group name is
    /// shown after restore.
    /// </summary>
    const string Palace = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Sets><Group guid=\"MP.Study\" name=\"书房\" edit=\"1\" image=\"\"><Lable guid=\"MP.Study.1\" name=\"书桌\"/></Group></Sets>";

    [Fact]
    public void FirstStartDownloadsBundleRestoresUserFilesAndIconsOpenSections()
    {
        // Seeding the device's server folder before launch is what the restore on a first start
        // picks up.
        Directory.CreateDirectory(Path.GetDirectoryName(UserFile("x")));
        File.WriteAllText(UserFile("MemPalaceSets.xml.bytes"), Palace);
        using var scene = new Scene();
        Launch(scene);
        // The empty client data folder forces a download, which must match the server's bundle
        // byte for byte.
        Assert.Equal(File.ReadAllBytes(cloud.Bundle), File.ReadAllBytes(P(scene, "scenes.unity3d")));
        Assert.Equal(Palace, File.ReadAllText(P(scene, "MemPalaceSets.xml.bytes")));
        Assert.Equal("编码", Node(scene, "main(Clone)/MainPanel/Icons/Codes/Text").GetComponent<Text>().text);
        Click(scene, "main(Clone)/MainPanel/Icons/MemPalace");
        Engine.Frame();
        Assert.False(Active(scene, "main(Clone)/MainPanel"));
        Assert.Equal("书房", Node(scene, "main(Clone)/MemPalace/myPalace/Home/Handle/#0/Name").GetComponent<Text>().text);
        Escape();
        Assert.True(Active(scene, "main(Clone)/MainPanel"));
        Assert.False(Active(scene, "main(Clone)/MemPalace"));
        Click(scene, "main(Clone)/MainPanel/Icons/Codes");
        Engine.Frame();
        Assert.True(Active(scene, "main(Clone)/CodeHome"));
        Escape();
        Assert.True(Active(scene, "main(Clone)/MainPanel"));
        Assert.False(Active(scene, "main(Clone)/CodeHome"));
        // 记忆入口 shows its page; its close brings back the main panel
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(cloud.Data, "www")).FullName, "index.html"), "<html>记忆入口</html>");
        Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", cloud.Hosts(true) + ",lightapp.baidu.com=127.0.0.1:" + cloud.Port);
        Click(scene, "main(Clone)/MainPanel/Icons/MemoryEntry");
        var web = Node(scene, "main(Clone)/MemoryEntry/Html").GetComponent<UniWebView>();
        Until(() => web.shown, "light app page");
        Assert.Equal("<html>记忆入口</html>", web.content);
        Click(scene, "main(Clone)/MemoryEntry/Head/Close");
        Assert.True(Active(scene, "main(Clone)/MainPanel"));
    }

    [Fact]
    public void ChangesAreSavedAndUploadedUnderTheNamesTheLoadersRead()
    {
        using var scene = new Scene();
        Launch(scene);
        Click(scene, "main(Clone)/MainPanel/Icons/MemPalace");
        Engine.Frame();
        // Switches to edit mode and selects the first group, then types a new name into its input.
        Click(scene, "main(Clone)/MemPalace/myPalace/Menu/Edit/Toggle");
        Click(scene, "main(Clone)/MemPalace/myPalace/Home/Handle/#0");
        Node(scene, "main(Clone)/MemPalace/myPalace/Home/Handle/#0/Name/InputName").GetComponent<InputField>().Type("书房");
        // a course module's results changed, as a drill's result page marks it (IntellModuleSetsEx from the bundle's script.dll)
        var app = Node(scene, "main(Clone)").GetComponents<MonoBehaviour>().First(c => c.GetType().Name == "AppMain");
        // IntellModuleSetsEx lives in the bundle's script assembly, the same one as AppMain, so it
        // is reached by reflection; dicSetModules is a static field.
        var modules = (IDictionary)app.GetType().Assembly.GetType("xmlSets.IntellModuleSetsEx").GetField("dicSetModules").GetValue(null);
        object module = modules.Values.Cast<object>().First();
        string name = (string)module.GetType().GetField("Name").GetValue(module);
        // Marking the module dirty should make the app write it to disk under its Name plus
        // ".xml.bytes".
        module.GetType().GetField("IsDirty").SetValue(module, true);
        // The shorter run is enough for the local saves; the longer run that follows lets the
        // uploads fire.
        Engine.Run(6f);
        Assert.Contains("书房", File.ReadAllText(P(scene, "MemPalaceSets.xml.bytes")));
        Assert.True(File.Exists(P(scene, name + ".xml.bytes")));
        Engine.Run(25f);
        Until(() => File.Exists(UserFile("MemPalaceSets.xml.bytes")) && File.Exists(UserFile(name + ".xml.bytes")), "uploads");
        Assert.Contains("书房", File.ReadAllText(UserFile("MemPalaceSets.xml.bytes")));
        Assert.Equal(File.ReadAllBytes(P(scene, name + ".xml.bytes")), File.ReadAllBytes(UserFile(name + ".xml.bytes")));
        // Exactly two files in the device folder means nothing but the edited palace and the
        // module was uploaded.
        Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(UserFile("x"))).Length);
    }

    [Fact]
    public void OfflineOrWithTheServerDownTheLauncherStartsFromTheBundleItHas()
    {
        foreach (bool offline in new[] { true, false })
            using (var scene = new Scene())
            {
                // Covers both the offline flag and a dead port, each with the bundle already
                // present locally.
                Net(false, offline);
                File.Copy(cloud.Bundle, P(scene, "scenes.unity3d"));
                Launch(scene);
                Assert.True(Active(scene, "main(Clone)/MainPanel/Icons/MemoryEntry"));
            }
    }

    [Fact]
    public void ScriptLoaderStartsAppMainFromItsDll()
    {
        using var scene = new Scene();
        File.Copy(cloud.Bundle, P(scene, "scenes.unity3d"));
        var loader = scene.Canvas.transform.FindChild("ScriptLoader").gameObject.AddComponent<ScriptLoader>();
        // Feeds the loader the bytes of the assembly that contains ScriptLoader. One frame is
        // enough for AppMain's panel to appear under the loader's node.
        loader.dll = new TextAsset(File.ReadAllBytes(typeof(ScriptLoader).Assembly.Location));
        Engine.Frame();
        Assert.Equal("编码", Node(scene, "ScriptLoader/MainPanel/Icons/Codes/Text").GetComponent<Text>().text);
    }

    [Fact]
    public void LauncherDownloadsOnlyOnANewHashAndNeedsABundleToStart()
    {
        using (var scene = new Scene())   // same bundle: the version check answers nothing, no download
        {
            File.Copy(cloud.Bundle, P(scene, "scenes.unity3d"));
            // Counts bundle GETs before launch and again after 100 ms. An equal count shows that
            // an unchanged bundle is not downloaded again.
            int downloads = cloud.Log.Count(l => l.Contains("GET /res/scenes.unity3d"));
            Launch(scene);
            Thread.Sleep(100);
            Assert.Equal(downloads, cloud.Log.Count(l => l.Contains("GET /res/scenes.unity3d")));
        }
        Net(false);
        using (var scene = new Scene())   // server down and no bundle: no start, an error
        {
            Launch(scene, expectMain: false);
            var logger = Node(scene, "VersionUpdate/Logger").GetComponent<Text>();
            // With no local bundle and no server, the launcher must report the error on its logger
            // and never create main(Clone).
            Until(() => logger.text.Contains("bundle == null"), "bundle error");
            Assert.Null(Node(scene, "main(Clone)"));
        }
    }

    [Fact]
    public void RestoreTakesOnlyXmlBytesFilesKeepsLocalOnesAndOnlyOnAFirstStart()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(UserFile("x")));
        const string xml = "<?xml version=\"1.0\"?><server/>";
        // The server holds two valid XML .xml.bytes files, one .xml.bytes file that is not XML,
        // and one .txt file. Only the valid XML ones may be restored, and the local Keep file must
        // not be overwritten.
        File.WriteAllText(UserFile("Extra.xml.bytes"), xml);
        File.WriteAllText(UserFile("Keep.xml.bytes"), xml);
        File.WriteAllText(UserFile("Broken.xml.bytes"), "not xml");
        File.WriteAllText(UserFile("notes.txt"), xml);
        using (var scene = new Scene())
        {
            File.WriteAllText(P(scene, "Keep.xml.bytes"), "local");
            Launch(scene);
            Assert.Equal(xml, File.ReadAllText(P(scene, "Extra.xml.bytes")));
            Assert.Equal("local", File.ReadAllText(P(scene, "Keep.xml.bytes")));
            Assert.False(File.Exists(P(scene, "Broken.xml.bytes")));
            Assert.False(File.Exists(P(scene, "notes.txt")));
        }
        using (var scene = new Scene())   // GUDataSets.xml.bytes there: not a first start
        {
            // A local GUDataSets file marks the start as not a first start, so no restore happens.
            File.WriteAllText(P(scene, "GUDataSets.xml.bytes"), "<?xml version=\"1.0\"?><Sets/>");
            Launch(scene);
            Assert.False(File.Exists(P(scene, "Extra.xml.bytes")));
        }
    }

    /// <summary>
    /// Hash of the image the test picks from the library's second group; sprite names end with it.
    /// </summary>
    const string Green2 = "1875BAA6D9771DFFC7E994F624F7E1408377292C";

    [Fact]
    public void ALabelPicksAnImageFromTheCloudLibraryAndShowsItOfflineLater()
    {
        // label is the image of the second entry (#1) in the label list.
        const string codes = "main(Clone)/CodeHome/AllCodeModule/", label = codes + "UICode/Lables/Scrollbar/Handle/#1/Image";
        const string grid = "main(Clone)/CodeLibary/ImageView/Scrollbar/Handle/";
        using var scene = new Scene();
        // Kept as a delegate so the same navigation can be replayed after the app restarts.
        Action openLabels = () =>
        {
            Launch(scene);
            Click(scene, "main(Clone)/MainPanel/Icons/Codes");
            Click(scene, "main(Clone)/CodeHome/Handle/Pages/AllCode/UICodeGroupSet/Codes/Scrollbar/Handle/#1");
            Click(scene, codes + "UICodeGroup/CodeList/Handle/#1");
        };
        openLabels();
        Click(scene, codes + "UICode/Menu/Edit/Toggle");
        Click(scene, label + "/ImageEdit");
        Assert.True(Active(scene, "main(Clone)/CodeLibary"));
        // Waits until the first three grid cells have sprites, meaning the first group has loaded.
        Until(() => Enumerable.Range(1, 3).All(i => SpriteName(scene, grid + "#" + i) != ""), "first group");
        Click(scene, "main(Clone)/CodeLibary/Classify/Scrollbar/Handle/#2");
        Until(() => Active(scene, grid + "#2") && SpriteName(scene, grid + "#2").EndsWith(Green2), "green group");
        Click(scene, grid + "#2");
        Until(() => SpriteName(scene, label).EndsWith(Green2), "label picture");
        Assert.False(Active(scene, "main(Clone)/CodeLibary"));
        // The picked image must be cached under its hash in the local library folder so it can be
        // shown offline later.
        Assert.True(File.Exists(P(scene, "reslib/" + Green2)));
        Engine.Run(6f);

        // Destroying main(Clone) lets Launch start the app again in the same scene, this time
        // offline with the server port dead.
        UnityEngine.Object.DestroyImmediate(Node(scene, "main(Clone)").gameObject);   // the app restarts with the server gone
        Net(false, offline: true);
        openLabels();
        Until(() => SpriteName(scene, label).EndsWith(Green2), "picture from the local library");
    }

    [Fact]
    public void ResCloudSaveUploadsAndASecondClientLoadsByHash()
    {
        using var scene = new Scene();
        // Random bytes keep the hash distinct on each run against the shared stub.
        byte[] data = Guid.NewGuid().ToByteArray();
        var http = new HttpMgr();
        var first = new ResCloud(http, new reslib_local(), AppConfig.ImageCloudUrl);
        Exception upErr = null; bool uploaded = false;
        first.onUploadCallback += (h, e) => { upErr = e; uploaded = true; };
        string hash = first.Save(data);
        Until(() => { http.Update(); return uploaded; }, "upload");
        Assert.Null(upErr);
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(cloud.Data, "image", hash)));

        // Points persistent data at a subfolder before the second library is created.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", P(scene, "second"));
        var lib = new reslib_local();
        var second = new ResCloud(http, lib, AppConfig.ImageCloudUrl);
        int len = 0;
        // Chains an existence check into a load. If the hash was not found, len becomes -9, so the
        // wait still ends but the assert fails.
        second.ExistASync(hash, (h, exist, e) => second.LoadASync(h, (h2, l, e2) => len = exist ? l : -9, false));
        Until(() => { http.Update(); return len != 0; }, "download");
        Assert.Equal(1, len);
        Assert.Equal(data, lib.OpenAsBytes(hash));
    }

    [Fact]
    public void AnImageThatCantBeHadKeepsTheDefaultSprite()
    {
        // These bytes are stored under a hash name they don't match.
        string wrong = new string('B', 40);
        File.WriteAllBytes(Path.Combine(cloud.Data, "image", wrong), new byte[] { 1, 2, 3 });
        var cases = new[] { (new string('0', 40), true), (wrong, true), ("F5834C4939453ED81360CDB8A235E9A5668E72F5", false) };
        using var scene = new Scene();
        // Clears the static singleton field so AddComponent registers a fresh ImageCloud for this
        // scene.
        typeof(ImageCloud).GetField("_This", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        scene.Canvas.AddComponent<ImageCloud>();
        foreach (var (hash, up) in cases)   // unknown on the server, bytes that don't match the hash, server down
        {
            Net(up);
            var go = scene.Canvas.transform.FindChild("Img" + hash).gameObject;
            var img = go.GetComponent<Image>();
            // The default sprite is set before the WebImage is added, so Assert.Same proves that a
            // failed load leaves it in place.
            var def = img.sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
            go.AddComponent<WebImage>().fHash = hash;
            Engine.Frame();
            Exception err = null;
            ImageCloud.Self.Load(hash, (h, s, e) => err = e);
            // Every case must end in an error callback, and the hash must not be cached in reslib.
            Until(() => err != null, "load " + hash);
            Assert.Same(def, img.sprite);
            Assert.False(File.Exists(P(scene, "reslib/" + hash)));
        }
    }
}
