/*
 * Runs the recall step of a memory drill. The top grid shows one slot per memorised item, holding
 * the player's answer. The bottom grid lists every allowed choice. OnEnter must come after
 * curQuestion and codeGroup are set; it restarts the timers and builds the link table and the
 * choice list. Tapping a top slot selects a position; tapping a choice writes it into myAnswer
 * there, times the link from the previous item and moves on. The Menu button stores answerTime and
 * raises OnAnswerOver, after which a caller reads myAnswer, answerTime and dicLinker.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using GlobalUtility;

public class Answer_JY : MonoBehaviour
{
    /// <summary>
    /// Set by the constructor so the nested cell components can reach the live instance through
    /// Self; with several instances it holds the last one created.
    /// </summary>
    private static Answer_JY _This = null;
    private Answer_JY()
    {
        _This = this;
    }
    public static Answer_JY Self
    {
        get { return _This; }
    }

    public Codes.CodeGroup codeGroup = null;

    public float itemWidth = 100.0f;
    public float itemHeight = 80.0f;

    public InputField.ContentType inputType ;
    public string[] curQuestion = null;
    public string[] curAnswer = null;
    /// <summary>
    /// The player's reply for each question position; InitGroup starts every slot as a single
    /// space, so unfilled positions show blank.
    /// </summary>
    public string[] myAnswer = null;
    public float answerTime = 0.0f; 

    public float recordLinkTime = 0.0f;
    /// <summary>
    /// Keys are "previous&amp;next" for each adjacent pair in curQuestion. A value of 0 means the
    /// link has not been timed yet; otherwise it holds the seconds taken, capped at
    /// Statistics_JY_Item.maxTime.
    /// </summary>
    public Dictionary<string,float> dicLinker = new Dictionary<string, float>();

    public delegate void OnAnswerOverDelegate(float time);
    public event OnAnswerOverDelegate OnAnswerOver;

    private GridLayoutGroupNew gridTop;
    private Transform handleTop;
    private Transform tmpTop;
    private Text time;

    private GridLayoutGroupNew gridBottom;
    private Transform handleBottom;
    private Transform tmpBottom;

    private Answer_JY_Top[] itemsTop;
    private Answer_JY_Bottom[] itemsBottom;

    private float startAnswerTime = 0; 
    /// <summary>
    /// Zero-based question position that the next chosen answer is written to; the top grid
    /// highlights it in yellow.
    /// </summary>
    private int curAddActiveAnwser = 0;

    /// <summary>
    /// Top grid cell that shows the 1-based position and the player's answer. On tap it turns its
    /// shown number back into a zero-based index for OnCodeEditClick.
    /// </summary>
    public class Answer_JY_Top : MonoBehaviour
    {
        public Text Index;
        public Text number;
        public Image bg;

        void Awake()
        {
            Index = transform.FindChild("Idx").FindChild("Text").GetComponent<Text>();

            bg = transform.FindChild("Code").GetComponent<Image>();

            number = transform.FindChild("Code").transform.FindChild("Answer").GetComponent<Text>();

            transform.FindChild("Code").GetComponent<Button>().onClick.AddListener(delegate()
            {
                OnSelect();
            });
        }

        void OnSelect()
        {
            int indexId = Convert.ToInt32(Index.text);
            Answer_JY.Self.OnCodeEditClick(indexId-1);
        }

        public void Enter(string _index,string _number)
        {
            Index.text = _index;
            number.text = _number;
        }
    }

    /// <summary>
    /// Bottom grid cell that keeps its 1-based choice number as a string and passes it unchanged to
    /// OnCodeEditClickC, which subtracts one.
    /// </summary>
    public class Answer_JY_Bottom : MonoBehaviour
    {
        public string Index;
        public Text number;
    
        void Awake()
        {
            number = transform.FindChild("Answer").GetComponent<Text>();

            GetComponent<Button>().onClick.AddListener(delegate()
            {
                OnSelect();
            });
        }

        void OnSelect()
        {
            int indexId = Convert.ToInt32(Index);
            Answer_JY.Self.OnCodeEditClickC(indexId);
        }

        public void Enter(string _index,string _number)
        {
            Index = _index;
            number.text = _number;
        }
    }
    
    void Awake()
    {
        //Top
        handleTop = transform.FindChild("handletop");

        gridTop = handleTop.gameObject.AddComponent<GridLayoutGroupNew>();

        gridTop.spacing = new Vector2(1, 1);
        gridTop.cellSize = new Vector2(80, 80);
        gridTop.OnRefreshItem = OnRefreshItemTop;

        //Bottom
        handleBottom = transform.FindChild("handlebottom");
        gridBottom = handleBottom.gameObject.AddComponent<GridLayoutGroupNew>();
        gridBottom.spacing = new Vector2(1, 1);
        gridBottom.cellSize = new Vector2(70, 50);
        gridBottom.OnRefreshItem = OnRefreshItemBottom;

        tmpTop = handleTop.FindChild("tmp");
        tmpTop.gameObject.SetActive(false);

        tmpBottom = handleBottom.FindChild("tmp");
        tmpBottom.gameObject.SetActive(false);

        time = transform.FindChild("Menu").FindChild("Time").FindChild("Time").GetComponent<Text>();

        Button btnOver = transform.FindChild("Menu").FindChild("Over").GetComponent<Button>();
        btnOver.onClick.AddListener(OnClick);
    }

    void OnRefreshItemTop(int index, RectTransform t)
    {
        Answer_JY_Top item = t.GetComponent<Answer_JY_Top>();
        item.Enter((index + 1).ToString(), myAnswer[index]);
        UpdateEditClick();
    }

    void OnRefreshItemBottom(int index, RectTransform t)
    {
        Answer_JY_Bottom item = t.GetComponent<Answer_JY_Bottom>();
        item.Enter((index + 1).ToString(), curAnswer[index]);
    }

    void Start()
    {
        //Top
        RectTransform rectTr = handleTop.GetComponent<RectTransform>();
        // Fits six columns and five rows, minus one pixel of spacing each; a 606 by 405 area gives
        // 100 by 80 cells.
        gridTop.cellSize = new Vector2((rectTr.rect.size.x - 6) / 6, (rectTr.rect.size.y - 5) / 5);

        Rect newRect = RectTransformUtility.PixelAdjustRect(rectTr, handleTop.GetComponent<Canvas>());
        int colCount = (int)(newRect.size.x / (gridTop.cellSize.x + gridTop.spacing.x));
        // Creates cell copies for the visible columns times the visible rows plus two extra rows;
        // the grid hands them to OnRefreshItemTop with a data index to fill.
        int rowCount = (int)(newRect.size.y / (gridTop.cellSize.y + gridTop.spacing.y)) + 2;

        int limitCount = colCount * rowCount;
        for (int i = 0; i < limitCount; i++)
        {
            GameObject gobj = GameObject.Instantiate(tmpTop.gameObject);
            gobj.SetActive(true);
            gobj.transform.SetParent(handleTop, false);

            gobj.AddComponent<Answer_JY_Top>();

        }

        gridTop.MaxItemCount = codeGroup.Count;
        // Caches the created cells; the inactive template never gets an Answer_JY_Top, so only the
        // copies are collected.
        itemsTop = handleTop.GetComponentsInChildren<Answer_JY_Top>();

        //Bottom
        RectTransform rectTrBottom = handleBottom.GetComponent<RectTransform>();
        // Same layout for the choices, with ten columns and five rows.
        gridBottom.cellSize = new Vector2((rectTrBottom.rect.size.x - 10) / 10, (rectTrBottom.rect.size.y - 5) / 5);

        newRect = RectTransformUtility.PixelAdjustRect(rectTrBottom, handleBottom.GetComponent<Canvas>());
        colCount = (int)(newRect.size.x / (gridBottom.cellSize.x + gridBottom.spacing.x));
        rowCount = (int)(newRect.size.y / (gridBottom.cellSize.y + gridBottom.spacing.y)) + 2;

        limitCount = colCount * rowCount;
        for (int i = 0; i < limitCount; i++)
        {
            GameObject gobj = GameObject.Instantiate(tmpBottom.gameObject);
            gobj.SetActive(true);
            gobj.transform.SetParent(handleBottom, false);

            gobj.AddComponent<Answer_JY_Bottom>();
        }

        // Start runs when OnEnter first activates the panel, after InitGroup has filled curAnswer,
        // so the choice count is known here.
        gridBottom.MaxItemCount = curAnswer.Length;
        itemsBottom = handleBottom.GetComponentsInChildren<Answer_JY_Bottom>();
    }

    void Update()
    {
        // Elapsed whole seconds since OnEnter, redrawn every frame through GUFunc.SecondToTime.
        int updateTime = (int)(Time.time - startAnswerTime);
        time.text = "计时 " + GUFunc.SecondToTime(updateTime);
    }

    void OnClick()
    {
        // The recall time is kept in answerTime for the caller, and the event itself is raised
        // with 0.
        answerTime = Time.time - startAnswerTime;

        if (OnAnswerOver != null)
        {
            OnAnswerOver(0.0f);
        }
    }

    void CreateLinker()
    {
        // Cleared each round so timings from an earlier question order do not carry over.
        dicLinker.Clear();

        for(int i = 0 ; i < curQuestion.Length - 1 ; i ++)
        {
            // Questions A, B, C give "A&B" and "B&C"; a pair that occurs twice is stored once.
            string linker = curQuestion[i] + "&" + curQuestion[i + 1];

            if(!dicLinker.ContainsKey(linker))
            {
                dicLinker.Add(linker , 0.0f);
            }
        }
    }

    void doLinkerTime(string name , string to)
    {
        string linker = name + "&" + to;
        if(dicLinker.ContainsKey(linker))
        {
            // Only the first fill of a link is timed. The time since the last timed link is
            // stored, the reference moves to now, and the value is capped. Example: recordLinkTime
            // 10.0 and a call at 13.5 give 3.5. Untimed pairs or ones already timed change
            // nothing, not even recordLinkTime.
            if(dicLinker[linker] == 0.0f)
            {
                dicLinker[linker] = Time.time - recordLinkTime;
                recordLinkTime = Time.time;
                if(dicLinker[linker] > Statistics_JY.Statistics_JY_Item.maxTime)
                {
                    dicLinker[linker] = Statistics_JY.Statistics_JY_Item.maxTime;
                }
            }
        }
    }

    void InitGroup()
    {
        // One slot per question, each a single space until filled.
        myAnswer = new string[curQuestion.Length];
        for (int i = 0; i < myAnswer.Length; i++)
        {
            myAnswer[i] = " ";
        }

        // The choice list depends on the code type. Poker copies GUConfig.pokerChoice, numbers use
        // a fixed list, and other types use the group's code names in dictionary enumeration
        // order.
        if(codeGroup.codeType == Codes.CodeMaker.CodeType.Poker)
        {
            curAnswer = new string[GUConfig.pokerChoice.LongLength];
            for(int i = 0 ; i < GUConfig.pokerChoice.LongLength ; i ++)
            {
                curAnswer[i] = GUConfig.pokerChoice[i];
            }
        }
        else if(codeGroup.codeType == Codes.CodeMaker.CodeType.Number)
        {
            // There are 110 number choices: indexes 0 to 9 hold "00" to "09", and 10 to 109 hold
            // "0" to "99". So curAnswer[3] is "03" and curAnswer[13] is "3".
            curAnswer = new string[110];
            for(int i = 0 ; i < 10 ; i ++)
            {
                curAnswer[i] = "0" + Convert.ToString(i);
            }
            for (int i = 0; i < 100; i++)
            {
                curAnswer[i + 10] = Convert.ToString(i);
            }
        }
        else
        {
            curAnswer = new string[codeGroup.Codes.Count];
            int cur = 0;
            foreach(string key in codeGroup.Codes.Keys)
            {
                Codes.Code c = codeGroup.Codes[key];
                curAnswer[cur] = c.Name;
                cur ++; 
            }
        }

        // Scrolls both grids back to the start and rebuilds them for the new question and choice
        // counts.
        gridTop.PixPos = 0;
        gridTop.MaxItemCount = curQuestion.Length;
        gridTop._Reset();


        gridBottom.PixPos = 0;
        gridBottom.MaxItemCount = curAnswer.Length;
        gridBottom._Reset();
    }

    public void OnEnter()
    {
        gameObject.SetActive(true);

        // The overall timer and the first link timing both start at entry.
        recordLinkTime = startAnswerTime = Time.time;
        curAddActiveAnwser = 0;

        // CreateLinker and InitGroup both read curQuestion, so it must be set before OnEnter.
        CreateLinker();
        InitGroup();
    }

    public void OnLeave()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignores out-of-range indexes and the position already selected, so reselecting causes no
    /// redraw.
    /// </summary>
    void OnCodeEditClick(int idx)
    {
        if(idx < 0 || idx >= curAnswer.Length)
            return;

        if (idx == curAddActiveAnwser)
            return;

        curAddActiveAnwser = idx;

        UpdateEditClick();
    }

    void UpdateEditClick()
    {
        // Highlights the top cell whose shown 1-based number matches the selection. Because it
        // compares shown text, the highlight stays right after cells are refilled, which is why
        // OnRefreshItemTop calls it.
        string indexId = (curAddActiveAnwser + 1).ToString();

        for (int i = 0; i < itemsTop.Length; i++)
        {
            if(itemsTop[i].Index.text == indexId)
            {
                itemsTop[i].bg.color = Color.yellow;
            }
            else
            {
                itemsTop[i].bg.color = Color.white;
            }
        }
    }
    
    void OnCodeEditClickC(int idx)
    {
        // idx is 1-based, and the text is read from the cached cell at (idx - 1) modulo the cell
        // count. With 40 cells, choice 45 reads cell 4.
        string str = itemsBottom[(idx - 1) % itemsBottom.Length].number.text;
            
        // Shows the choice in the top cell at the selected position modulo the cell count, and
        // stores it in myAnswer.
        itemsTop[curAddActiveAnwser % itemsTop.Length].number.text = str;
        myAnswer[curAddActiveAnwser] = str ;

        // The first position has no predecessor, so only later positions time the link from the
        // previous question to this one.
        if(curAddActiveAnwser > 0)
        {
            doLinkerTime(curQuestion[curAddActiveAnwser - 1] , curQuestion[curAddActiveAnwser]);
        }

        AddActiveAnwser();
    }

    void AddActiveAnwser()
    {
        // Moves to the next position, wrapping from the last back to 0.
        int next = curAddActiveAnwser +1;
        if(next >= curQuestion.Length)
            next = 0;

        OnCodeEditClick(next);
    }
}
