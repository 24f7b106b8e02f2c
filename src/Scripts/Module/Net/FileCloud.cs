using PRIBETRO.DraviRia;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 管理FileCloud
/// </summary>
public class FileCloud : MonoBehaviour {
}
