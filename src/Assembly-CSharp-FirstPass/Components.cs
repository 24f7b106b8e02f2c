/*
 * Provides Unity UI components for a menu-style app: a texture loader for Image sprites, grid and
 * paging layouts for icon lists, an XML-driven catalogue of downloadable resources, a time-based
 * value tween, and three panels that each host a UniWebView page. ImageLoad asks
 * Texture2DManager.Self.Load for a texture by name. The manager consults the "Texture2D" group
 * that ResourceManager parsed from ImageSet.xml and returns one of three things: a cached texture,
 * the wait texture while a coroutine fetches the file, or the error texture.
 * Texture2DManager.Update later moves finished loads into the cache and fires their callbacks, and
 * that is how ImageLoad replaces its placeholder. The web panels create a fresh UniWebView
 * component when shown and destroy it when closed or disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the Image on the same GameObject with the texture registered under spriteName. It assigns
/// whatever Load returns right away, then assigns again when the completion callback arrives.
/// </summary>
public class ImageLoad : MonoBehaviour {
    /// <summary>
    /// Key looked up in the "Texture2D" resource's file table; the same key is used to unsubscribe
    /// on destroy.
    /// </summary>
    public string spriteName;

    Image destImage;
    /// <summary>
    /// When true, the Image is resized to the texture's pixel dimensions after each sprite
    /// assignment.
    /// </summary>
    public bool nativesizeSize = true;

    // Use this for initialization
    void Start () {
        // Without an Image there is nothing to draw into, so no load is requested. OnDestroy still
        // calls UnLoad, which removes a handler only if a load is pending.
        destImage = GetComponent<Image>();
        if(destImage == null)
            return;

        // Load returns the cached texture, the wait placeholder, or the error texture. OnCompleted
        // is subscribed only when a load is queued or already running.
        Texture2D tex = Texture2DManager.Self.Load( spriteName, OnCompleted );
        SetTexture2D( tex );
    }

    /// <summary>
    /// Called from Texture2DManager.Update once the coroutine has stored a texture, which is either
    /// the downloaded one or the error texture.
    /// </summary>
    void OnCompleted( Texture2D tex )
    {
        SetTexture2D( tex );
    }

    /// <summary>
    /// Builds a new sprite covering the whole texture with a centered pivot on every call. A null
    /// texture leaves the current sprite unchanged.
    /// </summary>
    void SetTexture2D( Texture2D tex ) {
        if (tex != null) {
            destImage.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f));
            if (nativesizeSize) {
                destImage.SetNativeSize ();
            }
        }
    }

    /// <summary>
    /// Detaches the callback so a load that finishes later does not call into this component. If
    /// the texture is already cached, there is nothing to remove.
    /// </summary>
    void OnDestroy() {
        Texture2DManager.Self.UnLoad( spriteName, OnCompleted );
    }
}

/// <summary>
/// Lays out child Icon components row by row in five columns across the screen width, minus a
/// 10-pixel margin on each side. Each row is as tall as this object's RectTransform.
/// </summary>
public class MainIconList : MonoBehaviour
{
    int edgeWidth = 10;

    void Start () {
        Icon [] icons = transform.GetComponentsInChildren<Icon> ();

        // The first child Icon's width sets the scaling for all icons, so at least one Icon child
        // is required.
        int iconWidth = (int)icons [0].GetComponent<RectTransform> ().rect.width;

        int screenWidth = Screen.width - edgeWidth * 2;
        int xCount = 5;

        // For example, Screen.width 1080 gives screenWidth 1060 and, by integer division, xWidth
        // 212, so each icon is centered 106 pixels into its column.
        int xWidth = screenWidth / xCount;
        int heigth = (int)GetComponent<RectTransform> ().rect.height;

        int borderX = (xWidth) / 2;
        int borderY = (heigth / 2);

        Vector3 scale = Vector3.one;

        // Icons shrink uniformly only when a column is narrower than the icon plus 10 pixels. For
        // example, xWidth 212 and iconWidth 240 give a scale of 212/250 = 0.848.
        if (xWidth < iconWidth + 10) {
            scale = Vector3.one * ((float)xWidth / (float)(iconWidth + 10));
        }

        for (int i = 0; i < icons.Length; i++) {
            icons [i].transform.localScale = scale;

            RectTransform rt = icons [i].GetComponent<RectTransform> ();
            // Index i maps row-major: i=7 gives column 2, row 1.
            int x = i % xCount;
            int y = i / xCount;

            // Y is negated so rows grow downward from the anchor. With xWidth 212 and row height
            // 200, i=7 lands at x = 424+106+10 = 540 and y = -(200+100) = -300.
            rt.anchoredPosition = new Vector2 ((x * xWidth) + borderX + edgeWidth, -((y * heigth) + borderY));
        }
    }
}

/// <summary>
/// Arranges the child IconList objects as horizontal pages, each one screen wide, placed side by
/// side.
/// </summary>
public class PlanList : MonoBehaviour {
    void Awake()
    {
        IconList[] iconLists = GetComponentsInChildren<IconList> ();

        RectTransform parentRt = transform.parent.GetComponent<RectTransform> ();
        Vector2 size = parentRt.sizeDelta;
        // The parent's width becomes two screen widths per page; 3 pages on a 1080-pixel screen
        // give 6480.
        size.x = iconLists.Length * Screen.width * 2;
        parentRt.sizeDelta = size;

        for (int i = 0; i < iconLists.Length; i++) {
            IconList iconList = iconLists [i];

            RectTransform rt = iconList.GetComponent<RectTransform> ();

            size = rt.sizeDelta;
            size.x = Screen.width;
            rt.sizeDelta = size;

            Vector2 pos = rt.anchoredPosition;

            // Page i is centered at i screen widths plus half a screen, so with width 1080 page 0
            // sits at x=540 and page 2 at x=2700. The y position keeps its existing value.
            pos.x = Screen.width * i + Screen.width/2;

            rt.anchoredPosition = pos;
        }
    }
}

/// <summary>
/// Holds named resource groups parsed from XML, each with a base url, a directory and a table of
/// files keyed by name, and exposes them through the static Self.
/// </summary>
public class ResourceManager : MonoBehaviour {
    public string BundleURL;
    public int version;

    static ResourceManager _This;

    /// <summary>
    /// One group parsed from a Resource element; files maps a file name to its path, md5 and lazily
    /// resolved state.
    /// </summary>
    public class Resource {
        public enum FileState {
            Unknow,    ///< 未知
            Local,     ///< 本地
            Server,    ///< 在服务器上
            Invalid,   ///< 无效
            Error      ///< 错误
        }

        public class FileInfo {
            public string path;
            public string md5;
            public FileState fileState;  ///< 文件状态(本地或在服务器上或是无效的)
        }

        public string url;
        public string dir;
        public Dictionary<string, FileInfo> files = new Dictionary<string, FileInfo>();

        /// <summary>
        /// Names not in the table give Invalid. New FileInfo objects start at Unknow, the enum's
        /// first value. On the first query, that state is resolved to Local or Server from
        /// IFileInfo.Exists with the file's path and md5. The result is stored so later calls skip
        /// the check. A state set elsewhere, such as Error after a failed download, is returned
        /// unchanged.
        /// </summary>
        public FileState CheckFileState(string name) {
            FileInfo fileInfo;
            if (!files.TryGetValue(name, out fileInfo))
                return FileState.Invalid;

            if (fileInfo.fileState == FileState.Unknow)
                fileInfo.fileState = IFileInfo.Exists(fileInfo.path, fileInfo.md5) ? FileState.Local : FileState.Server;

            return fileInfo.fileState;
        }
    }

    Dictionary<string,Resource> resources = new Dictionary<string,Resource>();

    /// <summary>
    /// Records this instance in the static field during construction; a second instance logs an
    /// error and then replaces the first.
    /// </summary>
    public ResourceManager() {
        if (_This != null) {
            Debug.LogError ("ResourceManager 被初始化了两次,请检查");
        }
        _This = this;
    }

    public static ResourceManager Self {
        get {
            return _This;
        }
    }

    /// <summary>
    /// Returns null for any name no XML entry has declared.
    /// </summary>
    public Resource GetResource(string name) {
        Resource r;
        if (!resources.TryGetValue (name, out r))
            return null;

        return r;
    }

    /// <summary>
    /// If IFileInfo.LoadString cannot read the file, it returns without parsing and the table stays
    /// as it was.
    /// </summary>
    void LoadResourceXml(string fname) {
        string xmlString;
        if (!IFileInfo.LoadString (fname, out xmlString))
            return;

        LoadResourceXmlString (xmlString);
    }

    /// <summary>
    /// Expects a root Resources element with Resource children. Each child is merged through
    /// AllocResource, so two entries with the same name fill one shared Resource.
    /// </summary>
    void LoadResourceXmlString(string xmlStr) {
        XmlDocument xml = new XmlDocument ();
        xml.LoadXml (xmlStr);

        XmlNodeList nodeList = xml.SelectNodes ("Resources/Resource");
        for(int i = 0 ; i < nodeList.Count ; ++i) {
            LoadResourceXml (nodeList [i]);
        }
    }

    /// <summary>
    /// The name, url and dir attributes are read directly, so each must exist. url and dir
    /// overwrite earlier values for the same name. Adding a File whose name is already in the table
    /// throws, because Dictionary.Add rejects duplicate keys.
    /// </summary>
    void LoadResourceXml(XmlNode xmlNode)
    {
        string name = xmlNode.Attributes ["name"].Value;
        Resource res = AllocResource (name);

        res.url = xmlNode.Attributes ["url"].Value;
        res.dir = xmlNode.Attributes ["dir"].Value;

        XmlNodeList files = xmlNode.SelectNodes ("File");
        for (int i = 0 ; i < files.Count ; ++i) {
            XmlNode file = files [i];

            Resource.FileInfo finfo = new Resource.FileInfo ();
            finfo.path = file.Attributes["path"].Value;;
            finfo.md5  = file.Attributes["md5"].Value;;
            res.files.Add (file.Attributes["name"].Value, finfo);
        }
    }

    /// <summary>
    /// Get-or-create: the returned Resource is already registered, so callers fill it in place.
    /// </summary>
    Resource AllocResource(string name)
    {
        Resource r;
        if (!resources.TryGetValue (name, out r)) {
            r = new Resource ();
            resources.Add (name, r);
        }
        return r;
    }

    /// <summary>
    /// Loads the image catalogue from the platform root directory at startup; Texture2DManager
    /// reads its "Texture2D" group from here.
    /// </summary>
    void Awake () {
        LoadResourceXml (RootResourceDir () + "/PRILAFEN/Resources/ImageSet.xml");
    }

    /// <summary>
    /// Coroutine that fetches an AssetBundle from BundleURL through Unity's cache. It passes the
    /// string form of every asset to the same XML parser. A download error is thrown from inside
    /// the coroutine.
    /// </summary>
    IEnumerator DownloadAndCache () {
        // Wait for the Caching system to be ready
        while (!Caching.ready)
            yield return null;

        // Load the AssetBundle file from Cache if it exists with the same version or download and store it in the cache
        using (WWW www = WWW.LoadFromCacheOrDownload (BundleURL, 1)) {
            yield return www;
            if (www.error != null)
                throw new Exception ("WWW download had an error:" + www.error);
            AssetBundle bundle = www.assetBundle;

            string[] names = bundle.GetAllAssetNames ();
            for (int i = 0; i < names.Length; ++i) {
                Debug.Log (names [i]);
                UnityEngine.Object obj = bundle.LoadAsset (names [i]);
                LoadResourceXmlString (obj.ToString ());
            }
        }
    }
    /// <summary>
    /// 资源根路径
    /// </summary>
    /// <returns></returns>
    public static string RootResourceDir() {
        // Android, WebGL and the Windows web player use the writable persistentDataPath; every
        // other platform, editor included, uses dataPath. Texture downloads are saved under this
        // root and local textures are read from it.
        switch(Application.platform) {
        case RuntimePlatform.WindowsWebPlayer:
        case RuntimePlatform.Android:
        case RuntimePlatform.WebGLPlayer:
            return Application.persistentDataPath;

        case RuntimePlatform.WindowsPlayer:
            return Application.dataPath;

        case RuntimePlatform.WindowsEditor:
            return Application.dataPath;

        default:
            return Application.dataPath;
        }
    }
}

/// <summary>
/// Serves textures by name using a cache of finished textures and a table of pending loads, each
/// guarded by its own lock. Wherever the two locks are nested, load_lock is taken before
/// caches_lock.
/// </summary>
public class Texture2DManager : MonoBehaviour
{
    /// <summary>
    /// Entry used both for pending loads and for cached results. tex stays null until the coroutine
    /// assigns it, and Update polls for that.
    /// </summary>
    public class CacheTexture2D {
        private string name;
        public float lastUse;
        public Texture2D tex;

        public delegate void OnCompletedDelegate(Texture2D tex); 
        public event OnCompletedDelegate	OnCompleted;

        public CacheTexture2D(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }

        /// <summary>
        /// Passes the current tex to every subscriber; Update calls this once when the load
        /// finishes.
        /// </summary>
        public void OnLoadCompleted()
        {
            if (OnCompleted != null)
                OnCompleted( tex );
        }
    }

    /// <summary>
    /// Start replaces either fallback with Texture2D.whiteTexture if it was left unassigned.
    /// </summary>
    public Texture2D error;
    public Texture2D wait;

    ResourceManager.Resource resource;
    System.Object caches_lock = new System.Object();
    System.Object load_lock = new System.Object();
    Dictionary<string, CacheTexture2D> caches = new Dictionary<string, CacheTexture2D>();
    Dictionary<string, CacheTexture2D> load = new Dictionary<string, CacheTexture2D>();

    static Texture2DManager _This;

    /// <summary>
    /// Same static-instance pattern as ResourceManager: a second instance logs an error and then
    /// replaces the first.
    /// </summary>
    public Texture2DManager()
    {
        if (_This != null) {
            Debug.LogError ("Texture2DManager 被多次使用");
        }
        _This = this;
    }

    /// <summary>
    /// The first access looks up the "Texture2D" group and keeps it. If that group is not
    /// registered yet, an empty Resource is created and kept instead, after which every name
    /// reports Invalid.
    /// </summary>
    public ResourceManager.Resource Resource{
        get {
            if (resource == null) {
                resource = ResourceManager.Self.GetResource ("Texture2D");
                if (resource == null) {
                    resource = new ResourceManager.Resource ();
                    Debug.LogError ("没有找到 Texture2D 资源类型的定义");
                }
            }
            return resource;
        }
    }

    /// <summary>
    /// Stores tex under name in the finished cache, creating the entry if needed, and returns it.
    /// Load uses this to record the error texture for unloadable names, so later requests hit the
    /// cache.
    /// </summary>
    Texture2D CacheToTexture2D(string name, Texture2D tex)
    {
        lock(caches_lock) {
            CacheTexture2D cache;

            if (!caches.TryGetValue (name, out cache)) {
                cache = new CacheTexture2D (name);
                caches.Add (name, cache);
            }

            cache.lastUse = Time.time;
            cache.tex = tex;

            return cache.tex;
        }
    }

    IEnumerator ThreadDownloadTexture2D(CacheTexture2D tex2d) {
        ResourceManager.Resource resource = this.Resource;
        if (resource == null) {
            tex2d.tex = error;
            yield return null;
        }

        ResourceManager.Resource.FileInfo finfo;
        if (!resource.files.TryGetValue (tex2d.Name, out finfo)) {
            tex2d.tex = error;
            yield return null;
        }

        bool local = finfo.fileState == ResourceManager.Resource.FileState.Local;
        string full_url = local ? "file:///" + ResourceManager.RootResourceDir () + "/" + finfo.path : resource.url + "/" + finfo.path;
        WWW www = new WWW (full_url);
        yield return www;

        if (www.error == null) {
            if (!local)
                IFileInfo.SaveFile (ResourceManager.RootResourceDir () + "/" +  finfo.path, www.bytes);

            finfo.fileState = ResourceManager.Resource.FileState.Local;
            tex2d.tex = www.texture;
        } else {
            finfo.fileState = ResourceManager.Resource.FileState.Error;
            tex2d.tex = error;
        }
        www.Dispose ();
    }

    /// <summary>
    /// A cached texture is returned at once with no callback registered. A name already loading
    /// gets the callback added and receives wait. A Local or Server file starts a coroutine,
    /// registers the callback and receives wait. An Invalid or Error name is cached as the error
    /// texture and returned directly.
    /// </summary>
    public Texture2D Load(string name, CacheTexture2D.OnCompletedDelegate onCompleted) {
        lock(caches_lock) {
            CacheTexture2D cache;

            if (caches.TryGetValue (name, out cache)) {
				return cache.tex;
            } 
        }

        lock (load_lock) {
            CacheTexture2D loading;
            if (load.TryGetValue (name, out loading)) {
                loading.OnCompleted += onCompleted;
                return wait;
            } 

            ResourceManager.Resource resource = this.Resource;
            if (resource != null) {
                ResourceManager.Resource.FileState state = resource.CheckFileState (name);
                if (state == ResourceManager.Resource.FileState.Local || state == ResourceManager.Resource.FileState.Server) {
                    loading = new CacheTexture2D( name ); 
                    load.Add( name, loading);

                    loading.OnCompleted += onCompleted;

                    StartCoroutine( ThreadDownloadTexture2D( loading ) );

                    return wait;
                }
            }
            return CacheToTexture2D( name, error );
        }
    }

    /// <summary>
    /// Removes the callback only from a load still pending; once Update has moved the entry to the
    /// cache, nothing remains to remove.
    /// </summary>
    public void UnLoad(string name, CacheTexture2D.OnCompletedDelegate onCompleted) {
        lock(load_lock) {
            CacheTexture2D loading;
            if (load.TryGetValue(name, out loading)) {
                loading.OnCompleted -= onCompleted;
            } 
        }
    }

    void Start () {
        if (error == null)
            error = Texture2D.whiteTexture;
        if (wait == null)
            wait = Texture2D.whiteTexture;
    }

    /// <summary>
    /// Each frame, every pending entry whose tex is set fires its callbacks and is moved into the
    /// cache as a new entry stamped with the current time. Finished entries are collected into a
    /// list first because the dictionary cannot be modified while it is being enumerated.
    /// </summary>
    void Update () {
		lock (load_lock) {
            List< CacheTexture2D > list = new List< CacheTexture2D >();

            foreach(CacheTexture2D loading in load.Values) {
				if (loading.tex != null) {
                    loading.OnLoadCompleted();

                    list.Add(loading);
                }
			}

            lock(caches_lock) {
                foreach(CacheTexture2D loaded in list) {
                    CacheTexture2D cache = new CacheTexture2D(loaded.Name);
                    cache.lastUse = Time.time;
                    cache.tex = loaded.tex;
                    caches.Add( loaded.Name, cache );
                    load.Remove( loaded.Name );
                }
            }
		}
    }

    public static Texture2DManager Self {
        get {
            return _This; 
        }
    }
}


/// <summary>
/// Moves cur toward dest so that it arrives by overTime, advancing once per frame.
/// </summary>
public class TimeValue : MonoBehaviour {
    private float cur = 1.0f;
    private float dest = 1.0f;
    private float overTime = 0;
    /// <summary>
    /// Set by reading Value and cleared by each Update that still has time left. TimeOver is
    /// therefore true only after the deadline, and only if Value has been read since the last
    /// stepping Update.
    /// </summary>
    private bool getvalue = false;

    public bool TimeOver {
        get {
            return Time.time > overTime && getvalue;
        }
    }

    public float Value {
        get {
            getvalue = true;
            return cur;
        }
    }

    /// <summary>
    /// Each step is the remaining difference divided by the remaining time, times the frame time.
    /// For example, cur 0, dest 1, 0.5 s left and a 0.1 s frame add 0.2. Overshoot is clamped to
    /// dest, and nothing changes after the deadline.
    /// </summary>
    public void Update() {
        float timeleft = overTime - Time.time;
        if (timeleft > 0) {
            float delta = dest - cur;
            if (dest > cur) {
                cur += delta / timeleft * Time.deltaTime;
                if(cur > dest)
                    cur = dest;
            } else if (dest < cur) {
                cur += delta / timeleft * Time.deltaTime;
                if(cur < dest)
                    cur = dest;
            }
            getvalue = false;
        }
    }

    /// <summary>
    /// Starts a transition from cur to dest over time seconds. A time of zero or less makes Update
    /// skip stepping, so cur stays at its start value.
    /// </summary>
    public void Set(float cur, float dest, float time) {
        this.cur = cur;
        this.dest = dest;
        this.overTime = Time.time + time;
    }
}

/// <summary>
/// Panel that shows a fixed page in a UniWebView and returns to the main panel when its header
/// closes.
/// </summary>
public class UIMemoryEntry : MonoBehaviour
{
    UIHead uiHead;
    UniWebView uniWebView;

    string url = "http://lightapp.baidu.com/?appid=YOUR_APP_ID";

    // settings of header view
    void Awake() {
        // The header's close action re-shows the main panel, hides this panel and tears down the
        // web view.
        uiHead = transform.Find("Head").gameObject.AddComponent<UIHead>();
        uiHead.OnClose = () => {
            AppMain.SetMainPanelActive(true);
            gameObject.SetActive(false);
            // When SetActive(false) has already run OnDisable, the field is null and this call
            // does nothing.
            OnDisable();
        };
    }

    void OnEnable() {
        // Clears any leftover view so each enable starts with one fresh UniWebView component on
        // the Html child.
        OnDisable();
        uniWebView = transform.Find ("Html").gameObject.AddComponent<UniWebView> ();

        // UniWebView回调函数
        // 官网地址http://uniwebview.com/
        uniWebView.OnReceivedMessage += OnReceivedMessage;
        uniWebView.OnLoadComplete += OnLoadComplete;
        uniWebView.OnWebViewShouldClose += OnWebViewShouldClose;
        uniWebView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;

        uniWebView.insets = new UniWebViewEdgeInsets (100, 0, 0, 0);
        uniWebView.url = url;
        uniWebView.loadOnStart = true;
        uniWebView.Load();
    }

    void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
    }

    /// <summary>
    /// The view is shown only after a successful load; on failure it stays hidden and the error
    /// message is logged.
    /// </summary>
    void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
        if (success) {
            webView.Show ();
        } else {
            Debug.Log ("Something wrong in webview loading: " + errorMessage);
        }
    }

    /// <summary>
    /// Returning false keeps the view open when it asks to close; closing goes through the header.
    /// </summary>
    bool OnWebViewShouldClose(UniWebView webView) {
        return false;
    }

    void OnEvalJavaScriptFinished(UniWebView webView, string result) {
    }

    /// <summary>
    /// Hides and destroys the component and clears the field, so repeated calls are harmless.
    /// </summary>
    void OnDisable() {
        if (uniWebView != null) {
            uniWebView.Hide ();
            Destroy (uniWebView);
            uniWebView = null;
        }
    }
}

/// <summary>
/// Web panel with the same lifecycle as UIMemoryEntry, loading a different fixed page.
/// </summary>
public class UINewInformation : MonoBehaviour {
    UIHead uiHead;
    UniWebView uniWebView;

    string url = "http://bbs.forum-site.example/";

    // settings of header view
    void Awake() {
        uiHead = transform.Find("Head").gameObject.AddComponent<UIHead>();
        uiHead.OnClose = () => {
            AppMain.SetMainPanelActive(true);
            gameObject.SetActive(false);
            OnDisable();
        };
    }
        
    void OnEnable() {
        // Clears any leftover view so only one UniWebView component exists at a time.
        OnDisable();

        uniWebView = transform.Find ("Html").gameObject.AddComponent<UniWebView> ();

        // UniWebView回调函数
        // 官网地址http://uniwebview.com/
        uniWebView.OnReceivedMessage += OnReceivedMessage;
        uniWebView.OnLoadComplete += OnLoadComplete;
        uniWebView.OnWebViewShouldClose += OnWebViewShouldClose;
        uniWebView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;

        uniWebView.insets = new UniWebViewEdgeInsets (100, 0, 0, 0);
        uniWebView.url = url;
        uniWebView.loadOnStart = true;
        uniWebView.Load();
    }

    void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
    }

    void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
        if (success) {
            webView.Show ();
        } else {
            Debug.Log ("Something wrong in webview loading: " + errorMessage);
        }
    }

    bool OnWebViewShouldClose(UniWebView webView) {
        return false;
    }

    void OnEvalJavaScriptFinished(UniWebView webView, string result) {
    }

    /// <summary>
    /// Hides and destroys the component and clears the field, so repeated calls are harmless.
    /// </summary>
    void OnDisable() {
        if (uniWebView != null) {
            uniWebView.Hide ();
            Destroy (uniWebView);
            uniWebView = null;
        }
    }
}

/// <summary>
/// Web panel whose address can change while shown. On close, it reports how many seconds have
/// passed since the last page load.
/// </summary>
public class UIHtmlView : MonoBehaviour
{
    string url = "http://203.0.113.10/forum.php";

    UIHead uiHead;
    UniWebView uniWebView;

    /// <summary>
    /// Set by the Url setter. Update then rebuilds the view on the next frame, so a new address
    /// takes effect even while the panel stays active.
    /// </summary>
    bool refresh;
    float useTime;
    public System.Action<float> OnClose;

    public string Url {
        set {
            this.url = value;
            this.refresh = true;
        }
    }

    // settings of header view
    void Awake() {
        uiHead = transform.Find("Head").gameObject.AddComponent<UIHead>();
        // Passes the seconds since the last Refresh; unlike the other panels, it does not re-show
        // the main panel.
        uiHead.OnClose = () => {
            // 计算使用时间
            if(OnClose != null)
                OnClose(Time.time - useTime);

            gameObject.SetActive(false);
            OnDisable();
        };
    }

    void Update()
    {
        if (refresh) {
            Refresh ();
        }
    }

    /// <summary>
    /// Loads as soon as the panel is enabled. If Url was just set, Refresh clears the flag so
    /// Update does not load a second time.
    /// </summary>
    void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// Restarts the usage timer, destroys any current view and builds a new one pointed at url.
    /// </summary>
    void Refresh () {
        refresh = false;

        useTime = Time.time;

        if (uniWebView != null) {
            uniWebView.Hide ();
            Destroy (uniWebView);
            uniWebView = null;
        }

        uniWebView = transform.Find ("Html").gameObject.AddComponent<UniWebView> ();

        // UniWebView回调函数
        // 官网地址http://uniwebview.com/
        uniWebView.OnReceivedMessage += OnReceivedMessage;
        uniWebView.OnLoadComplete += OnLoadComplete;
        uniWebView.OnWebViewShouldClose += OnWebViewShouldClose;
        uniWebView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;

        uniWebView.insets = new UniWebViewEdgeInsets (100, 0, 0, 0);
        uniWebView.url = url;
        uniWebView.loadOnStart = true;
        uniWebView.Load();
    }

    void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
    }

    void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
        if (success) {
            webView.Show ();
        } else {
            Debug.Log ("Something wrong in webview loading: " + errorMessage);
        }
    }

    bool OnWebViewShouldClose(UniWebView webView) {
        return false;
    }

    void OnEvalJavaScriptFinished(UniWebView webView, string result) {
    }

    void OnDisable() {
        if (uniWebView != null) {
            uniWebView.Hide ();
            Destroy (uniWebView);
            uniWebView = null;
        }
    }

    /// <summary>
    /// The callback and address are stored before activation so that OnEnable loads the new page.
    /// If the panel is already active, OnEnable does not run and Update acts on the refresh flag
    /// instead.
    /// </summary>
    public void Enter(string url, System.Action<float> onClose)
    {
        this.OnClose = onClose;
        this.Url = url;
        gameObject.SetActive (true);
    }
}
