/*
 * Shows a browsable library of images split into named groups and reports which image the user
 * picks. UICodeLibary attaches UIClassify, UIImageView and UIHead to its children in Awake and
 * connects them. In Start it loads the group-to-image dictionary and has UIClassify make one
 * button per group. It then shows the default group in UIImageView. A group button refills the
 * image grid through a coroutine. An image click reports that image's name through OnImageSelect,
 * and the close button reports null. UIClassify writes the default group name onto the shared Self
 * instance.
 */
using Codes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIClassify : MonoBehaviour
{
    public UIImageView uiImageView;

    Scrollbar scrollbar;
    Transform handle;
    Transform tmp;

    void Awake()
    {
        // Each lookup goes by a fixed child name, so a renamed child makes GetComponent run on
        // null and throw here.
        scrollbar = transform.FindChild("Scrollbar").GetComponent<Scrollbar>();
        scrollbar.gameObject.AddComponent<ScrollbarInertiaEffect>();
        scrollbar.gameObject.AddComponent<ScrollbarAutoSize>();

        handle = scrollbar.transform.FindChild("Handle");
        handle.gameObject.AddComponent<GridLayoutGroupEx>();

        tmp = handle.FindChild("Tmp");
        // The template stays hidden and is only cloned, and each clone switches itself on.
        tmp.gameObject.SetActive(false);
    }

    public void SetClassify(Dictionary<string, List<string>> imageLibary)
    {
        foreach (string group in imageLibary.Keys)
        {
            GameObject go = GameObject.Instantiate(tmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle);
            go.transform.localScale = Vector3.one;

            go.GetComponentInChildren<Text>().text = group;
            Button btn = go.GetComponent<Button>();
            // The copy gives each listener its own captured group name rather than the loop
            // variable.
            string _name = group;
            btn.onClick.AddListener(() => { uiImageView.OnViewGroup(_name); });

            // Only the first group handled here becomes the default, because later groups find the
            // name already set.
            if (UICodeLibary.Self.defViewGroupName == string.Empty)
            {
                UICodeLibary.Self.defViewGroupName = _name;
            }
        }
    }
}

public class UICodeLibary : MonoBehaviour
{
    static UICodeLibary _This;
    /// <summary>
    /// Self returns whichever instance was constructed most recently.
    /// </summary>
    public UICodeLibary() { _This = this; }

    /// <summary>
    /// Receives the chosen image name, or null when the panel is closed without a choice.
    /// </summary>
    public Action<string> OnImageSelect;

    UIImageView uiImageView;
    UIClassify uiClassify;
    UIHead uiHead;

    Dictionary<string, List<string>> imageLibary;
    public Dictionary<string, List<string>> ImageLibary
    {
        get
        {
            // The library is read from the resource once, on first access, and later reads return
            // the cached dictionary.
            if (imageLibary == null)
            {
                TextAsset libary = WebResources.Load<TextAsset>("CodeLibary.xml.bytes");
                if (libary == null)
                {
                    Debug.LogError("libary == null");
                }
                imageLibary = CodeHelper.Load_CodeLibary(libary.ToString());
            }
            return imageLibary;
        }
    }

    /// <summary>
    /// Stays empty until UIClassify fills it while building the group buttons.
    /// </summary>
    public string defViewGroupName = string.Empty;

    void Awake()
    {
        uiImageView = transform.FindChild("ImageView").gameObject.AddComponent<UIImageView>();
        uiImageView.OnImageSelect = OnEvent_ImageSelect;

        uiClassify = transform.FindChild("Classify").gameObject.AddComponent<UIClassify>();
        uiClassify.uiImageView = uiImageView;

        uiHead = transform.FindChild("Head").gameObject.AddComponent<UIHead>();
        uiHead.OnClose = OnEvent_Close;
    }

    /// <summary>
    /// SetClassify must run first so that defViewGroupName is set, and imageLibary must be assigned
    /// before OnViewGroup because LoadViewGroup reads it.
    /// </summary>
    void Start()
    {
        uiClassify.SetClassify(this.ImageLibary);
        uiImageView.imageLibary = this.ImageLibary;
        uiImageView.OnViewGroup(defViewGroupName);
    }

    void OnEvent_ImageSelect(string name)
    {
        OnImageSelect(name);
    }

    void OnEvent_Close()
    {
        // Null tells the listener the panel closed with no selection.
        OnImageSelect(null);
    }

    public void Enter(string name)
    {
        this.gameObject.SetActive(true);
        // For a name such as "Home", the back label reads "< Home".
        uiHead.Back = "< " + name;
    }

    public void Leave()
    {
        this.gameObject.SetActive(false);
    }

    static public UICodeLibary Self
    {
        get { return _This; }
    }
}

public class UIImageView : MonoBehaviour
{
    Scrollbar scrollbar;
    Transform handle;
    Transform tmp;

    public Dictionary<string, List<string>> imageLibary;
    public Action<string> OnImageSelect;

    void Awake()
    {
        scrollbar = transform.FindChild("Scrollbar").GetComponent<Scrollbar>();
        scrollbar.gameObject.AddComponent<ScrollbarInertiaEffect>();
        scrollbar.gameObject.AddComponent<ScrollbarAutoSize>();

        handle = scrollbar.transform.FindChild("Handle");
        handle.gameObject.AddComponent<GridLayoutGroupEx>();

        tmp = handle.FindChild("Tmp");
        tmp.gameObject.SetActive(false);
    }

    /// <summary>
    /// While a group is still loading, further OnViewGroup calls are dropped. LoadViewGroup clears
    /// the flag when it finishes, including when the name is unknown.
    /// </summary>
    bool loadingGroup;
    public void OnViewGroup(string name)
    {
        if (loadingGroup == false)
        {
            loadingGroup = true;

            ClearImageGroup();
            StartCoroutine(LoadViewGroup(name));
        }
    }

    void ClearImageGroup()
    {
        // Only objects carrying WebImage are destroyed, so the template survives. DestroyImmediate
        // keeps old items out of the grid before the new ones are added.
        WebImage[] webimgs = handle.GetComponentsInChildren<WebImage>();
        for (int i = 0; i < webimgs.Length; i++)
        {
            GameObject.DestroyImmediate(webimgs[i].gameObject);
        }
    }

    IEnumerator LoadViewGroup(string name)
    {
        // An unknown name, such as an empty default when no groups exist, leaves the grid empty.
        if (imageLibary.ContainsKey(name))
        {
            List<string> images = imageLibary[name];
            int idx = 0;
            foreach (string image in images)
            {
                // Any index modulo 1 is 0, so this yields every time and adds one image per frame.
                if (idx++ % 1 == 0) yield return null;

                GameObject go = GameObject.Instantiate(tmp.gameObject);
                go.SetActive(true);
                go.transform.SetParent(handle);
                go.transform.localScale = Vector3.one;

                WebImage webimage = go.AddComponent<WebImage>();
                webimage.Name = image;
            }

            // Click listeners are attached shortly after all items exist. Invoke finds the method
            // by its name string, so renaming OnLoadGroupEnd silently stops selection.
            Invoke("OnLoadGroupEnd", 0.01f);
        }

        loadingGroup = false;
    }

    void OnLoadGroupEnd()
    {
        // Every WebImage under this view gets a listener that passes that image's own name.
        WebImage[] webimgs = transform.GetComponentsInChildren<WebImage>();
        for (int i = 0; i < webimgs.Length; i++)
        {
            string _name = webimgs[i].Name;
            webimgs[i].GetComponent<Button>().onClick.AddListener(() => { OnClick_Select(_name); });
        }
    }

    void OnClick_Select(string image)
    {
        OnImageSelect(image);
    }
}

public class UIHead : MonoBehaviour
{
    public delegate void OnCloseDelegate();
    public OnCloseDelegate OnClose;

    Text back;
    Text title;

    /// <summary>
    /// Back and Title only write text. They need Awake to have run first, because that is where the
    /// Text references are found.
    /// </summary>
    public string Back
    {
        set { back.text = value; }
    }

    public string Title
    {
        set { title.text = value; }
    }

    void Awake()
    {
        Button close = transform.FindChild("Close").GetComponent<Button>();
        close.onClick.AddListener(OnEventClick);

        back = close.transform.FindChild("Back").GetComponent<Text>();
        title = transform.FindChild("Title").GetComponent<Text>();
    }

    void OnEventClick()
    {
        // OnClose is optional, and a click does nothing when no handler is set.
        if (OnClose != null)
            OnClose();
    }
}
