/*
 * Draws a line chart from a float array inside this object's rect. Setting Values or MaxValue only
 * raises needRefsh, and the next Update rebuilds the chart once. Refsh_Points runs first: it keeps
 * one point per value and places it. Refsh_Lines then keeps one segment per neighbouring pair and
 * places it with the same layout, reading the values the first step has already clamped.
 */
using UnityEngine;
using UnityEngine.UI;


public class LineChart : MonoBehaviour
{
    GameObject lineTmp;
    GameObject pointTmp;
    Transform lines;
    Transform points;

    bool needRefsh = false;
    float maxValue = 0;
    float[] values = null;

    public float MaxValue
    {
        set
        {
            maxValue = value;
            needRefsh = true;
        }
    }
    public float[] Values
    {
        set
        {
            // The array is kept by reference, so the clamping in Refsh_Points writes into the
            // caller's array.
            this.values = value;
            needRefsh = true;
        }
    }
    public bool NeedRefsh
    {
        set
        {
            needRefsh = value;
        }
    }

    void Awake()
    {
        // Expects children named LineTmp, PointTmp, Lines and Points; the two templates are hidden
        // and cloned into Lines and Points.
        lineTmp = transform.FindChild("LineTmp").gameObject;
        pointTmp = transform.FindChild("PointTmp").gameObject;
        lineTmp.SetActive(false);
        pointTmp.SetActive(false);
        lines = transform.FindChild("Lines");
        points = transform.FindChild("Points");
    }

    void Update()
    {
        if (needRefsh)
        {
            needRefsh = false;
            //刷新点
            Refsh_Points();
            Refsh_Lines();
        }
    }

    void Refsh_Points()
    {
        //保证个数
        int childCount = points.childCount;
        int needCount = values == null ? 0 : values.Length;
        if (childCount < needCount)
        {
            int len = needCount - childCount;
            for (int i = 0; i < len; i++)
            {
                var tmp = Instantiate(pointTmp);
                tmp.transform.SetParent(points, false);
                tmp.SetActive(true);
            }
        }
        else if (childCount > needCount)
        {
            int count = childCount - needCount;
            while (count-- > 0)
            {
                // DestroyImmediate takes effect at once, so GetChild(0) finds a new child on each
                // pass and childCount is already correct for the positioning below.
                DestroyImmediate(points.GetChild(0).gameObject);
            }
        }
        if (needCount == 0) return;

        //计算挂载点
        RectTransform rt = this.GetComponent<RectTransform>();
        Rect r = RectTransformUtility.PixelAdjustRect(rt, this.GetComponent<Canvas>());
        // Example: a width of 400 and 3 values give x_unit 100, with points at x 100, 200 and 300.
        // A height of 220 leaves 200 for y, so value 5 with maxValue 10 sits at y 100. maxValue
        // must be above 0, or 0/0 gives NaN positions.
        float x_unit = r.size.x / (values.Length + 1);
        float y_unit = r.size.y - 20;
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] < 0) values[i] = 0;
            if (values[i] > maxValue) values[i] = maxValue;
            var point = points.GetChild(i).GetComponent<RectTransform>();
            point.anchoredPosition = new Vector2((i + 1) * x_unit, values[i] / maxValue * y_unit);
        }
    }

    void Refsh_Lines()
    {
        //保证个数
        int childCount = lines.childCount;
        // n values need n-1 segments; a single value gives -1, which the next line raises to 0.
        int needCount = values == null ? 0 : values.Length - 1;
        if (needCount < 0) needCount = 0;
        if (childCount < needCount)
        {
            int len = needCount - childCount;
            for (int i = 0; i < len; i++)
            {
                var tmp = Instantiate(lineTmp);
                tmp.transform.SetParent(lines, false);
                tmp.SetActive(true);
            }
        }
        else if (childCount > needCount)
        {
            int count = childCount - needCount;
            while (count-- > 0)
            {
                DestroyImmediate(lines.GetChild(0).gameObject);
            }
        }
        if (needCount == 0) return;

        //获取全部mount点
        Vector2[] mounts = new Vector2[values.Length];

        RectTransform rt = this.GetComponent<RectTransform>();
        Rect r = RectTransformUtility.PixelAdjustRect(rt, this.GetComponent<Canvas>());
        float x_unit = r.size.x / (values.Length + 1);
        float y_unit = r.size.y - 20;
        for (int i = 0; i < values.Length; i++)
        {
            mounts[i] = new Vector2((i + 1) * x_unit, values[i] / maxValue * y_unit);
        }

        //计算挂载点
        for (int i = 0; i < mounts.Length - 1; i++)
        {
            var line = lines.GetChild(i).GetComponent<RectTransform>();
            var size = line.sizeDelta;
            size.x = Vector2.Distance(mounts[i], mounts[i + 1]);
            line.sizeDelta = size;
            // x always grows from one point to the next, so the asin of rise over length gives the
            // signed slope. From (100,100) to (200,200) the length is about 141.4 and the angle 45
            // degrees.
            float angle = Mathf.Asin((mounts[i + 1].y - mounts[i].y) / (size.x)) * Mathf.Rad2Deg;
            // Position and rotation are reset before Rotate so the angle from an earlier refresh
            // is not added on; the segment is then centred on the midpoint of its two points.
            line.anchoredPosition = Vector2.zero;
            line.localRotation = Quaternion.identity;
            line.Rotate(0, 0, angle, Space.Self);
            //设置位置
            line.anchoredPosition = Vector2.Lerp(mounts[i], mounts[i + 1], 0.5f);
        }
    }
}
