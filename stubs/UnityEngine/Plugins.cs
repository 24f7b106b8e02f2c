// Stand-ins for the app's plug-ins: UniWebView (fetches its url through WWW, Show/Hide only mark it),
// Bugly (logs the exception), the Android activity (AndroidJavaClass/Object: the native video player),
// and MyJson (a small JSON reader that hands on to System.Text.Json). Not the real plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Imitates the app's plug-ins without any native side. UniWebView loads its url through WWW and
/// reports the result through OnLoadComplete from Update. Bugly writes the exception to the log.
/// The Android activity only records a PlayerVideo call until Escape answers its listener. MyJson
/// wraps System.Text.Json elements as nodes.
/// </summary>
public class UniWebViewEdgeInsets
{
    public int top, left, bottom, right;
    public UniWebViewEdgeInsets(int top, int left, int bottom, int right) { this.top = top; this.left = left; this.bottom = bottom; this.right = right; }
}

public class UniWebViewMessage
{
    public string rawMessage, scheme, path;
    public Dictionary<string, string> args = new Dictionary<string, string>();
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;

    public string url;
    public bool loadOnStart;
    public UniWebViewEdgeInsets insets;
    /// <summary>Whether the page is in front (Show) and what it loaded.</summary>
    public bool shown { get; private set; }
    public string content { get; private set; }
    WWW www;

    public void SetUrl(string url) { this.url = url; }
    public void Load() { www = new WWW(url); }
    public void Load(string url) { this.url = url; Load(); }
    public void Show() { shown = true; }
    public void Hide() { shown = false; }

    void Update()
    {
        if (www == null || !www.isDone) return;
        var w = www; www = null;
        content = w.error == null ? w.text : null;
        if (OnLoadComplete != null) OnLoadComplete(this, w.error == null, w.error);
    }

    void OnDestroy() { shown = false; }
}

namespace com.tencent.bugly.unity3d
{
    public static class Bugly
    {
        public static void HandleException(Exception e) { Debug.LogError("Bugly: " + e); }
    }
}

namespace UnityEngine
{
    /// <summary>Stands in for the app's Android activity, reached as UnityPlayer.currentActivity.</summary>
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>The video the native player shows, and the object it answers; null when none plays.</summary>
        public static string playingVideo, videoListener;

        public void Call(string method, params object[] args)
        {
            if (method == "PlayerVideo") { videoListener = (string)args[0]; playingVideo = (string)args[1]; }
            else Debug.Log("AndroidJavaObject.Call " + method);
        }
        /// <summary>
        /// Returns default for every method here, while Unity's AndroidJavaObject.Call&lt;T&gt;
        /// invokes the Java method and converts its result.
        /// </summary>
        public T Call<T>(string method, params object[] args) { return default(T); }

        /// <summary>Escape while the native video plays: the player closes and answers "exit".</summary>
        public static bool Escape()
        {
            if (playingVideo == null) return false;
            var target = GameObject.Find(videoListener);
            playingVideo = null;
            if (target != null) target.SendMessage("VideoPlayer_OnEvent", "exit");
            return true;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string className;
        public AndroidJavaClass(string className) { this.className = className; }
        public T GetStatic<T>(string field)
        {
            // Only UnityPlayer.currentActivity gives an object, a new one each time; any other
            // field gives default. Unity reads the Java static field instead.
            if (className == "com.unity3d.player.UnityPlayer" && field == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject();
            return default(T);
        }
    }
}

/// <summary>JSON values as the image cloud code reads them.</summary>
public static class MyJson
{
    public interface IJsonNode
    {
        int AsInt();
        string AsString();
        IList<IJsonNode> AsList();
        JsonNode_Object asDict();
    }

    public class JsonNode_Value : IJsonNode
    {
        readonly JsonElement e;
        public JsonNode_Value(JsonElement e) { this.e = e; }
        public int AsInt() { return e.ValueKind == JsonValueKind.String ? int.Parse(e.GetString()) : e.GetInt32(); }
        public string AsString() { return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText(); }
        public IList<IJsonNode> AsList() { return e.EnumerateArray().Select(Wrap).ToList(); }
        public JsonNode_Object asDict() { return (JsonNode_Object)Wrap(e); }
        public override string ToString() { return e.GetRawText(); }
    }

    public class JsonNode_Object : Dictionary<string, IJsonNode>, IJsonNode
    {
        readonly string raw;
        public JsonNode_Object(JsonElement e)
        {
            raw = e.GetRawText();
            foreach (var p in e.EnumerateObject()) this[p.Name] = Wrap(p.Value);
        }
        public int AsInt() { throw new InvalidCastException("object"); }
        public string AsString() { return raw; }
        public IList<IJsonNode> AsList() { throw new InvalidCastException("object"); }
        public JsonNode_Object asDict() { return this; }
        public override string ToString() { return raw; }
    }

    static IJsonNode Wrap(JsonElement e) { return e.ValueKind == JsonValueKind.Object ? new JsonNode_Object(e) : (IJsonNode)new JsonNode_Value(e); }

    public static IJsonNode Parse(string json)
    {
        using (var doc = JsonDocument.Parse(json)) return Wrap(doc.RootElement.Clone());
    }
}
