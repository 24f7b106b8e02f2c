/*
 * Loads images by content hash and hands them back as Sprites. Load answers from texCache, joins a
 * request already pending for the same hash in loadTex, or starts a chain on ResCloud: ask whether
 * the file exists, download it into the local library, then read it from disk in a WWW coroutine.
 * OnResult is where every request ends: it builds the Sprite, fires all callbacks gathered for the
 * hash and clears its entry. None of this moves forward unless Update pumps the HttpMgr each
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIBETRO.DraviRia;
using UnityEngine;

/// <summary> ImageCloud
/// 管理1Mb,以下文件下载
/// </summary>
public class ImageCloud : MonoBehaviour
{
    /// <summary>
    /// HttpMgr
    /// </summary>
    HttpMgr httpMgr;
    /// <summary>
    /// resCloud
    /// </summary>
    ResCloud resCloud;
    /// <summary>
    /// resLib
    /// </summary>
    IResLib_Local resLib;

    /// <summary> texCache
    /// hash:tex,最后使用时间
    /// </summary>
    Hashtable texCache = Hashtable.Synchronized(new Hashtable());

    /// <summary>
    /// 用于清除
    /// </summary>
    public class TexCache
    {
        public Texture2D tex;
        public float last_time;
        public TexCache(Texture2D _tex, float lt)
        {
            tex = _tex;
            last_time = lt;
        }
    }

    /// <summary> hash:state
    /// </summary>
    Hashtable loadTex = Hashtable.Synchronized(new Hashtable());

    /// <summary>
    /// Holds the callbacks waiting on one hash; later Load calls for the same hash are combined
    /// into onResult, so one download serves them all.
    /// </summary>
    public class LoadTex
    {
        public Action<string, Sprite, Exception> onResult;
        public LoadTex(Action<string, Sprite, Exception> _onResult)
        {
            onResult = _onResult;
        }
    }

    static ImageCloud _This;

    /// <summary>
    /// Only one instance may be constructed; a second construction throws, and Self keeps returning
    /// the first.
    /// </summary>
    public ImageCloud()
    {
        if (_This != null)
        {
            throw new Exception("ImageCloud重复定义");
        }
        _This = this;
    }

    void Awake()
    {
        Debug.Log(Application.persistentDataPath);
        //初始化
        httpMgr = new HttpMgr();
        // This component creates its own HttpMgr rather than using HttpMgr.Instance, so only this
        // component's Update drives these ResCloud tasks.
        resLib = new reslib_local();
        resCloud = new ResCloud(httpMgr, resLib, AppConfig.ImageCloudUrl);
    }

    void Update()
    {
        httpMgr.Update();

    }

    /// <summary>
    /// 外部用于下载图片的接口
    /// </summary>
    /// <param name="fhash">服务器端存储图片的路径</param>
    /// <param name="onResult">下载过程完成后做什么，有3个参数：string:完成图片hash，Sprite:创建的图片</param>
    public void Load(string fhash, Action<string, Sprite, Exception> onResult)
    {
        // A cache hit refreshes last_time and immediately returns a new Sprite over the cached
        // texture; a null texture gives a null Sprite and no error.
        if (texCache.ContainsKey(fhash))
        {//已经缓存
            TexCache tc = (TexCache)texCache[fhash];
            tc.last_time = Time.time;//更新时间
            Sprite spr = null;
            if (tc.tex != null)
            {
                spr = Sprite.Create(tc.tex, new Rect(0, 0, tc.tex.width, tc.tex.height), new Vector2(0.5f, 0.5f));
            }
            onResult(fhash, spr, null);
        }
        else
        {
            if (loadTex.ContainsKey(fhash))
            {
                LoadTex lt = (LoadTex)loadTex[fhash];
                lt.onResult += onResult;
            }
            else
            {
                // The entry must exist before ExistASync is called. ResCloud can call back
                // synchronously: for a file already in the local library, both callbacks run
                // inside this call, and OnResult reads this entry.
                loadTex.Add(fhash, new LoadTex(onResult));
                resCloud.ExistASync(fhash, (_fhash, exist, err) =>
                {
                    if (err != null)
                    {
                        OnResult(_fhash, null, new Exception("文件没有找到：" + _fhash));
                    }
                    else
                    {
                        resCloud.LoadASync(_fhash, (__fhash, _len, _err) =>
                        {
                            if (_err != null)
                            {
                                OnResult(__fhash, null, new Exception("下载失败：" + __fhash + ", err" + _err.ToString()));
                            }
                            else
                            {
                                // _len is -1 on failure, 0 when the file was already local and 1
                                // after a fresh download; both non-negative cases go on to read
                                // the file from disk.
                                if (_len < 0)
                                {
                                    OnResult(__fhash, null, new Exception("下载失败：" + __fhash + ", err 文件不存在"));
                                    return;
                                }
                                else
                                {
                                    StartCoroutine(LoadImage(__fhash));
                                }
                            }
                        }, false);
                    }
                });
            }
        }

    }


    void OnResult(string fhash, Texture2D tex, Exception err)
    {
        Sprite spr = null;
        if (tex != null)
        {
            spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
        LoadTex lt = (LoadTex)loadTex[fhash];
        lt.onResult(fhash, spr, err);
        loadTex.Remove(fhash);
    }

    IEnumerator LoadImage(string fhash)
    {
        WWW www = new WWW("file:///" + reslib_local.Instance.PrepareFile(fhash));
        yield return www;
        OnResult(fhash, www.error == null ? www.texture : null, www.error == null ? null : new Exception(www.error));
        www.Dispose();
    }

    public static ImageCloud Self
    {
        get { return _This; }
    }
}
