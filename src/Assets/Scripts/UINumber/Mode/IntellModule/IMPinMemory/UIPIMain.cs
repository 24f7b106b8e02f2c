using UnityEngine;
using UnityEngine.UI;
using GlobalUtility;
using xmlSets;

public class UIPIMain : IMMonoBase
{
    #region 变量

    private static UIPIMain _This;

    private UIPIAnswerContent pmAnswerContent;
    private UIPIPerformance pmPerformance;
    public IMCfgPIMemory cfg;
    #endregion
    #region 接口
    private UIPIMain()
    {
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
        get { return cfg.difficulty;}
    }
    #endregion
    #region 回调
    void Awake()
    {
        pmAnswerContent = transform.FindChild("AnswerContent").gameObject.AddComponent<UIPIAnswerContent>();
        pmPerformance = transform.FindChild("Performance").gameObject.AddComponent<UIPIPerformance>();

        pmAnswerContent.gameObject.SetActive(false);
        pmPerformance.gameObject.SetActive(false);

        Button bctn_return = transform.FindChild("Head").FindChild("Close").GetComponent<Button>();
        bctn_return.onClick.AddListener(OnReturn);
    }

    #endregion
    #region 回调事件
    
    public void EnterAnswerContent()
    {
        pmAnswerContent.Enter(difficulty);

        pmPerformance.gameObject.SetActive(false);
    }

    public void EnterPerformance(string q,string a,string t)
    {
        pmPerformance.Enter(q, a, t);

        pmAnswerContent.gameObject.SetActive(false);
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
        cfg = c as IMCfgPIMemory;

        EnterAnswerContent();
    }
}
