/*
 * Runs the answering screen of a memory quiz. Each position in the shared ClassicsMain.ansContent
 * array is one row in a scrolling list, and rows are drawn from a fixed pool of recycled items.
 * Selecting a row highlights it and fills four option buttons from the precomputed
 * waitingSelections table. Picking an option writes that text into the row and moves on to the
 * next row. Enter runs InitGroup each time the screen opens, which resets the answers, options,
 * scroll position and timer; OK passes the elapsed time to ClassicsMain and switches to the
 * results screen.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using xmlSets;
using GlobalUtility;

public class ClassicsAnswer : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set by the constructor, which Unity runs when AddComponent creates the
    /// component, so Self returns the most recently created instance.
    /// </summary>
    private static ClassicsAnswer _This;
    ClassicsAnswer() { _This = this; }
    public static ClassicsAnswer Self { get { return _This; } }

    Transform handle;
    Transform itemTmp;
    float startTime;
    Text timeTicks;

    GridLayoutGroupNew grid;
    ClassicsAnswerItem[] items;

    /// <summary>
    /// Zero-based index of the row being answered; ShowAnsSelected and OnClick_Select both index
    /// items with it modulo the pool size.
    /// </summary>
    int curSelected;
    /// <summary>
    /// Text label of the highlighted row, which OnClick_Select overwrites with the chosen option.
    /// </summary>
    Text asnwerText;
    Text[] ansSelected = new Text[4];
    /// <summary>
    /// Rows are indexed by memContent position and columns by option button; CreateAnswers fills
    /// it.
    /// </summary>
    string[,] waitingSelections;

    /// <summary>
    /// Set only at the end of Start, so InitGroup knows whether the item pool exists yet.
    /// </summary>
    bool isStarted = false;
    void Awake()
    {
        handle = transform.FindChild("Handle");
        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
        grid.spacing = new Vector2(0, 2);
        // Each cell spans the full screen width, so Start's column count normally comes out as 1.
        grid.cellSize = new Vector2(Screen.width, 100);
        grid.OnRefreshItem = OnRefreshItem;

        itemTmp = handle.FindChild("ITem");
        itemTmp.gameObject.SetActive(false);

        Transform ansHandle = transform.FindChild("ansHandle");
        for (int i = 0; i < ansSelected.Length; i++)
        {
            int idx = i;
            // idx is copied per iteration so each listener captures its own button number rather
            // than the shared loop variable.
            ansHandle.FindChild("ITem" + i).GetComponent<Button>().onClick.AddListener(() => OnClick_Select(idx));
            ansSelected[i] = ansHandle.FindChild("ITem" + i).FindChild("Name").GetComponent<Text>();
        }


        Transform rightmenu = transform.FindChild("Menu");
        timeTicks = rightmenu.FindChild("time").FindChild("Text").GetComponent<Text>();
        rightmenu.FindChild("OK").GetComponent<Button>().onClick.AddListener(OnClick_OK);

    }

    void OnClick_Select(int idx)
    {
        // Records the choice for the current row both in the shared answer array and on the
        // visible row label.
        ClassicsMain.Self.ansContent[curSelected] = ansSelected[idx].text;
        asnwerText.text = ansSelected[idx].text;

        int nextSelected = curSelected + 1;
        // The grid is moved using the unwrapped index, and only afterwards does nextSelected wrap
        // back to the first row once it passes the last one.
        grid.IsHideMoveTo(nextSelected, true);
        if (nextSelected >= ClassicsMain.Self.ansContent.Length)
            nextSelected = 0;


        ShowAnsSelected(nextSelected, items[nextSelected % items.Length].Number);
    }

    public void ShowAnsSelected(int idx,Text asnwer)
    {
        // Un-highlights the previously selected pooled row before highlighting the new one;
        // indices are wrapped by the pool size because rows are recycled.
        items[(curSelected % items.Length)].Bg = Color.white;
        items[(idx % items.Length )].Bg = Color.gray;

        curSelected = idx;
        asnwerText = asnwer;

        for (int i = 0; i < ansSelected.Length; i++)
        {
            ansSelected[i].text = waitingSelections[idx, i];
        }
    }

    // Use this for initialization
    void Start()
    {
        // The pool size is the visible row count plus two spare rows for scrolling. For example, a
        // 1280-pixel-high rect with 100-pixel cells and 2-pixel spacing gives (int)(1280/102)+2 =
        // 14 rows, times 1 column = 14 items.
        var rt = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), GetComponent<Canvas>());
        int horCount = (int)(rt.size.x / grid.cellSize.x);
        int verCount = (int)(rt.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;

        int maxCell = horCount * verCount;
        for (int i = 0; i < maxCell; i++)
        {
            GameObject go = GameObject.Instantiate(itemTmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle, false);
            go.AddComponent<ClassicsAnswerItem>();
        }
        // Instantiate adds the clones as children of handle; the template itself is inactive and
        // GetComponentsInChildren skips inactive objects by default, so it is left out of items.
        items = handle.GetComponentsInChildren<ClassicsAnswerItem>();

      
        grid.MaxItemCount = ClassicsMain.Self.difficulty;
        isStarted = true;

        // On first activation Start runs after InitGroup, which skipped the highlight because the
        // pool did not exist yet, so Start applies it here.
        ShowAnsSelected(0, items[0].Number);

    }

    // Update is called once per frame
    void Update()
    {
        // startTime is reset in InitGroup, so the displayed clock counts from when the screen was
        // last entered.
        int sec = (int)(Time.time - startTime);
        timeTicks.text = GUFunc.SecondToTime(sec);
    }

    void OnClick_OK()
    {
        // Stores the formatted clock text rather than a number; ClassicsPerformance converts it
        // back into seconds.
        ClassicsMain.Self.ansTime = timeTicks.text;
        ClassicsMain.Self.EnterPerformance();
    }


    /// <summary>
    /// Grid callback that binds a recycled row to data index. The highlight is reapplied here
    /// because a reused row may still carry the colour from its previous index.
    /// </summary>
    void OnRefreshItem(int index, RectTransform t)
    {
        ClassicsAnswerItem item = t.GetComponent<ClassicsAnswerItem>();
        item.Enter(index, ClassicsMain.Self.ansContent[index]);
        if (index == curSelected)
            item.Bg = Color.gray;
        else
            item.Bg = Color.white;
    }


    void CreateAnswers()
    {
        waitingSelections = new string[ClassicsMain.Self.memContent.Length, ansSelected.Length];

        for (int i = 0; i < ClassicsMain.Self.memContent.Length; i++)
        {
            // Draws a fresh random list for every memory entry, so distractor options differ from
            // row to row.
            List<int> list = GUFunc.GetRandomNumbers(ClassicsMain.Self.memContent.Length);

            // The correct entry goes into a random one of the four option slots.
            int sel = Random.Range(0, ansSelected.Length);
            waitingSelections[i, sel] = ClassicsMain.Self.memContent[i];


            // Removes the entry at position i before drawing distractors, and each drawn entry is
            // also removed, so the three distractors in a row come from distinct positions in
            // list.
            list.RemoveAt(i);
            for (int j = 0; j < ansSelected.Length ; j++)
            {
                if (sel == j)
                    continue;
                int ireal = Random.Range(0, list.Count);
                waitingSelections[i, j] = ClassicsMain.Self.memContent[list[ireal]];
                list.RemoveAt(ireal);

            }
        }

    }

    void InitGroup()
    {
        // Answers start as empty strings, one per config content entry, so a row left unanswered
        // never matches memContent in the results count.
        ClassicsMain.Self.ansContent = new string[ClassicsMain.Self.difficulty];
        for (int i = 0; i < ClassicsMain.Self.difficulty; i++)
        {
            ClassicsMain.Self.ansContent[i] = string.Empty;
        }

        CreateAnswers();

        // Scrolls back to the top and rebuilds the grid for the current item count.
        grid.PixPos = 0;
        grid.MaxItemCount = ClassicsMain.Self.difficulty;
        grid._Reset();

        startTime = Time.time;
        // items only exists after Start, so the first row is highlighted here only when the screen
        // is re-entered.
        if (isStarted)
            ShowAnsSelected(0, items[0].Number);

    }

    public void Enter()
    {
        // Activation comes first so that Awake has already created the grid before InitGroup uses
        // it.
        gameObject.SetActive(true);
        InitGroup();
    }


    public class ClassicsAnswerItem : MonoBehaviour
    {
        public int Index;
        Text Idx;
        public Text Number;
        Image bg;

        public Color Bg
        {
            set
            {
                bg.color = value;
            }
        }

        void Awake()
        {
            Idx = transform.FindChild("Idx").gameObject.GetComponent<Text>();
            transform.GetComponent<Button>().onClick.AddListener(OnClick);
            Number = transform.FindChild("Panel").FindChild("Name").GetComponent<Text>();
            bg = transform.GetComponent<Image>();
        }

        public void Enter(int index, string ans)
        {
            // Index is one-based for display, and OnClick subtracts one again.
            Index = index + 1;
            Idx.text = Index.ToString();
            Number.text = ans;
            // Shrinks the number font for three- and four-digit indices, for example 48 for 99, 42
            // for 100 and 32 for 1000.
            if (Index >= 1000)
                Idx.fontSize = 32;
            else if (Index >= 100)
                Idx.fontSize = 42;
            else
                Idx.fontSize = 48;
        }

        void OnClick()
        {
            ClassicsAnswer.Self.ShowAnsSelected(Index - 1, Number);
        }
    }

}
