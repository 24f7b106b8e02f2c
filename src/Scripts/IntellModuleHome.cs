/*
 * Drives the home screen of one module map. On enable it picks a map from AppMain.curModuleName,
 * or the IM.PIMemory map when none is set. It fills the header, menu buttons and progress bar from
 * that map, and shows either a scrolling list of lines or one intro item inside Handle. Changing
 * curMenu rebuilds the item objects, and the VerticalLayoutScrollbar's OnRefreshItem callback
 * binds the visible items by row index. Choosing an open config hides Handle and shows the cached
 * module for that config's type; Escape or OnChlidReturn reverses this and recomputes progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class IntellModuleHome : MonoBehaviour
{
    /// <summary>
    /// Holds the most recently constructed instance; Self and the nested item classes read curMap
    /// through it.
    /// </summary>
    static IntellModuleHome _This;
    Transform Home;
    Transform Handle;
    VerticalLayoutScrollbar vlScrollbar;
    Transform itemTmp;
    Transform introTemp;
    #region items public member
    public xmlSets.IMCfgMap curMap;
    #endregion

    WebImage Logo;
    Image Head;
    Text headName;
    Transform moudles;
    public bool isNeedLoadConfigs;
    /// <summary>
    /// Row heights for the route list: a head plus one child per config, so a line with 3 configs
    /// gets 60 + 100 * 3 = 360 pixels.
    /// </summary>
    static float minChildHeight = 100;
    static float minHeadHeight = 60;

    #region 进度
    Transform Progress;
    RectTransform rtProgress;
    Text txtProgress;
    #endregion

    /// <summary>
    /// Four header buttons, found in Awake as Button0 to Button3; EnterRoute hides those beyond
    /// curMap.menuNames.
    /// </summary>
    Button[] menuBtns = new Button[4];
    /// <summary>
    /// Item objects created under Handle by resetStart; they are destroyed and replaced each time
    /// the menu changes.
    /// </summary>
    List<GameObject> curHandleChilds = new List<GameObject>();
    public static IntellModuleHome Self
    {
        get
        {
            return _This;
        }
    }
    /// <summary>
    /// Sets the static instance when the component is constructed.
    /// </summary>
    private IntellModuleHome()
    {
        _This = this;
    }
    string curmenu = string.Empty;
    /// <summary>
    /// A new non-empty value that differs from the current one runs resetStart to rebuild Handle's
    /// items. The same value or an empty string does nothing, so OnEnable clears curmenu directly
    /// to make the next EnterRoute rebuild.
    /// </summary>
    string curMenu
    {
        get
        {
            return curmenu;
        }
        set
        {
            if (value != string.Empty && curmenu != value)
            {
                curmenu = value;
                resetStart();
            }
        }
    }
    /// <summary>
    /// Counts finished configs over every line of curMap and sizes the progress bar to that share
    /// of the screen width. Lines that GetLine cannot find are skipped, and with no configs the
    /// share is 0. Example: 3 of 12 finished gives 0.25, a bar a quarter of Screen.width wide and
    /// the label 25%.
    /// </summary>
    public void SetFinishPer()
    {
        int sAct = 0;
        int hasAct = 0;
        if (curMap != null)
        {
            for (int i = 0; i < curMap.ids.Length; i++)
            {
                xmlSets.IMCfgLine line = xmlSets.IntellModuleConfig.GetLine(curMap.ids[i]);
                if (line != null)
                {
                    foreach (var config in line.listConfigs)
                    {
                        if (config.IsFinish()) hasAct += 1;
                    }
                    sAct += line.listConfigs.Count;
                }
            }
        }
        float per = sAct > 0 ? hasAct / (float)sAct : 0;
        rtProgress.sizeDelta = new Vector2(Screen.width * per, rtProgress.sizeDelta.y);
        var rt = txtProgress.GetComponent<RectTransform>();
        // Below 10% the label is pinned to the bar's left edge, and above 90% to its right edge
        // with a right pivot, so it stays inside the bar. In between it is centred on the bar's
        // right end.
        if (per < 0.1f)
        {
            rt.anchorMax = new Vector2(0, rt.anchorMax.y);
            rt.anchorMin = new Vector2(0, rt.anchorMin.y);
            rt.pivot = new Vector2(0, 0.5f);
        }
        else if (per > 0.9f)
        {
            rt.anchorMax = new Vector2(1, rt.anchorMax.y);
            rt.anchorMin = new Vector2(1, rt.anchorMin.y);
            rt.pivot = new Vector2(1, 0.5f);
        }
        else
        {
            rt.anchorMax = new Vector2(1, rt.anchorMax.y);
            rt.anchorMin = new Vector2(1, rt.anchorMin.y);
            rt.pivot = new Vector2(0.5f, 0.5f);
        }
        // The cast truncates, so 0.999 shows as 99%.
        txtProgress.text = (int)(per * 100) + "%";
    }
    /// <summary>
    /// One module component per config type, built once in InitModules. EnterModule looks up the
    /// type here.
    /// </summary>
    Dictionary<xmlSets.IMConfigType, IMMonoBase> cacheModules = new Dictionary<xmlSets.IMConfigType, IMMonoBase>();

    /// <summary>
    /// Adds each module component to its named child of Moudles and registers it by config type. It
    /// then hides every module and their parent until EnterModule shows them. Dictionary.Add throws
    /// if a type is registered twice.
    /// </summary>
    void InitModules()
    {
        DebugEx.Log("InitModules Start");
        moudles = transform.FindChild("Moudles");
        cacheModules.Add(xmlSets.IMConfigType.Video, moudles.FindChild("Video").gameObject.AddComponent<IMAndroidVideo>());
        cacheModules.Add(xmlSets.IMConfigType.Exam, moudles.FindChild("Exam").gameObject.AddComponent<IMExam>());
        cacheModules.Add(xmlSets.IMConfigType.KnowCodes, moudles.FindChild("KnowCodes").gameObject.AddComponent<IMKnowCodes>());
        cacheModules.Add(xmlSets.IMConfigType.NumbersMemory, moudles.FindChild("NumbersMemory").gameObject.AddComponent<IMNMMain>());
        cacheModules.Add(xmlSets.IMConfigType.PokerMemory, moudles.FindChild("PokerMemory").gameObject.AddComponent<UIPMMain>());
        cacheModules.Add(xmlSets.IMConfigType.PIMemory, moudles.FindChild("PIMemory").gameObject.AddComponent<UIPIMain>());
        cacheModules.Add(xmlSets.IMConfigType.PhoneNumber, moudles.FindChild("PhoneNumber").gameObject.AddComponent<PhoneNumberMain>());
        cacheModules.Add(xmlSets.IMConfigType.ClassicsMemory, moudles.FindChild("ClassicsMemory").gameObject.AddComponent<ClassicsMain>());
        cacheModules.Add(xmlSets.IMConfigType.HtmlView, moudles.FindChild("HtmlView").gameObject.AddComponent<IMHtmlView>());
        cacheModules.Add(xmlSets.IMConfigType.PositionMemory, moudles.FindChild("PositionMemory").gameObject.AddComponent<PositionMain>());
        foreach (var module in cacheModules.Values)
        {
            module.gameObject.SetActive(false);
        }
        moudles.gameObject.SetActive(false);
        DebugEx.Log("InitModules End");
    }
    /// <summary>
    /// Finds the UI parts and hooks the scrollbar callback and the menu clicks. It then builds the
    /// modules and, when isNeedLoadConfigs is set, loads the code and config data before any map is
    /// read.
    /// </summary>
    void Awake()
    {
        Home = transform.FindChild("Home");
        Handle = Home.FindChild("Handle");
        Handle.gameObject.SetActive(false);


        vlScrollbar = Handle.gameObject.AddComponent<VerticalLayoutScrollbar>();
        vlScrollbar.HSpace = 0;
        vlScrollbar.OnRefreshItem = OnRefreshItem;
        itemTmp = Home.FindChild("tmp");
        itemTmp.gameObject.SetActive(false);
        introTemp = Home.FindChild("introTemp");
        introTemp.gameObject.SetActive(false);
        Head = Handle.FindChild("[Head]").GetComponent<Image>();
        Logo = Head.transform.FindChild("Logo").gameObject.AddComponent<WebImage>();
        headName = Head.transform.FindChild("Name").GetComponent<Text>();
        for (int i = 0; i < menuBtns.Length; i++)
        {
            // Copies the loop index so each listener keeps its own button number.
            int idx = i;
            menuBtns[i] = Head.transform.FindChild("Menu").FindChild("Button" + i).GetComponent<Button>();
            menuBtns[i].onClick.AddListener(() =>
            {
                OnClickMenu(idx);
            });
        }
        Progress = Head.transform.FindChild("Progress");
        rtProgress = Progress.FindChild("Image").GetComponent<RectTransform>();
        txtProgress = rtProgress.FindChild("Text").GetComponent<Text>();

        #region Load Modules
        InitModules();
        #endregion
        if (isNeedLoadConfigs)
        {
            GlobalUtility.GUFunc.InitFontSize();
            #region Load
            Codes.CodeHelper.Load();
            xmlSets.IntellModuleSets.Load();
            xmlSets.IntellModuleConfig.Load("IntellModuleConfig.xml.bytes");
            xmlSets.IntellModuleSetsEx.Load();
            #endregion
        }
    }
    /// <summary>
    /// Stays false until Start, so the OnEnable that Unity calls before Start returns at once.
    /// </summary>
    bool isInited = false;
    /// <summary>
    /// Resets curmenu and resolves the map, then shows its route list. If no map is found, curMap
    /// becomes null and every menu action then returns early.
    /// </summary>
    void OnEnable()
    {
        if (!isInited) return;
        curmenu = string.Empty;
        var curModuleName = AppMain.curModuleName;
        if (string.IsNullOrEmpty(curModuleName))
        {
            curMap = xmlSets.IntellModuleConfig.GetMap("IM.PIMemory");
        }
        else
        {
            curMap = xmlSets.IntellModuleConfig.GetMap(curModuleName);
        }

        if (curMap == null)
        {
            return;
        }
        EnterRoute();
    }
    /// <summary>
    /// Chooses by the text of the clicked button in curMap.menuNames, not by its position, so the
    /// map decides which button opens the route list, the intro or the community module. Any other
    /// text does nothing.
    /// </summary>
    void OnClickMenu(int idx)
    {
        if (curMap == null) return;
        if (curMap.menuNames[idx] == "路线")
        {
            EnterRoute();
        }
        else if (curMap.menuNames[idx] == "简介")
        {
            EnterIntro();
        }
        else if (curMap.menuNames[idx] == "社区")
        {
            EnterCommunity();
        }
    }

    /// <summary>
    /// Receives the visible row indices and their item transforms from the scrollbar. In route mode
    /// the index selects curMap.ids[idx], and rows whose line is missing keep their old content. In
    /// intro mode each item reloads the intro text.
    /// </summary>
    void OnRefreshItem(Dictionary<int, RectTransform> dic)
    {
        if (curMenu == "路线")
        {
            foreach (var idx in dic.Keys)
            {
                var line = xmlSets.IntellModuleConfig.GetLine(curMap.ids[idx]);
                if (line == null) continue;
                var imItem = dic[idx].GetComponent<IMHomeItem>();
                imItem.Enter(idx, line);
            }
        }
        else if (curMenu == "简介")
        {
            foreach (var idx in dic.Keys)
            {
                var imItem = dic[idx].GetComponent<IMIntroItem>();
                imItem.Enter();
            }
        }
    }

    /// <summary>
    /// Runs the first OnEnable once Awake has finished wiring the UI.
    /// </summary>
    private void Start()
    {
        if (!isInited)
        {
            isInited = true;
            OnEnable();
        }
    }

    /// <summary>
    /// Colours the current menu label in the map's head colour and the others gray, then replaces
    /// Handle's items for the new menu. Route mode creates enough IMHomeItem copies to cover the
    /// visible area; intro mode creates one IMIntroItem.
    /// </summary>
    void resetStart()
    {
        if (curMenu == "路线")
        {
            Progress.gameObject.SetActive(true);
            for (int i = 0; i < menuBtns.Length; i++)
            {
                Text txt = menuBtns[i].transform.GetComponentInChildren<Text>();
                if (txt != null)
                {
                    txt.color = curMenu == txt.text ? curMap.headColor : Color.gray;
                }
            }
            // DestroyImmediate removes the old items at once, before the new ones are parented to
            // Handle.
            foreach (var item in curHandleChilds)
            {
                DestroyImmediate(item);
            }
            curHandleChilds.Clear();
            var parentRect = Handle.GetComponent<RectTransform>();
            var parentCanvas = Handle.GetComponent<Canvas>();
            var parentAdjust = RectTransformUtility.PixelAdjustRect(parentRect, parentCanvas);
            var parentSize = new Vector2(parentAdjust.size.x, parentAdjust.size.y);
            var childRect = vlScrollbar.GetComponent<RectTransform>();
            var childCanvas = vlScrollbar.GetComponent<Canvas>();
            var childAdjust = RectTransformUtility.PixelAdjustRect(childRect, childCanvas);
            // Items per row come from Handle's width over the scrollbar's width; the scrollbar
            // sits on Handle itself, so this gives 1. Rows come from Handle's height over the
            // smallest row (one config, 160 pixels), plus two spare. Example: a 1000-pixel-high
            // Handle gives 1 * (6 + 2) = 8 items.
            int xItemCount = (int)(parentSize.x / childAdjust.size.x);
            int yItemCount = (int)(parentSize.y / (minHeadHeight + minChildHeight * 1 + vlScrollbar.HSpace)) + 2;
            int itemCount = xItemCount * yItemCount;
            for (int i = 0; i < itemCount; i++)
            {
                var go = GameObject.Instantiate(itemTmp.gameObject);
                go.SetActive(true);
                go.transform.SetParent(Handle, false);
                go.transform.position = Vector3.zero;
                go.AddComponent<IMHomeItem>();
                curHandleChilds.Add(go);
            }
        }
        else if (curMenu == "简介")
        {
            Progress.gameObject.SetActive(false);
            for (int i = 0; i < menuBtns.Length; i++)
            {
                Text txt = menuBtns[i].transform.FindChild("Text").GetComponent<Text>();
                if (txt != null)
                {
                    txt.color = curMenu == txt.text ? curMap.headColor : Color.gray;
                }
            }
            foreach (var item in curHandleChilds)
            {
                DestroyImmediate(item);
            }
            curHandleChilds.Clear();
            // Creates exactly one intro item.
            for (int i = 0, c = 1; i < c; i++)
            {
                var go = GameObject.Instantiate(introTemp.gameObject);
                go.SetActive(true);
                go.transform.SetParent(Handle, false);
                go.transform.position = Vector3.zero;
                go.AddComponent<IMIntroItem>();
                curHandleChilds.Add(go);
            }
        }
    }
    /// <summary>
    /// Switches to an intro list of one row, 60% of the screen high, and scrolls to the top. Does
    /// nothing when there is no map or the intro is already showing.
    /// </summary>
    public void EnterIntro()
    {
        if (curMap == null || curMenu == "简介")
        {
            return;
        }
        curMenu = "简介";
        List<float> vHeights = new List<float>();
        vHeights.Add(Screen.height * 0.6f);
        vlScrollbar.Heights = vHeights.ToArray();
        vlScrollbar.PixPos = 0;
        vlScrollbar.Refresh();
    }
    /// <summary>
    /// Loads the config data the map needs, shows Handle over the modules, paints the header from
    /// the map and labels the menu buttons. Setting curMenu rebuilds the items before the heights
    /// are computed. The scrollbar then gets one height per line that exists, and progress is
    /// recalculated.
    /// </summary>
    public void EnterRoute()
    {
        if (curMap == null || curMenu == "路线")
        {
            return;
        }

        xmlSets.IntellModuleConfig.LoadNeed(curMap.loads);
        Handle.gameObject.SetActive(true);
        moudles.gameObject.SetActive(false);
        Home.GetComponent<Image>().color = curMap.headColor;
        Logo.Name = curMap.headImage;
        headName.text = curMap.headName;
        Head.color = curMap.headColor;

            for (int i = 0; i < menuBtns.Length; i++)
            {
                if (i < curMap.menuNames.Length)
                {
                    menuBtns[i].gameObject.SetActive(true);
                    menuBtns[i].transform.FindChild("Text").GetComponent<Text>().text = curMap.menuNames[i];
                }
                else
                {
                    menuBtns[i].gameObject.SetActive(false);
                }
            }
        
        rtProgress.GetComponent<Image>().color = curMap.headColor;
        txtProgress.color = curMap.headColor;
        curMenu = "路线";
        List<float> vHeights = new List<float>();
        for (int i = 0; i < curMap.ids.Length; i++)
        {
            var line = xmlSets.IntellModuleConfig.GetLine(curMap.ids[i]);
            if (line == null) continue;
            // Example: a line with 4 configs gets 60 + 100 * 4 = 460 pixels.
            vHeights.Add(minHeadHeight + minChildHeight * line.listConfigs.Count);
        }
        vlScrollbar.Heights = vHeights.ToArray();
        vlScrollbar.PixPos = 0;
        vlScrollbar.Refresh();
        SetFinishPer();
    }
    /// <summary>
    /// Hides the list, shows the module host, and hands the line and config to the cached module
    /// for the config's type. If that type has no cached module, only the visibility change
    /// happens.
    /// </summary>
    public void EnterModule(xmlSets.IMCfgLine line, xmlSets.IMCfgBase bConfig)
    {
        Handle.gameObject.SetActive(false);
        moudles.gameObject.SetActive(true);
        IMMonoBase module;
        if (cacheModules.TryGetValue(bConfig.GetConfigType(), out module))
        {
            module.Enter(line,bConfig);
        }
    }
    /// <summary>
    /// curMap.community holds a line id at index 0 and a config id at index 1. The module opens
    /// only when both are found.
    /// </summary>
    public void EnterCommunity()
    {
        if (curMap == null)
        {
            return;
        }
        var line = xmlSets.IntellModuleConfig.GetLine(curMap.community[0]);
        if (line != null)
        {
            var bConfig = xmlSets.IntellModuleConfig.GetCfg(curMap.community[1]);
            if (bConfig != null)
            {
                EnterModule(line, bConfig);
            }
        }
    }
    void OnBack()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Returns from a module to the list. It shows Handle, refreshes the visible rows so finished
    /// states and video percentages update, and recomputes progress.
    /// </summary>
    public void OnChlidReturn()
    {
        Handle.gameObject.SetActive(true);
        moudles.gameObject.SetActive(false);
        vlScrollbar.Refresh();
        SetFinishPer();
    }
    void Update()
    {
        // Escape first closes any open module and returns to the list. From the list it
        // reactivates the main panel and hides this screen.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (moudles.gameObject.activeSelf)
            {
                foreach (var item in cacheModules.Values)
                {
                    item.gameObject.SetActive(false);
                }
                OnChlidReturn();
            }
            else
            {
                AppMain.SetMainPanelActive(true);
                gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Looks up the saved module settings for the current map's guid and returns null when there
    /// are none. Self and its curMap must already be set.
    /// </summary>
    public static xmlSets.IMSetModule GetCurModule()
    {
        xmlSets.IMSetModule setModule = null;
        if (xmlSets.IntellModuleSetsEx.dicSetModules.TryGetValue(Self.curMap.guid, out setModule))
        {
            return setModule;
        }
        return null;
    }

    /// <summary>
    /// One row of the route list: a title and up to maxCount config buttons for one line. Enter
    /// binds the row to a line and marks each config as open, finished or locked.
    /// </summary>
    public class IMHomeItem : MonoBehaviour
    {
        /// <summary>
        /// A row shows at most seven configs; any further configs in a line get no button.
        /// </summary>
        static int maxCount = 7;
        /// <summary>
        /// Name colours: red for open but unfinished, blue for finished, translucent dark gray for
        /// locked.
        /// </summary>
        static Color currented = new Color(1, 0, 0, 1);
        static Color finished = new Color(0, 0.4862745f, 0.7764706f, 1);
        static Color closed = new Color(0.2f, 0.2f, 0.2f, 0.2f);
        Text titleName;
        xmlSets.IMCfgLine line;
        int lineIdx;
        Button[] Items = new Button[maxCount];
        Text[] Name = new Text[maxCount];
        Text[] Index = new Text[maxCount];
        Image[] TagBg = new Image[maxCount];
        Text[] TagText = new Text[maxCount];
        void Awake()
        {
            titleName = transform.FindChild("head/Title").GetComponent<Text>();
            Transform body = transform.FindChild("body");
            for (int i = 0; i < maxCount; i++)
            {
                int idx = i;
                Items[i] = body.FindChild("Item" + i).gameObject.GetComponent<Button>();
                Items[i].onClick.AddListener(() =>
                {
                    OnSelect(idx);
                });
                Name[i] = Items[i].transform.FindChild("right/Name").GetComponent<Text>();
                Index[i] = Items[i].transform.FindChild("left/Text").GetComponent<Text>();
                TagBg[i] = Items[i].transform.FindChild("Tag").GetComponent<Image>();
                TagText[i] = TagBg[i].transform.FindChild("Text").GetComponent<Text>();
            }
        }
        /// <summary>
        /// Guid of the first config of the map's first line; IsOpen treats this config as open.
        /// </summary>
        public string GetFirst()
        {
            var line = xmlSets.IntellModuleConfig.GetLine(IntellModuleHome.Self.curMap.ids[0]);
            return line.listConfigs[0].guid;
        }
        /// <summary>
        /// A config is open if it is the map's first config or if the config before it is finished.
        /// For a line's first config, that is the last config of the previous line in curMap.ids,
        /// and a missing or empty previous line counts as open. Example: config 2 of a line opens
        /// once config 1 is finished.
        /// </summary>
        public bool IsOpen(xmlSets.IMCfgLine line, int idx)
        {
            var bConfig = line.listConfigs[idx];
            if (GetFirst() == bConfig.guid) return true;

            if (idx == 0)
            {
                var freLine = xmlSets.IntellModuleConfig.GetLine(IntellModuleHome.Self.curMap.ids[lineIdx - 1]);
                if (freLine == null || freLine.listConfigs.Count == 0) return true;
                var freItem = freLine.listConfigs[freLine.listConfigs.Count - 1];
                return freItem.IsFinish();
            }
            else
            {
                return line.listConfigs[idx - 1].IsFinish();
            }
        }
        /// <summary>
        /// Ignores taps on indices beyond the line's configs and on locked configs.
        /// </summary>
        void OnSelect(int idx)
        {
            if (idx >= 0 && idx < line.listConfigs.Count)
            {
                var bConfig = line.listConfigs[idx];
                if (!IsOpen(line, idx))
                {
                    return;
                }
                IntellModuleHome.Self.EnterModule(line, bConfig);
            }
        }
        /// <summary>
        /// Video configs show their completion percentage after the name. The title turns gray when
        /// no config in the line is open.
        /// </summary>
        public void Enter(int idx, xmlSets.IMCfgLine line)
        {
            this.line = line;
            titleName.text = line.name;
            lineIdx = idx;
            bool hasOne = false;
            xmlSets.IMCfgGeneral general = xmlSets.IntellModuleConfig.imCfgGeneral;
            for (int i = 0; i < maxCount; i++)
            {
                if (i < line.listConfigs.Count)
                {
                    Items[i].gameObject.SetActive(true);
                    var bConfig = line.listConfigs[i];
                    if (bConfig.GetConfigType() == xmlSets.IMConfigType.Video)
                    {
                        var videoC = bConfig as xmlSets.IMCfgVideo;
                        Name[i].text = string.Format("{0}（{1}%）", bConfig.name, videoC.GetCompletion());
                    }
                    else
                    {
                        Name[i].text = bConfig.name;
                    }
                    Index[i].text = (i + 1).ToString();
                    // An empty tag falls back to general.tags chosen by config type, wrapping with
                    // modulo; for example, type value 5 with three tags picks tags[2].
                    TagText[i].text = bConfig.tag == string.Empty ? general.tags[((int)bConfig.GetConfigType()) % general.tags.Length] : bConfig.tag;
                    if (IsOpen(line, i))
                    {
                        if (bConfig.IsFinish())
                            Name[i].color = finished;
                        else
                            Name[i].color = currented;
                        // Tag colours cycle through the first four general colours by config type.
                        TagBg[i].color = general.colors[(int)bConfig.GetConfigType() % 4];
                        Index[i].color = new Color(0.58f, 0.58f, 0.58f, 1);
                        hasOne = true;
                    }
                    else
                    {
                        Name[i].color = closed;
                        TagBg[i].color = closed;
                        Index[i].color = closed;
                    }
                }
                else
                {
                    Items[i].gameObject.SetActive(false);
                }
            }
            if (hasOne)
            {
                titleName.text = line.name;
                titleName.color = Color.black;
            }
            else
            {
                titleName.color = closed;
            }
        }
    }
    /// <summary>
    /// The single intro row; Enter copies the current map's intro text into its info label.
    /// </summary>
    public class IMIntroItem : MonoBehaviour
    {
        Text info;
        void Awake()
        {
            info = transform.FindChild("info").GetComponent<Text>();
        }
        public void Enter()
        {
            var map = IntellModuleHome.Self.curMap;
            info.text = map.introInfo;
        }
    }
}
