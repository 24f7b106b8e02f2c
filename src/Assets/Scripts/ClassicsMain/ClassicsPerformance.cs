/*
 * Shows the results of a classics memory round. Enter computes the score by comparing ansContent
 * with memContent position by position and shows the count together with the recorded time. It
 * then updates the stored statistics for this config guid and lists every answer, coloured by
 * correctness, in a recycled-row grid sized the same way as the answer screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using xmlSets;

public class ClassicsPerformance : MonoBehaviour
{


    Transform handle;
    Transform itemTmp;
    Text result;

    GridLayoutGroupNew grid;
    ClassicsPerformanceItem[] Items;

    void Awake()
    {
        handle = transform.FindChild("Handle");
        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
        grid.spacing  = new Vector2(0, 2);
        grid.cellSize = new Vector2(Screen.width, 100);
        grid.OnRefreshItem = OnRefreshItem;

        itemTmp = handle.FindChild("ITem");
        itemTmp.gameObject.SetActive(false);

        result = transform.FindChild("Result").FindChild("Text").GetComponent<Text>();
        result.text = string.Empty;




    }

    // Use this for initialization
    void Start()
    {
        // Same pool sizing as the answer screen: the visible row count plus two spares, times the
        // column count.
        var rt = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), GetComponent<Canvas>());
        int horCount = (int)(rt.size.x / grid.cellSize.x);
        int verCount = (int)(rt.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;

        int maxCell = horCount * verCount;
        for (int i = 0; i < maxCell; i++)
        {
            GameObject go = GameObject.Instantiate(itemTmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle, false);
            go.AddComponent<ClassicsPerformanceItem>();
        }
        Items = handle.GetComponentsInChildren<ClassicsPerformanceItem>();

        grid.MaxItemCount = ClassicsMain.Self.difficulty;

    }


    /// <summary>
    /// Grid callback that fills a pooled row for data index.
    /// </summary>
    void OnRefreshItem(int index, RectTransform t)
    {
        ClassicsPerformanceItem item = t.GetComponent<ClassicsPerformanceItem>();
        item.Enter(index);
    }

    void InitGroup()
    {
        grid.PixPos = 0;
        grid.MaxItemCount = ClassicsMain.Self.difficulty;
        grid._Reset();
    }

    void Result()
    {

        int iTotal = 0;
        // Counts exact string matches at each position; with 5 questions and 4 matching answers,
        // iTotal is 4.
        for (int i = 0; i < ClassicsMain.Self.difficulty; i++)
        {
            if (ClassicsMain.Self.memContent[i] == ClassicsMain.Self.ansContent[i])
                iTotal++;
        }

        result.text = string.Format("成绩统计\n\n<color=green>正确：{0}</color>\n<color=green>耗时：{1} </color>", iTotal,ClassicsMain.Self.ansTime);
        // The completion flag for this guid is set only when every answer is correct.
        if (iTotal >= ClassicsMain.Self.difficulty)        /// 记录
        {
            IntellModuleSets.Set(ClassicsMain.Self.cfg.guid, 1);
        }

        // Without a current module the score is shown but no statistics are updated.
        var iMSetModule = IntellModuleHome.GetCurModule();
        if (iMSetModule == null) return;

        IMSetItemExBase setitem = iMSetModule.Get(ClassicsMain.Self.cfg.guid);
        if (setitem != null)
        {
            IMClassicsMemoryItemEx setitemEx = setitem as IMClassicsMemoryItemEx;
            setitemEx.right = iTotal;
            // atime holds this round's seconds, alltime adds them to the running total, and times
            // counts the rounds played.
            setitemEx.atime = GlobalUtility.GUFunc.TimeToSecond(ClassicsMain.Self.ansTime);
            setitemEx.alltime += setitemEx.atime;
            setitemEx.times += 1;

            // Flags the module as changed so its records can be written out.
            iMSetModule.IsDirty = true;
        }        


    }

    public void Enter()
    {
        Clear();

        gameObject.SetActive(true);

        // Result runs before InitGroup, so the grid is rebuilt after the score and statistics have
        // been updated.
        Result();
        InitGroup();
    }

    public void Clear()
    {
    }



    public class ClassicsPerformanceItem : MonoBehaviour
    {
        Text Idx;
        Text asnwer;
 
        void Awake()
        {
            Idx = transform.FindChild("Idx").gameObject.GetComponent<Text>();
            asnwer = transform.FindChild("Panel").FindChild("Name").GetComponent<Text>();
            
        }

        public void Enter(int index)
        {
            Idx.text = (index + 1).ToString();
            // An answer is green when it equals the memory entry at the same position, and red
            // otherwise, including when left empty.
            if(ClassicsMain.Self.ansContent[index] == ClassicsMain.Self.memContent[index])
               asnwer.color = Color.green;
            else
                asnwer.color = Color.red;

            asnwer.text = ClassicsMain.Self.ansContent[index];
        }

    }
}
