/*
 * Shows the result of a digit-sequence memory exercise. Enter receives the expected digits, the
 * typed digits and the elapsed time as strings. It clears the summary, runs Result and then resets
 * the grid. Result scores each position, compares the score and the time with the stored record
 * for this sequence length, and saves the new values. The grid then shows one cell per expected
 * digit through OnRefreshItem, each pooled UIPIItemII pairing the question character with the
 * answer character.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GlobalUtility;
using xmlSets;

public class UIPIPerformance : MonoBehaviour
{
    #region 变量
    private Transform handle;
    private Transform itemTmp;
    private Text result;
    private UIPIItemII[] Items;
    private GridLayoutGroupNew grid;

    /// <summary>
    /// Copies of the last Enter arguments, which Result and OnRefreshItem index by position;
    /// diffculty stays 1 until Enter sets it to the question length.
    /// </summary>
    private string time = string.Empty;
    private string answer = string.Empty;
    private string question = string.Empty;
    private int diffculty = 1;
    #endregion

    #region 回调

    void Awake()
    {
        handle = transform.FindChild("handle");
        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
        grid.spacing = new Vector2(1, 1);
        grid.cellSize = new Vector2(80, 200);
        grid.OnRefreshItem = OnRefreshItem;
        itemTmp = handle.FindChild("tmp");
        itemTmp.gameObject.SetActive(false);

        result = transform.FindChild("Result").FindChild("Text").GetComponent<Text>();
        result.text = string.Empty;
    }
    // Use this for initialization
    void Start()
    {

        Rect screenSize = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());
        // Cell plus spacing is the pitch; an 810x600 handle gives 810/81=10 columns and 600/201=2
        // rows, plus 2, which makes a pool of 40.
        int width = (int)(screenSize.size.x / (grid.cellSize.x+ grid.spacing.x));
        int height = (int)(screenSize.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;

        int cnt = width * height;
        for (int i = 0; i < cnt; ++i)
        {
            var go = Instantiate(itemTmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle,false);
            go.AddComponent<UIPIItemII>();
        }
        Items = handle.GetComponentsInChildren<UIPIItemII>();
        grid.MaxItemCount = diffculty;
    }
    void OnRefreshItem(int index, RectTransform t)
    {
        var item = t.GetComponent<UIPIItemII>();
        // Cell labels are 1-based, and each cell pairs one question character with the answer
        // character at the same position.
        item.Enter((index + 1).ToString(), question[index].ToString(), answer[index].ToString());
    }
    #endregion

    #region 接口

    void InitGroup()
    {
        grid.PixPos = 0;
        // One grid cell per expected digit.
        grid.MaxItemCount = diffculty;
        grid._Reset();
    }

    void Result()
    {
        // 正确数量
        int cnt = 0;
        for (int i = 0; i < question.Length; i++)
        {
            string a = question[i].ToString();
            string b = string.Empty;
            // Positions past the end of a shorter answer compare against an empty string and count
            // as wrong; "31415" against "3141" scores 4 of 5.
            if (i < answer.Length)
            {
                b = answer[i].ToString();
            }

            if (a == b)
                cnt++;
        }
        var setModule = IntellModuleHome.GetCurModule();
        if (null == setModule)
        {
            return;
        }

        // Records are keyed by the sequence length, so each length has its own history.
        string strDif = question.Length.ToString();
        var t_item = setModule.Get(strDif) as IMPIItemEx;
        // 正确率
        float curRightPercent = ((float)cnt / (float)question.Length) * 100;
        string strRightPercent = GUFunc.GetFloatDotCount(curRightPercent, 2);

        int lastRightCount = t_item.right;
        // Last 3 and now 4 of 5 give 80 minus 60 and a blue "+20.00%" tip; an equal score gives no
        // tip.
        float lastRightPercent = ((float)lastRightCount / (float)question.Length) * 100;
        string strTip = string.Empty;

        if (-1 != lastRightCount)
        {
            if (lastRightCount < cnt)
            {
                strTip = "<color=blue>+" + GUFunc.GetFloatDotCount(curRightPercent - lastRightPercent, 2) + "%</color>";
            }
            else if (lastRightCount > cnt)
            {
                strTip = "<color=red>" + GUFunc.GetFloatDotCount(curRightPercent - lastRightPercent, 2) + "%</color>";
            }
        }

        // 耗时
        int curtime = GUFunc.TimeToSecond(time);
        int lasttime = t_item.atime;
        string s_time = string.Empty;
        // -1 means no earlier time; slower is shown red with '+', faster blue with '-', and an
        // equal time shows nothing.
        if (-1 != lasttime)
        {
            // 时间用减法，因为数值越小越好
            if (lasttime < curtime)
            {
                s_time = "<color=red>+" + GUFunc.SecondToTime(curtime - lasttime) + "</color>";
            }
            else if (lasttime > curtime)
            {
                s_time = "<color=blue>-" + GUFunc.SecondToTime(lasttime - curtime) + "</color>";
            }
        }

        // 数据更新
        t_item.right = cnt;
        // Saved only after the comparisons above have read the old values; times counts runs, and
        // alltime sums the answer seconds.
        t_item.atime = curtime;
        t_item.alltime += t_item.atime;
        t_item.times++;
        setModule.IsDirty = true;
        // Reaching cfg.need marks this exercise guid as passed.
        if (cnt >= UIPIMain.Self.cfg.need)
            IntellModuleSets.Set(UIPIMain.Self.cfg.guid, 1.0f);


        result.text = string.Format("成绩统计\n\n<color=green>数量：前{0}位</color>\n" + "<color=green>正确率：{1}%</color>" + " {2}\n" + "<color=green>耗时：{3} </color>{4}", question.Length, strRightPercent,strTip,time,s_time);

    }
    public void Enter(string q, string a, string t)
    {
        time = t;
        answer = a;
        question = q;
        diffculty = q.Length;

        gameObject.SetActive(true);
        // Cleared first so that an early return from Result leaves an empty summary rather than
        // the previous one.
        Clear();
        Result();
        InitGroup();
    }
    public void Clear()
    {
        result.text = string.Empty;
    }

    /// <summary>
    /// One digit cell: its position, the expected character and the typed character, with the lower
    /// background green on a match and red otherwise.
    /// </summary>
    public class UIPIItemII : MonoBehaviour
    {
        #region 变量
        // 静态数据
        private static int[] sfontZise = new int[] { 20, 16, 10 };
        // 界面
        private Text Index;
        private Text top;
        private Text bottom;

        public Image bg;
        #endregion


        #region Untiy回调

        void Awake()
        {
            Index = transform.FindChild("Image").FindChild("Text").GetComponent<Text>();
            top = transform.FindChild("top").FindChild("Text").GetComponent<Text>();
            bottom = transform.FindChild("bottom").FindChild("Text").GetComponent<Text>();
            bg = transform.FindChild("bottom").GetComponent<Image>();
        }
     

        #endregion

        public void Enter(string _index, string _top,string _bottom)
        {
            Index.text = _index;
            top.text = _top;
            bottom.text = _bottom;

            if (_top == _bottom)
                bg.color = Color.green;
            else
            {
                bg.color = Color.red;
            }
        }
    }
    #endregion

   
}
