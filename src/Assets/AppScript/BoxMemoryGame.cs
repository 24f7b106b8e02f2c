/*
 * Runs a memory game on a UI grid. SetNext grows the grid, marks some cells as targets, shows them
 * blue and then flips them to green. The player must then click every target. OnSelect is called
 * by each cell, adds hits to Score, and either schedules the next, larger round or, on a miss,
 * shows the wrong marker and hands over to GamesOver. The cells share isWaitting with the game,
 * which blocks their clicks during reveals and transitions. Enter must run before play, because it
 * sets the starting size and rebuilds the cells.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class BoxMemoryGame : BaseGame
{
	#region [Singleton]
	
	private static BoxMemoryGame _This;
	
	public static BoxMemoryGame Self
	{ 
		get { return _This; }
	}
	
	/// <summary>
	/// Unity runs this constructor when the component is added, so Self returns the latest
	/// instance; the cells reach the game through it.
	/// </summary>
	private BoxMemoryGame(){_This = this;}
	
	#endregion
	
    private  GridLayoutGroup handle;
    private  Transform tmp;
    private static int maxCount = 20;
    private int curXIdx;
    private int curYIdx;
    private HashSet<int> usedPosition = new HashSet<int>();
    private bool[] rightPosition;
    /// <summary>
    /// Number of targets this round; once usedPosition holds this many hits, the round ends.
    /// </summary>
    private int needRight;
    public bool isWaitting = false;
    public Transform tmpRight;
    public Transform tmpWorng;
    private Text textScore;

	public override string Name
	{
		get { return "速记方块"; }
	}

	public override string Rule
	{
		get { return "记忆蓝色方格的位置"; }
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
    }

    void Start()
    {
        GlobalUtility.GUFunc.ChangeFontSize(gameObject);
        // This is integer division: a width of 1080 with 3 columns gives 980/3 = 326 before
        // conversion to float.
        float wd = (Screen.width - 100) / curXIdx;
        handle.cellSize = new Vector2(wd, wd);
    }

    /// <summary>
    /// 当被点击选中的时候
    /// </summary>
    /// <param name="idx">Idx.</param>
    public  void OnSelect(int idx)
    {
        // Clicking a cell that was already hit is ignored, so it neither scores nor counts twice.
        if (usedPosition.Contains(idx))
        {
            return;
        }

        if (rightPosition[idx])
        {
			Score++;
            usedPosition.Add(idx);
            // The round is complete: lock input, place the tick on the last cell and start the
            // next round after 0.5 s.
            if (needRight <= usedPosition.Count)
            {
                isWaitting = true;
                tmpRight.gameObject.SetActive(true);
                tmpRight.SetParent(handle.transform.GetChild(idx), false);
                Invoke("SetNext", 0.5f);
            }
            textScore.text = "当前分数：" + Score;
        }
        else
        {
            // A miss locks input, marks the cell and ends the game after 1 s.
            tmpWorng.SetParent(handle.transform.GetChild(idx), false);
            tmpWorng.gameObject.SetActive(true);
            isWaitting = true;
            Invoke("EnterOver", 1f);
        }
    }

    private void EnterOver()
    {
        isWaitting = false;
        gameObject.SetActive(false);
        GamesOver.Self.Enter();
    }
    private void OpenWaitting()
    {
        isWaitting = false;
    }

    /// <summary>
    /// 下一套
    /// </summary>
    private void SetNext()
    {
        tmpRight.gameObject.SetActive(false);
        tmpWorng.gameObject.SetActive(false);
        // Input stays locked for 1.5 s while the new targets are shown and turn green.
        isWaitting = true;
        Invoke("OpenWaitting", 1.5f);
        // The shorter side grows by one, and the target count equals the new side. Starting from
        // Enter's 3x2, the first round is 3x3 with 3 targets, then 4 columns by 3 rows with 4,
        // then 4x4 with 4.
        if (curXIdx > curYIdx)
        {
            needRight = ++curYIdx;
        }
        else
        {
            needRight = ++curXIdx;
        }
        //宽和高都不超过
        if (curXIdx > maxCount)
        {
            curXIdx = maxCount;
        }
        if (curYIdx > maxCount)
        {
            curYIdx = maxCount;
        }
        float wd = (Screen.width - 100) / curXIdx;
        handle.cellSize = new Vector2(wd, wd);
        handle.constraintCount = curXIdx;

        //补充节点
        while (handle.transform.childCount < curXIdx * curYIdx)
        {
            GameObject go = GameObject.Instantiate(tmp.gameObject);
            go.SetActive(true);
            go.AddComponent<BoxMemoryGameItem>();

            go.transform.SetParent(handle.transform, false);
        }

        //设置颜色
        rightPosition = new bool[curXIdx * curYIdx];
        List<int> lsIdx = GlobalUtility.GUFunc.GetRandomNumbers(rightPosition.Length);
        // Each pick removes its list entry, so the same entry cannot be drawn twice.
        for (int i = 0; i < needRight; i++)
        {
            int randomIdx = Random.Range(0, lsIdx.Count);
            rightPosition[lsIdx[randomIdx]] = true;
            lsIdx.RemoveAt(randomIdx);
        }
        //高亮
        for (int i = 0; i < rightPosition.Length; i++)
        {
            // Each cell learns its index here, and that is the index it passes back to OnSelect.
            var item = handle.transform.GetChild(i).GetComponent<BoxMemoryGameItem>();
            item.Enter(i, rightPosition[i]);
        }
        usedPosition.Clear();
    }
	
	public override void Enter()
	{
		gameObject.SetActive(true);
		curXIdx = 3;
		curYIdx = 2;
		// The markers are moved back under the game first; otherwise they would be destroyed along
		// with the cell they sit on.
		tmpRight.SetParent(transform, false);
		tmpWorng.SetParent(transform, false);
		// DestroyImmediate is needed because Destroy defers removal to the end of the frame, so
		// childCount would not drop and this loop would never end.
		while (handle.transform.childCount > 0)
		{
			GameObject.DestroyImmediate(handle.transform.GetChild(0).gameObject);
		}
        Score = 0;
        textScore.text = "当前分数：0";
		SetNext();
	}

    /// <summary>
    /// One grid cell: it shows its target state, flips targets back to green after a delay, and
    /// forwards clicks to the game unless input is locked.
    /// </summary>
    public class BoxMemoryGameItem : MonoBehaviour
    {
        private int Idx;
        private Image Img;
        private bool isRotation;
        private bool isRight;
        private float startTime;
        private float degree;
        private static Color myGreen = new Color(0.235294118f, 0.529411765f, 0.286274522f);
        private static float memTime = 1f;
        private static float fSpeed = 240f;
        void Awake()
        {
            Img = transform.gameObject.GetComponent<Image>();
            var btn = transform.GetComponent<Button>();
            // The listener is added only when the cloned template has no listeners set in the
            // editor.
            if (btn.onClick.GetPersistentEventCount() == 0)
                btn.onClick.AddListener(OnSelect);
        }
        void OnSelect()
        {
            if (BoxMemoryGame.Self.isWaitting)
            {
                return;
            }
            // Clicking a target shows it blue again; the game decides whether the click counts.
            if (isRight)
            {
				Img.color = Color.blue;
            }

            BoxMemoryGame.Self.OnSelect(this.Idx);
        }
        public void Enter(int idx, bool right)
        {
            Idx = idx;
            isRight = isRotation = right;
			if (right)
            {
                Img.color = Color.blue;
            }
            else
            {
                Img.color = myGreen;
            }
            transform.rotation = Quaternion.identity;
            startTime = Time.time;
            degree = 0;
        }
        void Update()
        {
            // After memTime (1 s) a target turns about its Y axis at 240 degrees per second. Its
            // colour switches at 90 degrees, when the cell is edge-on. At 180 degrees, 0.75 s
            // after the turn starts, it snaps back to its original rotation and stops.
            if (isRotation && Time.time - startTime > memTime)
            {
                degree += Time.deltaTime * fSpeed;
                transform.Rotate(0, Time.deltaTime * fSpeed, 0);
                if (degree >= 180)
                {
                    transform.rotation = Quaternion.identity;
                    isRotation = false;
                }
                else if (degree >= 90)
                {
                    Img.color = myGreen;
                }
            }
        }
    }
}
