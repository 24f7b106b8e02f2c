/*
 * Runs a phone-number memory exercise through three child panels, Memory, Answer and Performance.
 * Awake finds each panel by name under this object, adds a new component to it and hides it. Enter
 * shows the module, stores the line and config, copies the config difficulty and starts the Memory
 * step. Each Enter* method opens one panel and hides the other two.
 */
using UnityEngine;
using System;
using GlobalUtility;
using UnityEngine.UI;
using xmlSets;

public class PhoneNumberMain : IMMonoBase {

	static PhoneNumberMain _This = null;
	/// <summary>
	/// The constructor records the instance, so Self returns the most recently created one.
	/// </summary>
	PhoneNumberMain () {
		_This = this;
	}
	public static PhoneNumberMain Self {
		get { return _This; } 
	}

	public long[] memContent;
	public long[] ansContent;

	public int difficulty = 50;
	public string memTime = string.Empty;
	public string ansTime = string.Empty;

	public xmlSets.IMCfgPhoneNumber cfg;
	PhoneNumberMemory memory = null;
	PhoneNumberAnswer answer = null;
	PhoneNumberPerformance performance = null;

	void Awake(){

		memory = transform.FindChild ("Memory").gameObject.AddComponent<PhoneNumberMemory> ();
		answer = transform.FindChild ("Answer").gameObject.AddComponent<PhoneNumberAnswer> ();
		performance = transform.FindChild ("Performance").gameObject.AddComponent<PhoneNumberPerformance> ();

		// Panels start hidden until an Enter* method opens one.
		memory.gameObject.SetActive (false);
		answer.gameObject.SetActive (false);
		performance.gameObject.SetActive (false);

		transform.FindChild ("Head").FindChild ("Close").GetComponent<Button> ().onClick.AddListener (OnReturn);
	}


	public void EnterMemory(){
		memory.Enter ();
		answer.gameObject.SetActive (false);
		performance.gameObject.SetActive (false);
	}
	public void EnterAnswer(){
		answer.Enter ();
		memory.gameObject.SetActive (false);
		performance.gameObject.SetActive (false);
	}
	public void EnterPerformance(){
		performance.Enter ();
		memory.gameObject.SetActive (false);
		answer.gameObject.SetActive (false);
	}

	void OnReturn(){
		gameObject.SetActive (false);
		IntellModuleHome.Self.OnChlidReturn ();
	}


	public override void Enter(xmlSets.IMCfgLine l , xmlSets.IMCfgBase c){
		gameObject.SetActive (true);

		line = l;
		// The config must be an IMCfgPhoneNumber, because the as-cast yields null otherwise and
		// reading difficulty on the next line would throw.
		cfg = c as xmlSets.IMCfgPhoneNumber;
		this.difficulty = cfg.difficulty;
		EnterMemory ();
	}
}
