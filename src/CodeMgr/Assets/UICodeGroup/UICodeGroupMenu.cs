/*
 * Routes clicks on child buttons, by button name, either to a UICodeGroup or to the code list. It
 * also keeps the edit toggle's label and the list's edit mode in step.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICodeGroupMenu : MonoBehaviour
{
	public UICodeGroupCodeList codeList;

	Toggle edit;
	Text editLable;
	public Codes.CodeGroup codeGroup;
	public UICodeGroup uiCodeGroup;

	void Awake()
	{
		Button[] btns = transform.GetComponentsInChildren<Button>();
		foreach(var k in btns)
		{
			// The name is copied into a per-iteration local so each lambda passes its own button's
			// name to OnClick.
			string name = k.name;
			k.onClick.AddListener(()=>{
				OnClick(name);
			});
		}
		
		{
			// Needs child "Edit/Toggle" with a child "EditLabel" under the toggle; if one is
			// missing, the lookup throws here.
			Transform trans = transform.FindChild("Edit").FindChild("Toggle");
			edit = trans.GetComponent<Toggle>();
			edit.onValueChanged.AddListener(OnValueChange);

			editLable = edit.transform.FindChild("EditLabel").GetComponent<Text>();
		}
	}

	void OnClick(string type)
	{
		if(type == "Tongji")
		{
			uiCodeGroup.OnTongji(true);
		}
		else if(type == "Shuxi")
		{
			uiCodeGroup.OnShuxi(true);
		}
		else if(type == "Xunlian")
		{
			uiCodeGroup.OnXunlian(true);
		}
		else if(type == "Add")
		{
			// Adding works only when codeGroup.Edit is not "0". Setting the toggle on first runs
			// OnValueChange, so the list is in edit mode before OnAddCode.
			if(codeGroup.Edit != "0")
			{
				edit.isOn = true;
				codeList.OnAddCode();
			}
			else
			{
				UIAllCode.Self.MessageBox.ShowBox("系统编码不能添加！", 0.1f, PopMessageBox.eCloseType.move_okcannel);
			}
		}
	}

	void OnValueChange(bool v)
	{
		if(v)
		{
			editLable.text = "取消";
			editLable.color = Color.red;
		}
		else
		{
			editLable.text = "编辑";
			editLable.color = Color.black;
		}

		codeList.SetEditMode(v);
	}

	public void Enter()
	{
		// If the toggle was on, turning it off also resets the label and ends the list's edit mode
		// through OnValueChange.
		edit.isOn = false;
	}

	public void Leave()
	{
	}
}
