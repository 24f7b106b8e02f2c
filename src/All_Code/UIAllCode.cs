/*
 * Top controller of the code module. Awake adds the group-set, group, code, HTML view and message
 * box components to named children of itself and of UICodeHome's modules[0], and loads data only
 * when UICodeHome asks for it. Start leaves only the group set visible. Active_CodeGroup and
 * Active_Code then switch between the group screen and the single-code screen.
 */
using UnityEngine;
using Codes;

public class UIAllCode : StatisticsModuleTime
{
    private UICodeGroupSet uiCodeGroupSet;
    private UICodeGroup uiCodeGroup;
    private UICode uiCode;
    private UICodeLibary uiCodeLibary;
    private UIHtmlView uiHtmlView;
    private PopMessageBox popMessageBox;

    public UIHtmlView HtmlView { get { return uiHtmlView; } }
    public PopMessageBox MessageBox { get { return popMessageBox; } }

    private static UIAllCode _This;
    public UIAllCode()
    {
        // Lets the static Self property return this instance.
        _This = this;
    }

    void Awake()
    {
        uiCodeGroupSet = transform.FindChild("UICodeGroupSet").gameObject.AddComponent<UICodeGroupSet>();

        Transform module_home = UICodeHome.Self.modules[0];
        uiCodeGroup = module_home.FindChild("UICodeGroup").gameObject.AddComponent<UICodeGroup>();
        uiCode = module_home.FindChild("UICode").gameObject.AddComponent<UICode>();
        uiCodeLibary = UICodeLibary.Self;
        uiHtmlView = module_home.FindChild("UIHtmlView").gameObject.AddComponent<UIHtmlView>();
        popMessageBox = module_home.FindChild("PopMessageBoxModal").gameObject.AddComponent<PopMessageBox>();

        // ImageCloud is added and CodeHelper.Load runs only when IsNeedInit is true.
        if (UICodeHome.Self.IsNeedInit) {
            gameObject.AddComponent<ImageCloud>();
            CodeHelper.Load();
        }
    }

    void Start()
    {
        GlobalUtility.GUFunc.ChangeFontSize(gameObject);

        uiCodeGroupSet.gameObject.SetActive(true);
        uiCodeGroup.gameObject.SetActive(false);
        uiCode.gameObject.SetActive(false);
        uiHtmlView.gameObject.SetActive(false);
        popMessageBox.gameObject.SetActive(false);
    }

    public void Active_CodeGroup(CodeGroup value)
    {
        // Passes module 0 and whether a group was given before the group screen enters or leaves.
        UICodeHome.Self.OPModule(0, (value != null));
        if (value != null) {
            uiCodeGroup.Enter(value);
        }
        else {
            uiCodeGroup.Leave();
        }
    }

    public void Active_Code(Code value, UICodeGroupCodeItem item)
    {
        // Opening a code hides the group screen; a null code shows it again and sends the code
        // screen through Leave.
        if (value != null) {
            uiCodeGroup.gameObject.SetActive(false);
            uiCode.Enter(value, item);
        }
        else {
            uiCodeGroup.gameObject.SetActive(true);
            uiCode.Leave();
        }
    }

    public void UpdateGroupSetCounts()
    {
        uiCodeGroupSet.UpdateCounts();
    }

    /// <summary>
    /// Returns the last constructed instance, which the code screen and the label rows use to reach
    /// this controller.
    /// </summary>
    public static UIAllCode Self
    {
        get { return _This; }
    }
}
