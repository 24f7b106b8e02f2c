using PRIBETRO.DraviRia;
using UnityEngine;

/// <summary>
/// 管理FileCloud
/// </summary>
public class FileCloud : MonoBehaviour {
}
