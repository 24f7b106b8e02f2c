using UnityEngine;

/// <summary>
/// 一页图标, PlanList 把每页排成一屏宽
/// </summary>
public class IconList : MonoBehaviour
{
}
