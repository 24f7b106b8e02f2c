using UnityEngine;
using System.Reflection;
using System;

// 必须确保场景做过assetbundle添加脚本,并设置为assetbundle名字
//字段赋值到场景中,即知道应该挂哪个脚本
//脚本在build的时候要写入
public class ScriptLoader : MonoBehaviour {

	public TextAsset dll;
	// Use this for initialization
	void Start () 
	{
		LoadScene ();
	}

	// Update is called once per frame
	void Update () 
	{
	
	}
			
			//开始游戏
	// Load dll from assetbundle(dll is compiled from cs script,and not to be impoted into the unity scene(visible object))
	void LoadScene()
	{
		// The loaded assembly must define a type named AppMain that Unity can add as a component,
		// or startup stops here.
		Assembly asm = Assembly.Load(dll.bytes);
		Type t =  asm.GetType("AppMain");
		gameObject.AddComponent(t);
	}
	
	
	
}
