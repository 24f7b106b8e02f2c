/*
 * Lets the player rebuild each memorized group of playing cards by choosing a kind and a number
 * for consecutive slots, then passes both the original and rebuilt groups on for scoring. Enter
 * stores the groups in randPokers, makes a fresh empty answer array per group in myPokers, and
 * restarts the timer. The selection toggles switch which group curSelection edits, and the card
 * grid shows that group through a pool of UIPMItemII objects. curMarkedItem is the 1-based slot
 * the next number click fills. Number buttons of the chosen kind that are already used in the
 * group turn green.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GlobalUtility;
using UnityEngine.UI;
using xmlSets;

public class UIPMAnswerContent : MonoBehaviour {

	static UIPMAnswerContent _This = null;
	/// <summary>
	/// The constructor records the instance so each card item can reach it through Self when
	/// clicked. Self returns the last constructed instance.
	/// </summary>
	UIPMAnswerContent () {
		_This = this;
	}
	public static UIPMAnswerContent Self {
		get { return _This; } 
	}

	Transform handle;
	Transform itemTmp;
	GridLayoutGroupNew grid;

	int curSelection;
	int pokerNumber;
	float startTime;
	Text timeTicks;
	
	Toggle[] toggles = new Toggle[UIPMMain.maxPokerNumbers];

	/// <summary>
	/// curMarkedItem is the highlighted 1-based slot that the next number click fills.
	/// oldMarkedItem is the slot whose highlight must be cleared on the next change.
	/// </summary>
	int curMarkedItem = 1;
	int oldMarkedItem = 1;

	string memTime = string.Empty;

	Dictionary<string  , Toggle> dicKinds = new Dictionary<string , Toggle>();
	Dictionary<string  , Button> dicNumbers = new Dictionary<string , Button>();
	/// <summary>
	/// randPokers holds the memorized cards per group and myPokers the player's answers, with
	/// myPokers[i] sized to randPokers[i].Count. Each card is a string: its one-character kind
	/// followed by its number.
	/// </summary>
	List<string >[] randPokers = new List<string >[10];
	string[][] myPokers = new string[10][];
	List<UIPMItemII> Items = new List<UIPMItemII>();

	void Awake(){
		handle = transform.FindChild ("handle");
		
		grid = handle.gameObject.AddComponent<GridLayoutGroupNew> ();
		grid.spacing = new Vector2 (1, 1);
		grid.cellSize = new Vector2 (150, 220);
		grid.OnRefreshItem = OnRefreshItem;
		
		itemTmp = handle.FindChild ("tmp");
		itemTmp.gameObject.SetActive (false);

		Transform selects = transform.FindChild ("Selections");
		for (int i = 1; i <= UIPMMain.maxPokerNumbers; i++) {
			// Toggles are found by the child names 1 to maxPokerNumbers and stored 0-based.
			toggles [i-1]= selects.FindChild (Convert.ToString(i)).GetComponent<Toggle> ();
			toggles[i - 1].onValueChanged.AddListener (OnClick_Selections);
			toggles [i - 1].transform.FindChild ("Background").FindChild("Checkmark").GetComponent<Image> ().color = Color.blue;
		}

		Transform menu = transform.FindChild ("Menu");
		timeTicks = menu.FindChild ("time").FindChild ("Text").GetComponent<Text> ();	
		menu.FindChild ("OK").GetComponent<Button> ().onClick.AddListener (OnClick_OK);

		Transform selkind = transform.FindChild ("SelectKind");
		Transform kinds = selkind.FindChild ("Kinds");
		for (int i = 0; i < GUConfig.pokerKinds.Length; i++) {
			string name = GUConfig.pokerKinds [i];
			Toggle t = kinds.FindChild (name).GetComponent<Toggle>();
			t.onValueChanged.AddListener(OnClick_Kinds);
			this.dicKinds.Add (name, t);
		}

		RectTransform numbers = selkind.FindChild ("Number").GetComponent<RectTransform>();
		// Fits seven number buttons per row in the screen width less 120 pixels. Screen.width is
		// an int, so a 1080-wide screen gives 960 / 7 = 137.
		numbers.GetComponent<GridLayoutGroup> ().cellSize = new Vector2 ((Screen.width - 120)/7, 74);
		for (int i = 0; i < GUConfig.pokerNumbers.Length; i++) {
			// _name is declared inside the loop body, so each button's listener keeps its own
			// number.
			string _name = GUConfig.pokerNumbers [i];
			Transform numberItem = numbers.FindChild(_name);
			if (numberItem != null) {
				Button b = numberItem.GetComponent<Button>();
				b.onClick.AddListener(()=> {
					OnClick_Number(_name);
				});
				this.dicNumbers.Add (_name , b);
			}
		}

	}

	void OnRefreshItem(int index, RectTransform t)
	{
		UIPMItemII g = t.GetComponent<UIPMItemII> ();
		string[] ds = myPokers [curSelection];

		string kind = string.Empty;
		string number = string.Empty;

		if (ds [index] != null && ds [index].Length > 0) {
			kind = ds [index].Substring(0 , 1);
			number = ds [index].Substring (1);
		}

		g.Enter (Convert.ToString(index + 1) , number , kind);

		// Pooled items map to slots by (slot - 1) % Items.Count, so slot 14 with 12 items is
		// Items[1]. That item is green only while it displays the marked slot, so a scrolled-away
		// mark does not tint another card.
		UIPMItemII item = Items [(curMarkedItem - 1) % Items.Count];
		if (Convert.ToInt32 (item.index) == curMarkedItem) {
			item.bg.color = Color.green;
		} else {
			item.bg.color = Color.white;
		}
	}

	void Start(){

		RectTransform rt = handle.GetComponent<RectTransform> ();
		Rect rect = RectTransformUtility.PixelAdjustRect (rt, handle.GetComponent<Canvas>());
		// Spacing is included in the cell size here, and two extra rows are added.
		int width = (int)(rect.size.x / (grid.cellSize.x + grid.spacing.x));
		int height = (int)(rect.size.y / (grid.cellSize.y + grid.spacing.y)) + 2;
		int numberCount = width * height;
		for (int i = 0; i < numberCount; i++) {
			GameObject go = GameObject.Instantiate (itemTmp.gameObject);
			go.SetActive (true);
			go.transform.SetParent (handle, false);

			UIPMItemII item = go.AddComponent<UIPMItemII> ();
			if (i == 0) {
				// AddComponent on an active object runs the item's Awake at once, so bg is already
				// set. Slot 1 starts marked.
				item.bg.color = Color.green;
			}
		}

		Items.AddRange (handle.GetComponentsInChildren<UIPMItemII> ());
	}

	void Update(){
		
		int t = (int)(Time.time - startTime);
		timeTicks.text = GUFunc.SecondToTime (t);
	}

	public void MarkItemsState(int idx){
		// Does nothing when idx is already marked. Otherwise it turns the item for idx green and
		// the item of the previous mark white.
		if (curMarkedItem != idx) {
			Items [(idx - 1) % Items.Count].bg.color = Color.green;
			Items [(oldMarkedItem - 1) % Items.Count].bg.color = Color.white;
			
			oldMarkedItem = curMarkedItem = idx;
		}
	}

	/// <summary>
	/// Returns the first kind whose toggle is on, or an empty string when none is.
	/// </summary>
	string getKinds(){
		foreach (string key in dicKinds.Keys) {
			if(dicKinds[key].isOn){
				return key;
			}
		}

		return string.Empty;
	}

	void OnClick_Kinds(bool v){
		UpdateMarkedNumber ();
	}

	/// <summary>
	/// Turns every number button white, then turns green the numbers already used with the selected
	/// kind in the current group, then relabels the buttons. For example, if the group holds the
	/// selected kind with "7", button 7 turns green.
	/// </summary>
	void UpdateMarkedNumber(){

		foreach (string key in dicNumbers.Keys) {
			dicNumbers[key].GetComponent<Image>().color = Color.white;
		}

		string kind = getKinds ();

		string[] ds = myPokers [curSelection];
		string mkind = string.Empty;
		string mnumber = string.Empty;
		for (int i = 0; i < ds.Length; i++) {
			if (ds [i] != null && ds [i].Length > 0) {
				mkind = ds [i].Substring(0 , 1);
				mnumber = ds [i].Substring (1);

				if (kind == mkind) {
					dicNumbers [mnumber].GetComponent<Image> ().color = Color.green;
				}
			}
		}

		UpdateSelctionsColor ();
	}

	void UpdateSelctionsColor(){
		string kind = getKinds ();

		string idx = string.Empty;
		for (int i = 0; i < GUConfig.pokerNumbers.Length; i++) {
			idx = GUConfig.pokerNumbers[i];
			Text t = dicNumbers[idx].transform.FindChild("Text").GetComponent<Text>();
			// Each label shows the selected kind plus the number, in that kind's colour from
			// sdicKindColour.
			t.text = string.Format( "<color={0}>{1}</color>", GUConfig.sdicKindColour[kind] , kind + idx );
		}
	}

	void OnClick_Number(string _name){

		string kind = getKinds ();

		UIPMItemII item = Items [(curMarkedItem - 1) % Items.Count];
		item.Enter (curMarkedItem.ToString () , _name , kind);

		string[] ds = myPokers [curSelection];
		// Writes into the current group's answer array at the marked slot, overwriting any earlier
		// pick.
		ds [curMarkedItem-1] = kind + _name;

		int nextIndex = curMarkedItem + 1;
		grid.IsHideMoveTo (nextIndex , true);
		// Past the group's last slot the mark wraps to slot 1, so slot 52 of 52 moves to 1.
		// IsHideMoveTo is called with the unwrapped index.
		if (nextIndex > ds.Length) {
			nextIndex = 1;
		}
		MarkItemsState (nextIndex);

		UpdateMarkedNumber ();
	}

	void OnClick_OK(){
		// Sends the original and answered groups, the group count, the memorize time received in
		// Enter and the current timer text.
		UIPMMain.Self.EnterPerformance (randPokers , myPokers , pokerNumber , memTime , timeTicks.text);
	}

	int getSelection(){
		for (int i = 0; i < toggles.Length; i++) {
			if(toggles[i].isOn){
				return i;
			}
		}

		return 0;
	}

	/// <summary>
	/// Runs on every toggle value change, including a toggle turning off, so labels are recoloured
	/// before checking whether the selection really moved.
	/// </summary>
	void OnClick_Selections(bool v){
		for (int i = 0; i < toggles.Length; i++) {
			if(toggles[i].isOn){
				toggles[i].transform.FindChild("Label").GetComponent<Text>().color = Color.white;
			}else{
				toggles[i].transform.FindChild("Label").GetComponent<Text>().color = Color.blue;
			}
		}

		int t = getSelection ();
		if (curSelection == t) {
			return;
		}

		// A toggle for a group beyond pokerNumber is refused by switching the current toggle back
		// on.
		if (t >= pokerNumber) {			
			toggles [curSelection].isOn = true;
		} else {
			curSelection = t;
			ChangeItems ();
		}
	}

	void ChangeItems()
	{
		// Scrolls back to the top and redraws the rows for the newly chosen group, then recolours
		// the number buttons for it.
		grid.PixPos = 0;
		grid._Reset ();
		UpdateMarkedNumber ();
	}

	void InitGroup()
	{
		grid.PixPos = 0;
		// Sets the row count, then turns on the first toggle. When that changes the selection,
		// OnClick_Selections selects group 0.
		grid.MaxItemCount = GUConfig.pokerChoice.Length;
		grid._Reset ();

		toggles [0].isOn = true;

		curMarkedItem = 1;

		// Clears the old highlight and puts the mark back on slot 1.
		if (Items != null && Items.Count > 0) {
			Items [0].bg.color = Color.green;
			Items [(oldMarkedItem - 1) % Items.Count].bg.color = Color.white;
		}
		oldMarkedItem = 1;

		startTime = Time.time;
	}

	void InitPokers(){

		for (int i = 0; i < UIPMMain.maxPokerNumbers; i++) {
			if (i < pokerNumber) {
				toggles [i].gameObject.SetActive (true);
			} else {
				toggles [i].gameObject.SetActive (false);
			}
		}

		for (int i = 0; i < pokerNumber; i++) {
			// Fresh arrays discard any earlier answers. Every slot starts null, which
			// OnRefreshItem and UpdateMarkedNumber treat as empty.
			this.myPokers [i] = new string[randPokers [i].Count];
		}
	}

	public void Enter(List<string >[] randPokers , int pokerNumber , string memTime) {
		gameObject.SetActive(true);
		this.randPokers = randPokers;
		this.pokerNumber = pokerNumber;
		this.memTime = memTime;
		// InitPokers must run before UpdateMarkedNumber, which reads myPokers[curSelection].
		// InitGroup restarts the timer last.
		InitPokers ();
		UpdateMarkedNumber ();
		InitGroup ();
	}

	public class UIPMItemII : MonoBehaviour {

		Text Index;
		Text top;
		Text bottom;
		public Image bg;

		/// <summary>
		/// Parses the slot number currently shown in the item's Index text.
		/// </summary>
		public int index {
			get {
				return Convert.ToInt32 (Index.text);
			}
		}

		void Awake(){
			Index = transform.FindChild ("Image").FindChild ("Text").GetComponent<Text>();
			bg = transform.FindChild ("poker").GetComponent<Image> ();
			top = bg.transform.FindChild ("top").GetComponent<Text>();
			bottom = bg.transform.FindChild ("bottom").GetComponent<Text>();
			transform.GetComponent<Button>().onClick.AddListener( OnSelect );
		}

		void OnSelect(){
			int t = Convert.ToInt32 (Index.text);
			UIPMAnswerContent.Self.MarkItemsState (t);
		}

		public void Enter(string index , string number , string kind){
			Index.text = index;

			// An empty kind or number clears both corner labels. Otherwise both show the number
			// above the kind, in the kind's colour.
			if (number == string.Empty || kind == string.Empty) {
				top.text = string.Empty;
				bottom.text = string.Empty;
			} else {
				bottom.text = string.Format( "<color={0}>{1}\n{2}</color>", GUConfig.sdicKindColour[kind] , number , kind );
				top.text = string.Format( "<color={0}>{1}\n{2}</color>", GUConfig.sdicKindColour[kind] , number , kind );
			}

		}

		public void Reset(string index){
			Index.text = index;
		}
	}
}
