/*
 * Downloads and starts the game's main asset bundle. The component checks a persisted
 * scenes.unity3d against a server by its SHA1 hash and replaces it when the server answers with a
 * download URL. It then loads the bundle from memory, fetches any missing per-device .bytes data
 * files, and calls OnEnter. OnEnter instantiates main.prefab and attaches the AppMain type from
 * the bundled script.dll.bytes before destroying this launcher object. Awake must run before Start
 * and the coroutines, because it resolves the child UI controls that every later step uses.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System;
using System.Reflection;
using System.Security.Cryptography;
using com.tencent.bugly.unity3d;
using Codes;

public class VersionUpdate : MonoBehaviour
{
    /// <summary>
    /// The UI fields are resolved in Awake from child objects named Progress, Progress/Text,
    /// Logger, Effect and Enter, so those children must exist.
    /// </summary>
    Scrollbar scrollbar;
    Text scrollbar_text;
    Text logger;
    Button enter;
    GameObject effect;
    /// <summary>
    /// This is set only at the end of CheckUpdate. OnEnter reads it and unloads it.
    /// </summary>
    AssetBundle bundle;

    string url = "http://res.launcher.example/res/upload/phpcode/getVersioninfo.php";

	string userFliedownLoadUrl = "http://res.launcher.example/res/userdata/sets/";

	string userFileListUrl = "http://res.launcher.example/res/userdata/php/getfilelist.php";
    void Awake()
    {
        // The progress bar, effect and Enter button start hidden, and the on-screen log starts
        // empty, until CheckUpdate shows them.
        scrollbar = transform.FindChild("Progress").GetComponent<Scrollbar>();
        scrollbar_text = scrollbar.transform.FindChild("Text").GetComponent<Text>();
        scrollbar.gameObject.SetActive(false);
        logger = transform.FindChild("Logger").GetComponent<Text>();
        logger.text = string.Empty;
        effect = transform.FindChild("Effect").gameObject;
        effect.gameObject.SetActive(false);
        enter = transform.FindChild("Enter").GetComponent<Button>();
        enter.gameObject.SetActive(false);
        enter.onClick.AddListener(OnEnter);
    }
    Vector3 axis = new Vector3(0f, 0f, 1f);
    /// <summary>
    /// Normal messages reach the on-screen logger only when debug is true. They always go to the
    /// Unity console.
    /// </summary>
    void Log(string s)
    {
        if (debug)
            logger.text += s + "\n";
        Debug.Log(s);
    }
    /// <summary>
    /// Errors always go to the on-screen logger, wrapped in rich-text red color tags, regardless of
    /// debug.
    /// </summary>
    void LogError(string s)
    {
        logger.text += "<color=red>" + s + "</color>\n";
        Debug.LogError(s);
    }
		
    public bool debug = false;
    //根据资源包中的main.prefab和script.dll.bytes文件加载游戏入口
    void OnEnter()
    {

        // Any exception from loading or instantiating is reported to Bugly and shown as an error,
        // and the launcher object stays alive.
        try
        {
            if (bundle == null)
            {
                LogError("bundle == null");
                return;
            }
			Log ("==加载main.prefab==");
            DateTime t;
            t = DateTime.Now;
			Log("GameObject obj = bundle.LoadAsset<GameObject>(main.prefab);");
			GameObject obj = bundle.LoadAsset<GameObject>("main.prefab");
            if (obj == null)
            {
				LogError("加载Main.prefab失败,无法继续");
                return;
            }
            Log("GameObject main = Instantiate(obj);");
            GameObject main = GameObject.Instantiate(obj) as GameObject;
            // Passing false keeps the prefab's local transform values when it is parented under
            // the scene root.
            main.transform.SetParent(transform.root, false);

			Log ("==加载script.dll==");
			TextAsset dll = bundle.LoadAsset<TextAsset>("script.dll.bytes");
			if (dll != null)
			{
				Log ("==导入script.dll==");
				// The script assembly is loaded from raw bytes, and AppMain is attached to the new
				// main object. If that type is absent, GetType returns null and AddComponent
				// throws into the catch below.
				System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(dll.bytes);
				Type main_type = assembly.GetType("AppMain");
                main.AddComponent(main_type);
			}
			else
			{
				LogError ("加载script.dll失败,导致APP无法启动");
				return;
			}
			
            // Passing false frees the bundle's data but keeps already loaded assets such as the
            // prefab instance and the assembly bytes in use.
            bundle.Unload(false);
            Log("耗时：" + (DateTime.Now - t));
            //现在是删除自己
            DestroyImmediate(gameObject);
        }
        catch (System.Exception e)
        {
            Bugly.HandleException(e);
            LogError("错误：" + e.Message);
        }

    }

    void Start()
    {
        effect.SetActive(true);
        StartCoroutine(CheckUpdate());
    }

    void Update()
    {

    }

    IEnumerator CheckUpdate()
    {
        Log("==检查更新==");
        string fname = System.IO.Path.Combine(Application.persistentDataPath, "scenes.unity3d");
        //将文件全部读取出来
        FileStream fs = File.Open(fname, FileMode.OpenOrCreate);
        // OpenOrCreate creates an empty file on first run. Then bytes is zero-length, and its hash
        // is still sent to the server.
        byte[] bytes = new byte[fs.Length];
        fs.Read(bytes, 0, (int)fs.Length);
        fs.Close();

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {

            string fhash = ComputeHash(bytes);
            string _url = url + "?lhash=" + fhash;


            Log("检查更新：" + _url);
            WWW version = new WWW(_url);
            while (!version.isDone)
            {       //挂起协同,等待后台线程执行完毕
                yield return new WaitForSeconds(0.1f);
            }
            // Any response containing "http" is treated as the download URL of a new bundle.
            // Otherwise the response is read as an error or as "up to date".
            if (version.text.Contains("http"))
            {
                effect.SetActive(false);
                // The bar uses size as its fill. For example, progress 0.456 gives size 0.456 and
                // the text (int)45.6 = "45%".
                scrollbar.value = 1f;
                scrollbar.gameObject.SetActive(true);
                scrollbar_text.text = "0%";
                Log("版本需要更新:" + version.text);
                WWW nwww = new WWW(version.text);
                while (true)
                {   //更新资源包
                    if (nwww.isDone)
                    {
                        scrollbar.size = 1f;
                        break;
                    }
                    scrollbar.size = nwww.progress;
                    scrollbar_text.text = string.Format("{0:D}%", (int)(nwww.progress * 100));
                    yield return null;
                }
                if (nwww.error == null)
                {
                    // bytes now holds the new bundle, so the in-memory load below uses the
                    // download. The file is also rewritten for the next launch.
                    bytes = new byte[nwww.bytes.Length];
                    Buffer.BlockCopy(nwww.bytes, 0, bytes, 0, nwww.bytes.Length);
                    using (FileStream _fs = File.Open(fname, FileMode.Create))
                    {
                        _fs.Write(nwww.bytes, 0, nwww.bytes.Length);
                        _fs.Close();
                    }
                    Log("版本更新成功");
                }
                else { LogError("版本更新失败：" + nwww.error); }
            }
            else if (version.error != null) { LogError(version.error); }
            else { Log("最新版本,不需要更新"); }
        }
        else
        {
            Log("当前无网络环境,无法检查更新");
        }
        // This loads whichever bytes are current: the downloaded bundle, the old local file, or an
        // empty array on first run with no network.
        AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(bytes);
        while (!request.isDone)
        {
            yield return new WaitForSeconds(0.1f);
        }
        bundle = request.assetBundle;

		// Per-device data files are fetched only when online and only while GUDataSets.xml.bytes
		// is absent. Once that file exists, this whole step is skipped.
		if (Application.internetReachability != NetworkReachability.NotReachable) //有无网络
		{
			//检查专家用户数据
			//1.获得该设备存在的用户数据文件
			if(!File.Exists(Application.persistentDataPath+"/GUDataSets.xml.bytes"))
			{
				string deviceInfo = SystemInfo.deviceUniqueIdentifier;
				
				string _userflielisturl = string.Format("{0}?User={1}",userFileListUrl, deviceInfo);
		
				WWW filelist = new WWW(_userflielisturl);
		
				while(!filelist.isDone)
				{       //挂起协同,等待后台线程执行完毕
					yield return new WaitForSeconds(0.1f);
				}

				// The server returns file names separated by '|'. An empty response splits into
				// one empty string, which fails the name check below, so nothing is downloaded.
				string[] _havefiles = filelist.text.Split('|');

				if(_havefiles != null && _havefiles.Length > 0)
				{
					for(int i = 0;i<_havefiles.Length;i++)
					{
						string filename = _havefiles[i];
						//只取不带目录的文件名,保存在数据目录之内
						if((filename.Contains(".BYTES")||filename.Contains(".bytes")) && filename == Path.GetFileName(filename))
						{
						
							string pathName = Application.persistentDataPath+"/"+filename;
							// Files already present are never downloaded again.
							if(!File.Exists(pathName))
							{
								WWW fileDown = new WWW(userFliedownLoadUrl+deviceInfo+"/"+filename );
								while(true)
								{   //下载用户数据文件
									if(fileDown.isDone)
									{
										scrollbar.size = 1f;
										break;
									}
									scrollbar.size = fileDown.progress;
									scrollbar_text.text = string.Format("{0:D}%", (int)(fileDown.progress * 100));
									yield return null;
								}
								// A download is saved only without an error and when its text
								// contains "?xml", so non-XML responses are dropped.
								if(fileDown.error == null&&fileDown.text.Contains("?xml"))
								{

									using (FileStream _fp = File.Open(pathName, FileMode.Create))
									{
										_fp.Write(fileDown.bytes, 0, fileDown.bytes.Length);
										_fp.Close();
									}
								}
							}
						}
					}
				}
			}
		}
        // OnEnter runs on the next short delay, so the game starts automatically. The Enter button
        // stays hidden in this path.
        Invoke("OnEnter", 0.001f);
        effect.gameObject.SetActive(false);
        enter.gameObject.SetActive(false);
        scrollbar.gameObject.SetActive(false);
    }

    //datapath
    IEnumerator CheckUpdate1()
    {
        // This variant reads the local bundle through WWW instead of File and ends by showing the
        // Enter button for a manual start.
        Log("==检查更新==");
        string fname = System.IO.Path.Combine(Application.persistentDataPath, "scenes.unity3d");
        //首先看datapath下有没有scenes.unity3d,如果没有则直接加载,加载完毕就跳过更新
        WWW www = new WWW("file:///" + fname);
        while (!www.isDone)
        {       //挂起协同,等待后台线程执行完毕
            yield return new WaitForSeconds(0.1f);
        }
        //再看是否需要更新，如有网就更新，如没网则直接跳过
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            //计算本地的资源包hash标识符
            string fhash = "0";
            if (www.error == null)
            {
                fhash = ComputeHash(www.bytes);
            }

            string _url = url + "?lhash=" + fhash;
            Log("检查更新：" + _url);
            WWW version = new WWW(_url);
            while (!version.isDone)
            {       //挂起协同,等待后台线程执行完毕
                yield return new WaitForSeconds(0.1f);
            }
            if (version.text.Contains("http"))
            {
                effect.SetActive(false);
                scrollbar.value = 1f;
                scrollbar.gameObject.SetActive(true);
                scrollbar_text.text = "0%";
                Log("版本需要更新:" + version.text);
                WWW nwww = new WWW(version.text);
                while (true)
                {   //更新资源包
                    if (nwww.isDone)
                    {
                        scrollbar.size = 1f;
                        break;
                    }
                    scrollbar.size = nwww.progress;
                    scrollbar_text.text = string.Format("{0:D}%", (int)(nwww.progress * 100));
                    yield return null;
                }
                if (nwww.error == null)
                {
                    //保存到本地文件中scenes.unity3d
                    using (FileStream fs = File.Open(fname, FileMode.Create))
                    {
                        fs.Write(nwww.bytes, 0, nwww.bytes.Length);
                        fs.Close();
                    }

                    //do not forget to unload web.assetbundle
                    if (www.assetBundle != null)
                    {
                        www.assetBundle.Unload(false);
                    }

                    //更新到本地版本
                    www = nwww;
                    Log("版本更新成功");
                }
                else
                {
                    LogError("版本更新失败：" + nwww.error);
                }
            }
            else if (version.error != null)
            {
                LogError(version.error);
            }
            else
            {
                Log("最新版本,不需要更新");
            }
        }
        else
        {
            Log("当前无网络环境,无法检查更新");
            if (www.error != null)
            {
                LogError(www.error);
            }
        }
        //将本地的App打开按钮做为按钮进入按钮,进入游戏内容
        effect.gameObject.SetActive(false);
        // Here the player starts the game with the Enter button instead of the automatic Invoke
        // used in CheckUpdate.
        enter.gameObject.SetActive(true);
        scrollbar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the SHA1 digest as uppercase hex with two digits per byte, so 20 bytes give 40
    /// characters. For example, 0x0A becomes "0A".
    /// </summary>
    string ComputeHash(byte[] bytes)
    {
        SHA1 sha1 = new SHA1Managed();
        byte[] hash = sha1.ComputeHash(bytes);
        string data = string.Empty;
        for (int i = 0; i < hash.Length; i++)
        {
            data += hash[i].ToString("X02");
        }
        return data;
    }
}
