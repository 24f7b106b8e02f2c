using UnityEngine;

/// <summary>
/// 主界面上的一个图标, MainIconList 按它排列
/// </summary>
public class Icon : MonoBehaviour
{
}
