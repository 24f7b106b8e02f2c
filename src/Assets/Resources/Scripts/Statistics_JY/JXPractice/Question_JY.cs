/*
 * Runs the memorise step. OnEnter shuffles the code group's names into curQuestion, shows them
 * numbered in a grid and starts a timer. When the Menu button is pressed, the elapsed time is
 * stored in memoryTime and passed to OnMemoryEnd. The grid uses a fixed set of cell copies made in
 * Start and filled through OnRefreshItem.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using GlobalUtility;

public class Question_JY : MonoBehaviour
{
    public Codes.CodeGroup codeGroup = null;

    public float itemWidth = 100.0f;
    public float itemHeight = 80.0f;

    public string[] curQuestion = null;

    public float memoryTime = 0.0f;
    public delegate void OnMemoryEndDelegate(float time);
    public event OnMemoryEndDelegate OnMemoryEnd;

    private Transform handle;
    private Transform itemTmp;

    private Text time;
    private GridLayoutGroupNew grid;

    private float startMemoryTime = 0;

    void Awake()
    {
        handle = transform.FindChild("handle");

        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
        grid.spacing = new Vector2(1, 1);
        grid.OnRefreshItem = OnRefreshItem;

        itemTmp = handle.FindChild("tmp");
        itemTmp.gameObject.SetActive(false);

        time = transform.FindChild("Menu").FindChild("Time").FindChild("Time").GetComponent<Text>();

        Button btnOver = transform.FindChild("Menu").FindChild("Button").GetComponent<Button>();
        btnOver.onClick.AddListener(delegate ()
        {
            OnClick();
        });
    }

    void Start()
    {
        RectTransform rectTr = handle.GetComponent<RectTransform>();
        // Fits six columns and seven rows; a 606 by 707 area gives 100 by 100 cells.
        grid.cellSize = new Vector2((rectTr.rect.size.x - 6) / 6, (rectTr.rect.size.y - 7) / 7);

        Rect newRect = RectTransformUtility.PixelAdjustRect(rectTr, handle.GetComponent<Canvas>());
        int colCount = (int)(newRect.size.x / (grid.cellSize.x + grid.spacing.x));
        // Two rows beyond those visible are added to the cell copies.
        int rowCount = (int)(newRect.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;

        int limitCount = colCount * rowCount;
        for(int i = 0 ; i < limitCount ; i ++)
        {
            GameObject gobj = GameObject.Instantiate(itemTmp.gameObject);
            gobj.SetActive(true);
            gobj.transform.SetParent(handle, false);
        }

        // Start runs after the first OnEnter has built curQuestion.
        grid.MaxItemCount = curQuestion.Length; 
    }

    void OnRefreshItem(int index, RectTransform t)
    {
        GameObject gobj = t.gameObject;
        // index is zero-based and is shown 1-based beside the code name.
        gobj.transform.FindChild("Idx").GetComponentInChildren<Text>().text = (index + 1).ToString();
        gobj.transform.FindChild("Code").GetComponentInChildren<Text>().text = curQuestion[index];
    }

    void Update()
    {
        int updateTime = (int)(Time.time - startMemoryTime);
        time.text = "计时 " + GUFunc.SecondToTime(updateTime);
    }

    void OnClick()
    {
        // The same elapsed time is both stored and sent with the event.
        memoryTime = Time.time - startMemoryTime;
        if (OnMemoryEnd != null)
        {
            OnMemoryEnd(Time.time - startMemoryTime);
        }
    }

    public void OnEnter()
    {
        gameObject.SetActive(true);
        
        startMemoryTime = Time.time;

        InitGroup();
    }

    void InitGroup()
    {
        List<ScoreCode> allList = new List<ScoreCode>();
        // Shuffles by giving every code a random key from 0 to 999 and sorting by it; codes with
        // equal keys may end up in either order.
        foreach(Codes.Code c in codeGroup.Codes.Values)
        {
            allList.Add(new ScoreCode(c));
        }

        //随机排序
        allList.Sort(delegate (ScoreCode l, ScoreCode r)
        {
            if (l.sortKey > r.sortKey) return 1;
            else if (l.sortKey < r.sortKey) return -1;
            return 0;
        });

        ScoreCode[] tmpArr = allList.ToArray();
        int count = tmpArr.Length;

        curQuestion = new string[count];
        for (int i = 0; i < count; i++)
        {
            curQuestion[i] = tmpArr[i].code.Name;
        }

        // Rewinds the grid and resizes it to the new question count.
        grid.PixPos = 0;
        grid.MaxItemCount = curQuestion.Length;
        grid._Reset();
    }

    public void OnLeave()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Pairs a code with the random key used to shuffle it.
    /// </summary>
    private class ScoreCode
    {
        public Codes.Code code;
        public int sortKey;
        public ScoreCode(Codes.Code code)
        {
            this.code = code;
            sortKey = UnityEngine.Random.Range(0, 1000);
        }
    }
}
