/*
 * Startup component. Awake opens the scenes asset bundle from persistent data, attaches the
 * service components, loads the saved data sets and configs, and then builds the main panel's
 * icons. Each icon is a copy of a hidden template. Its click records the module name in
 * curModuleName, hides the main panel and activates the module. This lets a shared module, such as
 * the games or intelligence screen, tell which entry was chosen. Modules are found by child name
 * and start inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Codes;
using GlobalUtility;
using xmlSets;

/// <summary>
/// 程序入口: 由VersionUpdate/ScriptLoader加到main.prefab上
/// 加载资源包和数据,创建各模块,主界面的图标打开各模块
/// </summary>
public class AppMain : MonoBehaviour
{
    /// <summary>
    /// 当前要打开的模块名
    /// </summary>
    public static string curModuleName = string.Empty;

    /// <summary>
    /// 主界面
    /// </summary>
    public static GameObject mainPanel;

    public static void SetMainPanelActive(bool active)
    {
        if (mainPanel != null)
        {
            mainPanel.SetActive(active);
        }
    }

    void Awake()
    {
        WebResources res = gameObject.AddComponent<WebResources>();
        res.www = new WWW("file:///" + Application.persistentDataPath + "/scenes.unity3d");
        res.assetBundle = res.www.assetBundle;

        gameObject.AddComponent<ImageCloud>();
        transform.FindChild("CodeLibary").gameObject.AddComponent<UICodeLibary>().gameObject.SetActive(false);
        gameObject.AddComponent<CodeAutoSave>();
        gameObject.AddComponent<UserDataUpdate>();

        GUFunc.InitFontSize();
        CodeHelper.Load();
        MemPalaceSets.Load();
        GamesSets.Load();
        GUDataSets.Load();
        IntellModuleSets.Load();
        IntellModuleConfig.Load("IntellModuleConfig.xml.bytes");
        IntellModuleSetsEx.Load();

        mainPanel = transform.FindChild("MainPanel").gameObject;
        Transform icons = mainPanel.transform.FindChild("Icons");
        Transform iconTmp = icons.FindChild("IconTmp");
        iconTmp.gameObject.SetActive(false);

        AddIcon(iconTmp, "编码", "Codes", AddModule<UICodeHome>("CodeHome"));
        GameObject intell = AddModule<IntellModuleHome>("IntellModule");
        // One icon per configured map, all opening the same intelligence module; the map guid
        // becomes curModuleName.
        foreach (IMCfgMap map in IntellModuleConfig.dicIMMaps.Values)
        {
            AddIcon(iconTmp, map.headName, map.guid, intell);
        }
        AddIcon(iconTmp, "记忆宫殿", "MemPalace", AddModule<UIMemPalace>("MemPalace"));
        GameObject games = AddModule<GamesHome>("Games");
        // All four game icons share one Games module and differ only in the name they record.
        AddIcon(iconTmp, "新发现", "Game.NewFound", games);
        AddIcon(iconTmp, "方块记忆", "Game.BoxMemory", games);
        AddIcon(iconTmp, "魔法墙", "Game.MagicWall", games);
        AddIcon(iconTmp, "Stroop", "Game.StroopTest", games);
        AddIcon(iconTmp, "资讯", "NewInformation", AddModule<UINewInformation>("NewInformation"));
        AddIcon(iconTmp, "记忆入口", "MemoryEntry", AddModule<UIMemoryEntry>("MemoryEntry"));
        icons.gameObject.AddComponent<MainIconList>();
    }

    /// <summary>
    /// 模块先隐藏再挂脚本,第一次打开时才初始化
    /// </summary>
    GameObject AddModule<T>(string name) where T : MonoBehaviour
    {
        GameObject module = transform.FindChild(name).gameObject;
        module.SetActive(false);
        module.AddComponent<T>();
        return module;
    }

    void AddIcon(Transform iconTmp, string title, string moduleName, GameObject module)
    {
        GameObject icon = Instantiate(iconTmp.gameObject);
        icon.name = moduleName;
        // Passing false keeps the template's local layout under the icon list.
        icon.transform.SetParent(iconTmp.parent, false);
        icon.SetActive(true);
        icon.AddComponent<Icon>();
        icon.transform.FindChild("Text").GetComponent<Text>().text = title;
        icon.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Set before activation so the module can read it as it becomes active.
            curModuleName = moduleName;
            // 记忆宫殿会把图片库移到自己下面,其他模块用时放回来
            UICodeLibary.Self.transform.SetParent(transform, false);
            SetMainPanelActive(false);
            module.SetActive(true);
        });
    }
}
