/*
 * Statistics panel for a code group's LJ data: it lists the LinkerLJ entries in a recycling grid
 * and charts the LogLJ history as usage-time bars and a score line. Enter stores the group,
 * activates the panel and loads the chart and list. Start runs on first activation and creates
 * just enough pooled rows to fill the viewport, which the grid then refills through OnRefreshItem.
 * The Start button raises OnStartQuestion and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class Statistics_JY : MonoBehaviour 
{
	public delegate void OnStartQuestionDelegate();
	public event OnStartQuestionDelegate OnStartQuestion;

	private Transform handle;
	private GridLayoutGroupNew grid;
	private Transform itemTmp;
	private Codes.CodeGroup codeGroup;
	private Chart chart;

	private void Awake()
	{
		handle = transform.FindChild("Codes").FindChild("Codes");
		grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();

		grid.spacing = new Vector2(0,1);
		grid.cellSize = new Vector2(100,40);
		
		// The grid drives the content: it hands OnRefreshItem an item index and a pooled row to
		// refill.
		grid.OnRefreshItem = OnRefreshItem;
		itemTmp = handle.FindChild("tmp");
		itemTmp.gameObject.SetActive(false);
		
		chart = transform.FindChild("Log").FindChild("Chart").FindChild("Chart").gameObject.AddComponent<Chart>();
		
		transform.FindChild("Start").GetComponent<Button>().onClick.AddListener(OnClick_Start);
		transform.FindChild("Study").GetComponent<Button>().onClick.AddListener(OnClick_Study);
	}

	void Start () 
	{
		// Cells span the whole width, so column works out to 1. Two extra rows cover partly
		// visible rows, e.g. a 400-pixel-high area gets 400/40 + 2 = 12 pooled rows.
		Rect rect = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());
		grid.cellSize = new Vector2(rect.width,40);
		int column = (int)(rect.size.x/grid.cellSize.x);
		int row = (int)(rect.size.y/grid.cellSize.y) + 2;
		
		int totalItem = row * column;

		for (int i = 0 ; i < totalItem ; ++ i )
		{
			GameObject obj = GameObject.Instantiate(itemTmp.gameObject);
			obj.SetActive(true);
			obj.transform.SetParent(handle,false);
			obj.AddComponent<Statistics_JY_Item>();
		}

		// codeGroup must already be set here, which holds when the panel is first activated
		// through Enter.
		grid.MaxItemCount = codeGroup.LinkerLJ.Count;
	}

	private void OnClick_Start()
	{
		// Without a subscriber, the click does nothing and the panel stays open.
		if(OnStartQuestion != null)
		{
			OnStartQuestion();
			Leave();
		}
	}

	private void OnClick_Study()
	{

	}

	private void OnRefreshItem(int index, RectTransform t)
	{
		// Indices past the end of LinkerLJ are ignored, leaving that pooled row unchanged.
		if(index < codeGroup.LinkerLJ.Count)
		{
			Codes.Link.Item link = codeGroup.LinkerLJ.listItems[index];
			Statistics_JY_Item item = t.GetComponent<Statistics_JY_Item>();
			item.Enter(link.name+" => "+link.to,link.time);
		}
	}
	
	private void InitGroup()
	{
		// Each log entry, in log order, supplies one bar and one line point. The maximum use time
		// and maximum score are passed along with the data.
		BarGraph.BarData[] barDatas = new BarGraph.BarData[codeGroup.LogLJ.Count];
		float[] linerdatas = new float[codeGroup.LogLJ.Count];
		
		for(int i = 0 ; i < barDatas.Length ; ++ i)
		{
			
			Codes.Log.Item item = codeGroup.LogLJ.listItems[i];
			barDatas[i] = new BarGraph.BarData();
			barDatas[i].value = item.usetime;
			barDatas[i].title = item.GetUTDate();
			barDatas[i].name = item.GetDate();
			linerdatas[i] = item.score;
		}
		
		chart.SetData_BarGraph(codeGroup.LogLJ.GetMaxUseTime(),barDatas);
		chart.SetData_LineChart(codeGroup.LogLJ.GetMaxScore(),linerdatas);
		// The scroll position returns to the start before the grid rebuilds for the new item
		// count.
		grid.PixPos = 0;
		grid.MaxItemCount = codeGroup.LinkerLJ.Count;
		grid._Reset();
	}
	
	public void Enter(Codes.CodeGroup _codeGroup)
	{
		codeGroup = _codeGroup;
		gameObject.SetActive(true);
		InitGroup();
	}
	
	public void Leave()
	{
		gameObject.SetActive(false);
	}

	public class Statistics_JY_Item : MonoBehaviour
	{
		private Text Name;
		private Text Time;
		private RectTransform Progress;
		
		private void Awake()
		{
			Name = transform.FindChild("Name").gameObject.GetComponent<Text>();
			Time = transform.FindChild("Time").gameObject.GetComponent<Text>();
			Progress = transform.FindChild("Progress").gameObject.GetComponent<RectTransform>();
		}

		/// <summary>
		/// Shared by every row: a time of maxTime or more fills the bar.
		/// </summary>
		public static float maxTime = 10.0f;
		
		public float ProgressPos
		{
			set
			{
				Progress.sizeDelta = new Vector2(Screen.width * value,Progress.sizeDelta.y);
			}		
		}
		
		public void Enter(string name,float time)
		{
			this.Name.text = name;
			this.Time.text = time.ToString();
			// Bar width is a fraction of the screen width, capped at 1, e.g. time 4 gives 0.4 of
			// Screen.width and time 15 gives the full width.
			ProgressPos = (time/maxTime>1)?1:(time/maxTime);
		}
	}
}
