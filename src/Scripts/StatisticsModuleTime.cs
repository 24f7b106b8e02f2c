/*
 * Adds the seconds between each enable and the next disable to GUDataSets, keyed by the runtime
 * type name, so each subclass counts separately.
 */
using UnityEngine;

/// <summary>
/// 统计模块打开的时间, 累加到 GUDataSets
/// </summary>
public class StatisticsModuleTime : MonoBehaviour
{
    float startTime;

    protected void OnEnable()
    {
        startTime = Time.time;
    }

    protected void OnDisable()
    {
        GlobalUtility.GUDataSets.AddModuleTime(GetType().Name, Time.time - startTime);
    }
}
