/*
 * Drives one code group's screen: Awake attaches the header, menu, code list and three panels (two
 * trainings and statistics) as components of named children, links menu and code list to each
 * other and hides the panels. Enter shows the screen and passes the group first to the code list,
 * then to the menu. The panels later read the group back from the code list, so Enter must run
 * before any of them is opened.
 */
using UnityEngine;
using Codes;

public class UICodeGroup : MonoBehaviour 
{
    private UIHead uiHead;
    private UICodeGroupMenu menu;
    private UICodeGroupCodeList codeList;

    private CodeSXTraining codeSXTraining;
    private CodeJYTraining codeJYTraining;
    private CodeMainStatistics mainStatistics;

    // Use this for initialization
    void Awake ()
    {
        // These names must match direct children of this object exactly, since FindChild looks
        // only one level down.
        uiHead = transform.FindChild("Head").gameObject.AddComponent<UIHead>();
        menu = transform.FindChild("Menu").gameObject.AddComponent<UICodeGroupMenu>();
        codeList = transform.FindChild("CodeList").gameObject.AddComponent<UICodeGroupCodeList>();

        transform.FindChild("Choises").gameObject.SetActive(true);
        codeSXTraining = transform.FindChild("Choises").FindChild("[Training-SXCode]").gameObject.AddComponent<CodeSXTraining>();
        codeJYTraining = transform.FindChild("Choises").FindChild("[Training-JYCode]").gameObject.AddComponent<CodeJYTraining>();
        mainStatistics = transform.FindChild("Choises").FindChild("MainStatistics").gameObject.AddComponent<CodeMainStatistics>();

        // The menu and code list hold references to each other, so both are set here, before
        // either Enter runs.
        menu.codeList = codeList;
        codeList.menu = menu;

        uiHead.OnClose = OnClose_Head;

        codeSXTraining.gameObject.SetActive(false);
        codeJYTraining.gameObject.SetActive(false);
        mainStatistics.gameObject.SetActive(false);
	}

    void OnClose_Head()
    {
        // Closing the header hands null to the shared UIAllCode instance in place of a group.
        UIAllCode.Self.Active_CodeGroup(null);
    }

    public void Enter(CodeGroup codeGroup)
    {
        gameObject.SetActive(true);

        // A group named "Fruit" gives the back label "< Fruit".
        uiHead.Back = "< " + codeGroup.Name;
        codeList._CodeGroup = codeGroup;
        codeList.Enter();
        menu.codeGroup = codeGroup;
        menu.uiCodeGroup = this;
        menu.Enter();
    }

    public void OnReceiveMessage(string[] strParams)
    {
        // Only the first entry is read; messages other than these two close names are ignored.
        if (strParams[0] == "OnShuxi_OnClose") {
            OnShuxi(false);
        }
        else if (strParams[0] == "OnXunlian_OnClose") {
            OnXunlian(false);
        }
    }

    public void Leave()
    {
        realLeave();
    }

    public void realLeave()
    {
        codeList.Leave();
        gameObject.SetActive(false);
        menu.Leave();
    }

    /// <summary>
    /// UICodeGroupMenu - Training
    /// </summary>
    /// <param name="v"></param>
    public void OnXunlian(bool v)
    {
        if (v) {
            codeJYTraining.gameObject.SetActive(v);
            codeJYTraining.EnterHome(codeList._CodeGroup);
        }
        else {
            codeJYTraining.gameObject.SetActive(v);
        }
    }

    /// <summary>
    /// UICodeGroupMenu - Training
    /// </summary>
    /// <param name="v"></param>
    public void OnShuxi(bool v)
    {
        if (v) {
            // The Shuxi panel takes its group through a static field, which is set before its
            // Enter is called.
            CodeSXTraining.selfCodeGroup = codeList._CodeGroup;
            codeSXTraining.Enter();
        }
        else {
            codeSXTraining.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// UICodeGroupMenu - Statistics
    /// </summary>
    /// <param name="v"></param>
    public void OnTongji(bool v)
    {
        if (v) {
            mainStatistics.Enter();
        }
        else {
            mainStatistics.gameObject.SetActive(false);
        }
    }
}
