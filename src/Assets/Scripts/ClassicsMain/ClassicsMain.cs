/*
 * Acts as the container for the classics memory module, switching between its answer and results
 * child screens. Enter takes the config line and config object, copies the config content into
 * memContent and opens the answer screen. The children read the shared state through Self:
 * memContent, ansContent, ansTime, cfg and difficulty.
 */
using UnityEngine;
using System.Security;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using xmlSets;

public class ClassicsMain : IMMonoBase
{
    private static ClassicsMain _This;
    ClassicsMain() { _This = this; }
    public static ClassicsMain Self { get { return _This; } }


    public string[] memContent;
    public string[] ansContent;

    public xmlSets.IMCfgClassicsMemory cfg;

    /// <summary>
    /// Number of questions, taken from the config content length; both child screens size their
    /// grids with it.
    /// </summary>
    public int difficulty
    {
        get
        {
            return cfg.content.Length;
        }
    }

    ClassicsAnswer answer;
    ClassicsPerformance performance;

    public string ansTime = string.Empty;



    void Awake()
    {
        // The child screen components are attached at runtime and then hidden until one of the
        // Enter methods activates them.
        answer      = transform.FindChild("Answer").gameObject.AddComponent<ClassicsAnswer>();
        performance = transform.FindChild("Performance").gameObject.AddComponent<ClassicsPerformance>();


        answer.gameObject.SetActive(false);
        performance.gameObject.SetActive(false);

        transform.FindChild("Head").FindChild("Close").GetComponent<Button>().onClick.AddListener(OnReturn);
    }

    /// <summary>
    /// Exactly one of the two child screens is visible after each switch.
    /// </summary>
    public void EnterAnswer()
    {
        answer.Enter();
        performance.gameObject.SetActive(false);
    }

    public void EnterPerformance()
    {
        performance.Enter();
        answer.gameObject.SetActive(false);
    }

    void OnReturn()
    {
        gameObject.SetActive(false);
        // Hides the module and hands control back to the home screen.
        IntellModuleHome.Self.OnChlidReturn();

    }

    public override void Enter(xmlSets.IMCfgLine l, xmlSets.IMCfgBase c)
    {
        gameObject.SetActive(true);

        line = l;
        // cfg must be set before EnterAnswer, because InitGroup reads difficulty from it.
        cfg = c as xmlSets.IMCfgClassicsMemory ;

        transform.FindChild("Head").FindChild("Title").GetComponent<Text>().text = l.name;

        memContent = cfg.content;
        EnterAnswer();
    }
}
