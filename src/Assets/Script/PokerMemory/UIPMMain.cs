/*
 * Runs a poker-card memory exercise through three child panels, MemoryContent, AnswerContent and
 * Performance. Awake finds each panel by name, adds a new component to it and hides it. Enter
 * shows the module, stores the line and config, and starts the Memory step with the config
 * difficulty. Each later step receives the earlier step's data as arguments. The answer step gets
 * randPokers and memt, and the performance step also gets myPokers and anst.
 */
using UnityEngine;
using System.Collections.Generic;
using GlobalUtility;
using UnityEngine.UI;
using xmlSets;

public class UIPMMain : IMMonoBase  {

	static UIPMMain _This = null;
	/// <summary>
	/// The constructor records the instance, so Self returns the most recently created one.
	/// </summary>
	UIPMMain () {
		_This = this;
	}
	public static UIPMMain Self {
		get { return _This; } 
	}

	public static int maxPokerNumbers = 9;
	
	UIPMMemoryContent memory = null;
	UIPMAnswerContent answer = null;
	UIPMPerformance performance = null;

	public xmlSets.IMCfgPokerMemory cfg;

	/// <summary>
	/// This reads through cfg on each access, so it throws until Enter has set cfg to an
	/// IMCfgPokerMemory.
	/// </summary>
	public int difficulty {
		get {
			return cfg.difficulty; 
		}
	}

	void Awake(){
		memory = transform.FindChild ("MemoryContent").gameObject.AddComponent<UIPMMemoryContent> ();
		answer = transform.FindChild ("AnswerContent").gameObject.AddComponent<UIPMAnswerContent> ();
		performance = transform.FindChild ("Performance").gameObject.AddComponent<UIPMPerformance> ();

		// Panels start hidden until an Enter* method opens one.
		memory.gameObject.SetActive (false);
		answer.gameObject.SetActive (false);
		performance.gameObject.SetActive (false);

		transform.FindChild ("Head").FindChild ("Close").GetComponent<Button> ().onClick.AddListener (OnReturn);
	}


	public void EnterMemory(int _pokerNumbers){
		memory.Enter (_pokerNumbers);
		answer.gameObject.SetActive (false);
		performance.gameObject.SetActive (false);
	}
	public void EnterAnswer(List<string >[] randPokers , int pokerNumber , string memt){
		answer.Enter (randPokers , pokerNumber , memt);
		memory.gameObject.SetActive (false);
		performance.gameObject.SetActive (false);
	}
	public void EnterPerformance(List<string >[] randPokers , string[][] myPokers , int pokerNumber , string memt , string anst){
		performance.Enter (randPokers , myPokers , pokerNumber , memt , anst);
		memory.gameObject.SetActive (false);
		answer.gameObject.SetActive (false);
	}

	/// <summary>
	/// Closing hides the whole module and then tells the home screen that the child has returned.
	/// </summary>
	void OnReturn(){
		gameObject.SetActive (false);
		IntellModuleHome.Self.OnChlidReturn ();
	}

	public override void Enter(xmlSets.IMCfgLine l , xmlSets.IMCfgBase c){
		gameObject.SetActive (true);

		line = l;
		cfg = c as xmlSets.IMCfgPokerMemory;
		// The difficulty becomes the memory panel's _pokerNumbers argument, so a config difficulty
		// of 5 enters Memory with 5.
		EnterMemory (difficulty);
	}
}
