// Stand-in for Unity's runtime services: Time, Screen, Input, Application, Debug, SystemInfo, WWW,
// AssetBundle (a zip archive), TextAsset, Texture2D/Sprite (image bytes and size, no pixels). Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 720 by 1280 here; Unity reports the actual screen or window size.
        /// </summary>
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
    }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Input as the Player (or a test) feeds it: keys pressed for one frame, touches and the mouse.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();
        static bool mouseDown, mouseUp, nextMouseDown, nextMouseUp;
        static readonly List<Touch> touchList = new List<Touch>();
        static Touch? nextTouch;

        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
        /// <summary>
        /// Only button 0 is tracked; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int b) { return b == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int b) { return b == 0 && mouseUp; }
        public static int touchCount { get { return touchList.Count; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }

        /// <summary>Presses a key for the next frame.</summary>
        public static void PressKey(KeyCode k) { next.Add(k); }
        /// <summary>Feeds a touch (and the mouse) for the next frame.</summary>
        public static void Feed(Vector2 position, TouchPhase phase)
        {
            var last = touchList.Count > 0 ? touchList[0].position : position;
            nextTouch = new Touch { position = position, deltaPosition = position - last, phase = phase };
            if (phase == TouchPhase.Began) nextMouseDown = true;
            if (phase == TouchPhase.Ended) nextMouseUp = true;
        }

        internal static void BeginFrame()
        {
            down.Clear(); down.UnionWith(next); next.Clear();
            mouseDown = nextMouseDown; mouseUp = nextMouseUp; nextMouseDown = nextMouseUp = false;
            touchList.Clear();
            if (nextTouch.HasValue)
            {
                touchList.Add(nextTouch.Value);
                mousePosition = nextTouch.Value.position;
                if (nextTouch.Value.phase == TouchPhase.Ended) nextTouch = null;
                else { var t = nextTouch.Value; t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; nextTouch = t; }
            }
        }
        internal static void Reset() { down.Clear(); next.Clear(); touchList.Clear(); nextTouch = null; mouseDown = mouseUp = false; }
    }

    public static class Application
    {
        /// <summary>
        /// Taken from UNITY_PERSISTENT_DATA_PATH or a "persistent" folder under the working
        /// directory, and created on each read; Unity gives a per-platform application folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                p = Path.GetFullPath(string.IsNullOrEmpty(p) ? "persistent" : p).Replace('\\', '/');
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath { get { return Path.GetFullPath(".").Replace('\\', '/'); } }
        public static NetworkReachability internetReachability
        {
            get { return Environment.GetEnvironmentVariable("UNITY_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }
        /// <summary>
        /// Always Android, whatever the host; Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; } = 30;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                return string.IsNullOrEmpty(id) ? "device-" + Environment.MachineName : id;
            }
        }
    }

    public static class Debug
    {
        /// <summary>Where the log goes (the Player sets stderr); null drops it.</summary>
        public static TextWriter Output = Console.Error;
        public static void Log(object message) { Output?.WriteLine(message); }
        public static void LogWarning(object message) { Output?.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Output?.WriteLine("Error: " + message); }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes { get { return m_Bytes; } }
        public string text { get { return WWW.Decode(m_Bytes); } }
        public override string ToString() { return text; }
    }

    /// <summary>The asset bundle cache: always ready (LoadFromCacheOrDownload just downloads here).</summary>
    public static class Caching
    {
        public static bool ready { get { return true; } }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    /// <summary>Carries the image bytes and the size read from a PNG header; no pixels are drawn.</summary>
    public class Texture2D : Texture
    {
        public byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Only PNG is accepted, and only the size is read from its IHDR header; Unity also decodes
        /// JPG and loads the pixels.
        /// </summary>
        public bool LoadImage(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return false;
            data = bytes;
            width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
            height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            return true;
        }
        static Texture2D s_White;
        public static Texture2D whiteTexture { get { return s_White ?? (s_White = new Texture2D(4, 4) { name = "white" }); } }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Rect textureRect { get { return rect; } }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Every operation is already done when it is created, where Unity completes it over later
        /// frames.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>An asset bundle is a zip archive: a TextAsset is an entry's bytes, a GameObject is built from an entry's layout text.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads a zip archive and keys each entry by its file name without folders, ignoring case;
        /// Unity reads its own bundle format.
        /// </summary>
        public static AssetBundle CreateFromMemoryImmediate(byte[] bytes)
        {
            try
            {
                var b = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries)
                    {
                        using (var s = e.Open()) { var m = new MemoryStream(); s.CopyTo(m); b.entries[e.Name] = m.ToArray(); }
                    }
                return b;
            }
            catch (Exception) { Debug.LogError("AssetBundle: the archive can't be read"); return null; }
        }
        public static AssetBundleCreateRequest CreateFromMemory(byte[] bytes)
        {
            return new AssetBundleCreateRequest { assetBundle = CreateFromMemoryImmediate(bytes) };
        }
        public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? CreateFromMemoryImmediate(File.ReadAllBytes(path)) : null; }

        public bool Contains(string name) { return entries.ContainsKey(name); }
        public string[] GetAllAssetNames() { return entries.Keys.ToArray(); }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        /// <summary>
        /// Without a type, an entry is loaded as a TextAsset; Unity returns the asset whatever its
        /// type.
        /// </summary>
        public Object LoadAsset(string name) { return LoadAsset(name, typeof(TextAsset)); }
        public Object LoadAsset(string name, Type type)
        {
            if (!entries.TryGetValue(name, out var bytes)) return null;
            if (type == typeof(GameObject)) return Layout.Build(Path.GetFileNameWithoutExtension(name), WWW.Decode(bytes));
            if (type == typeof(Texture2D)) { var t = new Texture2D(2, 2) { name = name }; t.LoadImage(bytes); return t; }
            return new TextAsset(bytes) { name = name };
        }
        /// <summary>
        /// Does nothing, where Unity frees the bundle and, when asked, its loaded assets.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    /// <summary>
    /// Builds a GameObject from layout text: one line a node, "path Component Component ...", path relative to the root,
    /// '#' starts a comment. The components are engine types (UnityEngine, UnityEngine.UI) by their names, or the
    /// project's own (a scene's Icon, IconList, GridLayoutGroupNew ...).
    /// </summary>
    public static class Layout
    {
        public static GameObject Build(string rootName, string text)
        {
            var root = new GameObject(rootName);
            Apply(root.transform, text);
            Engine.roots.Remove(root);
            return root;
        }

        public static void Apply(Transform root, string text)
        {
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var node = parts[0] == "." ? root : root.FindChild(parts[0]);
                foreach (var comp in parts.Skip(1))
                {
                    if (comp == "-inactive") { node.gameObject.SetActive(false); continue; }
                    // a Toggle's state as the prefab holds it: "-group" joins the ToggleGroup of its parent, "-on" is on
                    if (comp == "-group") { node.GetComponent<UI.Toggle>().group = node.parent.GetComponent<UI.ToggleGroup>(); continue; }
                    if (comp == "-on") { node.GetComponent<UI.Toggle>().isOn = true; continue; }
                    var t = typeof(GameObject).Assembly.GetType("UnityEngine.UI." + comp) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + comp)
                        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(comp)).FirstOrDefault(x => x != null && typeof(Component).IsAssignableFrom(x));
                    if (t == null) throw new ArgumentException("layout: no component " + comp);
                    if (node.gameObject.GetComponentNoAdd(t) == null) node.gameObject.AddComponent(t);
                }
            }
        }
    }

    /// <summary>
    /// file:// completes in the constructor; http(s) runs on a background task (GET, or POST with bytes).
    /// Env UNITY_WWW_HOSTS ("host=127.0.0.1:8765,...") rewrites the host of a URL.
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool done;
        byte[] m_Bytes;
        string m_Error;
        public string url { get; private set; }

        public WWW(string url) : this(url, (byte[])null) { }
        public WWW(string url, byte[] postData)
        {
            this.url = url;
            var target = Rewrite(url);
            if (target.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                var path = target.Substring(7);
                while (path.StartsWith("//")) path = path.Substring(1);
                try { m_Bytes = File.ReadAllBytes(path); }
                catch (Exception e) { m_Error = e.Message; }
                done = true;
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    var response = postData == null ? await client.GetAsync(target)
                        : await client.PostAsync(target, new ByteArrayContent(postData));
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { m_Error = e.InnerException != null ? e.InnerException.Message : e.Message; m_Bytes = new byte[0]; }
                done = true;
            });
        }

        public static string Rewrite(string url)
        {
            var map = Environment.GetEnvironmentVariable("UNITY_WWW_HOSTS");
            if (string.IsNullOrEmpty(map) || !Uri.TryCreate(url, UriKind.Absolute, out var u) || u.Scheme == "file") return url;
            foreach (var pair in map.Split(','))
            {
                var kv = pair.Split('=');
                if (kv.Length == 2 && string.Equals(kv[0].Trim(), u.Host, StringComparison.OrdinalIgnoreCase))
                    return u.Scheme + "://" + kv[1].Trim() + u.PathAndQuery;
            }
            return url;
        }

        internal static string Decode(byte[] bytes)
        {
            if (bytes == null) return null;
            return new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true).ReadToEnd();
        }

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : 0.5f; } }
        public string error { get { return done ? m_Error : null; } }
        public byte[] bytes { get { return done ? (m_Bytes ?? new byte[0]) : new byte[0]; } }
        public string text { get { return done ? Decode(m_Bytes ?? new byte[0]) : string.Empty; } }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(8, 8) { name = url };
                if (!t.LoadImage(bytes)) t = new Texture2D(8, 8) { name = "?" };
                return t;
            }
        }
        public AssetBundle assetBundle { get { return done && m_Error == null ? AssetBundle.CreateFromMemoryImmediate(bytes) : null; } }
        /// <summary>
        /// The version is ignored and nothing is cached, so each call downloads anew, unlike Unity.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        /// <summary>
        /// Does nothing; Unity's Dispose aborts a running request.
        /// </summary>
        public void Dispose() { }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Always null here; Unity returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return null; } }
    }

    public class Canvas : Behaviour
    {
    }

    public static class RectTransformUtility
    {
        /// <summary>The rect of rt in its own space (the canvas scale is 1 here).</summary>
        public static Rect PixelAdjustRect(RectTransform rt, Canvas canvas) { return rt.rect; }

        public static bool RectangleContainsScreenPoint(RectTransform rt, Vector2 screenPoint) { return RectangleContainsScreenPoint(rt, screenPoint, null); }
        /// <summary>
        /// The camera is ignored, and the canvas is taken as centred on the screen with scale 1.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rt, Vector2 screenPoint, Camera cam)
        {
            var local = rt.InverseTransformPoint(ScreenToCanvas(screenPoint));
            return rt.rect.Contains(local);
        }
        // The root canvas's centre is its origin; screen (0,0) is its bottom left.
        static Vector3 ScreenToCanvas(Vector2 p) { return new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, 0); }
    }
}
