/*
 * Collects a training time and a code list in two steps before raising OnSettingEnd. Enter shows
 * the TimeSetting child and hides CodeSetting. Each TimeSetting button reports the integer parsed
 * from its own name; that value is stored, and then CodeSetting is entered. CodeSetting reads the
 * shared code group through CodeSXTraining. For a Custom group it immediately reports every code
 * of the group found in CodeGroupSet by Guid; otherwise it opens a CodeMaker and maps the names
 * that CodeMaker returns to codes of the group. The stored time and the codes are then passed
 * together to OnSettingEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Codes;

public class Setting_SX : MonoBehaviour 
{

	public delegate void OnStartSettingDelegate(int time, List<Code> codes);
	public event OnStartSettingDelegate OnSettingEnd;

	public class TimeSetting : MonoBehaviour
	{
		public delegate void OnTimeSettingDelegate(int time);
		public event OnTimeSettingDelegate OnTimeSetting;

		private void Awake()
		{
			Button[] bts = transform.GetComponentsInChildren<Button>();
			for(int i = 0 ; i < bts.Length ; ++ i)
			{
				// Each button's name must parse as an integer. The captured local gives each
				// listener its own value, so a button named 60 reports 60.
				int time = Convert.ToInt32(bts[i].name);
				bts[i].onClick.AddListener(delegate() {
					if(OnTimeSetting != null)
					{
						OnTimeSetting(time);
					}
				});
			}
		}

		public void Enter()
		{
			gameObject.SetActive(true);
		}

		public void Leave()
		{
			gameObject.SetActive(false);
		}
	}

	public class CodeSetting : MonoBehaviour
	{
		public delegate void OnCodeSettingDelegate(List<Code> codes);
		public event OnCodeSettingDelegate OnCodeSetting;

		private CodeMaker codeMaker;

		private void Awake()
		{
			codeMaker = transform.FindChild("CodeMaker").gameObject.AddComponent<CodeMaker>();
		}

		public void Enter()
		{
			gameObject.SetActive(true);
			// The handler is added here and removed in Leave, so each Enter must be paired with a
			// Leave to keep a single subscription.
			codeMaker.OnMakeCode += OnMakeCode;
			codeMaker.transform.SetParent(transform);
			if(CodeSXTraining.selfCodeGroup.codeType == CodeMaker.CodeType.Custom)
			{
				gameObject.SetActive(false);
				List<Code> codes = new List<Code>();
				CodeGroup g = CodeGroupSet.Self.Find(CodeSXTraining.Self.codeGroup.Guid);
				foreach(var code in g.Codes.Values)
				{
					codes.Add(code);
				}
				OnCodeSetting(codes);
			}
			else
			{
				codeMaker.Enter(CodeSXTraining.selfCodeGroup.codeType);
			}
		}
		
		public void Leave()
		{
			codeMaker.OnMakeCode -= OnMakeCode;
			codeMaker.Leave();
			gameObject.SetActive(false);
		}

		private void OnMakeCode(string[] codeNames)
		{
			if(CodeSXTraining.selfCodeGroup != null)
			{
				List<Code> codes = new List<Code>();
				for(int i = 0 ; i < codeNames.Length ; ++i)
				{
					// Names not found in the group are skipped, so the list can be shorter than
					// codeNames.
					Code code = CodeSXTraining.selfCodeGroup.Find(codeNames[i]);
					if(code != null)
					{
						codes.Add(code);
					}
				}
				OnCodeSetting(codes);
			}
		}
	}

	private int time;

	private TimeSetting timeSetting;
	private CodeSetting codeSetting;

	private void Awake()
	{
		timeSetting = transform.FindChild("TimeSetting").gameObject.AddComponent<TimeSetting>();
		codeSetting = transform.FindChild("CodeSetting").gameObject.AddComponent<CodeSetting>();

		timeSetting.OnTimeSetting += OnTimeSetting;
		codeSetting.OnCodeSetting += OnCodeSetting;
	}
	
	private void OnTimeSetting(int time)
	{
		this.time = time;
		timeSetting.Leave();

		OnSortSetting();
	}

	private void OnSortSetting()
	{
		codeSetting.Enter();
	}

	private void OnCodeSetting(List<Code> codes)
	{
        OnSettingEnd.Invoke (this.time, codes);
	}
	
	public void Enter()
	{
		gameObject.SetActive(true);
		timeSetting.Enter();
		codeSetting.gameObject.SetActive(false);
	}

	public void Leave()
	{
		gameObject.SetActive(false);
		if(codeSetting != null)
		{
			codeSetting.Leave();
		}
		if(timeSetting != null)
		{
			timeSetting.Leave();
		}
	}
}
