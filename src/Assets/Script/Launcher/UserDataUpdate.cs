/*
 * Every 30 seconds after start, this component uploads cached data-set bytes to a fixed server,
 * tagging each upload with the device's unique identifier and the set's file name. Start reads the
 * identifier and schedules the first pass, and UpLoadData keeps rescheduling itself. Each source
 * is sent only when it is unlocked, ready and holding a non-null byte cache. The cache is set to
 * null once the request is created, so the same bytes are not posted again on later passes. Code
 * groups, several named sets and each entry of a module dictionary all go through the same steps.
 */
using UnityEngine;
using Codes;

public class UserDataUpdate : MonoBehaviour {

    public string deviceInfo;
    string upLoadUrl = "http://192.168.31.234/userdata/php/upload.php";
    // Use this for initialization
    void Start()
    {
        deviceInfo = SystemInfo.deviceUniqueIdentifier;
        // Invoke finds the method by its string name, so this string must match UpLoadData
        // exactly; the first pass runs 30 seconds after Start.
        Invoke("UpLoadData", 30f);
    }

    void UpLoadData()
    {
        // Rescheduling before the reachability check keeps the cycle running while offline; a
        // skipped pass simply waits for the next one 30 seconds later.
        Invoke("UpLoadData", 30f);
        if (Application.internetReachability == NetworkReachability.NotReachable)
            return;

        foreach (var key in CodeGroupSet.Self.DicCodeGroupState.Keys)
        {
            CodeGroupState state = CodeGroupSet.Self.DicCodeGroupState[key];
            if (!state.IsLocked && state.IsReady && state.xmlBytesCache != null)
            {
                // This keeps only the text after the last slash, so "a/b/x.xml" becomes "x.xml"; a
                // path with no slash gives -1 + 1 = 0 and is kept whole.
                string _txtFile = AppConfig.DicCodeGroupSetPath[key].Substring(AppConfig.DicCodeGroupSetPath[key].LastIndexOf("/") + 1);
                string _urlAdress = string.Format("{0}?User={1}&Sets={2}", upLoadUrl, deviceInfo, _txtFile);
                // Passing a byte body makes WWW send a POST with those bytes to the query URL.
                WWW www = new WWW(_urlAdress, state.xmlBytesCache);
                // Setting the cache to null marks it as sent; new bytes must be assigned before
                // this set uploads again.
                state.xmlBytesCache = null;
            }
        }

        //智能记忆
        if (!xmlSets.MemPalaceSets.IsLocked && xmlSets.MemPalaceSets.IsReady && xmlSets.MemPalaceSets.xmlBytesCache != null)
        {
            string _txtFile = AppConfig.MemPalaceSetPath.Substring(AppConfig.MemPalaceSetPath.LastIndexOf("/") + 1);
            string _urlAdress = string.Format("{0}?User={1}&Sets={2}", upLoadUrl, deviceInfo, _txtFile);
            WWW www = new WWW(_urlAdress, xmlSets.MemPalaceSets.xmlBytesCache);
            xmlSets.MemPalaceSets.xmlBytesCache = null;
        }
      

        //趣记忆
        if (!GlobalUtility.GUDataSets.IsLocked && GlobalUtility.GUDataSets.IsReady && GlobalUtility.GUDataSets.xmlBytesCache != null)
        {
            string _txtFile = AppConfig.GUDataSetsPath.Substring(AppConfig.GUDataSetsPath.LastIndexOf("/") + 1);
            string _urlAdress = string.Format("{0}?User={1}&Sets={2}", upLoadUrl, deviceInfo, _txtFile);
            WWW www = new WWW(_urlAdress, GlobalUtility.GUDataSets.xmlBytesCache);
            GlobalUtility.GUDataSets.xmlBytesCache = null;
        }
        //记忆大赛
        if (!xmlSets.GamesSets.IsLocked && xmlSets.GamesSets.IsReady && xmlSets.GamesSets.xmlBytesCache != null)
        {
            string _txtFile = AppConfig.GamesSetsPath.Substring(AppConfig.GamesSetsPath.LastIndexOf("/") + 1);
            string _urlAdress = string.Format("{0}?User={1}&Sets={2}", upLoadUrl, deviceInfo, _txtFile);
            WWW www = new WWW(_urlAdress, xmlSets.GamesSets.xmlBytesCache);
            xmlSets.GamesSets.xmlBytesCache = null;
        }

        //专业练习
        if (!xmlSets.IntellModuleSets.IsLocked && xmlSets.IntellModuleSets.IsReady && xmlSets.IntellModuleSets.xmlBytesCache != null)
        {
            string _txtFile = AppConfig.IntellModuleSetsPath.Substring(AppConfig.IntellModuleSetsPath.LastIndexOf("/") + 1);
            string _urlAdress = string.Format("{0}?User={1}&Sets={2}", upLoadUrl, deviceInfo, _txtFile);
            WWW www = new WWW(_urlAdress, xmlSets.IntellModuleSets.xmlBytesCache);
            xmlSets.IntellModuleSets.xmlBytesCache = null;
        }

        //公用专业练习
        foreach (var item in xmlSets.IntellModuleSetsEx.dicSetModules.Values)
        {
            if (!item.IsLocked && item.IsReady && item.xmlBytesCache != null)
            {
                // These entries have no configured path, so the file name is built from item.Name
                // plus ".xml.bytes".
                string _urlAdress = string.Format("{0}?User={1}&Sets={2}.xml.bytes", upLoadUrl, deviceInfo, item.Name);
                WWW www = new WWW(_urlAdress, item.xmlBytesCache);
                item.xmlBytesCache = null;
            }
        }

    }
}
