/*
 * Shows a web page inside this module using a UniWebView attached to the Html child. Setting Url
 * flags a refresh that Update performs, and enabling the object also refreshes. Each refresh
 * destroys any previous web view and builds a new one that loads the current url and shows itself
 * once loading succeeds.
 */
using UnityEngine;
using xmlSets;

public class IMHtmlView : IMMonoBase
{
    private UIHead uiHead;
    private UniWebView uniWebView; //UniWebView的内置变量  
    /// <summary>
    /// Default address, used until Enter assigns the configured one.
    /// </summary>
    private string url = "http://bbs.forum.example/";
    private bool refresh;
    private float useTime;
    private xmlSets.IMCfgHtmlView cfg;

    public string Url
    {
        set
        {
            url = value;
            refresh = true;
        }
    }


    void Awake()
    {
        uiHead = transform.FindChild("Head").gameObject.AddComponent<UIHead>();
        uiHead.OnClose = () =>
        {
            gameObject.SetActive(false);
            // OnDisable also runs when SetActive(false) deactivates the object, and the second
            // call does nothing because uniWebView is already null.
            OnDisable();
            IntellModuleHome.Self.OnChlidReturn();
        };

    }

    void Update()
    {
        if (refresh)
            Refresh();
    }

    void OnEnable()
    {
        Refresh();
    }

    void Refresh()
    {
        // Clearing the flag first keeps Update from rebuilding again on the next frame.
        refresh = false;
        useTime = Time.time;
        if (uniWebView != null)
        {
            uniWebView.Hide();
            GameObject.Destroy(uniWebView);
            uniWebView = null;
        }
        uniWebView = transform.FindChild("Html").gameObject.AddComponent<UniWebView>(); //向场景中添加UniWebView控件 
        uniWebView.OnReceivedMessage += (UniWebView webView, UniWebViewMessage message) =>
        {
        }; //添加回调方法 
        // The view is shown only after a successful load; failures are only logged.
        uniWebView.OnLoadComplete += (UniWebView _webView, bool success, string errorMessage) =>
        {
            if (success)
            {
                _webView.Show();
            }
            else
            {
                Debug.Log("加载网页出错: " + errorMessage);
            }
        }; //添加回调方法 
        // Returning false keeps the view from closing itself, so only the header close handler
        // removes it.
        uniWebView.OnWebViewShouldClose += (UniWebView _webView) =>
        {
            return false;
        };//添加回调方法 
        uniWebView.OnEvalJavaScriptFinished += (
            UniWebView webView, string result) =>
            {
            };//添加回调方法   
        // The top inset of 100 leaves room for the header above the page.
        uniWebView.insets = new UniWebViewEdgeInsets(100, 0, 0, 0);//控件位置与大小   
        uniWebView.url = url;//设定URL，也可以使用uniWebView.SetUrl(url)方法  
        uniWebView.loadOnStart = true;//设定是否开始时加载（为false时，只能使用load方法加载）  
        uniWebView.Load();//进行URL加载（需要调用的方法） 
    }

    void OnDisable()
    {
        if (uniWebView != null)
        {
            uniWebView.Hide();
            GameObject.Destroy(uniWebView);
            uniWebView = null;
        }
    }


    public override void Enter(xmlSets.IMCfgLine l, xmlSets.IMCfgBase c)
    {
        line = l;
        cfg = c as xmlSets.IMCfgHtmlView;
        // Url is set before activation so that OnEnable loads the new address right away and
        // clears the refresh flag, avoiding a second rebuild in Update.
        Url = cfg.url;
        gameObject.SetActive(true);

        uiHead.Title = c.name;

    }
}
