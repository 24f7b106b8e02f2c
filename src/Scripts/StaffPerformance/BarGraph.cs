/*
 * Draws a bar chart by cloning the hidden child BarTmp under the child Bars, one bar per data
 * item. Setting MaxValue or Datas only raises a flag, and the next Update rebuilds, so the two can
 * be set in either order within a frame. Bar heights are value / maxValue times the rect height
 * less 20, and bars are spaced evenly across the width.
 */
using UnityEngine;
using UnityEngine.UI;


public class BarGraph : MonoBehaviour
{
    public class BarData
    {
        public float value;     //柱高的值
        public string title;    //柱上的文字
        public string name;     //柱下的文字
    }

    GameObject barTmp;
    Transform bars;

    bool needRefsh = false;
    float maxValue = 0;
    BarData[] datas = null;

    public float MaxValue
    {
        set
        {
            maxValue = value;
            needRefsh = true;
        }
    }
    public BarData[] Datas
    {
        set
        {
            this.datas = value;
            needRefsh = true;
        }
    }

    void Awake()
    {
        // Needs children named BarTmp and Bars. The template is hidden so that only its clones
        // show.
        barTmp = transform.FindChild("BarTmp").gameObject;
        barTmp.SetActive(false);
        bars = transform.FindChild("Bars");
    }

    void Update()
    {
        if (needRefsh)
        {
            needRefsh = false;
            Refsh_Bars();
        }
    }

    void Refsh_Bars()
    {
        //保证个数
        int bc = bars.childCount;
        int dc = datas == null ? 0 : datas.Length;
        if (bc < dc)
        {
            int len = dc - bc;
            for (int i = 0; i < len; i++)
            {
                var tmp = Instantiate(barTmp);
                tmp.transform.SetParent(bars, false);
                tmp.SetActive(true);
            }
        }
        else if (bc > dc)
        {
            int count = bc - dc;
            while (count-- > 0)
            {
                // Surplus bars are removed from the front. DestroyImmediate makes childCount and
                // GetChild(i) below already see the shorter list within this call.
                DestroyImmediate(bars.GetChild(0).gameObject);
            }
        }
        if (dc == 0) return;

        //计算位置和高度
        RectTransform rt = this.GetComponent<RectTransform>();
        Rect r = RectTransformUtility.PixelAdjustRect(rt, this.GetComponent<Canvas>());
        // The width is split into Length+1 steps, with bars at steps 1..Length: 3 bars in 400
        // units sit at x 100, 200 and 300.
        float x_unit = r.size.x / (datas.Length + 1);
        float y_unit = r.size.y - 20;
        for (int i = 0; i < datas.Length; i++)
        {
            var bar = bars.GetChild(i).GetComponent<RectTransform>();
            var size = bar.sizeDelta;
            // For example, value 50 with maxValue 100 and a rect height of 220 gives a bar height
            // of (220-20)/2 = 100.
            size.y = datas[i].value / maxValue * y_unit;
            bar.sizeDelta = size;
            bar.anchoredPosition = new Vector2((i + 1) * x_unit, 0);
            bar.FindChild("Title").GetComponent<Text>().text = datas[i].title;
            bar.FindChild("Name").GetComponent<Text>().text = datas[i].name;
        }
    }
}
