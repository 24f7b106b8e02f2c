/*
 * Plays a configured video through the current Android activity and records how long it stayed
 * open. Enter stores the config, shows this object, notes the start time and calls the Java method
 * PlayerVideo with this object's name and the URL. VideoPlayer_OnEvent receives string events, and
 * any event containing "exit" hides the object, adds the elapsed seconds under the config's guid
 * and returns control to the home module.
 */
using UnityEngine;
using xmlSets;



public class IMAndroidVideo : IMMonoBase
{
    AndroidJavaObject jo;
    /// <summary>
    /// Looks up the current activity on first use and caches it in jo.
    /// </summary>
    AndroidJavaObject ajo
    {
        get
        {
            if (jo == null)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                if (jc == null)
                {
                    Debug.LogError("没有找到 com.unity3d.player.UnityPlayer ");
                    return null;
                }
                jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return jo;
        }
    }

    System.DateTime enterDate;
    xmlSets.IMCfgVideo cfg;
    float enterTime;
    float saveTick;
    void OnReturn()
    {
        gameObject.SetActive(false);
        System.TimeSpan span = System.DateTime.Now - enterDate;


        // Wall-clock seconds since Enter. For example, 90.5 seconds open adds 90.5 under this
        // guid.
        xmlSets.IntellModuleSets.Add(cfg.guid, (float)(span.TotalSeconds));

        IntellModuleHome.Self.OnChlidReturn();
    }

    public override void Enter(xmlSets.IMCfgLine l, xmlSets.IMCfgBase c)
    {
        line = l;
        cfg = c as xmlSets.IMCfgVideo;

        gameObject.SetActive(true);
        enterDate = System.DateTime.Now;

        PlayerVideo(cfg.url);
    }

    public void PlayerVideo(string url)
    {
        try
        {
            // Exceptions from the Java call are only logged, so a failed launch leaves this object
            // active and no time is recorded.
            if (ajo != null)
            {
                ajo.Call("PlayerVideo", this.name, url);
            }
        }
        catch (System.Exception xe)
        {
            Debug.LogError(xe.Message);
            Debug.LogError(xe.StackTrace);
        }
    }

    public void VideoPlayer_OnEvent(string v)
    {
        if (v.Contains("exit"))
        {
            OnReturn();
        }
    }


}
