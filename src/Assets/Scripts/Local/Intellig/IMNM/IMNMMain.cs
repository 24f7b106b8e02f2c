/*
 * Hosts the number memory drill and switches among its memory, answer and performance screens,
 * showing one through its Enter and hiding the other two. It holds the shared state that the child
 * screens read and write through Self: the generated digits, the answers and both elapsed-time
 * texts. Enter takes the difficulty from the config, and the number of rows of ten follows from
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using xmlSets;

public class IMNMMain : IMMonoBase
{
    public static int maxOneGroupCount = 10;
    private static IMNMMain _This;
    public static IMNMMain Self { get { return _This; } }
    /// <summary>
    /// Rows of ten digits; difficulty 40 gives 4 rows, and integer division drops any remainder, so
    /// 45 also gives 4.
    /// </summary>
    public int maxGroupCount { get { return difficulty / maxOneGroupCount; } }

    // 难度等级（10:简单）
    public int difficulty = 10;

    IMNMMain() { _This = this; }

    public int[][] memContent;
    public int[][] ansContent;

    public string memTime = string.Empty;
    public string ansTime = string.Empty;

    public IMCfgNumbersMemory cfg;
    IMNMMemory memory;      // 记忆
    IMNMAnswer answer;      // 作答
    IMNMPerformance performance;  // 表现

    void Awake()
    {
        memory = transform.FindChild("Memory").gameObject.AddComponent<IMNMMemory>();
        answer = transform.FindChild("Answer").gameObject.AddComponent<IMNMAnswer>();
        performance = transform.FindChild("Performance").gameObject.AddComponent<IMNMPerformance>();

        memory.gameObject.SetActive(false);
        answer.gameObject.SetActive(false);
        performance.gameObject.SetActive(false);

        transform.FindChild("Head").FindChild("Close").GetComponent<Button>().onClick.AddListener(OnReturn);
    }

    public void EnterMemory()
    {
        memory.Enter();
        answer.gameObject.SetActive(false);
        performance.gameObject.SetActive(false);
    }

    public void EnterAnswer()
    {
        answer.Enter();
        memory.gameObject.SetActive(false);
        performance.gameObject.SetActive(false);
    }

    public void EnterPerformance()
    {
        performance.Enter();

        memory.gameObject.SetActive(false);
        answer.gameObject.SetActive(false);
    }

    void OnReturn()
    {
        gameObject.SetActive(false);
        IntellModuleHome.Self.OnChlidReturn();
    }

    public override void Enter(IMCfgLine l, IMCfgBase c)
    {
        gameObject.SetActive(true);

        line = l;
        cfg = c as IMCfgNumbersMemory;
        difficulty = cfg.difficulty;
        // A difficulty that is not a multiple of ten is only logged; the drill still starts.
        if(0 != difficulty%10)
        {
            Debug.LogError("[NumbersMemory]必须是10的整数倍！");
        }
        EnterMemory();
    }
}
