/*
 * Shows a sprite, loaded by hash through ImageCloud.Self.Load, on this GameObject's Image. Awake
 * keeps the starting sprite as fallback; Start and NewImage request loads for hashes longer than
 * four characters. Stale results are dropped; otherwise the sprite or the fallback is shown.
 */
using PRIBETRO.DraviRia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 放在Image上面使用的,照片资源装载器
/// </summary>
public class WebImage : MonoBehaviour
{
    public delegate void LoadImageCompletedFunc(WebImage wimg);

    /// <summary>
    /// 回调
    /// </summary>
    public LoadImageCompletedFunc loadImageCompletedFunc = null;
    /// <summary>
    /// 图片hash
    /// </summary>
    public string fHash = string.Empty;  //图片的hash值

    /// <summary>
    /// 默认图片
    /// </summary>
    Sprite defaultSpr;
    void Awake()
    {
        defaultSpr = this.gameObject.GetComponent<Image>().sprite;
    }
    // Use this for initialization
    void Start()
    {
        // Empty or short hashes, four characters or fewer, load nothing and keep the fallback.
        if (fHash != null && fHash.Length > 4) LoadImage(fHash);
    }

    public string Name
    {
        get { return fHash; }
        set { fHash = value; }
    }
    /// <summary>
    /// 更新当前显示图片
    /// </summary>
    public string NewImage
    {
        set
        {
            // Shows the fallback at once so the previous picture does not linger while the new
            // hash loads.
            this.gameObject.GetComponent<Image>().sprite = defaultSpr;
            fHash = value;
            if (fHash != null && fHash.Length > 4) LoadImage(fHash);
        }
    }

    #region Load图片回调函数
    void LoadImage(string fhash)
    {
        ImageCloud.Self.Load(fhash, (_fhash, sprite, err) =>
       {
           // fhash is the hash this request was made for; if NewImage has since changed fHash, the
           // late result is ignored.
           if (fhash != fHash)
           {
               return;
           }
           var img = this.gameObject.GetComponent<Image>();
           if (sprite != null)
           {
               img.sprite = sprite;
               if (loadImageCompletedFunc != null) loadImageCompletedFunc(this);
           }
           else
           {
               img.sprite = defaultSpr;
           }
           if (err != null)
           {
               Debug.Log(err);
           }
       });
    }
    #endregion

    public Vector2 GetNativeSize()
    {
        var img = this.gameObject.GetComponent<Image>();
        return img.sprite.textureRect.size;
    }
}
