/*
 * Runs a position-memory exercise in two panels. PositionMain is reached through the static Self.
 * Its Enter stores the line and config and opens the answer panel, and EnterPerformance swaps to
 * the results panel. PositionPerformance reads cfg.content and ansContent from PositionMain.Self,
 * scores them cell by cell and records the score on the current module. It also gives a
 * VerticalLayoutScrollbar one height per content row, and each row it shows is a
 * PositionPerformanceItem that colours one row of answers by correctness. cfg, ansContent and
 * ansTime must be filled before the results panel opens, because scoring and the rows read them
 * directly.
 */
using UnityEngine;
using UnityEngine.UI;
using xmlSets;
using System.Collections.Generic;

public class PositionMain : IMMonoBase
{
    /// <summary>
    /// Set by the constructor, so Self returns the most recently created instance rather than one
    /// found in the scene.
    /// </summary>
    private static PositionMain _This;
    /// <summary>
    /// Indexed as ansContent[row][column] by Result and PositionPerformanceItem, so it needs at
    /// least difficulty rows with maxOneCount entries each.
    /// </summary>
    public string[][] ansContent = null;
    public IMCfgPositionMemory cfg = null;
    /// <summary>
    /// Passed to GlobalUtility.GUFunc.TimeToSecond when a result is recorded, and shown as-is in
    /// the result text.
    /// </summary>
    public string ansTime = string.Empty;
    private PositionMain() { _This = this; }
    public static PositionMain Self { get { return _This; } }

    /// <summary>
    /// Counts the rows of cfg.content, so it can only be read after Enter has set cfg.
    /// </summary>
    public int difficulty { get { return cfg.content.Length; } }

    private PositionAnswer answer;
    private PositionPerformance performance;

	/// <summary>
	/// Both sub-panels are added as components at runtime and start hidden; Enter then decides
	/// which one to show.
	/// </summary>
	private void Awake ()
    {
        answer = transform.FindChild("Answer").gameObject.AddComponent<PositionAnswer>();
        performance = transform.FindChild("Performance").gameObject.AddComponent<PositionPerformance>();

        answer.gameObject.SetActive(false);
        performance.gameObject.SetActive(false);
        
        transform.FindChild("Head").FindChild("Close").GetComponent<Button>().onClick.AddListener(OnReturn);
	}

    /// <summary>
    /// The two panels are exclusive: entering one hides the other.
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

	/// <summary>
	/// Hides this screen first and then hands control back to the module home.
	/// </summary>
	private void OnReturn()
	{
		gameObject.SetActive(false);
		IntellModuleHome.Self.OnChlidReturn();
	}

    /// <summary>
    /// line is an inherited field. If c is not an IMCfgPositionMemory, cfg becomes null and any
    /// later use of difficulty fails.
    /// </summary>
    public override void Enter(IMCfgLine l, IMCfgBase c)
    {
        gameObject.SetActive(true);
        line = l;
        cfg = c as IMCfgPositionMemory;
        transform.FindChild("Head").FindChild("Title").GetComponent<Text>().text = l.name;
        EnterAnswer();
    }
}
public class PositionPerformance : MonoBehaviour
{
    private Transform handle;

    private Transform itemTmp;

    private Text result;

    private VerticalLayoutScrollbar vlScrollbar;

    private bool isInited;

    /// <summary>
    /// Row height unit: a content row is minItemHeight times maxOneCount tall, and the pool size in
    /// Start is based on it.
    /// </summary>
    private int minItemHeight = 60;

    private void Awake()
    {
        handle = transform.FindChild("Handle");
        vlScrollbar = handle.gameObject.AddComponent<VerticalLayoutScrollbar>();
        vlScrollbar.HSpace = 1;
        vlScrollbar.OnRefreshItem = OnRefreshItem;
        itemTmp = transform.FindChild("ITem");
        itemTmp.gameObject.SetActive(false);

        result = transform.FindChild("Result").FindChild("Text").GetComponent<Text>();
        result.text = string.Empty;
    }

    /// <summary>
    /// Pre-creates item copies under the handle: enough rows to cover the handle height at
    /// minItemHeight plus the 1 pixel spacing, plus two extra rows. For example, a 600-pixel-tall
    /// handle gives 600 / 61 = 9, so 11 rows.
    /// </summary>
    private void Start()
    {
        Rect rcHandle = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());
        Rect rcItem = RectTransformUtility.PixelAdjustRect(vlScrollbar.GetComponent<RectTransform>(), vlScrollbar.GetComponent<Canvas>());
        int columns = (int)(rcHandle.size.x / rcItem.size.x);
        int rows = (int)(rcHandle.size.y / (minItemHeight + vlScrollbar.HSpace)) + 2;
        int total = columns * rows;
        for (int i = 0; i < total; ++i)
        {
            GameObject go = GameObject.Instantiate(itemTmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle, false);
            go.transform.position = Vector3.zero;
            go.AddComponent<PositionPerformanceItem>();
        }

        // Enter can run before Start on the first activation. At that point InitGroup returns
        // early because isInited is still false, so the layout is built here instead.
        if (!isInited)
        {
            isInited = true;
            InitGroup();
        }
    }

    /// <summary>
    /// The scrollbar passes each row index with the RectTransform that should show it, and each
    /// item redraws itself for that index.
    /// </summary>
    private void OnRefreshItem(Dictionary<int, RectTransform> dic)
    {
        foreach (var index in dic.Keys)
        {
            var item = dic[index].GetComponent<PositionPerformanceItem>();
            item.Enter(index);
        }
    }

    /// <summary>
    /// Gives one height per content row. For example, with maxOneCount 3 and difficulty 4 the
    /// heights are four entries of 180, and the view is scrolled back to 0 before refreshing.
    /// </summary>
    private void InitGroup()
    {
        if (!isInited)
        {
            return;
        }
        List<float> lst = new List<float>();
        for (int i = 0; i < PositionMain.Self.difficulty; ++i)
        {
            lst.Add(minItemHeight * PositionMain.Self.cfg.maxOneCount);
        }
        vlScrollbar.Heights = lst.ToArray();
        vlScrollbar.PixPos = 0f;
        vlScrollbar.Refresh();
    }

    /// <summary>
    /// Counts matching cells over all difficulty rows and maxOneCount columns. For example, 4 rows
    /// by 3 columns gives up to 12.
    /// </summary>
    private void Result()
    {
        int right = 0;
        for (int j = 0; j < PositionMain.Self.cfg.maxOneCount; j++)
        {
            for (int i = 0; i < PositionMain.Self.difficulty; i++)
            {
                if (PositionMain.Self.cfg.content[i][j] == PositionMain.Self.ansContent[i][j])
                {
                    right++;
                }
            }
        }
        result.text = string.Format("成绩统计\n\n<color=green>正确：{0}</color>\n<color=green>耗时：{1} </color>",right, PositionMain.Self.ansTime);
        // Only a full score, every cell correct, sets this config's guid to 1 in IntellModuleSets.
        if (right >= PositionMain.Self.cfg.maxOneCount * PositionMain.Self.difficulty)
        {
            IntellModuleSets.Set(PositionMain.Self.cfg.guid, 1);
        }

        IMSetModule module = IntellModuleHome.GetCurModule();

        // With no current module the score is only shown and not recorded.
        if (module == null)
        {
            return;
        }
        // Stores the last score and time, adds the time to the running total, counts the attempt
        // and marks the module dirty so it can be persisted.
        IMPositionMemoryItemEx epctl = module.Get(PositionMain.Self.cfg.guid) as IMPositionMemoryItemEx;
        epctl.right = right;
        epctl.atime = GlobalUtility.GUFunc.TimeToSecond(PositionMain.Self.ansTime);
        epctl.alltime += epctl.atime;
        epctl.times++;
        module.IsDirty = true;

    }

    /// <summary>
    /// Scores before laying out rows, so the result text is set whether or not InitGroup can run
    /// yet.
    /// </summary>
    public void Enter()
    {
        Clear();
        this.gameObject.SetActive(true);
        Result();
        InitGroup();
    }
    public void Clear()
    {
    }

    /// <summary>
    /// One pooled row showing a single content row's answers.
    /// </summary>
    public class PositionPerformanceItem : MonoBehaviour
    {
        int Index = 0;

        Text Idx;

        /// <summary>
        /// All three arrays have IMCfgPositionMemory.maxCount slots, and Awake expects children
        /// named Answer0 up to Answer(maxCount-1) under Panel.
        /// </summary>
        private Text[] asnwers = new Text[IMCfgPositionMemory.maxCount];

        private Text[] names = new Text[IMCfgPositionMemory.maxCount];

        private RectTransform[] rtasnwers = new RectTransform[IMCfgPositionMemory.maxCount];

        private void Awake()
        {
            Idx = transform.FindChild("Idx").gameObject.GetComponent<Text>();
            Transform panel = transform.FindChild("Panel");
            for (int i = 0; i < IMCfgPositionMemory.maxCount; i++)
            {
                rtasnwers[i] = panel.FindChild("Answer" + i).GetComponent<RectTransform>();
                asnwers[i] = rtasnwers[i].transform.FindChild("Value").GetComponent<Text>();
                names[i] = rtasnwers[i].transform.FindChild("Value").GetComponent<Text>();
            }
        }

        /// <summary>
        /// index is zero-based from the scrollbar, while the displayed number is one-based.
        /// </summary>
        public void Enter(int index)
        {
            this.Index = index + 1;
            Idx.text = Index.ToString();

            // Splits the panel height evenly between the active slots. Slot i spans anchors
            // (max-i-1)*h to (max-i)*h, so slot 0 is at the top. For example, with maxOneCount 4,
            // h is 0.25, slot 0 spans 0.75 to 1 and slot 3 spans 0 to 0.25.
            float height = 1f / PositionMain.Self.cfg.maxOneCount;
            for (int i = 0; i < IMCfgPositionMemory.maxCount; i++)
            {
                if (i < PositionMain.Self.cfg.maxOneCount)
                {
                    rtasnwers[i].gameObject.SetActive(true);
                    asnwers[i].text = PositionMain.Self.ansContent[index][i];
                    rtasnwers[i].anchorMax = new Vector2(rtasnwers[i].anchorMax.x, height * (PositionMain.Self.cfg.maxOneCount - i));
                    rtasnwers[i].anchorMin = new Vector2(rtasnwers[i].anchorMin.x, height * (PositionMain.Self.cfg.maxOneCount - i - 1));
                    // Green when the answer equals the expected content in the same cell,
                    // otherwise red.
                    if (PositionMain.Self.ansContent[index][i] == PositionMain.Self.cfg.content[index][i])
                    {
                        asnwers[i].color = Color.green;
                    }
                    else
                    {
                        asnwers[i].color = Color.red;
                    }
                }
                else
                {
                    rtasnwers[i].gameObject.SetActive(false);
                }
            }

            // The number's font gets smaller as it gains digits: 40 from 1000 upward, 55 from 100
            // to 999, and 64 below that.
            if (Index >= 1000)
            {
                Idx.fontSize = 40;
            }
            else if (Index >= 100)
            {
                Idx.fontSize = 55;
            }
            else
            {
                Idx.fontSize = 64;
            }
        }

    }

}
