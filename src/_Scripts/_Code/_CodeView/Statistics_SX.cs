/*
 * Statistics panel for a code group's SX data, built like Statistics_JY but over LinkerSX and
 * LogSX: it lists the linked codes in a recycling grid and charts the SX log as usage-time bars
 * and a score line. Enter stores the group, activates the panel, and calls Clear and then
 * InitGroup. Start fills the viewport with pooled rows on first activation, and the grid refills
 * them through OnRefreshItem. Starting is refused with a message box while the group holds fewer
 * than six codes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Codes;

public class Statistics_SX : MonoBehaviour 
{

	public class Statistics_SX_Item : MonoBehaviour
	{
		private Text Name;
		private Text Time;
		private RectTransform Progress;

		/// <summary>
		/// A time of 10 or more fills the progress bar. This field is private, so it is separate
		/// from Statistics_JY_Item.maxTime.
		/// </summary>
		private static float maxTime = 10.0f;

		public float ProgressPos
		{
			set
			{
				Progress.sizeDelta = new Vector2(Screen.width * value,Progress.sizeDelta.y);
			}		
		}

		private void Awake()
		{
			Name = transform.FindChild("Name").gameObject.GetComponent<Text>();
			Time = transform.FindChild("Time").gameObject.GetComponent<Text>();
			Progress = transform.FindChild("Progress").gameObject.GetComponent<RectTransform>();
		}

		public void Enter(string name,float time)
		{
			Name.text = name;
			Time.text = time.ToString();
			// The fraction is capped at 1, e.g. time 2.5 gives a quarter of Screen.width.
			ProgressPos = (time/maxTime>1)?1:(time/maxTime);
		}
	}
	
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
		
		grid.OnRefreshItem = OnRefreshItem;
		itemTmp = handle.FindChild("tmp");
		itemTmp.gameObject.SetActive(false);
		
		chart = transform.FindChild("Log").FindChild("Chart").FindChild("Chart").gameObject.AddComponent<Chart>();
		
		transform.FindChild("Start").GetComponent<Button>().onClick.AddListener(OnClick_Start);
		transform.FindChild("Study").GetComponent<Button>().onClick.AddListener(OnClick_Study);
	}
	
	private void OnClick_Start()
	{
		if(OnStartQuestion != null)
		{
			// The minimum-count check only happens when there is a subscriber. Below six codes,
			// the event is not raised and the panel stays open.
			if(codeGroup.Count < 6)
			{
				UIAllCode.Self.MessageBox.ShowBox("当前编码数量少于6个，不能进行训练！", 0.1f, PopMessageBox.eCloseType.move_okcannel);
				return;
			}
			OnStartQuestion();
			Leave();
		}
	}
	
	private void OnClick_Study()
	{
		
	}
	
	void Start () 
	{
		Rect rect = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());
		// Cells take the full width, so there is one column. Rows are the visible count plus two,
		// e.g. a 200-pixel-high area gets 200/40 + 2 = 7 pooled rows.
		grid.cellSize = new Vector2(rect.width,40);
		int column = (int)(rect.size.x/grid.cellSize.x);
		int row = (int)(rect.size.y/grid.cellSize.y) + 2;
		
		int totalItem = row * column;
		
		for (int i = 0 ; i < totalItem ; ++ i )
		{
			GameObject obj = GameObject.Instantiate(itemTmp.gameObject);
			obj.SetActive(true);
			obj.transform.SetParent(handle,false);
			obj.AddComponent<Statistics_SX_Item>();
		}
		
		// Relies on Enter having set codeGroup before the panel first became active.
		grid.MaxItemCount = codeGroup.LinkerSX.Count;
	}
	
	private void OnRefreshItem(int index, RectTransform t)
	{
		// Indices beyond LinkerSX are ignored, leaving that pooled row unchanged.
		if(index < codeGroup.LinkerSX.Count)
		{
			Codes.Link.Item link = codeGroup.LinkerSX.listItems[index];
			Statistics_SX_Item item = t.GetComponent<Statistics_SX_Item>();
			// Unlike the LJ panel, rows show only the link name, without its target.
			item.Enter(link.name,link.time);
		}
	}
	
	private void InitGroup()
	{
		// Each bar takes an entry's usetime, with its dates as title and name; the line takes the
		// entry's score.
		BarGraph.BarData[] barDatas = new BarGraph.BarData[codeGroup.LogSX.Count];
		float[] linerdatas = new float[codeGroup.LogSX.Count];

		for(int i = 0 ; i < barDatas.Length ; ++ i)
		{
			Codes.Log.Item item = codeGroup.LogSX.listItems[i];
			barDatas[i] = new BarGraph.BarData();
			barDatas[i].value = item.usetime;
			barDatas[i].title = item.GetUTDate();
			barDatas[i].name = item.GetDate();
			linerdatas[i] = item.score;
		}

		chart.SetData_BarGraph(codeGroup.LogSX.GetMaxUseTime(),barDatas);
		chart.SetData_LineChart(codeGroup.LogSX.GetMaxScore(),linerdatas);
		// The scroll position resets to the start so a new group begins at its first item.
		grid.PixPos = 0;
		grid.MaxItemCount = codeGroup.LinkerSX.Count;
		grid._Reset();
	}
	
	public void Enter(Codes.CodeGroup _codeGroup)
	{
		codeGroup = _codeGroup;
		gameObject.SetActive(true);
		Clear();
		InitGroup();
	}

	public void Leave()
	{
		gameObject.SetActive(false);
	}
	
	public void Clear()
	{
	}
}
