/*
 * Shows the result of a round: each cell pairs a memorised name with the player's answer, green
 * where they match and red where they differ. OnEnter first runs Result, which scores the
 * adjacent-pair links in dicLinker, shows memory time, recall time and accuracy, and stores link
 * times and a log entry through CodeGroupSet. It then rebuilds the grid. The caller must set
 * curQuestion, curAnswer, both times, codeGroupName and dicLinker before OnEnter.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using GlobalUtility;

/// <summary>
/// 结果
/// </summary>
public class Score_JY : MonoBehaviour
{
    public string[] curQuestion = null;
    public string[] curAnswer = null;
    public float memoryTime = 0.0f;
    public float answerTime = 0.0f;
    public string codeGroupName;

    public float itemWidth = 100.0f;
    public float itemHeight = 120.0f;

    public Dictionary<string , float> dicLinker = new Dictionary<string, float>();

    private GridLayoutGroupNew grid;
    private Transform handle;
    private Transform itemTmp;
    private Text allScore;

    void Awake()
    {
        handle = transform.FindChild("handle");

        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();

        grid.spacing = new Vector2(1, 1);
        grid.cellSize = new Vector2(80, 120);
        grid.OnRefreshItem = OnRefreshItem;

        itemTmp = handle.FindChild("tmp");
        itemTmp.gameObject.SetActive(false);

        allScore = transform.FindChild("AllScore").GetComponent<Text>();

        itemTmp.gameObject.SetActive(false);
    }

    void Start()
    {
        RectTransform rectTr = handle.GetComponent<RectTransform>();
        // Six columns by five rows, replacing the fixed 80 by 120 set in Awake.
        grid.cellSize = new Vector2((rectTr.rect.size.x - 6) / 6, (rectTr.rect.size.y - 5) / 5);

        Rect newRect = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());
        int colCount = (int)(newRect.size.x / (grid.cellSize.x + grid.spacing.x));
        int rowCount = (int)(newRect.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;

        int limitCount = colCount * rowCount;
        for (int i = 0; i < limitCount; i++)
        {
            GameObject gobj = GameObject.Instantiate(itemTmp.gameObject);
            gobj.SetActive(true);
            gobj.transform.SetParent(handle, false);
        }
        
        grid.MaxItemCount = curQuestion.Length;
    }

    void OnRefreshItem(int index, RectTransform t)
    {
        GameObject gobj = t.gameObject;
        gobj.transform.FindChild("Idx").GetComponentInChildren<Text>().text = (index + 1).ToString();
        Text text = gobj.transform.FindChild("Code").GetComponentInChildren<Text>();
        text.text = curQuestion[index];
        Image img = gobj.transform.FindChild("Score").GetComponent<Image>();
        // A position counts as correct only when the answer text equals the question text exactly.
        bool isTrue = curQuestion[index] == curAnswer[index];
        img.color = isTrue ? Color.green : Color.red;

        text = gobj.transform.FindChild("Score").GetComponentInChildren<Text>();
        text.text = curAnswer[index];
    }
    
    public void OnEnter()
    {
        gameObject.SetActive(true);
        Result();
        InitGroup();
    }
    
    public void OnLeave()
    {
        gameObject.SetActive(false);
    }

    void InitGroup()
    {
        grid.PixPos = 0;
        grid.MaxItemCount = curQuestion.Length;
        grid._Reset();
    }

    void Result()
    {
        //统计 总时间时，按照时间最大来预算
        int count = curQuestion.Length;

        //计算正确量
        int okCount = 0;
        float link_time = 0.0f;
        for (int i = 0; i < count; i++)
        {
            bool isOk = (curQuestion[i] == curAnswer[i]);

            // Each link is judged by its second item: position i scores the pair from i - 1 to i,
            // so the first position's answer never counts.
            if (i > 0)
            {
                string linker = curQuestion[i - 1] + "&" + curQuestion[i];

                if (dicLinker.ContainsKey(linker))
                {
                    if (!isOk)
                    {
                        // A wrong answer replaces the link's time with the maximum, so it weighs
                        // as the slowest link in the average and in the stored data.
                        dicLinker[linker] = Statistics_JY.Statistics_JY_Item.maxTime;
                    }
                    else
                    {
                        okCount++;
                    }

                    // A pair that occurs more than once is visited at each occurrence but stored
                    // only once in dicLinker.
                    link_time += dicLinker[linker];
                }
            }
        }

        // The average is taken over the number of distinct pairs.
        link_time /= dicLinker.Count;

        // Accuracy uses integer division, so 7 correct links out of 9 pairs show as 77%.
        allScore.text = string.Format("       <color=green>总成绩</color>\n记   忆 <color=red>{0}</color>\n回   忆 <color=red>{1}</color>\n正确率 <color=green>{2}%</color>\n"
            , GUFunc.SecondToTime((int)memoryTime), GUFunc.SecondToTime((int)answerTime), okCount * 100 / dicLinker.Count);

        // Writes the adjusted link times back for this group.
        Codes.CodeGroupSet.Self.ChangeCodeLJ(codeGroupName,dicLinker);

        //log
        Codes.CodeGroupSet.Self.ChangeLog(codeGroupName, "LJ", memoryTime + answerTime ,(100 - link_time * Statistics_JY.Statistics_JY_Item.maxTime));
    }
}
