/*
 * Drives a training flow across four child panels (Home, Setting, Training and Score), each given
 * its component in Awake and hidden there. Enter shows the root and hands the current code group
 * to Home. Home's start event opens Setting, whose end event supplies a time and a code list that
 * are sorted and passed to Training. Training's end event passes the per-code times to Score. A
 * static instance, set in the constructor, lets other panels read the current code group through
 * Self and selfCodeGroup. Closing asks for confirmation while training runs, then leaves every
 * panel and notifies ancestors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Codes;

/// <summary>
/// Code sx training.
/// 负责熟悉训练
/// </summary>
public class CodeSXTraining : MonoBehaviour 
{
	public bool isNeedSelfEnter = false;

	private UIHead uiHead;
	private Setting_SX setting;
	private Training_SX training;
	private Score_SX score;

	private Statistics_SX home;
	public CodeGroup _codeGroup;

	public Code[] codes;

	public TextAsset codeXml;


	/// <summary>
	/// Holds the most recently constructed instance, which Self and selfCodeGroup read.
	/// </summary>
	private static CodeSXTraining __this;

	public CodeSXTraining()
	{
		__this = this;
	}

	public CodeGroup codeGroup
	{
		get
		{
			return _codeGroup;
		}
		set
		{
			_codeGroup = value;
		}
	}

	private void Awake()
	{
		uiHead = transform.FindChild("Head").gameObject.AddComponent<UIHead>();

		setting = transform.FindChild("Setting").gameObject.AddComponent<Setting_SX>();
		training = transform.FindChild("Training").gameObject.AddComponent<Training_SX>();
		score = transform.FindChild("Score").gameObject.AddComponent<Score_SX>();
		this.home = transform.FindChild("Home").gameObject.AddComponent<Statistics_SX>();

		uiHead.OnClose = OnClose;
		
		setting.OnSettingEnd += OnSettingEnd;
		training.OnTrainingEnd += OnTrainingEnd;
		this.home.OnStartQuestion += EnterQuestion;
		
		setting.gameObject.SetActive(false);
		training.gameObject.SetActive(false);
		score.gameObject.SetActive(false);
		this.home.gameObject.SetActive(false);
	}

	public void Enter()
	{
		gameObject.SetActive(true);
		uiHead.Title = "熟悉标签：" + _codeGroup.Name;
		home.Enter(_codeGroup);
	}

	public void EnterQuestion()
	{
		setting.Enter();
	}

	private void OnSettingEnd(int time, List<Code> codes)
	{
		setting.Leave();
		training.trainingTime = time;

		// Orders by Lable.Time descending, so codes with times 3 and 1 end up as 3, 1; codes with
		// equal names or equal times compare as equal.
		codes.Sort((obj1,obj2)=>{
			if(obj1.Name == obj2.Name)
			{
				return 0;
			}

			float time1 = obj1.Lable.Time;
			float time2 = obj2.Lable.Time;
			if(time1 > time2)
			{
				return -1;
			}
			else if(time1 < time2)
			{
				return 1;
			}
			else if(time1 == time2)
			{
				return 0;
			}
			return 0;
		});

		this.codes = codes.ToArray();
		// Score later reads the same sorted array, so the order of codeTime from Training lines up
		// with it.
		training.codes = this.codes;
		training.Enter();
	}

	private void OnTrainingEnd(float[] codeTime)
	{
		training.Leave();
		score.codes = codes;
		score.codesTime = codeTime;
		score.trainingTime = training.trainingTime;
		score.Enter();
	}

	private void OnAgain()
	{
		score.Leave();
		setting.Enter();
	}

	public void OnClose()
	{
		if(training.IsTraining())
		{
			UIAllCode.Self.MessageBox.ShowBox("训练进行中，确定要退出吗？", 0.1f, PopMessageBox.eCloseType.move_okcannel, delegate(object v) {
				Leave();
			}, null);
		}
		else
		{
			Leave();
		}
	}

	private void Leave()
	{
		setting.Leave();
		score.Leave();
		training.Leave();
		SendMessageUpwards("OnReceiveMessage",new string[]{"OnShuxi_OnClose",""});
	}

	public static CodeSXTraining Self
	{
		get
		{
			return __this;
		}
	}

	public static Codes.CodeGroup selfCodeGroup
	{
		get
		{
			// Returns null when no instance exists, and the setter then drops the value.
			if(Self == null)return null;
			return Self.codeGroup;
		}
		set
		{
			if(Self != null)
			{
				Self.codeGroup = value;
			}
		}
	}
}
