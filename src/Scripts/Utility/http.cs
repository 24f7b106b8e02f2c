/*
 * Runs HTTP work as polled tasks and builds a hash-addressed file cloud on top of them. HttpMgr
 * keeps at most taskThreadCount tasks running and must be pumped by Update every frame: it polls
 * each running task's checkDone and starts queued tasks in FIFO order. Each task creates a WWW in
 * Begin, retries on transport errors, reads the state field of the JSON reply and calls its
 * callback before returning true. ResCloud pairs an IResLib_Local store with a server, caching the
 * server's answer for each hash, merging concurrent requests for one hash and tracking uploads.
 */
namespace PRIBETRO.DraviRia
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class HttpMgr
    {
        private static HttpMgr g_this;

        /// <summary>
        /// A lazily created shared instance; code may also construct its own HttpMgr, which then
        /// needs its own Update calls.
        /// </summary>
        public static HttpMgr Instance
        {
            get
            {
                if (g_this == null)
                {
                    g_this = new HttpMgr();
                }
                return g_this;
            }
        }

        public int taskThreadCount = 3;
        /// <summary>
        /// 运行队列
        /// </summary>
        public List<ITask> runningTask = new List<ITask>();
        public Queue<ITask> queuedTask = new Queue<ITask>();

        public void Update()
        {
            // Iterates over a copy because finished tasks are removed from runningTask inside the
            // loop.
            foreach (ITask task in new List<ITask>(runningTask))
            {//检查正在运行队列，将完成的丢出去
                if (task.checkDone())
                {
                    runningTask.Remove(task);
                }
            }
            //检查队列
            while (runningTask.Count < taskThreadCount && queuedTask.Count > 0)
            {
                ITask task = queuedTask.Dequeue();
                task.Begin();
                runningTask.Add(task);
            }
        }

        /// <summary>
        /// Only queues the task; Begin runs on a later Update.
        /// </summary>
        public void AddTask(ITask task)
        {
            queuedTask.Enqueue(task);
        }

        /// <summary>
        /// Begin starts the request and checkDone is polled until it returns true; a task must call
        /// its callback before returning true, because the manager drops it then.
        /// </summary>
        public interface ITask
        {
            void Begin();

            bool checkDone();
        }
    }

    /// <summary>
    /// Asks getFileinfo.php about one hash and reports (hash, path, error). State 2 gives the path;
    /// state 1 gives a null path and no error, meaning the server lacks the file; any other state,
    /// or a reply that is not a JSON object, gives an error.
    /// </summary>
    public class InfoTask : HttpMgr.ITask
    {
        public string url;
        public string hash;
        public Action<string, string, Exception> onUp;
        public int retrycount;

        public WWW www = null;

        public InfoTask(string url, string hash, Action<string, string, Exception> onUp, int retrycount)
        {
            this.url = url;
            this.hash = hash;
            this.onUp = onUp;
            this.retrycount = retrycount;
        }
        public void Begin()
        {
            string _url = url + "getFileinfo.php?lhash=" + hash;
            www = new WWW(_url);
        }

        public bool checkDone()
        {
            if (www != null && www.isDone)
            {
                if (www.error != null)
                {
                    // retrycount counts extra attempts down, so 0 means a single request and 2
                    // allows three.
                    if (retrycount > 0)
                    {
                        retrycount--;
                        string _url = url + "getFileinfo.php?lhash=" + hash;
                        www = new WWW(_url);
                        return false;
                    }
                    onUp(hash, null, new Exception(www.error));
                    return true;
                }
                MyJson.IJsonNode json = null;
                // A parse failure leaves json null, which the cast below turns into the
                // not-an-object error.
                try { json = MyJson.Parse(www.text); } catch (Exception) { }
                var jList = json as MyJson.JsonNode_Object;
                if (jList == null)
                {//回复不是json对象
                    onUp(hash, null, new Exception("err:" + www.text));
                    return true;
                }
                int state = jList["state"].AsInt();
                if (state == 1)
                {
                    //不存在
                    onUp(hash, null, null);
                }
                else if (state == 2)
                {
                    string path = jList["path"].AsString();
                    onUp(hash, path, null);
                }
                else
                {
                    onUp(hash, null, new Exception("err:" + jList.ToString()));
                }
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// A two-phase upload tracked in the state field. Phase 1 asks getFileinfo.php whether the
    /// server knows the hash. If it does not, phase 2 POSTs data to upload.php and reports the path
    /// the server returns.
    /// </summary>
    public class UpTask : HttpMgr.ITask
    {
        public string url;
        public string hash;
        public byte[] data;
        public Action<string, string, Exception> onUp;
        public int retrycount;
        public WWW www = null;

        public UpTask(string url, string hash, byte[] data, Action<string, string, Exception> onUp, int retrycount)
        {
            this.url = url;
            this.hash = hash;
            this.data = data;
            this.onUp = onUp;
            this.retrycount = retrycount;
        }

        int state;
        int state1retry;
        int state2retry;
        public void Begin()
        {
            string _url = url + "getFileinfo.php?lhash=" + hash;
            www = new WWW(_url);
            state = 1;
        }

        /// <summary>
        /// Begin must have run first, since www is read here without a null check.
        /// </summary>
        public bool checkDone()
        {
            if (www.isDone)
            {
                if (state == 1)
                {
                    if (www.error != null)
                    {
                        // state1retry counts up from 0 toward retrycount; only the phase-1 query
                        // is retried.
                        if (state1retry < retrycount)
                        {
                            state1retry++;
                            string _url = url + "getFileinfo.php?lhash=" + hash;
                            www = new WWW(_url);
                            return false;
                        }
                        Debug.LogWarning("UpTask err:" + www.error);
                        onUp(hash, null, new Exception(www.error));
                        return true;
                    }
                    MyJson.IJsonNode json = null;
                    try { json = MyJson.Parse(www.text); } catch (Exception) { }
                    var jList = json as MyJson.JsonNode_Object;
                    if (jList == null)
                    {//回复不是json对象
                        onUp(hash, null, new Exception("err:" + www.text));
                        return true;
                    }
                    // This local state holds the server's reply and shadows the field, so the
                    // phase is written as this.state below.
                    int state = jList["state"].AsInt();
                    Debug.Log("done suc:" + jList);
                    if (state == 1)
                    {
                        // Server state 1 means the hash is absent: the task moves to phase 2 and
                        // sends data as the POST body, with its length in the query.
                        this.state = 2;
                        string _url = url + "upload.php?lhash=" + hash + "&length=" + data.Length;
                        Debug.Log("begintask:" + _url);
                        this.www = new WWW(_url, data);
                        return false;
                    }
                    else if (state == 2)
                    {
                        //下载url
                        string path = jList["path"].AsString();
                        // Server state 2 means the file is already stored, so the existing path is
                        // reported and no data is sent.
                        onUp(hash, path, null);
                        return true;
                    }
                    else
                    {
                        onUp(hash, null, new Exception(jList.ToString()));
                        return true;
                    }
                }
                else if (state == 2)
                {
                    //上传完成
                    if (www.error != null)
                    {
                        // A failed upload request ends the task with its error; phase 2 has no
                        // retry.
                        onUp(hash, null, new Exception(www.error));
                        return true;
                    }
                    MyJson.IJsonNode json = null;
                    try { json = MyJson.Parse(www.text); } catch (Exception) { }
                    var jList = json as MyJson.JsonNode_Object;
                    if (jList == null)
                    {//回复不是json对象
                        onUp(hash, null, new Exception("err:" + www.text));
                        return true;
                    }
                    int state = jList["state"].AsInt();
                    // In phase 2 the server reports success as state 1 with the stored path; any
                    // other state is an error.
                    if (state == 1)
                    {
                        //下载url
                        string path = jList["path"].AsString();
                        onUp(hash, path, null);
                        return true;
                    }
                    else
                    {
                        onUp(hash, null, new Exception(jList.ToString()));
                        return true;
                    }

                }
            }

            return false;
        }
    }

    /// <summary>
    /// Downloads one URL, checks that the bytes hash to the expected value, and only then saves
    /// them into the local library.
    /// </summary>
    public class DownTask : HttpMgr.ITask
    {
        IResLib_Local lib;
        public string url;
        public string hash;
        public Action<string, Exception> onReturn;
        public int retrycount;

        public WWW www;
        public DownTask(string url, string hash, IResLib_Local lib, Action<string, Exception> onDown, int retrycount)
        {
            this.url = url;
            this.hash = hash;
            this.onReturn = onDown;
            this.retrycount = retrycount;
            this.lib = lib;
        }

        public void Begin()
        {
            this.www = new WWW(url);
        }

        public bool checkDone()
        {
            if (www != null && www.isDone)
            {
                if (www.error != null)
                {
                    if (retrycount > 0)
                    {
                        retrycount--;
                        // A failed request is retried by calling Begin again, until retrycount
                        // reaches 0.
                        Begin();
                        return false;
                    }
                    onReturn(hash, new Exception(www.error));
                    return true;
                }
                string hash2 = ResLibTool.ComputeHashString(www.bytes);
                // On a hash mismatch the bytes are discarded and an error is reported, without a
                // retry.
                if (hash2 == hash)
                {
                    lib.Save(www.bytes);
                    onReturn(hash, null);
                }
                else
                {
                    Debug.Log("down error." + www.bytes.Length + ",hash=" + hash + ",hash2=" + hash2);
                    onReturn(hash, new Exception("下载文件与hash不匹配"));
                }
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Calls login.php with the escaped user name and password; server state 1 or 2 counts as
    /// success. The callback receives the user name, the outcome and any error.
    /// </summary>
    public class TagTaskLogin : HttpMgr.ITask
    {
        public string url;
        public string user;
        public string pass;
        public Action<string, bool, Exception> onLoginResult;
        public int retrycount;

        public WWW www;
        public TagTaskLogin(string url, string user, string pass, Action<string, bool, Exception> onLoginResult, int retrycount)
        {
            this.url = url;
            this.user = user;
            this.pass = pass;
            this.onLoginResult = onLoginResult;
            this.retrycount = retrycount;
        }

        public void Begin()
        {
            string _url = url + "login.php?username=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(pass);
            this.www = new WWW(_url);
        }

        public bool checkDone()
        {
            if (www != null && www.isDone)
            {
                if (www.error != null)
                {
                    if (retrycount > 0)
                    {
                        retrycount--;
                        string _url = url + "login.php?username=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(pass);
                        this.www = new WWW(_url);
                        return false;
                    }
                    onLoginResult(user, false, new Exception(www.error));
                    return true;
                }
                MyJson.IJsonNode json = null;
                try { json = MyJson.Parse(www.text); } catch (Exception) { }
                var jObject = json as MyJson.JsonNode_Object;
                if (jObject == null)
                {//回复不是json对象
                    onLoginResult(user, false, new Exception("err:" + www.text));
                    return true;
                }
                int state = jObject["state"].AsInt();
                if (state == 1 || state == 2)
                {
                    onLoginResult(user, true, null);
                }
                else
                {
                    onLoginResult(user, false, new Exception("err:" + jObject.ToString()));
                }
                return true;
            }

            return false;
        }
    }
    /// <summary>
    /// Sends the escaped credentials and a tag to updatejson.php; state 1 or 2 reports success with
    /// a null error. The tag value is appended to the URL as given.
    /// </summary>
    public class TagTaskAdd : HttpMgr.ITask
    {
        public string url;
        public string user;
        public string pass;
        public string hash;
        public Action<string, Exception> onTagResult;
        public int retrycount;

        public WWW www;
        public TagTaskAdd(string url, string user, string pass, string hash, Action<string, Exception> onTagResult, int retrycount)
        {
            this.url = url;
            this.user = user;
            this.pass = pass;
            this.hash = hash;
            this.onTagResult = onTagResult;
            this.retrycount = retrycount;
        }

        public void Begin()
        {
            string _url = url + "updatejson.php?username=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(pass) + "&tag=" + hash;
            this.www = new WWW(_url);
        }

        public bool checkDone()
        {
            if (www != null && www.isDone)
            {
                if (www.error != null)
                {
                    if (retrycount > 0)
                    {
                        retrycount--;
                        string _url = url + "updatejson.php?username=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(pass) + "&tag=" + hash;
                        this.www = new WWW(_url);
                        return false;
                    }
                    onTagResult(user, new Exception(www.error));
                    return true;
                }
                MyJson.IJsonNode json = null;
                try { json = MyJson.Parse(www.text); } catch (Exception) { }
                var jObject = json as MyJson.JsonNode_Object;
                if (jObject == null)
                {//回复不是json对象
                    onTagResult(user, new Exception("err:" + www.text));
                    return true;
                }
                int state = jObject["state"].AsInt();
                if (state == 1 || state == 2)
                {
                    onTagResult(user, null);
                }
                else
                {
                    onTagResult(user, new Exception("err:" + jObject.ToString()));
                }
                return true;
            }

            return false;
        }
    }
    /// <summary>
    /// Fetches userinfo.php for one user and returns the tag strings read from the reply.
    /// </summary>
    public class TagTaskList : HttpMgr.ITask
    {
        public string url;
        public string user;
        public Action<string, IList<string>, Exception> onListResult;
        public int retrycount;

        public WWW www;
        public TagTaskList(string url, string user, Action<string, IList<string>, Exception> onListResult, int retrycount)
        {
            this.url = url;
            this.user = user;
            this.onListResult = onListResult;
            this.retrycount = retrycount;
        }

        public void Begin()
        {
            string _url = url + "userinfo.php?username=" + Uri.EscapeDataString(user);
            this.www = new WWW(_url);
        }

        public bool checkDone()
        {
            if (www != null && www.isDone)
            {
                if (www.error != null)
                {
                    if (retrycount > 0)
                    {
                        retrycount--;
                        string _url = url + "userinfo.php?username=" + Uri.EscapeDataString(user);
                        this.www = new WWW(_url);
                        return false;
                    }
                    onListResult(user, null, new Exception(www.error));
                    return true;
                }
                MyJson.IJsonNode json = null;
                try { json = MyJson.Parse(www.text); } catch (Exception) { }
                var jObject = json as MyJson.JsonNode_Object;
                if (jObject == null)
                {//回复不是json对象
                    onListResult(user, null, new Exception("err:" + www.text));
                    return true;
                }
                int state = jObject["state"].AsInt();
                // State -2 is reported as an empty list with no error rather than as a failure.
                if (state == -2)
                {
                    onListResult(user, new List<string>(), null);
                    return true;
                }
                if (state == 1 || state == 2)
                {
                    List<string> tags = new List<string>();
                    // Each element of the json array is read as an object with a tag field, and
                    // its string value is collected in order.
                    var jsons = jObject["json"].AsList();
                    foreach (var tobj in jsons)
                    {
                        string tag = tobj.asDict()["tag"].AsString();
                        tags.Add(tag);
                    }
                    onListResult(user, tags, null);
                }
                else
                {
                    onListResult(user, null, new Exception("err:" + jObject.ToString()));
                }
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Links a local library to the server at url, keeping per-hash server info, pending request
    /// callbacks and upload queues.
    /// </summary>
    public class ResCloud : IResCloud
    {
        public class RemoteInfo
        {
            /// <summary>
            /// 对应下载路径
            /// </summary>
            public string url;
            /// <summary>
            /// 是否在服务器中存在
            /// </summary>
            public bool exist;
        }
        HttpMgr httpMgr;
        string url;

        /// <summary>
        /// hash对应远程url
        /// </summary>
        public Dictionary<string, RemoteInfo> hashtoUrl = new Dictionary<string, RemoteInfo>();

        /// <summary>
        /// 正在检查该项目是否存在
        /// </summary>
        public Dictionary<string, Action<string, bool, Exception>> inInfoTask = new Dictionary<string, Action<string, bool, Exception>>();
        /// <summary>
        /// 正在下载
        /// </summary>
        public Dictionary<string, Action<string, int, Exception>> inLoadTask = new Dictionary<string, Action<string, int, Exception>>();



        public ResCloud(HttpMgr httpMgr, IResLib_Local lib, string remoteURL)
        {
            this.httpMgr = httpMgr;
            this.lib_local = lib;
            this.url = remoteURL;
        }

        public ResCloud(IResLib_Local lib, string remoteURL)
        {
            this.httpMgr = HttpMgr.Instance;
            this.lib_local = lib;
            this.url = remoteURL;
        }
        public IResLib_Local lib_local { get; private set; }

        /// <summary>
        /// The answer is recorded even on error: a null url stores exist = false. LoadASync without
        /// bforce then fails for that hash, unless the file is local or it is queried again. All
        /// callbacks merged for the hash run before the entry is removed.
        /// </summary>
        void _onExistReturn(string hash, string url, Exception err)
        {
            hashtoUrl[hash] = new RemoteInfo{ url = url, exist = url != null };
            inInfoTask[hash](hash, url != null,err);
            inInfoTask.Remove(hash);
        }

        /// <summary>
        /// Answers true at once for a file already in the local library. With _SyncDownload false,
        /// anything not local is answered false with no request. Otherwise one InfoTask per hash is
        /// queued, and later callers for the same hash are added to the pending delegate.
        /// </summary>
        public void ExistASync(string hash, Action<string, bool, Exception> onResult)
        {
            if (lib_local.Exist(hash))
            {
                onResult(hash, true, null);
                return;
            }
            if (!_SyncDownload)
            {
                onResult(hash, false, null);
                return;
            }
            bool bServerTrue = hashtoUrl.ContainsKey(hash);
            if (bServerTrue)
            {
                bServerTrue = hashtoUrl[hash].exist;
            }
            if (lib_local.Exist(hash) && bServerTrue)
            {
                onResult(hash, true, null);
                return;
            }

            if (inInfoTask.ContainsKey(hash))
            {
                inInfoTask[hash] += onResult;
                return;
            }
            inInfoTask[hash] = onResult;
            httpMgr.AddTask(new InfoTask(this.url, hash, _onExistReturn,0));
            return;
        }

        /// <summary>
        /// onResult gets 0 when the file was already local, 1 after a verified download, and -1
        /// with an error otherwise. With _SyncDownload false, only the local library is consulted.
        /// </summary>
        public void LoadASync(string hash, Action<string, int, Exception> onResult, bool bforce)
        {
            if (!_SyncDownload)
            {
                if (lib_local.Exist(hash))
                {
                    onResult(hash, 0, null);
                    return;
                }
                else
                {
                    onResult(hash, -1, new Exception("文件不存在"));
                    return;
                }
            }
            //是否在本地
            string url_path = null;
            // Without bforce, a download needs an earlier ExistASync answer saying the server has
            // the file. bforce skips the local check and can download even without that answer.
            if (!bforce && lib_local.Exist(hash))
            {
                onResult(hash, 0, null);
                return;
            }
            if (!hashtoUrl.ContainsKey(hash))
            {
                if (!bforce)
                {
                    onResult(hash, -1, new Exception("没有取得过该文件的信息"));
                    return;
                }
            }
            else if (!hashtoUrl[hash].exist)
            {
                if (!bforce)
                {
                    onResult(hash, -1, new Exception("该文件的信息表示他不存在"));
                    return;
                }
            }
            else
            {
                url_path = hashtoUrl[hash].url;
            }

            if (bforce && url_path == null)
            {
                // The fallback path is built from the hash: hash ab12cd gives File/ab/ab12cd.bin,
                // which is appended to the server url. The hash needs at least two characters or
                // Substring throws.
                url_path = "File/" + hash.Substring(0, 2) + "/" + hash + ".bin";
            }
            if (url_path != null)
            {
                // Concurrent loads of one hash share a single DownTask; each caller's callback is
                // added to the pending delegate.
                if (inLoadTask.ContainsKey(hash))
                {
                    inLoadTask[hash] += onResult;
                    return;
                }
                inLoadTask[hash] = onResult;
                httpMgr.AddTask(new DownTask(this.url + url_path, hash, lib_local, _onLoadReturn,0));
                return;
            }
            else
            {
                onResult(hash, -1, new Exception("找不到文件url"));
                return;
            }
        }

        void _onLoadReturn(string hash, Exception err)
        {
            if (err != null)
            {
                inLoadTask[hash](hash, -1, err);
            }
            else
            {
                // Success is judged by the local library after the save, so the result matches
                // what later Exist calls see.
                bool result = lib_local.Exist(hash);
                if (result)
                {
                    inLoadTask[hash](hash, 1, null);
                }
                else
                {
                    inLoadTask[hash](hash, -1, new Exception("不存在"));
                }
            }
            inLoadTask.Remove(hash);
        }
        /// <summary>
        /// 保存本地文件且上传
        /// </summary>
        /// <param name="data">文件数据</param>
        /// <returns>文件hash</returns>
        public string Save(byte[] data)
        {
            // The hash comes from the local save; the upload is skipped when the server is known
            // to have the file or when the hash is already waiting or in flight.
            string hash = lib_local.Save(data);
            if (hashtoUrl.ContainsKey(hash) && hashtoUrl[hash].exist)
            {
                return hash;
            }
            if (uploadList.Contains(hash) || inUploadList.Contains(hash))
            {
                return hash;
            }
            // With _SyncUpload true, the file is read back and an UpTask is queued now; otherwise
            // the hash waits in uploadList until SetSyncUpload(true).
            if (_SyncUpload)
            {
                inUploadList.Add(hash);
                byte[] buf = lib_local.OpenAsBytes(hash);
                httpMgr.AddTask(new UpTask(this.url, hash, buf, _onUploadReturn,0));
            }
            else
            {
                uploadList.Add(hash);
            }
            return hash;
        }

        /// <summary>
        /// When true, ExistASync and LoadASync may ask the server; when false, they answer from the
        /// local library only.
        /// </summary>
        private bool _SyncDownload = true;
        /// <summary>
        /// 设置同步下载，默认True，同步
        /// 同步下载时，如果本地没有该文件，则直接返回False
        /// 异步下载时，如果本地没有该文件，则向服务器查询文件，如果服务器存在，则下载
        /// </summary>
        /// <param name="state">同步状态</param>
        public void SetSyncDownload(bool state)
        {
            _SyncDownload = state;
        }

        /// <summary>
        /// 所有的没有上传的文件都在这里
        /// </summary>
        List<string> inUploadList = new List<string>();
        /// <summary>
        /// uploadList holds hashes waiting to be sent, and inUploadList holds hashes whose UpTask
        /// is queued or running.
        /// </summary>
        List<string> uploadList = new List<string>();
        private bool _SyncUpload = true;
        /// <summary>
        /// 设置同步上传，默认True，同步
        /// 同步上传时，当保存文件，新文件立即上传，可能导致整体的速度变慢，
        /// 异步上传时，新文件被存为记录，到切换状态时集体上传
        /// </summary>
        /// <param name="state">同步状态</param>
        public void SetSyncUpload(bool state)
        {
            _SyncUpload = state;
            // Switching to true queues an UpTask for every waiting hash and moves it to
            // inUploadList; switching to false only stops new saves from being sent at once.
            if (_SyncUpload)
            {//切换成同步
                foreach (string hash in uploadList)
                {
                    byte[] buf = lib_local.OpenAsBytes(hash);
                    httpMgr.AddTask(new UpTask(this.url, hash, buf, _onUploadReturn,0));
                    inUploadList.Add(hash);
                }
                uploadList.Clear();
            }
        }

        public event Action<string, Exception> onUploadCallback;

        /// <summary>
        /// Subscribers are called before any bookkeeping, so they still see the hash in
        /// inUploadList. A failed upload goes back to uploadList and is retried on the next
        /// SetSyncUpload(true); a success records the server path, so Save skips the hash later.
        /// </summary>
        public void _onUploadReturn(string hash, string filename, Exception err)
        {
            if (onUploadCallback != null)
            {
                onUploadCallback(hash, err);
            }
            if (err != null)
            {
                uploadList.Add(hash);
            }
            hashtoUrl[hash] = new RemoteInfo{ url = filename, exist = filename != null };

            inUploadList.Remove(hash);
        }
        public IList<string> GetUploadList()
        {
            // Returns the live list, so later changes show through and any edit by the caller
            // changes the queue.
            return uploadList;
        }
    }
}
