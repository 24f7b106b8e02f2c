/*
 * Shows the result of a training round. For every code with a recorded time, it builds a row
 * comparing the new time with the time stored on the code's Lable. It then writes an averaged
 * summary and saves both the updated codes and a log entry. Awake caches the view hierarchy and
 * hides the row template; Enter activates the object and starts ThreadInit, which builds the rows
 * over several frames; Leave destroys the generated rows. codes and codesTime are read in
 * parallel, so every positive entry in codesTime needs a matching entry in codes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Codes;

public class Score_SX : MonoBehaviour 
{
	/// <summary>
	/// Write-only view over one result row. Each setter looks up its child by name again, so every
	/// row must contain [Code], [Lable], [Time] and [Score] children.
	/// </summary>
	public class ScoreCode : MonoBehaviour
	{
		public string Code{set{transform.FindChild("[Code]").GetComponent<Text>().text = value;}}
		public string Lable{set{transform.FindChild("[Lable]").GetComponent<Text>().text = value;}}
		/// <summary>
		/// Time and Score are shown with two decimals, e.g. 2.5 becomes 2.50.
		/// </summary>
		public float Time{set{transform.FindChild("[Time]").GetComponent<Text>().text = value.ToString("F2");}}
		public float Score{set{transform.FindChild("[Score]").GetComponent<Text>().text = value.ToString("F2");}}
		public Color ScoreColor{set{transform.FindChild("[Score]").GetComponent<Text>().color = value;}}
	}


	public Code[] codes;
	public float[] codesTime;
	public float trainingTime;
	private Transform codeView;
	private Transform scrollbar;
	private Transform handle;
	private Transform codeScoreTmp;
	private Text allScore;

	private void Awake()
	{
		codeView = transform.FindChild("CodeView");
		scrollbar = codeView.FindChild("Scrollbar");
		scrollbar.gameObject.AddComponent<ScrollbarInertiaEffect>();
		handle = scrollbar.FindChild("Handle");

		codeScoreTmp = handle.FindChild("CodeScoreTmp");
		// The template stays hidden so only clones are visible. It carries no ScoreCode, so Leave
		// never destroys it.
		codeScoreTmp.gameObject.SetActive(false);

		allScore = transform.FindChild("AllScore").GetComponent<Text>();
	}

	public void Enter()
	{
		// The object must be active before StartCoroutine, because Unity does not start coroutines
		// on an inactive GameObject.
		gameObject.SetActive(true);
		StartCoroutine(ThreadInit ());
	}

	private IEnumerator ThreadInit()
	{
		// Codes with a time of zero or less are skipped, and the rest are ordered fastest first,
		// e.g. times {3, 0, 1.5} give the indices [2, 0].
		List<int> sortCode = new List<int>();
		for(int i = 0 ; i < codesTime.Length ; ++i)
		{
			if(codesTime[i] > 0)
			{
				sortCode.Add(i);
			}
		}

		sortCode.Sort(delegate(int l, int r) {
			if(codesTime[l] > codesTime[r])return 1;
			if(codesTime[l] < codesTime[r])return -1;
			return 0;
		
		});

		float allNewTime = 0;
		float allOldTime = 0;

		yield return null;

		int idx = 0;
		foreach(var index in sortCode)
		{
			GameObject obj = GameObject.Instantiate(codeScoreTmp.gameObject);
			obj.transform.parent = handle.transform;
			obj.SetActive(true);

			RectTransform rt = obj.GetComponent<RectTransform>();
			float height = rt.sizeDelta.y;
			rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0,0);
			rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0,0);
			rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
			rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, height);
			
			rt.anchorMin = new Vector2(0, 1);
			rt.anchorMax = new Vector2(1, 1);
			rt.pivot = new Vector2(0.5f, 1f);
			// Rows stack downward from the top edge, each one row height plus one pixel below the
			// previous one.
			rt.anchoredPosition = new Vector2(0,-idx * (height + 1));
			
			rt.localScale = Vector3.one;
			Vector3 pos = rt.transform.position;
			pos.z = 0;
			rt.transform.position = pos;

			ScoreCode sc = obj.AddComponent<ScoreCode>();
			sc.Code = codes[index].Name;
			sc.Lable = codes[index].Lable.Name;
			sc.Time = codesTime[index];
			// The previous time is read before it is overwritten with the new one. A positive
			// score means the code was answered faster than before, e.g. 3.0 then 2.2 gives 0.80
			// in green.
			float oldTime = codes[index].Lable.Time;
			float score = oldTime - codesTime[index];
			codes[index].Lable.Time = codesTime[index];
			sc.Score = score;
			sc.ScoreColor = score>=0?Color.green:Color.red;
			allNewTime += codesTime[index];
			allOldTime += oldTime;

			idx ++;
			// Yielding after every tenth row spreads the instantiation across frames.
			if(idx%10 == 0)
			{
				yield return null;
			}
		}

		RectTransform prect = scrollbar.GetComponent<RectTransform>();
		Vector2 size = prect.sizeDelta;
		size.y = (codeScoreTmp.GetComponent<RectTransform>().sizeDelta.y + 1) * ((float)sortCode.Count * 2);
		prect.sizeDelta = size;

		// With no timed codes, both sums are 0/0, which gives NaN; the checks below reset that to
		// 0.
		allNewTime = allNewTime / sortCode.Count;
		allOldTime = allOldTime / sortCode.Count;

		if(float.IsNaN(allNewTime))
		{
			allNewTime = 0.0f;
		}

		if(float.IsNaN(allOldTime))
		{
			allOldTime = 0.0f;
		}

		string str = "    总成绩\n训练前:<color=red>{0:F2}</color>\n训练后:<color=red>{1:F2}</color>\n结果:<color={2}>{3:F2}</color>";
		// jg is the drop in average time. The summary is green only when jg is strictly positive,
		// whereas a row also turns green at zero.
		float jg = allOldTime-allNewTime;
		allScore.text = string.Format(str,allOldTime,allNewTime,jg>0?"green":"red",jg);
		CodeGroupSet.Self.ChangeCodeSX(CodeSXTraining.selfCodeGroup.Name,codes);
		// The logged score uses the new average when it improved and the old one otherwise, e.g.
		// old 3.2 and new 2.5 give 100 - 25 = 75.
		CodeGroupSet.Self.ChangeLog(CodeSXTraining.selfCodeGroup.Name,"SX", trainingTime, jg>0?100.0f-allNewTime*10:100.0f-allOldTime*10);
	}
	
	public void Leave()
	{
		// Only objects carrying a ScoreCode, which are the generated rows, are destroyed.
		if(handle != null)
		{
			ScoreCode[]	cs = handle.GetComponentsInChildren<ScoreCode>();
			for(int i = 0 ; i < cs.Length ; ++ i)
			{
				DestroyImmediate(cs[i].gameObject);
			}
		}
		gameObject.SetActive(false);
	}
}
