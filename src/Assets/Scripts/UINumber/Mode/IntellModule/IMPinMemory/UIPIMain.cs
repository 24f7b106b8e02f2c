/*
 * Switches one memory exercise between an answer panel and a result panel and publishes the
 * instance through Self so that those panels can read cfg. Enter stores the line and config and
 * opens the answer panel. EnterPerformance shows the result panel and hides the answer panel. The
 * close button hides the screen and notifies IntellModuleHome.
 */
using UnityEngine;
using UnityEngine.UI;
using GlobalUtility;
using xmlSets;

public class UIPIMain : IMMonoBase
{
    #region 变量

    private static UIPIMain _This;

    private UIPIAnswerContent answerContent;
    private UIPIPerformance performance;
    public IMCfgPIMemory cfg;
    #endregion
    #region 接口
    private UIPIMain()
    {
        // Records the instance that Unity constructs, so Self returns whichever instance was
        // created most recently.
        _This = this;
    }
    public static UIPIMain Self
    {
        get
        {
            return _This;
        }
    }

    public int difficulty
    {
        // Reads cfg, so it only works after Enter has assigned the config.
        get { return cfg.difficulty;}
    }
    #endregion
    #region 回调
    void Awake()
    {
        answerContent = transform.FindChild("AnswerContent").gameObject.AddComponent<UIPIAnswerContent>();
        performance = transform.FindChild("Performance").gameObject.AddComponent<UIPIPerformance>();

        answerContent.gameObject.SetActive(false);
        performance.gameObject.SetActive(false);

        transform.FindChild("Head").FindChild("Close").GetComponent<Button>().onClick.AddListener(OnReturn);
    }

    #endregion
    #region 回调事件
    
    public void EnterAnswerContent()
    {
        answerContent.Enter(difficulty);

        performance.gameObject.SetActive(false);
    }

    public void EnterPerformance(string q,string a,string t)
    {
        performance.Enter(q, a, t);

        answerContent.gameObject.SetActive(false);
    }
    void OnReturn()
    {
        gameObject.SetActive(false);
        IntellModuleHome.Self.OnChlidReturn();
    }
    #endregion
    public override void Enter(IMCfgLine l, IMCfgBase c)
    {
        gameObject.SetActive(true);
        line = l;
        // Assigned before EnterAnswerContent, which reads difficulty from it.
        cfg = c as IMCfgPIMemory;

        EnterAnswerContent();
    }
}
