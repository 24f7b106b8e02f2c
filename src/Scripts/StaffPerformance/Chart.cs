/*
 * Adds BarGraph and LineChart in Awake to the child nodes of those names, and passes each chart's
 * maximum and data to them. The SetData methods rely on Awake having run first.
 */
using UnityEngine;


/// <summary>
/// 统计图: 柱状图(用时)和折线图(成绩)
/// </summary>
public class Chart : MonoBehaviour
{
    BarGraph barGraph;
    LineChart lineChart;

    void Awake()
    {
        barGraph = transform.FindChild("BarGraph").gameObject.AddComponent<BarGraph>();
        lineChart = transform.FindChild("LineChart").gameObject.AddComponent<LineChart>();
    }

    public void SetData_BarGraph(float max, BarGraph.BarData[] data)
    {
        barGraph.MaxValue = max;
        barGraph.Datas = data;
    }

    public void SetData_LineChart(float max, float[] values)
    {
        lineChart.MaxValue = max;
        lineChart.Values = values;
    }
}
