/*
 * Shows a freshly generated list of phone-number-like values for the player to memorize, and times
 * how long they look at it. Enter activates the screen, and InitGroup then fills
 * PhoneNumberMain.Self.memContent with difficulty random values, resets the grid and restarts the
 * clock. The grid calls OnRefreshItem to put each stored value into a row. OK copies the timer
 * text into PhoneNumberMain.Self.memTime and moves to the answer step, so memContent and memTime
 * are what this screen leaves behind.
 */
using UnityEngine;
using System;
using GlobalUtility;
using UnityEngine.UI;
using xmlSets;

public class PhoneNumberMemory : MonoBehaviour {

	Transform handle;
	Transform itemTmp;
	Text timeTicks;
	float startTime;
	GridLayoutGroupNew grid;

	/// <summary>
	/// Each base value ends in eight zeros. InitGroup picks one and fills only those lower eight
	/// digits, so the picked value's leading three digits stay unchanged.
	/// </summary>
	static long[] firstNumbers = {13400000000,13500000000,13600000000,13700000000,13800000000,13900000000,
		15000000000,15100000000,15200000000,15700000000,15800000000,15900000000,
		18800000000,13000000000,13100000000,13200000000,15500000000,15600000000,13300000000,15300000000,18900000000 };
	
	void Awake(){
		handle = transform.FindChild ("Handle");

		grid = handle.gameObject.AddComponent<GridLayoutGroupNew> ();
		grid.spacing = new Vector2 (0, 1);
		grid.cellSize = new Vector2 (Screen.width, 100);
		grid.OnRefreshItem = OnRefreshItem;

		itemTmp = handle.FindChild ("tmp");
		itemTmp.gameObject.SetActive (false);

		Transform menu = transform.FindChild ("Menu");
		timeTicks = menu.FindChild ("time").FindChild ("Text").GetComponent<Text> ();	
		menu.FindChild ("OK").GetComponent<Button> ().onClick.AddListener (OnClick_OK);
	}



	void Start(){

		RectTransform rt = GetComponent<RectTransform> ();
		Rect rect = RectTransformUtility.PixelAdjustRect (rt, GetComponent<Canvas>());
		int width = (int)(rect.size.x / grid.cellSize.x);
		// Creates enough row objects to cover the panel plus two spare rows. For example, a panel
		// as wide as the screen and 1000 pixels tall, with 100-pixel cells, gives 1 * (10 + 2) =
		// 12 rows.
		int height = (int)(rect.size.y / grid.cellSize.y) + 2;
		int numberCount = width * height;
		for (int i = 0; i < numberCount; i++) {
			GameObject go = GameObject.Instantiate (itemTmp.gameObject);
			go.SetActive (true);
			go.transform.SetParent (handle, false);
			
			go.AddComponent<PhoneNumberMemoryItem> ();
		}

		grid.MaxItemCount = PhoneNumberMain.Self.difficulty;
	}

	void Update(){
		
		// Counts from startTime, which InitGroup sets, so the display shows the whole seconds
		// spent since Enter.
		int t = (int)(Time.time - startTime);
		timeTicks.text = GUFunc.SecondToTime (t);
	}


	void OnRefreshItem(int index, RectTransform t)
	{
		// Rows past the generated count are skipped, since memContent holds only difficulty
		// entries.
		if (index >= PhoneNumberMain.Self.difficulty) {
			return;
		}
		PhoneNumberMemoryItem item = t.GetComponent<PhoneNumberMemoryItem> ();
		item.Enter(index , PhoneNumberMain.Self.memContent[index]);
	}

	void OnClick_OK(){
		PhoneNumberMain.Self.memTime = timeTicks.text;
		PhoneNumberMain.Self.EnterAnswer ();
	}

	void InitGroup()
	{
		PhoneNumberMain.Self.memContent = new long[PhoneNumberMain.Self.difficulty];

		for (int i = 0; i < PhoneNumberMain.Self.difficulty; i++) {
			PhoneNumberMain.Self.memContent [i] = firstNumbers [UnityEngine.Random.Range(0 , firstNumbers.Length)];

			// Adds one random digit 0-9 for each place from 10^0 to 10^7, so the added part is at
			// most 99999999. For example, 13500000000 with a 4 in the lowest place and 2 in the
			// next gives 13500000024 before the higher places.
			for (int j = 0; j < 8; j++) {
				int random = UnityEngine.Random.Range (0, 10);
				PhoneNumberMain.Self.memContent [i] += random * (long)Math.Pow (10, j);
			}
		}

		grid.PixPos = 0;
		grid.MaxItemCount = PhoneNumberMain.Self.difficulty;
		grid._Reset ();

		startTime = Time.time;
	}

	public void Enter() {
		gameObject.SetActive(true);
		InitGroup ();
	}

	public class PhoneNumberMemoryItem : MonoBehaviour {

		Text Name;
		Text Number;

		void Awake(){
			Name = transform.FindChild ("Idx").FindChild ("Name").gameObject.GetComponent<Text>();
			Number = transform.FindChild ("Value").FindChild ("Number").GetComponent<Text>();
		}

		public void Enter(int index , long pn){
			Name.text = (index + 1).ToString();
			Number.text = pn.ToString();
		}
	}
}
