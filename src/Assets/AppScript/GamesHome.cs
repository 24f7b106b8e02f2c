/*
 * Hosts the game menu. Awake adds each game component to its child object under a fixed key,
 * collects the logo sprites into the shared dicLogos, and creates the GamesOver screen. Each time
 * the object is enabled, Enter picks the game whose key is AppMain.curModuleName and fills in the
 * title, logo, rule and best score. BeginGame then hides the home panel and starts curGame. Escape
 * steps back from a running game or the result screen to home, and from home it closes the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GamesHome : MonoBehaviour
{
	/// <summary>
	/// item 游戏的logo
	/// </summary>
	public static Dictionary<string, Sprite> dicLogos = new Dictionary<string, Sprite>();
    #region [单例]
    private static GamesHome _This;
    public static GamesHome Self // instance
    {
        get
        {
            return _This;
        }
    }
    /// <summary>
    /// Unity runs this when the component is created, so Self gives the latest instance, which
    /// GamesOver uses to return here.
    /// </summary>
    private GamesHome() { _This = this; }
    #endregion

    public bool IsOpenTest = false;

    private Image Logo;
    private Image Head;
    private Text headName;

    private Text History;
    private Text rule;
    private Transform Home;
    private Dictionary<string, BaseGame> dicGames = new Dictionary<string, BaseGame>();
    private GamesOver over;

    public BaseGame curGame = null;
    


    void Awake()
    {
        #region [GamesHome]

        Head = transform.FindChild("[Head]").GetComponent<Image>();
        Logo = Head.transform.FindChild("Logo").GetComponent<Image>();
        headName = Head.transform.FindChild("Name").GetComponent<Text>();

        Home = transform.FindChild("Home");
        History = Home.FindChild("History").GetComponent<Text>();
        rule = Home.FindChild("Rule").GetComponent<Text>();
        var begin = Home.FindChild("Start").GetComponent<Button>();
        begin.onClick.AddListener(BeginGame);
        var Logos = transform.FindChild("Logos");
        Image[] imgs = Logos.GetComponentsInChildren<Image>();
        // Keys are the Image object names, which are looked up by each game's SaveName.
        // Dictionary.Add throws on a repeated name, and because the dictionary is static its
        // entries outlive this instance.
        for (int i = 0; i < imgs.Length; i++)
        {
            dicLogos.Add(imgs[i].name, imgs[i].sprite);
        }
        Logos.gameObject.SetActive(false);
        #endregion
        #region [GameOver]
        over = transform.FindChild("Over").gameObject.AddComponent<GamesOver>();
        over.gameObject.SetActive(false);

        #endregion
        var games = transform.FindChild("Games");
        // Adding the components here runs their constructors, so each game's Self points at the
        // instance stored under its key.
        dicGames.Add("Game.NewFound", games.FindChild("Game.NewFound").gameObject.AddComponent<NewFoundGame>());//第一题：新发现
        dicGames.Add("Game.BoxMemory", games.FindChild("Game.BoxMemory").gameObject.AddComponent<BoxMemoryGame>());//第二题：方块速记游戏
        dicGames.Add("Game.MagicWall", games.FindChild("Game.MagicWall").gameObject.AddComponent<MagicWallGame>());//第三题：魔方墙（x分钟）
        dicGames.Add("Game.StroopTest", games.FindChild("Game.StroopTest").gameObject.AddComponent<StroopTestGame>());//第四题：Stroop颜色词语测试
        foreach (var game in dicGames.Values)
        {
            game.gameObject.SetActive(false);
        }
        // When set, Enter shows the Stroop test whatever module was chosen before.
        if (IsOpenTest)
        {
            AppMain.curModuleName = "Game.StroopTest";
        }
    }

    public void BeginGame()
    {
        // Nothing starts if no game has been chosen for the current module.
        if (curGame != null)
        {
            Home.gameObject.SetActive(false);
            curGame.Enter();
        }
    }
    public void ReturnHome()
    {
        Enter();
    }
    #region [按钮]
    
    void OnClose()
    {
        AppMain.SetMainPanelActive(true);
        gameObject.SetActive(false);
    }


    void OnAgin()
    {
        BeginGame();
    }

    #endregion
    void Start()
    {
        GlobalUtility.GUFunc.ChangeFontSize(gameObject);
    }

    /// <summary>
    /// Unity calls this after Awake, so every activation refreshes the panel for the current
    /// module.
    /// </summary>
    void OnEnable()
    {
        Enter();
    }

    public void Enter()
    {
        Home.gameObject.SetActive(true);

        // For an unknown key, curGame keeps whatever value it had before.
        if (dicGames.ContainsKey(AppMain.curModuleName))
        {
            curGame = dicGames[AppMain.curModuleName];

            headName.text = curGame.Name;
            if (dicLogos.ContainsKey(curGame.SaveName))
            {
                Logo.sprite = dicLogos[curGame.SaveName];
            }
            rule.text = curGame.Rule;
            var data = xmlSets.GamesSets.GetData(curGame.SaveName);
            History.text = "历史最佳成绩：" + data.score;
        }
        else
        {
            Debug.LogError("游戏模块加载失败:" + AppMain.curModuleName);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // A hidden home panel means a game or the result screen is showing, so all of them are
            // hidden before going back.
            if (!Home.gameObject.activeSelf)
            {
                foreach (var game in dicGames.Values)
                {
                    game.gameObject.SetActive(false);
                }
                over.gameObject.SetActive(false);
                ReturnHome();
            }
            else
            {
                OnClose();
            }
        }
    }
}
