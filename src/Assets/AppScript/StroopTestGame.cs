/*
 * Runs a timed Stroop test in which a color word is shown in a different ink color and the player
 * taps the button for the ink. Awake builds one fixed button per color. Enter resets the score and
 * the clock and shows the first word. A correct tap scores and shows the next word at once. A
 * wrong tap shows a marker and ends the game after one second. Update counts down from maxTime and
 * ends the game when it runs out, pausing while isWaitting is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class StroopTestGame : BaseGame
{
	#region [Singleton]
	
	private static StroopTestGame _This;

    public static StroopTestGame Self
	{ 
		get { return _This; }
	}

    private StroopTestGame() { _This = this; }
	#endregion

    /// <summary>
    /// colorNames and colors are parallel: an index means the same color in both, and buttons,
    /// words and rightColor all use these indices.
    /// </summary>
    private static string[] colorNames = new string[] { "红", "黄", "蓝", "绿" };
    private static Color[] colors = new Color[] { Color.red, Color.yellow, Color.blue, Color.green };
    private Transform tmp;
    private Text textWord;
    private Text textTime;
    private Text textScore;
    public Transform tmpWorng;
    public bool isWaitting = false;

	/// <summary>
	/// 游戏时间(秒)
	/// </summary>
	private float maxTime = 30;

	/// <summary>
	/// 开始时间
	/// </summary>
	private float startTime;

	/// <summary>
	/// 文字颜色(正确答案)
	/// </summary>
	private int rightColor;

	public override string Name
	{
		get { return "Stroop颜色词语测试"; }
	}

	public override string Rule
	{
		get { return "30秒内点出文字的颜色（不是文字的意思），点错游戏结束"; }
	}

    void Awake()
    {
		base.Awake();
        textWord = transform.FindChild("Word").GetComponent<Text>();
        textTime = transform.FindChild("Time").GetComponent<Text>();
        textScore = transform.FindChild("Score").GetComponent<Text>();
        tmpWorng = transform.FindChild("tmpWorng");
        tmpWorng.gameObject.SetActive(false);
        var handle = transform.FindChild("handle").GetComponent<GridLayoutGroup>();
        tmp = transform.FindChild("tmp");
        tmp.gameObject.SetActive(false);
        for (int i = 0; i < colors.Length; i++)
        {
            GameObject go = GameObject.Instantiate(tmp.gameObject);
            go.SetActive(true);
            go.transform.SetParent(handle.transform, false);
            // Buttons keep their color for the whole game; only the word and its ink change each
            // round.
            go.AddComponent<StroopTestGameItem>().Enter(i);
        }
    }

    void Start()
    {
        GlobalUtility.GUFunc.ChangeFontSize(gameObject);
    }

	/// <summary>
	/// 当被点击选中的时候
	/// </summary>
    public void OnSelect(StroopTestGameItem item)
    {
        // A correct tap does not set isWaitting, so the next word appears at once and the clock
        // keeps running.
        if (item.Idx == rightColor)
        {
			Score++;
			textScore.text = "当前分数：" + Score;
			SetNext();
        }
        else
        {
            // Stops Update's countdown and blocks further taps during the one-second delay.
            isWaitting = true;
            tmpWorng.SetParent(item.transform, false);
            tmpWorng.gameObject.SetActive(true);
            Invoke("EnterOver", 1f);
        }
    }
	
    private void EnterOver()
    {
        isWaitting = false;
        gameObject.SetActive(false);
        GamesOver.Self.Enter();
    }

	void Update()
	{
		if (isWaitting)
		{
			return;
		}
		// Time.time is seconds since startup, so with startTime 12 and Time.time 30, leftTime is
		// 30 - 18 = 12.
		float leftTime = maxTime - (Time.time - startTime);
		if (leftTime <= 0)
		{
			EnterOver();
		}
		else
		{
			// Rounded up, so 0.2 seconds left still shows 1.
			textTime.text = "剩余时间：" + Mathf.CeilToInt(leftTime);
		}
	}

    /// <summary>
    /// 下一个词: 词义和颜色不同
    /// </summary>
    private void SetNext()
    {
        int word = Random.Range(0, colors.Length);
        // Adding an offset of 1..3 modulo 4 always gives a different color: word 2 plus 3 gives 5
        // % 4 = 1, and the offset never reaches 4, so it never lands back on word.
        rightColor = (word + Random.Range(1, colors.Length)) % colors.Length;
        textWord.text = colorNames[word];
        textWord.color = colors[rightColor];
    }
	
	public override void Enter()
	{
		gameObject.SetActive(true);
		// Clears the wrong-answer marker left over from a previous game.
		tmpWorng.gameObject.SetActive(false);
		Score = 0;
		textScore.text = "当前分数：0";
		startTime = Time.time;
		SetNext();
	}

    public class StroopTestGameItem : MonoBehaviour
    {
        public int Idx;

        void Awake()
        {
            transform.GetComponent<Button>().onClick.AddListener(OnSelect);
        }
        void OnSelect()
        {
            if (StroopTestGame.Self.isWaitting)
            {
                return;
            }
            StroopTestGame.Self.OnSelect(this);
        }
        public void Enter(int idx)
        {
            Idx = idx;
            transform.GetComponent<Image>().color = colors[idx];
            transform.FindChild("Text").GetComponent<Text>().text = colorNames[idx];
        }
    }
}
