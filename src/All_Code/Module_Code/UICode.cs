/*
 * Runs the screen for a single code. Awake adds a header, a menu and a label list to named
 * children and links the menu and the list to each other. Enter fills them from a Code and
 * remembers the group item that opened the screen, and Leave clears them and hides the screen. The
 * constructor stores a static instance, which lets label edits call CodeGroupCodeItemUpdate to
 * refresh that remembered item.
 */
using UnityEngine;
using Codes;

public class UICode : MonoBehaviour
{
    public UICodeGroupCodeItem itemParent;
    private UIHead uiHead;
    private UICodeMenu uiMenu;
    private UILables uiLables;

    /// <summary>
    /// Set by the constructor and read without a check by CodeGroupCodeItemUpdate, so an instance
    /// must exist before any label edit happens.
    /// </summary>
    private static UICode _This;
    public UICode()
    {
        _This = this;
    }

    void Awake()
    {
        uiHead = transform.FindChild("Head").gameObject.AddComponent<UIHead>();
        uiMenu = transform.FindChild("Menu").gameObject.AddComponent<UICodeMenu>();
        uiLables = transform.FindChild("Lables").gameObject.AddComponent<UILables>();

        // The menu calls AddLable and SetEdit on the list, and the list calls SetEdit on the menu,
        // so both links must be set before either is used.
        uiMenu.uiLables = uiLables;
        uiLables.uiMenu = uiMenu;

        uiHead.OnClose = OnClose_UIHead;
    }

    void OnClose_UIHead()
    {
        // A null code sends UIAllCode down its closing path, which shows the group again and calls
        // Leave.
        UIAllCode.Self.Active_Code(null, null);
    }

    public void Enter(Code code, UICodeGroupCodeItem itemParent)
    {
        gameObject.SetActive(true);

        this.itemParent = itemParent;
        uiHead.Back = "< " + code.Name;
        uiLables.code = code;

        // The rows are built first, so the menu's reset to non-edit mode reaches every row.
        uiLables.Enter();
        uiMenu.Enter();
    }

    public void OnReceiveMessage(string[] strParams)
    {
        Debug.Log(strParams[0]);
        Debug.Log(strParams[1]);
    }

    public void Leave()
    {
        realLeave();
    }

    public void realLeave()
    {
        if (uiMenu != null)
            uiMenu.Leave();
        if (uiLables != null)
            uiLables.Leave();
        gameObject.SetActive(false);
    }

    public static void CodeGroupCodeItemUpdate()
    {
        // The item is null when Enter was given none, and then nothing is refreshed.
        if (_This.itemParent != null) {
            _This.itemParent.Enter();
        }
    }
}
