using UnityEngine;
using UnityEngine.UI;
using System;
using GlobalUtility;

/// <summary>
/// Answer screen for phone numbers. Each row is filled by picking one of four shown choices.
/// </summary>
public class PhoneNumberAnswer : MonoBehaviour
{
    #region 变量
    private static PhoneNumberAnswer _This;
    private Transform handle;
    private Transform itemTmp;
    private float startTime;
    private Text timeTicks;
    private GridLayoutGroupNew grid;
    private PhoneNumberAnswerItem[] items;
    private int curSelected;

    // 选项
    private Text[] ansSelected = new Text[4];
    private Text asnwerText;

    bool isStarted;
    #endregion
    #region 接口
    public static PhoneNumberAnswer Self
    {
        get { return _This; }
    }
    #endregion


    /// <summary>
    /// Unity creates the component, and the last instance created becomes Self.
    /// </summary>
    private PhoneNumberAnswer()
    {
        _This = this;
    }

    void Awake()
    {
        handle = transform.FindChild("Handle");
        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
        grid.spacing = new Vector2(0, 1);
        grid.cellSize = new Vector2(Screen.width * 0.8f, 80);
        grid.OnRefreshItem = OnRefreshItem;
        itemTmp = handle.FindChild("tmp");
        itemTmp.gameObject.SetActive(false);

        var menu = transform.FindChild("Menu");
        timeTicks = menu.FindChild("time").FindChild("Text").GetComponent<Text>();
        menu.FindChild("OK").GetComponent<Button>().onClick.AddListener(OnClick_OK);

        var selected = transform.FindChild("handlebottom");
        for (int i = 0; i < ansSelected.Length; i++)
        {
            // Each listener captures its own copy of the index instead of the shared loop
            // variable.
            int idx = i;
            selected.FindChild("tmp"+i).GetComponent<Button>().onClick.AddListener(() => { OnClick_Select(idx); });
            ansSelected[i] = selected.FindChild("tmp" + i).FindChild("Text").GetComponent<Text>();
        }


    }



    void OnClick_Select(int idx)
    {
        // Convert.ToInt64 throws if the choice text is not a number.
        PhoneNumberMain.Self.ansContent[curSelected] = Convert.ToInt64(ansSelected[idx].text);
        asnwerText.text = ansSelected[idx].text;

        // 跳
        int next = curSelected + 1;
        // The grid is moved to next before wrapping, then selection restarts at row 0 past the
        // last row.
        grid.IsHideMoveTo(next,true);
        if (next >= PhoneNumberMain.Self.ansContent.Length)
        {
            next = 0;
        }
        // Pooled cells are reused, so a row index maps to a cell by modulo the pool size.
        ShowAnsSelected(next, items[next % items.Length].Number);
    }

    #region item 的操作
    public void ShowAnsSelected(int idx, Text asnwer)
    {
        // The old highlight is cleared before the new row is marked.
        items[(curSelected) % items.Length].Bg = Color.white;
        items[(idx) % items.Length].Bg = new Color(0.74f, 0.74f, 0.74f);

        curSelected = idx;
        asnwerText = asnwer;

        // The three distractors are drawn without repetition from the remaining numbers. This
        // needs at least four memorized numbers.
        var tmparray = GUFunc.GetRandomNumbers(PhoneNumberMain.Self.memContent.Length);
        // 设置正确的答案
        var ridx = UnityEngine.Random.Range(0, ansSelected.Length);
        ansSelected[ridx].text = PhoneNumberMain.Self.memContent[idx].ToString();
        tmparray.RemoveAt(idx);
        for (int i = 0; i < ansSelected.Length; i++)
        {
            if (ridx == i)
                continue;
            var tmpidx = UnityEngine.Random.Range(0, tmparray.Count);
            ansSelected[i].text = PhoneNumberMain.Self.memContent[tmparray[tmpidx]].ToString();
            tmparray.RemoveAt(tmpidx);
        }
    }
    #endregion
    void Start()
    {
        Rect screenSize = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), GetComponent<Canvas>());
        int width = (int)(screenSize.size.x / grid.cellSize.x);
        int height = (int)(screenSize.size.y / grid.cellSize.y) + 2;

        int cnt = width * height;
        for (int i = 0; i < cnt; i++)
        {
            var go = Instantiate(itemTmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle, false);
            go.AddComponent<PhoneNumberAnswerItem>();
        }
        items = handle.GetComponentsInChildren<PhoneNumberAnswerItem>();
        grid.MaxItemCount = PhoneNumberMain.Self.difficulty;

        // InitGroup can run before Start has built the pool. Until then Start makes the first
        // selection itself.
        isStarted = true;

        // 标记初始选择
        ShowAnsSelected(0, items[0].Number);

    }

    void Update()
    {
        // Whole seconds since InitGroup reset startTime.
        int t = (int)(Time.time - startTime);
        timeTicks.text = GUFunc.SecondToTime(t);
    }

    void OnClick_OK()
    {
        // The time is stored as display text and parsed again on the result screen.
        PhoneNumberMain.Self.ansTime = timeTicks.text;
        PhoneNumberMain.Self.EnterPerformance();
    } 

    void OnRefreshItem(int index, RectTransform t)
    {
        var item = t.GetComponent<PhoneNumberAnswerItem>();
        item.Enter(index, PhoneNumberMain.Self.ansContent[index]);
    }

    void InitGroup()
    {
        // -1 marks an unanswered row, which the item shows as blank.
        PhoneNumberMain.Self.ansContent = new long[PhoneNumberMain.Self.difficulty];
        for (int i = 0; i < PhoneNumberMain.Self.difficulty; i++)
        {
            PhoneNumberMain.Self.ansContent[i] = -1;
        }

        grid.PixPos = 0;
        grid.MaxItemCount = PhoneNumberMain.Self.difficulty;
        grid._Reset();

        // 开始计时
        startTime = Time.time;
        if (isStarted)
        {
            // 标记初始选择
            ShowAnsSelected(0, items[0].Number);
        }
    }

    public void Enter()
    {
        gameObject.SetActive(true);
        InitGroup();
    }

    public class PhoneNumberAnswerItem : MonoBehaviour
    {
        private int Index;
        private Text Name;
        private Image bg;
        public Text Number;

        public Color Bg
        {
            set { bg.color = value; }
        }

        void Awake()
        {
            Name =transform.FindChild("Idx").FindChild("Name").gameObject.GetComponent<Text>();       
            var btn = transform.GetComponent<Button>();
            btn.onClick.AddListener(OnClick);

            Number = transform.FindChild("Value").FindChild("Text").GetComponent<Text>();

            bg = transform.GetComponent<Image>();
        }
        public void Enter(int index, long pn)
        {
            Index = index;

            Name.text = (index + 1).ToString();

            if (pn < 0)
            {
                Number.text = string.Empty;
            }
            else
            {
                Number.text = pn.ToString();
            }
        }

        void OnClick()
        {
            PhoneNumberAnswer.Self.ShowAnsSelected(Index, Number);
        }

    }
}
