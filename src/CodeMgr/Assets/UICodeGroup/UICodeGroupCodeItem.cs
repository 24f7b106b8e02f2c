/*
 * A list cell that shows one code's name and up to two of its label names, each with a hidden
 * input field for editing. Clicks on the cell, its edit button and its remove button go to the
 * owner through onClickEvent as "view", "edit" and "remove". A mode change can be applied at once
 * with SetEditMode, or queued with PushEditMode and then applied by Update on the next frame. A
 * name edit is refused when the code's group already contains it, and a label edit is refused when
 * the code already contains it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICodeGroupCodeItem : MonoBehaviour
{
	Text codeName;
	InputField nameEdit;
	/// <summary>
	/// Sized by the static maxCount, which is 2; Awake wires end-edit handlers for indexes 0 and 1
	/// only.
	/// </summary>
	Text[] codeLable = new Text[maxCount];
	InputField[] lableEdit = new InputField[maxCount];

	Button edit;
	Button remove;

	Codes.Code code;
	
	public OnClickEventDelegate onClickEvent;

	public string codeGroupEdit = "0";

	/// <summary>
	/// Assigning a code refreshes the texts through Enter; assigning null leaves the previous texts
	/// in place.
	/// </summary>
	public Codes.Code _Code{
		get { return code; }
		set {
			code = value;
			Enter();
		}
	}

	static int maxCount = 2;

	void Awake()
	{
		{
			Transform trans = transform.FindChild("Name");
			codeName = trans.GetComponent<Text>();
			nameEdit = codeName.transform.FindChild("NameEdit").GetComponent<InputField>();
			nameEdit.onEndEdit.AddListener(OnNameEndEdit);
			nameEdit.gameObject.SetActive(false);
		}

		for(int i=0; i<codeLable.Length; ++i)
		{
			string transName = "Lable" + i;
			Transform trans = transform.FindChild(transName);
			codeLable[i] = trans.GetComponent<Text>();
			lableEdit[i] = codeLable[i].transform.FindChild("LableEdit").GetComponent<InputField>();
			lableEdit[i].gameObject.SetActive(false);
		}
		// One handler per index, since each handler writes a fixed slot of the label list.
		lableEdit[0].onEndEdit.AddListener(OnLableEndEdit0);
		lableEdit[1].onEndEdit.AddListener(OnLableEndEdit1);

		{
			// The cell's own Button on the root object opens the code in view.
			Transform trans = transform;
			Button btn = trans.GetComponent<Button>();
			btn.onClick.AddListener(OnClick_View);
		}
		
		{
			Transform trans = transform.FindChild("Button");
			edit = trans.GetComponent<Button>();
			edit.onClick.AddListener(OnClick_Edit);
		}
		
		{
			Transform trans = transform.FindChild("Remove");
			remove = trans.GetComponent<Button>();
			remove.onClick.AddListener(OnClick_Remove);
			// The remove button starts hidden; only the Ing mode can show it.
			trans.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Copies the name and label names into both the Text and its InputField. Slots past the end of
	/// LableList are blanked; for example, a code with one label shows it in slot 0 and leaves slot
	/// 1 empty.
	/// </summary>
	public void Enter()
	{
		if(code != null)
		{
			nameEdit.text = code.Name;
			codeName.text = code.Name;

			var list = code.LableList;
			for(int i=0; i<codeLable.Length; ++i)
			{
				if(list.Count > i)
				{
					codeLable[i].text = list[i].Name;
					lableEdit[i].text = list[i].Name;
				}
				else
				{
					codeLable[i].text = string.Empty;
					lableEdit[i].text = string.Empty;
				}
			}
		}
	}

	void Update()
	{
		// EditMode.No doubles as "nothing queued", so pushing No never takes effect here.
		if(pushEditMode != UICodeGroupCodeList.EditMode.No)
			SetEditMode(pushEditMode);
	}

	void OnCLick_Image()
	{
		UICodeLibary.Self.OnImageSelect = OnImageSelect;
		UICodeLibary.Self.Enter(code.Lable.Name);
	}

	void OnImageSelect(string name)
	{
		if(name != null)
		{
			code.Lable.Image = name;
		}
		UICodeLibary.Self.Leave();
	}

	void OnClick_View()
	{
		onClickEvent("view", this);
	}

	void OnClick_Edit()
	{
		onClickEvent("edit", this);
	}

	void OnClick_Remove()
	{
		onClickEvent("remove", this);
	}

	void OnNameEndEdit(string v)
	{
		// An unchanged name does nothing. If the group is not found, the typed text stays in the
		// field and the code is not changed.
		if(code.Name != v)
		{
			Codes.CodeGroup g = Codes.CodeGroupSet.Self.Find(code.Group);
			if(g != null)
			{
				if(g.Contains(v))
				{
					Debug.Log("编码重复");
					// Restores the field so it matches the code's current name.
					nameEdit.text = code.Name;
				}
				else
				{
					code.Name = v;
					codeName.text = v;
				}
			}
		}
	}

	void OnLableEndEdit0(string v)
	{
		// Compares with the shown text, so re-entering the current label is a no-op.
		if(v == codeLable[0].text)
			return;
		if(code.Contains(v) == false)
		{
			var list = code.LableList;
			// With no labels yet, a label is created through code.Create instead of being renamed.
			if( list.Count < 1 )
			{
				code.Create(v);
			}
			else
			{
				list[0].Name = v;
			}
			// Re-reads the code so both slots show what the code now holds.
			Enter();
		}
		else
		{
			// On a duplicate the field shows a fixed message while the Text keeps the old label.
			lableEdit[0].text = "重复编码";
		}
	}

	void OnLableEndEdit1(string v)
	{
		if(v == codeLable[1].text)
			return;
		if(code.Contains(v) == false)
		{
			var list = code.LableList;
			// Slot 1 only renames when a second label exists; otherwise code.Create adds one.
			if( list.Count < 2 )
			{
				code.Create(v);
			}
			else
			{
				list[1].Name = v;
			}
			Enter();
		}
		else
		{
			lableEdit[1].text = "重复编码";
		}
	}

	UICodeGroupCodeList.EditMode pushEditMode = UICodeGroupCodeList.EditMode.No;

	public void PushEditMode(UICodeGroupCodeList.EditMode mode)
	{
		pushEditMode = mode;
	}

	public void SetEditMode(UICodeGroupCodeList.EditMode mode)
	{
		// Clears the queued mode first, so a pushed mode is applied only once.
		pushEditMode = UICodeGroupCodeList.EditMode.No;
		switch(mode)
		{
		case UICodeGroupCodeList.EditMode.No:
		{
			edit.gameObject.SetActive(false);
			remove.gameObject.SetActive(false);
			
			nameEdit.gameObject.SetActive(false);
			
			for(int i=0; i<codeLable.Length; ++i)
				lableEdit[i].gameObject.SetActive(false);
		}
			break;
		case UICodeGroupCodeList.EditMode.Pre:
		{
			edit.gameObject.SetActive(true);
			
			nameEdit.gameObject.SetActive(false);
			
			for(int i=0; i<codeLable.Length; ++i)
				lableEdit[i].gameObject.SetActive(false);
			
			remove.gameObject.SetActive(false);
		}
			break;
		case UICodeGroupCodeList.EditMode.Ing:
		{
			edit.gameObject.SetActive(false);
			// Name editing and removal appear only when the group's Edit flag is not "0"; the
			// label fields open in every case.
			remove.gameObject.SetActive(codeGroupEdit != "0");
				
			nameEdit.gameObject.SetActive(codeGroupEdit != "0");
			
			for(int i=0; i<codeLable.Length; ++i)
				lableEdit[i].gameObject.SetActive(true);
		}
			break;
		}
	}

	public delegate void OnClickEventDelegate(string type, UICodeGroupCodeItem item);
}
