/*
 * Scores the player's recalled phone numbers against the memorized ones, stores the result and
 * lists both side by side. Enter activates the screen, calls Result, then calls InitGroup. Result
 * counts exact matches between PhoneNumberMain.Self.memContent and ansContent, and compares
 * accuracy and both times with the stored record for this difficulty. It then overwrites that
 * record and writes a summary into the Result text. InitGroup resets the grid, which calls
 * OnRefreshItem so each row shows the memorized value above the answer.
 */
using UnityEngine;
using System;
using GlobalUtility;
using UnityEngine.UI;
using xmlSets;

public class PhoneNumberPerformance : MonoBehaviour {

	Transform handle;
	Transform itemTmp;
	Text result = null;
	GridLayoutGroupNew grid;
	PhoneNumberPerformanceItem[] Items = null;
	
	void Awake(){
		handle = transform.FindChild ("Handle");

		grid = handle.gameObject.AddComponent<GridLayoutGroupNew> ();
		grid.spacing = new Vector2 (0, 1);
		grid.cellSize = new Vector2 (Screen.width, 100);
		grid.OnRefreshItem = OnRefreshItem;

		itemTmp = handle.FindChild ("tmp");
		itemTmp.gameObject.SetActive (false);

		result = transform.FindChild ("Result").FindChild ("Text").GetComponent<Text> ();
		result.text = string.Empty;

	}
	

	void Start(){

		RectTransform rt = GetComponent<RectTransform> ();
		Rect rect = RectTransformUtility.PixelAdjustRect (rt, GetComponent<Canvas>());
		int width = (int)(rect.size.x / grid.cellSize.x);
		// Sizes the row pool to the panel plus two spare rows, the same way as the memorize
		// screen.
		int height = (int)(rect.size.y / grid.cellSize.y) + 2;
		int numberCount = width * height;
		for (int i = 0; i < numberCount; i++) {
			GameObject go = GameObject.Instantiate (itemTmp.gameObject);
			go.SetActive (true);
			go.transform.SetParent (handle, false);
			
			go.AddComponent<PhoneNumberPerformanceItem> ();
		}

		Items = handle.GetComponentsInChildren<PhoneNumberPerformanceItem> ();

		grid.MaxItemCount = PhoneNumberMain.Self.difficulty;
	}

	void OnRefreshItem(int index, RectTransform t)
	{
		PhoneNumberPerformanceItem item = t.GetComponent<PhoneNumberPerformanceItem> ();
		item.Enter (index);
	}

	void InitGroup()
	{
		grid.PixPos = 0;
		grid.MaxItemCount = PhoneNumberMain.Self.difficulty;
		grid._Reset ();
	}

	void Result(){
		int rightCount = 0;
		int all = PhoneNumberMain.Self.difficulty;
		for (int i = 0; i < PhoneNumberMain.Self.difficulty; i++) {
			// A slot counts as right only when the whole number matches exactly.
			if (PhoneNumberMain.Self.memContent [i] == PhoneNumberMain.Self.ansContent [i]) {
				rightCount = rightCount + 1;
			}
		}


		xmlSets.IMSetModule setModule = IntellModuleHome.GetCurModule();
		if (setModule != null) {
			xmlSets.IMPhoneNumberItemEx setItem = setModule.Get(PhoneNumberMain.Self.difficulty.ToString()) as xmlSets.IMPhoneNumberItemEx;
			int right = setItem.right;
			// For example, 7 right out of 10 gives 70. Against a previous right of 5, the change
			// is (7 - 5) / 10 * 100 = 20.
			float tp = (float)rightCount / (float)all * 100;
			string addr = GUFunc.GetFloatDotCount(tp, 2);
			
			string addrMore = string.Empty;
			// A stored right of -1 means there is no earlier score, so no accuracy change is
			// shown.
			if (right != -1) {
				float tpMore = (float)(rightCount - right) / (float)all * 100;
				addrMore = GUFunc.GetFloatDotCount(tpMore, 2) + "%";
			}
			
			string tm = PhoneNumberMain.Self.memTime;
			string tmMore = string.Empty;
			// A stored time of zero counts as no earlier record. Otherwise tSpan is the earlier
			// seconds minus the current ones, so 90 s before and 75 s now gives +15 s, and a
			// slower run gets a minus sign with the absolute difference.
			if (setItem.mtime != 0) {
				int tSpan = setItem.mtime - GUFunc.TimeToSecond(tm);
				if (tSpan < 0) {
					tmMore = "-" + GUFunc.SecondToTime(-tSpan);
				} else {
					tmMore = "+" + GUFunc.SecondToTime(tSpan);
				}
			}
			
			string ta = PhoneNumberMain.Self.ansTime;
			string taMore = string.Empty;
			if (setItem.atime != 0) {
				int tSpan = setItem.atime - GUFunc.TimeToSecond(ta);
				if (tSpan < 0) {
					taMore = "-" + GUFunc.SecondToTime(-tSpan);
				} else {
					taMore = "+" + GUFunc.SecondToTime(tSpan);
				}
			}
			
			// The record is overwritten only after the deltas are built, so the next run compares
			// against this one. alltime accumulates answer seconds and times accumulates memorize
			// seconds. IsDirty marks the module as changed.
			setItem.right = rightCount;
			setItem.mtime = GUFunc.TimeToSecond (tm);
			setItem.atime = GUFunc.TimeToSecond (ta);
			setItem.alltime += GUFunc.TimeToSecond (ta);
			setItem.times += GUFunc.TimeToSecond (tm);
			setModule.IsDirty = true;

			// Reaching the configured need count records 1.0 under this config's guid.
			if (rightCount >= PhoneNumberMain.Self.cfg.need) {
				xmlSets.IntellModuleSets.Set(PhoneNumberMain.Self.cfg.guid , 1.0f);
			}
			
			result.text = string.Format("成绩统计\n记忆数量：{0}\n记忆时间：<color=green>{1}</color> <color=green> {2}</color>\n回答时间：<color=green>{3}</color> <color=red> {4}</color>\n正确率：<color=green>{5}%</color><color=green> {6}</color>",
			                            all,tm,tmMore,ta,taMore,addr , addrMore);
		}
	}

	public void Enter() {
		Clear ();

		gameObject.SetActive(true);
		// Result runs before InitGroup, so scoring reads the content left by the earlier screens
		// before the rows are redrawn.
		Result ();
		InitGroup ();
	}

	public void Clear() {

	}

	public class PhoneNumberPerformanceItem : MonoBehaviour {

		int Index;
		Text Name;
		Text top;
		Text bottom;
		Image bg;

		void Awake(){
			Name = transform.FindChild ("Name").gameObject.GetComponent<Text>();
			top = transform.FindChild ("top").gameObject.GetComponent<Text>();
			bottom = transform.FindChild ("bottom").gameObject.GetComponent<Text>();
			bg = transform.FindChild ("Image").GetComponent<Image> ();
		}
		
		public void Enter(int index ){
			Index = index;
			
			Name.text = (index + 1).ToString();
			top.text = PhoneNumberMain.Self.memContent[index].ToString();

			// A negative answer is shown as a blank line instead of a number.
			if (PhoneNumberMain.Self.ansContent [index] < 0) {
				bottom.text = string.Empty;
			}else{
				bottom.text = PhoneNumberMain.Self.ansContent [index].ToString ();
			}

			// Red marks any row whose answer differs from the memorized value, blank answers
			// included.
			bg.color = PhoneNumberMain.Self.memContent [Index] != PhoneNumberMain.Self.ansContent [Index] ? Color.red : Color.white;
		}
	}
}
