/*
 * Runs the answer phase of the number memory drill: the player fills rows of ten cells by tapping
 * digit buttons, and each digit is stored in IMNMMain.Self.ansContent. A small pool of row objects
 * is reused by GridLayoutGroupNew, which calls OnRefreshItem to show a given page. Pool slots are
 * addressed as page modulo pool size. curMarkedPage and curMarkedItem track the green input cell,
 * and the oldMarked fields track the cell to clear on the next move. OK stores the elapsed time
 * text and hands over to the performance phase.
 */
using UnityEngine;
using UnityEngine.UI;
using GlobalUtility;
using System;

public class IMNMAnswer : MonoBehaviour
{
    private static IMNMAnswer _This;
    public static IMNMAnswer Self { get { return _This; } }

    /// <summary>
    /// Self points to the most recently constructed instance; the cell buttons route clicks back
    /// through it.
    /// </summary>
    private IMNMAnswer() { _This = this; }

    Transform handle;
    Transform itemTmp;
    float startTime;

    int curMarkedItem;
    int oldMarkedItem;
    int curMarkedPage;
    int oldMarkedPage;
    Text timeTicks;
    GridLayoutGroupNew grid;

    /// <summary>
    /// One row on screen: a range label and ten cell buttons showing the stored answers, where -1
    /// shows as empty.
    /// </summary>
    public class IMNMItemII : MonoBehaviour
    {
        public int pageIndex;
        Text Name;
        public Image[] bg = new Image[IMNMMain.maxOneGroupCount];
        public Text[] NumbersName = new Text[IMNMMain.maxOneGroupCount];

        void Awake()
        {
            Name = transform.FindChild("Name").gameObject.GetComponent<Text>();
            var panel = transform.FindChild("Panel");
            for (int i = 1; i <= IMNMMain.maxOneGroupCount; i++)
            {
                int cur = i - 1;
                var btn = panel.FindChild("Button" + i).gameObject.GetComponent<Button>();
                btn.onClick.AddListener(() =>
                {
                    OnSelect(cur);
                });
                bg[i - 1] = btn.GetComponent<Image>();
                bg[i - 1].color = Color.white;
                NumbersName[i - 1] = btn.transform.FindChild("Text").GetComponent<Text>();
            }

            // 为了加速渲染
            // http://wiki.unity3d.com/index.php?title=GUIPerformance#GUITexture_Optimization
            Invoke("Optimizing", 3);
        }

        void OnSelect(int idx)
        {
            IMNMAnswer.Self.MarkItemsState(pageIndex, idx);
        }

        public void Enter(int page)
        {
            pageIndex = page;
            // Rows are labelled 1-based, e.g. page 2 shows 21-30.
            int min = page * IMNMMain.maxOneGroupCount + 1;
            int max = page * IMNMMain.maxOneGroupCount + IMNMMain.maxOneGroupCount;
            Name.text = min.ToString() + "-" + max.ToString();

            for (int i = 0; i < IMNMMain.maxOneGroupCount; i++)
            {
                if (IMNMMain.Self.ansContent[page][i] < 0)
                {
                    NumbersName[i].text = string.Empty;
                }
                else
                {
                    NumbersName[i].text = IMNMMain.Self.ansContent[page][i].ToString();
                }
            }
        }

        public void Set(int index, int number)
        {
            NumbersName[index].text = number.ToString();
        }

        /// <summary>
        /// Removing the Panel's layout leaves the cell positions it already set in place.
        /// </summary>
        public void Optimizing()
        {
            GridLayoutGroup glp = transform.FindChild("Panel").GetComponent<GridLayoutGroup>();
            if (glp != null)
            {
                UnityEngine.Object.Destroy(glp);
            }
        }
    }

    IMNMItemII[] items;

    void Awake()
    {
        handle = transform.FindChild("Handle");
        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
        grid.spacing = new Vector2(0, 1);
        grid.cellSize = new Vector2(Screen.width, (int)(Screen.height * 0.9f * 0.7f) / 6);
        grid.OnRefreshItem = OnRefreshItem;

        itemTmp = handle.FindChild("ITem");
        itemTmp.gameObject.SetActive(false);

        var menu = transform.FindChild("Menu");
        timeTicks = menu.FindChild("time").FindChild("Text").GetComponent<Text>();
        menu.FindChild("OK").GetComponent<Button>().onClick.AddListener(OnClick_OK);

        var selections = transform.FindChild("Selections");
        for (int i = 0; i < 10; i++)
        {
            var btnCMD = selections.FindChild(i.ToString()).GetComponent<Button>();
            // The copy gives each listener its own digit; the for loop variable is shared by all
            // the closures.
            int idx = i;
            btnCMD.onClick.AddListener(() => { OnSelect(idx); });
        }
    }

    void Start()
    {
        RectTransform rt = transform.FindChild("Selections").GetComponent<RectTransform>();
        rt.GetComponent<GridLayoutGroup>().cellSize = new Vector2((rt.rect.size.x - 5) / 5f, (rt.rect.size.y - 2) / 2f);

        Rect rect = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), GetComponent<Canvas>());
        int viewCol = (int)(rect.size.x / grid.cellSize.x);
        // The pool holds the rows that fit in the view plus two more.
        int viewRow = (int)(rect.size.y / grid.cellSize.y) + 2;

        int _maxCount = viewCol * viewRow;
        for(int i = 0; i < _maxCount; ++i)
        {
            GameObject obj = UnityEngine.Object.Instantiate(itemTmp.gameObject);
            obj.SetActive(true);
            obj.transform.SetParent(handle, false);
            IMNMItemII item = obj.AddComponent<IMNMItemII>();
            // The first cell of the first row starts as the input position.
            if (0 == i)
            {
                item.bg[0].color = Color.green;
            }
        }

        items = handle.GetComponentsInChildren<IMNMItemII>();
        grid.MaxItemCount = IMNMMain.Self.maxGroupCount;
    }

    void Update()
    {
        int secands = (int)(Time.time - startTime);
        timeTicks.text = GUFunc.SecondToTime(secands);
    }

    void OnClick_OK()
    {
        IMNMMain.Self.ansTime = timeTicks.text;
        IMNMMain.Self.EnterPerformance();
    }

    void OnSelect(int number)
    {
        IMNMItemII tmpPage = null;
        for(int i = 0; i < items.Length; ++i)
        {
            // The on-screen row is updated only if the current page is in the pool; the stored
            // answer is written either way.
            if(curMarkedPage == items[i].pageIndex)
            {
                tmpPage = items[i];
                break;
            }
        }

        if(tmpPage != null)
        {
            tmpPage.Set(curMarkedItem, number);
        }

        IMNMMain.Self.ansContent[curMarkedPage][curMarkedItem] = number;

        // After the tenth cell, input moves to the next page, e.g. page 0 cell 9 goes to page 1
        // cell 0, and after the last page it wraps to page 0.
        int nextItem = curMarkedItem + 1;
        int nextPage = curMarkedPage;

        if (nextItem >= IMNMMain.maxOneGroupCount)
        {
            nextItem = 0;
            nextPage++;

            grid.IsHideMoveTo(nextPage, true);

            if (nextPage >= IMNMMain.Self.maxGroupCount)
            {
                nextPage = 0;
            }
        }

        MarkItemsState(nextPage, nextItem);
    }

    void OnRefreshItem(int index, RectTransform t)
    {
        IMNMItemII item = t.GetComponent<IMNMItemII>();
        item.Enter(index);
        // Assumes the pool slot for a page is the page modulo the pool size.
        var curItem = items[curMarkedPage % items.Length];
        if (curItem.pageIndex == curMarkedPage)
        {
            curItem.bg[curMarkedItem].color = Color.green;
        }
        else // 默认将大于一行（在做玩家操作时，索引值先增加在设置，则 iPage >= 1，导致背景颜色标记不正确）
        {
            curItem.bg[curMarkedItem].color = Color.white;
        }
    }

    public void MarkItemsState(int page, int idx)
    {
        // Nothing changes when the cell is already marked; otherwise the new cell turns green,
        // then the old one turns white.
        if (page != curMarkedPage || (page == curMarkedPage && curMarkedItem != idx))
        {
            items[page % items.Length].bg[idx].color = Color.green;
            items[oldMarkedPage % items.Length].bg[oldMarkedItem].color = Color.white;
            oldMarkedItem = curMarkedItem = idx;
            oldMarkedPage = curMarkedPage = page;
        }
    }

    void InitGroup()
    {
        // Every answer starts as -1, which the rows show as empty.
        IMNMMain.Self.ansContent = new int[IMNMMain.Self.maxGroupCount][];
        for (int i = 0; i < IMNMMain.Self.ansContent.Length; i++)
        {
            IMNMMain.Self.ansContent[i] = new int[IMNMMain.maxOneGroupCount];
            for (int j = 0; j < IMNMMain.maxOneGroupCount; j++)
            {
                IMNMMain.Self.ansContent[i][j] = -1;
            }
        }

        grid.PixPos = 0;
        grid.MaxItemCount = IMNMMain.Self.maxGroupCount;
        grid._Reset();
        curMarkedItem = curMarkedPage = 0;
        // items is filled in Start, which Unity runs only after this first Enter has activated the
        // object, so on first entry Start does the colouring.
        if (items != null && items.Length > 0)
        {
            items[0].bg[0].color = UnityEngine.Color.green;
            items[oldMarkedPage % items.Length].bg[oldMarkedItem].color = UnityEngine.Color.white;
        }
        startTime = Time.time;
    }

    public void Enter()
    {
        gameObject.SetActive(true);
        InitGroup();
    }
}
