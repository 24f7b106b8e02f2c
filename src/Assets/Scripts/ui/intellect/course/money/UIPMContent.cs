/*
 * Runs two memory drills through three Unity UI behaviours. UIPMMemoryContent shuffles one or more
 * decks of card strings and shows a chosen deck in a recycled grid while a timer runs. Its OK
 * button hands the decks and the elapsed-time text to UIPMMain.Self. UIPMPerformance then gets
 * those decks plus the player's answers. It scores them, compares the score with the record kept
 * in the current module, overwrites that record and shows a summary with each card marked green or
 * red. PositionAnswer runs a separate drill: rows of slots where picking one of four candidates
 * writes into PositionMain.Self.ansContent and moves the selection to the next slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using xmlSets;
using System.Linq;
using GlobalUtility;

/// <summary>
/// 记忆
/// </summary>
public class UIPMMemoryContent : MonoBehaviour
{

	/// <summary>
	/// Parent of the grid; the cloned card views are its children and get recycled as the grid
	/// scrolls.
	/// </summary>
	Transform handle;
	/// <summary>
	/// Hidden template that Start clones to fill the view pool.
	/// </summary>
	Transform itemTmp;
	Text timeTicks;

	GridLayoutGroupNew grid;

	/// <summary>
	/// Index of the deck shown in the grid; only values below pokerNumber are accepted.
	/// </summary>
	int curSelection = 0;
	int pokerNumber = 0;

	/// <summary>
	/// Time.time captured by InitGroup; Update shows the whole seconds elapsed since then.
	/// </summary>
	float startTime = 0;

	/// <summary>
	/// Ten slots, created lazily and reused on later rounds; only the first pokerNumber are filled,
	/// so pokerNumber above 10 would index past the array.
	/// </summary>
	private List<string>[] randPokers = new List<string>[10];

	/// <summary>
	/// One toggle per possible deck; toggles at or beyond pokerNumber are hidden each round.
	/// </summary>
	Toggle[] toggles = new Toggle[UIPMMain.maxPokerNumbers];

	List<UIPMItemI> Items = new List<UIPMItemI>();

	void Awake()
	{
		handle = transform.FindChild("handle");

		grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
		grid.spacing = new Vector2(1, 1);
		grid.cellSize = new Vector2(150, 220);
		// The grid calls OnRefreshItem whenever a recycled cell needs content for a card index.
		grid.OnRefreshItem = OnRefreshItem;

		itemTmp = handle.FindChild("tmp");
		itemTmp.gameObject.SetActive(false);

		Transform menu = transform.FindChild("Menu");
		timeTicks = menu.FindChild("time").FindChild("Text").GetComponent<Text>();
		menu.FindChild("OK").GetComponent<Button>().onClick.AddListener(OnClick_OK);

		Transform tSelections = transform.FindChild("Selections");
		for (int i = 1; i <= UIPMMain.maxPokerNumbers; i++)
		{
			// Child objects are named "1" to maxPokerNumbers, while the array is zero-based.
			toggles[i - 1] = tSelections.FindChild(Convert.ToString(i)).GetComponent<Toggle>();
			toggles[i - 1].onValueChanged.AddListener(OnClick_Selections);
			toggles[i - 1].transform.FindChild("Background").FindChild("Checkmark").GetComponent<Image>().color = Color.blue;
		}
	}

	/// <summary>
	/// Fills one grid cell from the selected deck. The first character of a card string is its kind
	/// (also the colour key) and the rest is its number, so a card "Xn" shows kind "X" and number
	/// "n". The label is 1-based.
	/// </summary>
	void OnRefreshItem(int index, RectTransform t)
	{
		UIPMItemI item = t.GetComponent<UIPMItemI>();
		List<string> curpoker = randPokers[curSelection];

		string kind = curpoker[index].Substring(0, 1);
		string number = curpoker[index].Substring(1);

		item.Enter((index + 1).ToString(), number, kind);
	}

	void Start()
	{
		Rect rect = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());

		// Pool size is the columns that fit the width times the rows that fit the height, plus two
		// spare rows for scrolling. For example, 760 / 151 gives 5 columns and 700 / 221 gives 3 +
		// 2 rows, so 25 views.
		int Horizontal = (int)(rect.size.x / (grid.cellSize.x + grid.spacing.x));
		int Vertical = (int)(rect.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;

		int itemCount = Horizontal * Vertical;

		for (int i = 0; i < itemCount; ++i)
		{
			GameObject go = GameObject.Instantiate(itemTmp.gameObject);
			go.SetActive(true);
			go.transform.SetParent(handle, false);

			go.AddComponent<UIPMItemI>();
		}

		Items.AddRange(handle.GetComponentsInChildren<UIPMItemI>());
	}

	void Update()
	{
		// Recomputed every frame; OnClick_OK reads the formatted text, not the raw seconds.
		int sec = (int)(Time.time - startTime);
		timeTicks.text = GUFunc.SecondToTime(sec);
	}

	void OnClick_OK()
	{
		// Passes the deck array itself along with the count, so the answer screen sees the same
		// lists.
		UIPMMain.Self.EnterAnswer(randPokers, pokerNumber, timeTicks.text);
	}

	/// <summary>
	/// Returns the first toggle that is on, or 0 when none is.
	/// </summary>
	int getSelection()
	{
		for (int i = 0; i < toggles.Length; i++)
		{
			if (toggles[i].isOn)
				return i;
		}

		return 0;
	}

	/// <summary>
	/// Runs on every toggle change, including a toggle switching off. Labels are recoloured first
	/// so the active one stands out. A choice beyond the dealt decks turns the current toggle back
	/// on instead of switching decks.
	/// </summary>
	void OnClick_Selections(bool v)
	{
		for (int i = 0; i < toggles.Length; i++)
		{
			if (toggles[i].isOn)
				toggles[i].transform.FindChild("Label").GetComponent<Text>().color = Color.white;
			else
				toggles[i].transform.FindChild("Label").GetComponent<Text>().color = Color.blue;
		}

		int selection = getSelection();

		if (curSelection == selection)
			return;

		if (selection >= pokerNumber)
			toggles[curSelection].isOn = true;
		else
		{
			curSelection = selection;
			ChangeItems();
		}
	}

	/// <summary>
	/// Scrolls back to the top and rebuilds the visible cells for the newly selected deck.
	/// </summary>
	void ChangeItems()
	{
		grid.PixPos = 0;
		grid._Reset();
	}

	void CreateRandPokers(int times)
	{
		// Only the toggles for decks in play are shown.
		for (int i = 0; i < UIPMMain.maxPokerNumbers; i++)
		{
			if (i < pokerNumber)
				toggles[i].gameObject.SetActive(true);
			else
				toggles[i].gameObject.SetActive(false);
		}

		for (int t = 0; t < pokerNumber; t++)
		{
			List<string> curpoker = randPokers[t];
			if (null == curpoker)
			{
				curpoker = new List<string>();
				randPokers[t] = curpoker;
			}

			// Clearing before copying removes the previous round's order from a reused list.
			curpoker.Clear();
			curpoker.AddRange(GUConfig.pokerChoice);

			int len = GUConfig.pokerChoice.Length;
			// Each pass swaps every position i % len with a random position; Random.Range with
			// ints excludes len. With len 4 and times 1, positions 0, 1, 2 and 3 are each swapped
			// once with a random partner.
			for (int i = 0; i < len * times; i++)
			{
				int one = i % len;
				int two = UnityEngine.Random.Range(0, len);

				string temp = curpoker[one];
				curpoker[one] = curpoker[two];
				curpoker[two] = temp;
			}
		}
	}


	void InitGroup()
	{
		grid.PixPos = 0;
		// Each deck holds every entry of GUConfig.pokerChoice, so the grid shows that many cells.
		grid.MaxItemCount = GUConfig.pokerChoice.Length;
		grid._Reset();

		// Selects the first deck; the toggle's handler does the recolouring.
		toggles[0].isOn = true;

		startTime = Time.time;
	}

	public void Enter(int _pokerNumbers)
	{
		// Activating first makes Unity run Awake on a first entry, so grid and toggles exist
		// before CreateRandPokers and InitGroup touch them.
		this.gameObject.SetActive(true);

		pokerNumber = _pokerNumbers;

		// Decks must exist before InitGroup, because resetting the grid calls OnRefreshItem, which
		// reads randPokers.
		CreateRandPokers(1);
		InitGroup();
	}

	public class UIPMItemI : MonoBehaviour
	{
		Text Index;
		Text top;
		Text bottom;

		void Awake()
		{
			Index = transform.FindChild("Image").FindChild("Text").gameObject.GetComponent<Text>();
			top = transform.FindChild("poker").FindChild("top").gameObject.GetComponent<Text>();
			bottom = transform.FindChild("poker").FindChild("bottom").gameObject.GetComponent<Text>();
		}

		/// <summary>
		/// Writes the same rich-text colour markup to the top and bottom labels; the colour comes
		/// from GUConfig.sdicKindColour keyed by kind.
		/// </summary>
		public void Enter(string index, string number, string kind)
		{
			Index.text = index;
			string t = string.Format("<color={0}>{1}\n{2}</color>", GUConfig.sdicKindColour[kind], number, kind);

			top.text = t;
			bottom.text = t;
		}

		public void Reset(string index)
		{
			Index.text = index;
		}
	}

}

/// <summary>
/// 成绩
/// </summary>
public class UIPMPerformance : MonoBehaviour
{
	Transform handle;
	Transform itemTmp;

	GridLayoutGroupNew grid;
	Text result;

	int curSelection = 0;
	int pokerNumber = 0;

	List<string>[] randPokers;
	/// <summary>
	/// Player answers per deck and card position; an entry may be null or empty when nothing was
	/// answered.
	/// </summary>
	string[][] myPokers;

	Toggle[] toggles = new Toggle[UIPMMain.maxPokerNumbers];

	/// <summary>
	/// Elapsed times as display strings; GUFunc.TimeToSecond turns them back into seconds for the
	/// record.
	/// </summary>
	string memTime = string.Empty;
	string AnsTime = string.Empty;

	List<UIPMItemIII> Items = new List<UIPMItemIII>();

	void Awake()
	{
		handle = transform.FindChild("handle");

		grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
		grid.spacing = new Vector2(1, 1);
		grid.cellSize = new Vector2(150, 390);
		grid.OnRefreshItem = OnRefreshItem;

		itemTmp = handle.FindChild("tmp");
		itemTmp.gameObject.SetActive(false);


		Transform tSelections = transform.FindChild("Selections");
		for (int i = 1; i <= UIPMMain.maxPokerNumbers; i++)
		{
			toggles[i - 1] = tSelections.FindChild(Convert.ToString(i)).GetComponent<Toggle>();
			toggles[i - 1].onValueChanged.AddListener(OnClick_Selections);
			toggles[i - 1].transform.FindChild("Background").FindChild("Checkmark").GetComponent<Image>().color = Color.blue;
		}

		result = transform.FindChild("Result").FindChild("Text").GetComponent<Text>();
		result.text = string.Empty;

	}

	/// <summary>
	/// An unanswered position leaves mykind and mynumber empty, which the item shows blank and
	/// marks red.
	/// </summary>
	void OnRefreshItem(int index, RectTransform t)
	{
		UIPMItemIII item = t.GetComponent<UIPMItemIII>();
		List<string> curpoker = randPokers[curSelection];
		string[] mypoker = myPokers[curSelection];

		string kind = curpoker[index].Substring(0, 1);
		string number = curpoker[index].Substring(1);

		string mykind = string.Empty;
		string mynumber = string.Empty;
		if (mypoker[index] != null && mypoker[index] != string.Empty)
		{
			mykind = mypoker[index].Substring(0, 1);
			mynumber = mypoker[index].Substring(1);
		}

		item.Enter((index + 1).ToString(), number, kind, mynumber, mykind	);
	}

	void Start()
	{
		Rect rect = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());

		int Horizontal = (int)(rect.size.x / (grid.cellSize.x + grid.spacing.x));
		// Same pool calculation as the memory grid, using the taller 390-pixel cells that hold two
		// cards each.
		int Vertical = (int)(rect.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;

		int itemCount = Horizontal * Vertical;
		
		for (int i = 0; i < itemCount; ++i)
		{
			GameObject go = GameObject.Instantiate(itemTmp.gameObject);
			go.SetActive(true);
			go.transform.SetParent(handle, false);

			go.AddComponent<UIPMItemIII>();
		}
	}

	int getSelection()
	{
		for (int i = 0; i < toggles.Length; i++)
		{
			if (toggles[i].isOn)
				return i;
		}

		return 0;
	}

	void ChangeItems()
	{
		grid.PixPos = 0;
		grid._Reset();
	}

	void OnClick_Selections(bool v)
	{
		for (int i = 0; i < toggles.Length; i++)
		{
			if (toggles[i].isOn)
				toggles[i].transform.FindChild("Label").GetComponent<Text>().color = Color.white;
			else
				toggles[i].transform.FindChild("Label").GetComponent<Text>().color = Color.blue;
		}

		int selection = getSelection();

		if (curSelection == selection)
			return;

		if (selection >= pokerNumber)
			toggles[curSelection].isOn = true;
		else
		{
			curSelection = selection;
			ChangeItems();
		}
	}

	void InitGroup()
	{
		grid.PixPos = 0;
		grid.MaxItemCount = GUConfig.pokerChoice.Length;
		grid._Reset();

		toggles[0].isOn = true;
	}

	void Result()
	{
		IMSetModule im = IntellModuleHome.GetCurModule();
		// With no current module, nothing is scored or stored and the deck toggles keep their
		// previous visibility.
		if (im == null)
			return;

		for (int i = 0; i < UIPMMain.maxPokerNumbers; i++)
		{
			if (i < pokerNumber)
				toggles[i].gameObject.SetActive(true);
			else
				toggles[i].gameObject.SetActive(false);
		}

		int right = 0;
		int error = 0;
		// Every card position of every dealt deck counts. It is right only when both kind and
		// number match, so an unanswered card counts as an error.
		for (int r = 0; r < pokerNumber; r++)
		{
			List<string> curpoker = randPokers[r];
			string[] mypoker = myPokers[r];

			for (int i = 0; i < curpoker.Count; ++i)
			{
				string number = (i + 1).ToString();

				string kind = curpoker[i].Substring(0, 1);
				string nb = curpoker[i].Substring(1);

				string mykind = string.Empty;
				string mynb = string.Empty;
				if (mypoker[i] != null && mypoker[i] != string.Empty)
				{
					mykind = mypoker[i].Substring(0, 1);
					mynb = mypoker[i].Substring(1);
				}

				if (nb == mynb && kind == mykind)
					right++;
				else
					error++;
			}
		}

		IMPMItemEx item = im.Get(UIPMMain.Self.difficulty.ToString()) as IMPMItemEx;

		int all = right + error;
		int lastRight = item.right;
		// For example, 80 right out of 104 cards gives about 76.92, formatted to two places.
		float ratio = (float)right / (float)all * 100;

		string per = GUFunc.GetFloatDotCount(ratio, 2);
		string addtion = string.Empty;
		// A stored right of -1 means no earlier record. Otherwise the gain is the change in
		// correct cards over this round's total: from 70 to 80 of 104 is about 9.62, and it is
		// negative when worse.
		if (lastRight != -1)
		{
			float addtion_ = (float)(right - lastRight) / (float)all * 100;
			addtion = GUFunc.GetFloatDotCount(addtion_, 2) + "%";
		}


		string mTime = string.Empty;
		if (item.mtime != 0)
		{
			// A stored time of 0 means no earlier record. Otherwise the stored seconds minus this
			// round's seconds give "+" when faster: a stored 300 and a current 240 show "+" and 60
			// seconds.
			int mtime_ = item.mtime - GUFunc.TimeToSecond(memTime);
			if (mtime_ < 0)
				mTime = "-" + GUFunc.SecondToTime(-mtime_);
			else
				mTime = "+" + GUFunc.SecondToTime(mtime_);
		}
		string aTime = string.Empty;
		if (item.atime != 0)
		{
			int atime_ = item.atime - GUFunc.TimeToSecond(AnsTime);
			if (atime_ < 0)
				aTime = "-" + GUFunc.SecondToTime(-atime_);
			else
				aTime = "+" + GUFunc.SecondToTime(atime_);
		}

		// The record is overwritten with this round only after the comparisons above have read the
		// old values.
		item.right = right;
		item.mtime = GUFunc.TimeToSecond(memTime);
		item.atime = GUFunc.TimeToSecond(AnsTime);
		item.alltime += item.mtime + item.atime;
		item.times++;

		im.IsDirty = true;

		// Reaching cfg.need correct cards sets that configuration's guid entry to 1.0.
		if (right >= UIPMMain.Self.cfg.need)
			IntellModuleSets.Set(UIPMMain.Self.cfg.guid, 1.0f);

		result.text = string.Format("成绩统计({0}副牌)\n\n记忆时间：<color=green>{1}</color> <color=green> {2}</color>\n回答时间：<color=green>{3}</color> <color=red> {4}</color>\n正确率：<color=green>{5}%</color><color=green> {6}</color>",
pokerNumber, memTime, mTime, AnsTime, aTime, per, addtion);

	}

	/// <summary>
	/// Each call scores and stores a new record, so calling it twice for one round counts the round
	/// twice.
	/// </summary>
	public void Enter(List<string>[] randPokers,string[][] myPokers, int pokerNumber, string memt, string anst)
	{
		this.randPokers = randPokers;
		this.pokerNumber = pokerNumber;
		this.myPokers = myPokers;
		memTime = memt;
		AnsTime = anst;

		this.gameObject.SetActive(true);

		// Result runs before InitGroup so deck toggles are shown or hidden before the first is
		// selected; InitGroup's grid reset then reads both stored arrays.
		Result();
		InitGroup();
	}

	public class UIPMItemIII : MonoBehaviour
	{
		Text Index;
		Text sys_top;
		Text sys_bottom;

		Text my_top;
		Text my_bottom;

		public Image bg;

		void Awake()
		{
			Index = transform.FindChild("Image").FindChild("Text").GetComponent<Text>();
			bg = transform.FindChild("Image").GetComponent<Image>();



			sys_top = transform.FindChild("sys").FindChild("top").GetComponent<Text>();
			sys_bottom = transform.FindChild("sys").FindChild("bottom").GetComponent<Text>();

			my_top = transform.FindChild("my").FindChild("top").GetComponent<Text>();
			my_bottom = transform.FindChild("my").FindChild("bottom").GetComponent<Text>();


		}

		public void Enter(string index, string number, string kind, string mynumber, string mykind)
		{
			Index.text = index;

			string t = string.Format("<color={0}>{1}\n{2}</color>", GUConfig.sdicKindColour[kind], number, kind);
			sys_top.text = t;
			sys_bottom.text = t;

			if (mynumber == string.Empty || mykind == string.Empty)
			{
				t = string.Empty;
				my_top.text = t;
				my_bottom.text = t;
			}
			else
			{
				t = string.Format("<color={0}>{1}\n{2}</color>", GUConfig.sdicKindColour[mykind], mynumber, mykind);
				my_top.text = t;
				my_bottom.text = t;
			}

			// Same match rule as Result, so the colours agree with the score.
			if(number == mynumber && kind == mykind)
				bg.color = Color.green;
			else
				bg.color = Color.red;
		}
	}
}

public class PositionAnswer : MonoBehaviour
{
	/// <summary>
	/// Set in the constructor, so Self returns the instance most recently constructed.
	/// </summary>
	private static PositionAnswer _This;
	public static PositionAnswer Self
	{
		get
		{
			return _This;
		}
	}

	PositionAnswer()
	{
		_This = this;
	}

	private Transform handle;
	private Transform itemTmp;

	private float startTime = 0;
	private Text timeTicks;

	public VerticalLayoutScrollbar vlScrollbar;
	/// <summary>
	/// Labels of the four candidate buttons for the selected slot.
	/// </summary>
	Text[] ansSelected = new Text[4];
	/// <summary>
	/// Text of the selected slot, updated as soon as a candidate is chosen.
	/// </summary>
	Text asnwerText;
	int minItemHeight = 60;

	/// <summary>
	/// Selected row and slot within that row.
	/// </summary>
	int curSelected = 0;
	int curSelected2 = 0;

	PositionAnswerItem[] items;
	/// <summary>
	/// Candidates indexed by row, slot and button.
	/// </summary>
	private string[,,] waitingSelections;

	/// <summary>
	/// Stays false until Start has built the view pool; InitGroup does nothing before that.
	/// </summary>
	bool isStarted = false;

	void Awake()
	{
		handle = transform.FindChild("Handle");
		vlScrollbar = handle.gameObject.AddComponent<VerticalLayoutScrollbar>();
		vlScrollbar.HSpace = 1;
		vlScrollbar.OnRefreshItem = OnRefreshItem;

		itemTmp = transform.FindChild("ITem");
		itemTmp.gameObject.SetActive(false);

		Transform tpanel = transform.FindChild("ansHandle");
		for (int i = 0; i < ansSelected.Length; i++)
		{
			// Copies the loop index so each button's delegate keeps its own value instead of
			// sharing i.
			int idx = i;
			tpanel.FindChild("ITem" + i).GetComponent<Button>().onClick.AddListener(
				delegate
				{
					OnClick_Select(idx);
				});

			ansSelected[i] = tpanel.FindChild("ITem" + i).FindChild("Name").GetComponent<Text>();
		}

		Transform menu = transform.FindChild("Menu");
		timeTicks = menu.FindChild("time").FindChild("Text").GetComponent<Text>();
		menu.FindChild("OK").GetComponent<Button>().onClick.AddListener(OnClick_OK);
	}


	void OnClick_Select(int idx)
	{
		// Stores the choice, then moves to the next slot in the row. After the last slot it moves
		// to slot 0 of the next row, scrolling there, and wraps to row 0 after the last row. With
		// maxOneCount 3, a choice at (1, 2) moves to (2, 0).
		PositionMain.Self.ansContent[curSelected][curSelected2] = ansSelected[idx].text;
		asnwerText.text = ansSelected[idx].text;

		int irow = curSelected;
		int icol = curSelected2 + 1;
		if (icol >= PositionMain.Self.cfg.maxOneCount)
		{
			icol = 0;
			irow = curSelected + 1;

			vlScrollbar.IsHideMoveTo(irow, true);

			if (irow >= PositionMain.Self.difficulty)
				irow = 0;
		}

		// Rows share recycled views, so a row maps to a pooled view by the row modulo the pool
		// size.
		ShowAnsSelected(irow, icol, items[irow % items.Length].asnwers[icol]);
		
	}

	public void ShowAnsSelected(int idx, int idx2, Text asnwer)
	{
		// Clears the old highlight before setting the new one; both rows go through the same
		// modulo mapping to views.
		items[curSelected % items.Length].Bg[curSelected2].color = Color.white;
		items[idx % items.Length].Bg[idx2].color = Color.gray;

		curSelected = idx;
		curSelected2 = idx2;

		asnwerText = asnwer;

		for (int i = 0; i < ansSelected.Length; i++)
			ansSelected[i].text = waitingSelections[idx, idx2, i];
	}

	void Start()
	{
		Rect rect = RectTransformUtility.PixelAdjustRect(handle.GetComponent<RectTransform>(), handle.GetComponent<Canvas>());
		// The scrollbar sits on the handle object, so both rects are the same and the column count
		// comes out as 1 for any nonzero width. Rows are the height over 61 pixels plus two, e.g.
		// 600 gives 11 views.
		Rect rect2 = RectTransformUtility.PixelAdjustRect(vlScrollbar.GetComponent<RectTransform>(), vlScrollbar.GetComponent<Canvas>());

		int Horizontal = (int)(rect.size.x / (rect2.size.x));
		int Vertical = (int)(rect.size.y / (minItemHeight + vlScrollbar.HSpace)) + 2;

		int itemCount = Horizontal * Vertical;
		for (int i = 0; i < itemCount; ++i)
		{
			GameObject go = GameObject.Instantiate(itemTmp.gameObject);
			go.SetActive(true);
			go.transform.SetParent(handle, false);
			go.transform.position = Vector3.zero;

			go.AddComponent<PositionAnswerItem>();
		}

		items = handle.GetComponentsInChildren<PositionAnswerItem>();

		// The first Start runs Enter itself, because an earlier Enter returned from InitGroup
		// before the pool existed.
		if (!isStarted)
		{
			isStarted = true;
			Enter();
		}
	}

	void Update()
	{
		int sec = (int)(Time.time - startTime);
		timeTicks.text = GUFunc.SecondToTime(sec);
	}

	void OnClick_OK()
	{
		// Answer time is handed over as the displayed text.
		PositionMain.Self.ansTime = timeTicks.text;
		PositionMain.Self.EnterPerformance();
	}

	/// <summary>
	/// Receives row index to view pairs for the visible rows; only the selected row shows a gray
	/// slot.
	/// </summary>
	void OnRefreshItem(Dictionary<int, RectTransform> dic)
	{
		foreach (int idx in dic.Keys)
		{
			PositionAnswerItem item = dic[idx].GetComponent<PositionAnswerItem>();
			item.Enter(idx, PositionMain.Self.cfg);

			if (idx == curSelected)
			{
				for (int i = 0; i < PositionMain.Self.cfg.maxOneCount; i++)
				{
					if (i == curSelected2)
						item.Bg[i].color = Color.gray;
					else
						item.Bg[i].color = Color.white;
				}
			}
			else
			{
				for (int i = 0; i < item.Bg.Length; i++)
					item.Bg[i].color = Color.white;
			}
		}
	}
	/// <summary>
	/// 创建答案素材
	/// </summary>
	void CreateAnswers()
	{
		// Transposes cfg.content so values[slot, row] holds each row's correct answer.
		string[,] values = new string[PositionMain.Self.cfg.maxOneCount, PositionMain.Self.difficulty];
		for (int t = 0; t < PositionMain.Self.cfg.maxOneCount; t++)
		{
			for (int d = 0; d < PositionMain.Self.difficulty; d++)
				values[t, d] = PositionMain.Self.cfg.content[d][t];
		}

		waitingSelections = new string[PositionMain.Self.difficulty, IMCfgPositionMemory.maxCount, ansSelected.Length];

		for (int d = 0; d < PositionMain.Self.difficulty; d++)
		{
			for (int t = 0; t < PositionMain.Self.cfg.maxOneCount; t++)
			{
				// For each row and slot the correct value goes to one random button. The entry at
				// position d is removed from a list from GUFunc.GetRandomNumbers, and each other
				// button takes values[slot, lst[c]] for a random c, which is then removed so no
				// entry is used twice. This needs difficulty of at least the button count.
				List<int> lst = GUFunc.GetRandomNumbers(PositionMain.Self.difficulty);

				int idx = UnityEngine.Random.Range(0, ansSelected.Length);
				waitingSelections[d, t, idx] = values[t, d];

				lst.RemoveAt(d);
				for (int i = 0; i < ansSelected.Length; i++)
				{
					if (idx != i)
					{
						int c = UnityEngine.Random.Range(0, lst.Count);
						waitingSelections[d, t, i] = values[t, lst[c]];

						lst.RemoveAt(c);
					}
				}
			}
		}
	}

	void InitGroup()
	{
		if (!isStarted)
			return;
		//初始化数据
		PositionMain.Self.ansContent = new string[PositionMain.Self.difficulty][];
		// Every row gets maxCount empty answers, even when fewer slots are shown.
		for (int i = 0; i < PositionMain.Self.difficulty; i++)
		{
			PositionMain.Self.ansContent[i] = new string[IMCfgPositionMemory.maxCount];
			for (int m = 0; m < PositionMain.Self.ansContent[i].Length; m++)
				PositionMain.Self.ansContent[i][m] = string.Empty;
		}

		CreateAnswers();

		List<float> lst = new List<float>();
		for (int i = 0; i < PositionMain.Self.difficulty; i++)
			lst.Add((float)minItemHeight * PositionMain.Self.cfg.maxOneCount);
		vlScrollbar.Heights = lst.ToArray();

		vlScrollbar.PixPos = 0;
		vlScrollbar.Refresh();

		if (isStarted)
			ShowAnsSelected(0, 0, items[0 % items.Length].asnwers[0]);

		startTime = Time.time;
	}

	public void Enter()
	{
		this.gameObject.SetActive(true);

		InitGroup();
	}

	public class PositionAnswerItem : MonoBehaviour
	{
		int Index;

		Text Idx;
		public Text[] asnwers = new Text[IMCfgPositionMemory.maxCount];
		Text[] names = new Text[IMCfgPositionMemory.maxCount];
		RectTransform[] rtasnwers = new RectTransform[IMCfgPositionMemory.maxCount];
		public Image[] Bg = new Image[IMCfgPositionMemory.maxCount];

		void Awake()
		{
			Idx = transform.FindChild("Idx").gameObject.GetComponent<Text>();

			Transform tpanel = transform.FindChild("Panel");
			for (int i = 0; i < IMCfgPositionMemory.maxCount; i++)
			{
				int idx = i;

				rtasnwers[i] = tpanel.FindChild("Answer" + i).GetComponent<RectTransform>();
				Bg[i] = rtasnwers[i].GetComponent<Image>();
				asnwers[i] = rtasnwers[i].FindChild("Value").GetComponent<Text>();
				names[i] = rtasnwers[i].FindChild("Name").GetComponent<Text>();

				rtasnwers[i].GetComponent<Button>().onClick.AddListener(
					delegate
					{
						OnClick(idx);
					});
			}
		}

		public void Enter(int index, IMCfgPositionMemory cfg)
		{
			Index = index + 1;
			Idx.text = Index.ToString();

			// Splits the row height evenly, with slot 0 at the top: with 4 slots, slot 0 spans
			// 0.75 to 1 and slot 3 spans 0 to 0.25.
			float h = 1.0f / cfg.maxOneCount;

			for (int i = 0; i < IMCfgPositionMemory.maxCount; i++)
			{
				if (i < cfg.maxOneCount)
				{
					rtasnwers[i].gameObject.SetActive(true);
					asnwers[i].text = PositionMain.Self.ansContent[index][i];

					rtasnwers[i].anchorMax = new Vector2(rtasnwers[i].anchorMax.x, h * (cfg.maxOneCount - i));
					rtasnwers[i].anchorMin = new Vector2(rtasnwers[i].anchorMin.x, h * (cfg.maxOneCount - i - 1));

					names[i].text = cfg.title[i];
				}
				else
					rtasnwers[i].gameObject.SetActive(false);
			}

			// Smaller font for three- and four-digit row numbers so they fit.
			if (Index >= 1000)
				Idx.fontSize = 32;
			else if (Index >= 100)
				Idx.fontSize = 42;
			else
				Idx.fontSize = 48;
		}

		void OnClick(int idx)
		{
			// Resets the scrollbar, then selects this slot, turning the 1-based label back into a
			// row index.
			PositionAnswer.Self.vlScrollbar._Reset();
			PositionAnswer.Self.ShowAnsSelected(Index - 1, idx, asnwers[idx]);
		}
	}
}
