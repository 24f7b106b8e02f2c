/*
 * Runs a spot-the-difference game on two grids of maxCount cells. Each index holds the same colour
 * in both grids, except one index whose bottom cell takes the next palette colour. A click on
 * either grid sends its index to OnSelect. The right index scores and starts a new round with a
 * shorter time limit; a wrong one costs a life. Update drains the timer bar each frame, and
 * running out of time or lives hands over to GamesOver. Enter resets score, lives and icons before
 * the first round.
 */
using UnityEngine;
using UnityEngine.UI;

public class MagicWallGame : BaseGame
{
	#region [Singleton]
	
	private static MagicWallGame _This;

    public static MagicWallGame Self
	{ 
		get { return _This; }
	}

    private MagicWallGame() { _This = this; }
	#endregion

    private  GridLayoutGroup handleTop;
    private  GridLayoutGroup handleBottom;
    private  Transform tmp;
    public Color[] normalColors = new Color[] { Color.black, Color.blue, Color.cyan, Color.gray, Color.green, 
                                                Color.grey, Color.magenta, Color.red, Color.yellow };
    private static int maxCount = 36;
    private static int maxHP = 3;
    /// <summary>
    /// Awake fills each array with one item per grid cell, in child order, so array index equals
    /// cell index.
    /// </summary>
    private MagicWallGameItem[] itemsTop = new MagicWallGameItem[maxCount];
    private MagicWallGameItem[] itemsBottom = new MagicWallGameItem[maxCount];
    Transform[] HPs = new Transform[maxHP];
    /// <summary>
    /// Index of the cell that differs this round.
    /// </summary>
    private int rightPosition;
    public bool isWaitting = false;

    RectTransform rtTime;
    RectTransform rtProtime;

    private Text textScore;
	
	/// <summary>
	/// 最大剩余时间
	/// </summary>
	private float maxTime = 20;
	
	/// <summary>
	/// 最小剩余时间
	/// </summary>
	private float minTime = 3;
	
	/// <summary>
	/// 当前剩余时间
	/// </summary>
	private float remainingTime;
	
	/// <summary>
	/// 当前时间
	/// </summary>
	private float curTime;
	
	/// <summary>
	/// 当前
	/// </summary>
	private int curHP;
	/// <summary>
	/// 最大长度
	/// </summary>
	private float maxLen;

	public override string Name
	{
		get { return "魔方墙"; }
	}

	public override string Rule
	{
		get { return "找出不同颜色的方块"; }
	}

    void Awake()
    {
		base.Awake();
        // HP icons are found by the names HP0, HP1 and HP2 under Panel2.
        var left = transform.FindChild("Left");
        for (int i = 0; i < maxHP; i++)
        {
            var hpName = "HP" + i;
            HPs[i] = left.FindChild("Panel2").FindChild(hpName);
        }
        rtTime = left.FindChild("Panel1").FindChild("time").GetComponent<RectTransform>();
        rtProtime = rtTime.FindChild("pro").GetComponent<RectTransform>();
        textScore = left.FindChild("Panel3").FindChild("Score").GetComponent<Text>();

        var right = transform.FindChild("Right");
        handleTop = right.FindChild("handleTop").GetComponent<GridLayoutGroup>();
        handleBottom = right.FindChild("handleBottom").GetComponent<GridLayoutGroup>();
        tmp = right.FindChild("itemTmp");
        tmp.gameObject.SetActive(false);
        for (int i = 0; i < maxCount; i++)
        {
            GameObject go = GameObject.Instantiate(tmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handleTop.transform, false);
            itemsTop[i] = go.AddComponent<MagicWallGameItem>();

            GameObject goBottom = GameObject.Instantiate(tmp.gameObject);
            goBottom.SetActive(true);
            goBottom.transform.SetParent(handleBottom.transform, false);
            itemsBottom[i] = goBottom.AddComponent<MagicWallGameItem>();
        }
    }

    void Start()
    {
        GlobalUtility.GUFunc.ChangeFontSize(gameObject);

        // sqrt(36) gives 6 columns. The cell side is the top grid's shorter side minus 20, divided
        // by 6: a shorter side of 620 gives 100. The bottom grid reuses that size.
        handleTop.constraintCount = (int)System.Math.Sqrt(maxCount);
        var rt = handleTop.GetComponent<RectTransform>();
        float dis = rt.rect.size.x < rt.rect.size.y ? rt.rect.size.x : rt.rect.size.y;
        float wd = (dis - 20) / handleTop.constraintCount;
        handleTop.cellSize = new Vector2(wd, wd);
        handleBottom.cellSize = new Vector2(wd, wd);
        var rtLeft = transform.FindChild("Left").GetComponent<RectTransform>();
        // Full height of the time bar.
        maxLen = rtLeft.rect.size.y * 0.5f - 22;
    }
	
	/// <summary>
	/// 当被点击选中的时候
	/// </summary>
	/// <param name="idx">Idx.</param>
    public void OnSelect(int idx)
    {
        if (rightPosition == idx)
        {
			Score++;
			SetScore();
			SetNext();
        }
        else
        {
			// Lives go from 3 to 2, hiding HP2, then from 2 to 1, hiding HP1. The third miss ends
			// the game, so HP0 stays shown.
			if ((--curHP) > 0)
			{
				HPs[curHP].gameObject.SetActive(false);
			}
			else
			{
				//游戏结束
				EnterOver();
			}
        }
    }
    private void CloseWaitting()
    {
        isWaitting = false;
    }
	
    private void EnterOver()
    {
        gameObject.SetActive(false);
        GamesOver.Self.Enter();
    }


    /// <summary>
    /// 获得一种不同的颜色
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    private Color GetDifferentColor(int idx)
    {
        // The index wraps back to the start: with nine colours, index 8 gives index 0. In the
        // default palette, neighbouring entries always differ.
        idx++;
        if (idx >= normalColors.Length)
        {
            idx = 0;
        }
        return normalColors[idx];
    }
	
	/// <summary>
	/// 设置剩余时间
	/// </summary>
	private void SetRemainingTime()
	{
		// The limit drops 0.5 s per point and is floored at minTime: a score of 10 gives 15 s, and
		// from 34 on it is 3 s.
		remainingTime = maxTime - Score * 0.5f;
		if (remainingTime < minTime)
		{
			remainingTime = minTime;
		}
		
		curTime = Time.time;
	}

	void Update()
	{
		// Runs each frame while active. EnterOver deactivates the object, which stops these
		// checks.
		float leftTime = remainingTime - (Time.time - curTime);
		if (leftTime <= 0)
		{
			rtProtime.sizeDelta = new Vector2(rtProtime.sizeDelta.x, 0);
			EnterOver();
		}
		else
		{
			// Bar height scales with the share of time left: 5 s left of 15 gives one third of
			// maxLen.
			rtProtime.sizeDelta = new Vector2(rtProtime.sizeDelta.x, leftTime / remainingTime * maxLen);
		}
	}

    /// <summary>
    /// 下一组
    /// </summary>
    private void SetNext()
    {
        SetRemainingTime();
        // The integer overload excludes the upper bound, so the index is 0 to 35.
        rightPosition = UnityEngine.Random.Range(0, maxCount);

        for (int i = 0; i < maxCount; i++)
        {
            var randomColor = Random.Range(0, normalColors.Length);
            // Top and bottom share the colour at each index, so the only mismatch is at
            // rightPosition. Both grids pass the same index, so clicking either cell there scores.
            itemsTop[i].Enter(i, normalColors[randomColor]);
            if (i == rightPosition)
            {
                itemsBottom[i].Enter(i, GetDifferentColor(randomColor));
            }
            else
            {
                itemsBottom[i].Enter(i, normalColors[randomColor]);
            }
        }
    }
	
	/// <summary>
	/// 设置分数
	/// </summary>
	void SetScore()
	{
		textScore.text = "分数\n" + Score;
	}
	
	public override void Enter()
	{
		gameObject.SetActive(true);
		
		Score = 0;
		SetScore();
		curHP = maxHP;
		// SetNext overwrites this and stamps curTime, so Update times the round from that call.
		remainingTime = maxTime;
		for (int i = 0; i < maxHP; i++)
		{
			HPs[i].gameObject.SetActive(true);
		}

		SetNext();
	}

    /// <summary>
    /// A cell in either grid: it holds its colour and index and forwards clicks unless the game is
    /// waiting.
    /// </summary>
    public class MagicWallGameItem : MonoBehaviour
    {
        private int Idx;
        private Image Img;

        void Awake()
        {
            Img = transform.gameObject.GetComponent<Image>();
            transform.GetComponent<Button>().onClick.AddListener(OnSelect);
        }
        void OnSelect()
        {
            if (MagicWallGame.Self.isWaitting)
            {
                return;
            }
            MagicWallGame.Self.OnSelect(this.Idx);
        }
        public void Enter(int idx, Color c)
        {
            Idx = idx;
            Img.color = c;
        }
    }
}
