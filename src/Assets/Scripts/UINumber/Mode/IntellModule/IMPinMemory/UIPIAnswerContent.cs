/*
 * Runs a Unity screen where the player fills in a digit sequence one position at a time and
 * submits it against the reference string from GUPI.GetString. Awake wires the ten digit buttons,
 * the OK button and a GridLayoutGroupNew, and Start fills that grid with a fixed pool of recycled
 * UIPIItemI cells. Enter(diff) must run before any digit is pressed or any cell is refreshed,
 * because InitGroup creates the answer array and starts the timer. Cells report taps back through
 * the static Self, and OK hands the reference, the typed string and the elapsed time to UIPIMain.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GlobalUtility;
using xmlSets;

public class UIPIAnswerContent : MonoBehaviour
{
    #region 变量
    /// <summary>
    /// Set by the constructor, so Self returns the most recently constructed instance; pool cells
    /// use it to report taps.
    /// </summary>
    private static UIPIAnswerContent _This;
    private Transform handle;
    private Transform itemTmp;
    /// <summary>
    /// The pool is smaller than the sequence, so 1-based position p is drawn by Items[(p - 1) %
    /// Items.Length]; with 20 cells, position 23 uses Items[2].
    /// </summary>
    private UIPIItemI[] Items;
    private Button btnOK;
    private GridLayoutGroupNew grid;
    /// <summary>
    /// One entry per position, where -1 means blank; it stays null until InitGroup runs.
    /// </summary>
    private int[] answer;
    private int diffculty = 1;

    /// <summary>
    /// Both marks are 1-based positions, and MarkItemsState keeps them equal after every change.
    /// </summary>
    private int curMarkedItem = 1;
    private int oldMarkedItem = 1;

    private string strPi = string.Empty;

    private float startTime;
    private Text timeTicks;
    public static UIPIAnswerContent Self
    {
        get
        {
            return _This;
        }
    }
    #endregion
    #region Unity回调
    private UIPIAnswerContent()
    {
        _This = this;
    }

    void Awake()
    {
        handle = transform.FindChild("handle");
        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
        grid.spacing = new Vector2(1, 1);
        grid.cellSize = new Vector2(80, 120);
        grid.OnRefreshItem = OnRefreshItem;
        itemTmp = handle.FindChild("tmp");
        itemTmp.gameObject.SetActive(false);

        var sels = transform.FindChild("Selections");
        // Sizes the cells so five digit buttons fit across the screen width.
        sels.GetComponent<GridLayoutGroup>().cellSize = new Vector2(Screen.width / 5, 80);
        for (int i = 0; i < 10; ++i)
        {
            var button = sels.FindChild(Convert.ToString(i)).GetComponent<Button>();
            int idx = i;
            button.onClick.AddListener(() =>
            {
                OnClick_Number(idx);
            });
        }

        var menus = transform.FindChild("Menu");
        timeTicks = menus.FindChild("time").FindChild("Text").GetComponent<Text>();
        btnOK = menus.FindChild("OK").GetComponent<Button>();
        btnOK.onClick.AddListener(OnClick_OK);
    }

    // Use this for initialization
	void Start ()
    {
        Rect screenSize = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());
        int width = (int)(screenSize.size.x / (grid.cellSize.x + grid.spacing.x));
        // Two extra rows give the grid spare cells to recycle while scrolling.
        int height = (int)(screenSize.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;

        int cnt = width * height;
        for (int i = 0; i < cnt; ++i)
        {
            var go = Instantiate(itemTmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle, false);
            var tmp = go.AddComponent<UIPIItemI>();
            tmp.Enter("1", string.Empty);

            if (i == 0)
                tmp.bg.color = Color.green;
        }
        Items = handle.GetComponentsInChildren<UIPIItemI>();
        // Stays at the default of 1 until Enter sets the real length.
        grid.MaxItemCount = diffculty;
    }

    void Update()
    {
        // Elapsed whole seconds since InitGroup, reformatted every frame.
        int t = (int)(Time.time - startTime);
        timeTicks.text = GUFunc.SecondToTime(t);
    }
    /// <summary>
    /// The grid calls this when it reuses cell t to show 0-based position index. The pool slot of
    /// the current mark is then green only if it still displays that position, because a recycled
    /// slot may be showing another one.
    /// </summary>
    void OnRefreshItem(int index, RectTransform t)
    {
        var item = t.GetComponent<UIPIItemI>();
        item.Enter((index + 1).ToString(), answer[index] == -1 ? string.Empty : answer[index].ToString());

        var curItem = Items[(curMarkedItem - 1) % Items.Length];
        if (Convert.ToInt32(curItem.Index.text) == curMarkedItem)
            curItem.bg.color = Color.green;
        else
            curItem.bg.color = Color.white;
    }

    public void MarkItemsState(int idx)
    {
        if (curMarkedItem == idx)
        {
            return;
        }

        // The new cell is painted green before the old one is cleared, so re-marking the same slot
        // ends white; the early return above prevents that.
        Items[(idx - 1) % Items.Length].bg.color = Color.green;
        Items[(oldMarkedItem - 1) % Items.Length].bg.color = Color.white;

        curMarkedItem = oldMarkedItem = idx;
    }

    void OnClick_Number(int idx)
    {
        var curItem = Items[(curMarkedItem - 1) % Items.Length];
        curItem.Enter(curMarkedItem.ToString(), idx.ToString());
        answer[curMarkedItem - 1] = idx;

        // Advances to the next position and wraps to 1 past the end: with diffculty 5 and the mark
        // on 5, t becomes 6 for the grid move, then 1.
        int t = curMarkedItem + 1;
        grid.IsHideMoveTo(t, true);
        if (t > diffculty)
        {
            t = 1;
        }

        MarkItemsState(t);    
    }

    void OnClick_OK()
    {
        string a = string.Empty;
        // Blanks become spaces, so answers [1, -1, 4] give "1 4" with the positions aligned to the
        // reference.
        for (int i = 0; i < diffculty; i++)
        {
            a += answer[i] == -1 ? " " : answer[i].ToString();
        }

        UIPIMain.Self.EnterPerformance(strPi, a, timeTicks.text);

        
    }
    #endregion

    void InitGroup()
    {
        strPi = GUPI.GetString(diffculty);
        answer = new int[diffculty];
        for (int i = 0; i < diffculty; i++)
        {
            answer[i] = -1;
        }

        grid.PixPos = 0;
        grid.MaxItemCount = diffculty;
        grid._Reset();

        curMarkedItem = 1;
        if (Items != null && Items.Length > 0)
        {
            // Clears the previous highlight before oldMarkedItem is reset, because afterwards its
            // slot could no longer be found.
            Items[(oldMarkedItem - 1) % Items.Length].bg.color = Color.white;
            Items[0].bg.color = Color.green;
        }
        oldMarkedItem = 1;

        // 开始计时
        startTime = Time.time;
    }
    //外部调用
    public void Enter(int diff)
    {
        gameObject.SetActive(true);
        diffculty = diff;
        InitGroup();
    }


    /// <summary>
    /// A pooled cell: Index shows the 1-based position as text, and the button image doubles as the
    /// highlight.
    /// </summary>
    public class UIPIItemI : MonoBehaviour
    {
        #region 变量
        // 静态数据
        private static int[] sfontZise = new int[] { 20, 16, 10 };
        // 界面
        public Text Index;
        private Text number;

        public Image bg;
        #endregion
        #region 接口
        public string Number
        {
            get { return number.text; }
        }
        #endregion
        #region Untiy回调

        void Awake()
        {
            Index = transform.FindChild("Image").FindChild("Text").GetComponent<Text>();
            bg = transform.FindChild("Button").GetComponent<Image>();
            number = bg.transform.FindChild("Text").GetComponent<Text>();

            var btn = bg.GetComponent<Button>();
            btn.onClick.AddListener(OnSelect);
        }

        void OnSelect()
        {
            // Parses the displayed position, so this tap stays correct after the cell has been
            // recycled to another position.
            int curIdx = Convert.ToInt32(Index.text);

            UIPIAnswerContent.Self.MarkItemsState(curIdx);
        }

        #endregion

        public void Enter(string _index, string _number)
        {
            Index.text = _index;
            number.text = _number;


        }
    }

}
