/*
 * Keeps one WWW and AssetBundle for the whole game through the static _This, which the constructor
 * sets and OnDestroy clears. It also offers static helpers: Load reads an asset from that bundle,
 * LoadBytes and LoadText read a file under Application.persistentDataPath, and LoadXml parses a
 * fixed XML string.
 */
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Web资源管理器，如果该对象被删除，那么内部的所有资源都被自动释放
/// 该对象只能存在游戏启动之后，游戏结束之前.
/// 另外，只能以单例方式使用该对象
/// </summary>
class WebResources : MonoBehaviour
{
    static WebResources _This;

    public WWW www;
    public AssetBundle assetBundle;

    WebResources() : base()
    {
        _This = this;
    }

    void OnDestroy()
    {
        if (assetBundle!=null){
            Debug.Log("OnDestroy(assetBundle)");
            // Unload(false) frees the bundle but leaves assets already loaded from it in place;
            // the WWW is disposed only on this branch, when a bundle was set.
            assetBundle.Unload(false);
            assetBundle = null;
            
            www.Dispose();
            www = null;
            
        }
        _This = null;
    }

    public T _Load<T>(string name) where T : UnityEngine.Object
    {
        DebugEx.Log(string.Format("assetBundle.LoadAsset<T>({0})", name));
        return assetBundle.LoadAsset<T>(name);
    }

    public static T Load<T>(string name) where T : UnityEngine.Object
    {
        try
        {
            // Any exception, including one from a null _This or a null assetBundle, is logged and
            // turned into a null result.
            return _This._Load<T>(name);
        }
        catch (Exception ex)
        {
            DebugEx.Log("异常：" + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// 加载二进制资源
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static byte[] LoadBytes(string name)
    {
        string url = Application.persistentDataPath + "/" + name;
        if (System.IO.File.Exists(url))
        {
            WWW www = new WWW("file:///" + url);
            // The loop spins until the local read ends, so the call blocks its thread; a missing
            // file or a WWW error returns null.
            while (!www.isDone)
            {

            }
            if (www.error != null)
            {
                DebugEx.Log(www.error);
                www.Dispose();
            }
            else
            {
                byte[] bytes = www.bytes;
                www.Dispose();
                return bytes;
            }
        }
        return null;
    }

    /// <summary>
    /// 加载xml
    /// </summary>
    public static string LoadText(string name)
    {
        string url = Application.persistentDataPath + "/" + name;
        if (System.IO.File.Exists(url))
        {
            WWW www = new WWW("file:///" + url);
            while (!www.isDone)
            {

            }
            if (www.error != null)
            {
                DebugEx.Log(www.error);
                www.Dispose();
            }
            else
            {
                string text = www.text;
                www.Dispose();
                return text;
            }
        }
        return null;
    }
    /// <summary>
    /// 解析xml
    /// </summary>
    public static void LoadXml()
    {
        #region DOM解析
        try
        {
            DebugEx.Log("开始解析xml");
            // The parsed document is neither returned nor kept; only a parse error is logged.
            string info = "<?xml version=\"1.0\" encoding=\"utf-16\"?>";
            info += "<Versions> <Update> <File name=\"update.dll.bytes\" size=\"1240\" hash=\"293013261279FE0FEB58666B6D4A94DF4349FAA5\"/> </Update> </Versions>";
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(info);
        }
        catch (Exception ex)
        {
            DebugEx.Log(ex.Message);
        }
        #endregion
    }
}
