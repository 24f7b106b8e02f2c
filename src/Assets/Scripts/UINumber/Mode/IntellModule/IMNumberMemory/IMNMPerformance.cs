/*
 * Shows the score of one number memorization round and a scrolling list of each group's memorized
 * and answered digits. Enter first runs Result and then InitGroup. Result compares memContent with
 * ansContent on IMNMMain.Self, builds a text summary against the stored record and writes the new
 * figures back into the current module's record. InitGroup then rewinds the grid to the top. The
 * grid fills rows through OnRefreshItem, which passes a group index to one pooled IMNMItemIII, and
 * each row reads the same shared arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using xmlSets;
using GlobalUtility;
public class IMNMPerformance : MonoBehaviour
{
    #region 变量
    private Transform handle;
    private Transform itemTmp;
    private Text result;
    private GridLayoutGroupNew grid;
    /// <summary>
    /// Pooled row components gathered in Start, one per instantiated row.
    /// </summary>
    private IMNMItemIII[] Items;

    
    #endregion

    #region Unity回调
    void Awake()
    {
        handle = transform.FindChild("Handle");
        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
        grid.spacing = new Vector2(0, 1);
        // Each cell spans the full screen width, and six cells share 67.5% of the screen height;
        // with a height of 1080, (int)(1080*0.675)=729 and 729/6 gives 121 pixels, the division
        // being integer.
        grid.cellSize = new Vector2(Screen.width, (int)(Screen.height*0.9f*0.75f) / 6);
        grid.OnRefreshItem = OnRefreshItem;
        itemTmp = handle.FindChild("ITem");
        itemTmp.gameObject.SetActive(false);

        result = transform.FindChild("Result").FindChild("Text").GetComponent<Text>();
        result.text = string.Empty;
    }
    // Use this for initialization
    void Start()
    {

        // Sizes the row pool to the visible area: since the cells are screen wide, width is
        // normally 1, and two extra rows are added on top of the rows that fit.
        Rect screenSize = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), GetComponent<Canvas>());
        int width = (int)(screenSize.size.x / grid.cellSize.x);
        int height = (int)(screenSize.size.y / grid.cellSize.y) + 2;

        int cnt = width * height;
        for (int i = 0; i < cnt; i++)
        {
            var go = Instantiate(itemTmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle, false);
            go.AddComponent<IMNMItemIII>();
        }
        // Collects the pool after all clones are parented, so Items holds exactly the rows created
        // above plus any IMNMItemIII already under handle.
        Items = handle.GetComponentsInChildren<IMNMItemIII>();
        // One grid entry per memorized group, so the list length follows the round's group count
        // rather than the pool size.
        grid.MaxItemCount = IMNMMain.Self.maxGroupCount;
    }
    void OnRefreshItem(int index, RectTransform t)
    {
        // The RectTransform comes from the pool made in Start, so it is expected to carry an
        // IMNMItemIII.
        var item = t.GetComponent<IMNMItemIII>();
        item.Enter(index);
    }
    #endregion

    void InitGroup()
    {
        // Scrolls back to the top and resets before reuse, so a new round does not open at the
        // previous scroll position.
        grid.PixPos = 0;
        grid.MaxItemCount = IMNMMain.Self.maxGroupCount;
        grid._Reset();
    }
    void Result()
    {
        int rightCount = 0;
        // Every slot counts, answered or not; 5 groups of 6 give 30, and 24 matches then become 80
        // percent.
        int totalCount = IMNMMain.Self.maxGroupCount * IMNMMain.maxOneGroupCount;
        for (int i = 0; i < IMNMMain.Self.maxGroupCount; ++i)
        {
            int[] NumFirst = IMNMMain.Self.memContent[i];
            int[] NumSecond = IMNMMain.Self.ansContent[i];

            for (int j = 0; j < IMNMMain.maxOneGroupCount; ++j)
            {
                if (NumFirst[j] == NumSecond[j])
                    rightCount++;
            }
        }

        var setModule = IntellModuleHome.GetCurModule();
        if (null != setModule)
        {
            var t_item = setModule.Get(IMNMMain.Self.difficulty.ToString()) as IMNMItemEx;
            // A right value of -1 marks a difficulty with no earlier result, so no comparison tip
            // is shown.
            int lastRightCount = t_item.right;

            // 匹配率
            float curRightPercent =((float)rightCount / (float)totalCount) * 100;
            string strRightPercent = GUFunc.GetFloatDotCount(curRightPercent, 2);
            string strTip = string.Empty;

            if (-1 != lastRightCount)
            {
                // Change against the last run as a share of all slots: last 18, now 24, out of 30
                // gives (6/30)*100 = 20.
                float percent = ((float)(rightCount - lastRightCount) / (float)totalCount) * 100;
                strTip = GUFunc.GetFloatDotCount(percent, 2) + "%";
            }
            

            // 记忆耗时
            string memTime = IMNMMain.Self.memTime;
            string strMemTip = string.Empty;
            // A stored mtime of 0 is treated as no earlier time; temp is the old seconds minus the
            // new, so stored 90 and current 100 give -10 and a '-' tip.
            if (t_item.mtime != 0)
            {
                int temp = t_item.mtime - GUFunc.TimeToSecond(memTime);
                if (temp < 0)
                {
                    strMemTip = '-' + GUFunc.SecondToTime(-temp);
                }
                else
                {
                    strMemTip = '+' + GUFunc.SecondToTime(temp);
                }
            }

            // 回答耗时
            string ansTime = IMNMMain.Self.ansTime;
            string strAnsTip = string.Empty;
            if (t_item.atime != 0)
            {
                int temp = t_item.atime - GUFunc.TimeToSecond(ansTime);
                if (temp < 0)
                {
                    strAnsTip = '-' + GUFunc.SecondToTime(-temp);
                }
                else
                {
                    strAnsTip = '+' + GUFunc.SecondToTime(temp);
                }
            }

            // 更新数据
            t_item.right = rightCount;
            // Overwrites the record only after the tips above have read the old right, mtime and
            // atime; after this a score of at least cfg.need marks the exercise guid as passed.
            t_item.mtime = GUFunc.TimeToSecond(memTime);
            t_item.atime = GUFunc.TimeToSecond(ansTime);
            // alltime adds up answer seconds and times adds up memorize seconds across runs.
            t_item.alltime += GUFunc.TimeToSecond(ansTime);
            t_item.times += GUFunc.TimeToSecond(memTime);
            setModule.IsDirty = true;

            // 通关
            if (rightCount >= IMNMMain.Self.cfg.need)
                xmlSets.IntellModuleSets.Set(IMNMMain.Self.cfg.guid,1);




            // Fills in the slot count, the memorize and answer times with their difference tips,
            // and the accuracy with its change tip.
            result.text = string.Format("成绩统计\n\n记忆数量：{0}\n" + "记忆时间：<color=green>{1}</color> <color=green> {2}</color>\n" + "回答时间：<color=green>{3}</color> <color=red> {4}</color>\n"
                  + "正确率：<color=green>{5}%</color>"+"<color=green> {6}</color>", totalCount, memTime, strMemTip, ansTime, strAnsTip, strRightPercent,strTip);

        }

        

        
    }
    public void Enter()
    {
        gameObject.SetActive(true);
        Result();
        InitGroup();
    }
    /// <summary>
    /// Draws one group: a range label and, for each slot, the remembered digit on top and the
    /// answered digit below.
    /// </summary>
    public class IMNMItemIII : MonoBehaviour
    {
        #region 变量
        public int pageIndex;
        private Text Name;

        /// <summary>
        /// Both arrays are sized to the group length, and Awake fills them from children named
        /// Item1 to ItemN.
        /// </summary>
        private Text[] top = new Text[IMNMMain.maxOneGroupCount];
        private Text[] bottom = new Text[IMNMMain.maxOneGroupCount];
        #endregion
        #region Unity回调

        void Awake()
        {
            Name = transform.FindChild("Name").gameObject.GetComponent<Text>();
            var html = transform.FindChild("Panel");

            for (int i = 0; i < IMNMMain.maxOneGroupCount; ++i)
			{
                var htt = html.FindChild("Item" + (i + 1));
                top[i] = htt.FindChild("top").GetComponent<Text>();
                bottom[i] = htt.FindChild("bottom").GetComponent<Text>();
                
			}

            // After three seconds the Panel's GridLayoutGroup is destroyed, so the slot positions
            // it laid out stay fixed without further layout passes.
            Invoke("Optimizing", 3);
        }
        #endregion
        public void Enter(int page)
        {
            pageIndex = page;
            // The label is 1-based; page 2 with groups of 6 gives "13-18".
            int begin = page * IMNMMain.maxOneGroupCount + 1;
            int end = page * IMNMMain.maxOneGroupCount + IMNMMain.maxOneGroupCount;
            Name.text = begin.ToString() + "-" + end.ToString();

            for (int i = 0; i < IMNMMain.maxOneGroupCount; ++i)
            {
                // A matching answer is black and a mismatch is red, so an unanswered slot also
                // turns red.
                if (IMNMMain.Self.ansContent[page][i] == IMNMMain.Self.memContent[page][i])
                {
                    bottom[i].color = Color.black;
                }
                else
                {
                    bottom[i].color = Color.red;
                }

                top[i].text = IMNMMain.Self.memContent[page][i].ToString();
                // -1 marks an unanswered slot, which is shown blank.
                if (IMNMMain.Self.ansContent[page][i] == -1)
                {
                    bottom[i].text = string.Empty;
                }
                else
                {
                    bottom[i].text = IMNMMain.Self.ansContent[page][i].ToString();
                }
                    
            }
        }
        public void Optimizing()
        {
            GridLayoutGroup grid = transform.FindChild("Panel").GetComponent<GridLayoutGroup>();
            if (grid != null)
                Destroy(grid);
        }
    }
}
