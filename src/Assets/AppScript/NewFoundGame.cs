/*
 * Runs a memory game in which each round adds one symbol to the screen and the player must tap the
 * symbol that was just added. Awake builds one button per symbol in a grid. Enter fills unused
 * from GetRandomNumbers and starts the first round. Each SetNext moves one random entry from
 * unused to shown and lays every shown symbol out in a fresh random order. A tap goes from
 * NewFoundGameItem to OnSelect. isWaitting blocks further taps until the next round is laid out or
 * the game ends. A wrong tap ends the game, and so does a correct tap once unused is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class NewFoundGame : BaseGame
{
	#region [Singleton]
	
	private static NewFoundGame _This;
	
	public static NewFoundGame Self
	{ 
		get { return _This; }
	}
	
	/// <summary>
	/// Records the instance so items can reach it through Self; if several are constructed, the
	/// last one wins.
	/// </summary>
	private NewFoundGame(){_This = this;}
	
	#endregion

    /// <summary>
    /// 图案, 每轮多出一个
    /// </summary>
    private static string[] symbols = new string[] { "日", "月", "山", "水", "火", "木", "金", "土", "风", "云",
                                                     "雨", "雪", "花", "草", "鸟", "鱼", "马", "牛", "羊", "龙" };
    /// <summary>
    /// Grid column count; Start sizes the cells from it.
    /// </summary>
    private static int column = 4;
    private GridLayoutGroup handle;
    private Transform tmp;
    /// <summary>
    /// One item per symbol, built once in Awake; rounds only refill, show or hide them.
    /// </summary>
    private NewFoundGameItem[] items = new NewFoundGameItem[symbols.Length];
    /// <summary>
    /// 已出现的图案
    /// </summary>
    private List<int> shown = new List<int>();
    /// <summary>
    /// 还没出现的图案
    /// </summary>
    private List<int> unused;
    /// <summary>
    /// 本轮新出现的图案
    /// </summary>
    private int newSymbol;
    public bool isWaitting = false;
    public Transform tmpRight;
    public Transform tmpWorng;
    private Text textScore;

	public override string Name
	{
		get { return "新发现"; }
	}

	public override string Rule
	{
		get { return "每轮会多出一个新图案（位置会打乱），点出新出现的那个，点错游戏结束"; }
	}

    void Awake()
    {
		base.Awake();
        handle = transform.FindChild("handle").GetComponent<GridLayoutGroup>();
        tmp = transform.FindChild("tmp");
        tmp.gameObject.SetActive(false);
        tmpRight = transform.FindChild("tmpRight");
        tmpRight.gameObject.SetActive(false);
        tmpWorng = transform.FindChild("tmpWorng");
        tmpWorng.gameObject.SetActive(false);
        textScore = transform.FindChild("Score").GetComponent<Text>();
        for (int i = 0; i < items.Length; i++)
        {
            GameObject go = GameObject.Instantiate(tmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle.transform, false);
            items[i] = go.AddComponent<NewFoundGameItem>();
        }
    }

    void Start()
    {
        GlobalUtility.GUFunc.ChangeFontSize(gameObject);
        // Integer division: on a 1080-pixel screen, (1080-100)/4 = 245, so each cell is 245
        // square; the subtracted 100 pixels are not given to cells.
        float wd = (Screen.width - 100) / column;
        handle.cellSize = new Vector2(wd, wd);
        handle.constraintCount = column;
    }

    /// <summary>
    /// 当被点击选中的时候
    /// </summary>
    public void OnSelect(NewFoundGameItem item)
    {
        // Set before judging, so a second tap during the 0.5 s or 1 s delay is dropped; SetNext or
        // EnterOver clears it.
        isWaitting = true;
        if (item.Symbol == newSymbol)
        {
            Score++;
            textScore.text = "当前分数：" + Score;
            // The single marker object is reparented onto the tapped item so it overlays that
            // cell; SetNext hides it again.
            tmpRight.SetParent(item.transform, false);
            tmpRight.gameObject.SetActive(true);
            //图案都出现过了就结束
            Invoke(unused.Count > 0 ? "SetNext" : "EnterOver", 0.5f);
        }
        else
        {
            tmpWorng.SetParent(item.transform, false);
            tmpWorng.gameObject.SetActive(true);
            Invoke("EnterOver", 1f);
        }
    }

    private void EnterOver()
    {
        isWaitting = false;
        // Hides the game before GamesOver takes over; Enter must run again to restart.
        gameObject.SetActive(false);
        GamesOver.Self.Enter();
    }

    /// <summary>
    /// 下一轮: 多出一个新图案, 打乱位置
    /// </summary>
    private void SetNext()
    {
        tmpRight.gameObject.SetActive(false);
        tmpWorng.gameObject.SetActive(false);
        // Random.Range with int bounds excludes the upper bound, so the index is valid while
        // unused is non-empty, which OnSelect checks before scheduling another round.
        int randomIdx = Random.Range(0, unused.Count);
        newSymbol = unused[randomIdx];
        unused.RemoveAt(randomIdx);
        shown.Add(newSymbol);

        // lsIdx holds positions into shown; each visible item draws one random entry and removes
        // it, so no entry is used twice in a round.
        List<int> lsIdx = GlobalUtility.GUFunc.GetRandomNumbers(shown.Count);
        for (int i = 0; i < items.Length; i++)
        {
            if (i < shown.Count)
            {
                randomIdx = Random.Range(0, lsIdx.Count);
                items[i].Enter(shown[lsIdx[randomIdx]]);
                lsIdx.RemoveAt(randomIdx);
            }
            // Items past shown.Count are hidden: in round 3, items 0 to 2 show the three symbols
            // and items 3 to 19 are hidden.
            items[i].gameObject.SetActive(i < shown.Count);
        }
        isWaitting = false;
    }
	
	public override void Enter()
	{
		gameObject.SetActive(true);
        // Both lists are rebuilt so the game can be replayed after GamesOver.
        shown.Clear();
        unused = GlobalUtility.GUFunc.GetRandomNumbers(symbols.Length);
        Score = 0;
        textScore.text = "当前分数：0";
		SetNext();
	}

    public class NewFoundGameItem : MonoBehaviour
    {
        public int Symbol;
        private Text Txt;

        void Awake()
        {
            Txt = transform.FindChild("Text").GetComponent<Text>();
            transform.GetComponent<Button>().onClick.AddListener(OnSelect);
        }
        void OnSelect()
        {
            if (NewFoundGame.Self.isWaitting)
            {
                return;
            }
            NewFoundGame.Self.OnSelect(this);
        }
        public void Enter(int symbol)
        {
            Symbol = symbol;
            // Symbol indexes the outer static symbols array, so it must lie in 0..19.
            Txt.text = symbols[symbol];
        }
    }
}
