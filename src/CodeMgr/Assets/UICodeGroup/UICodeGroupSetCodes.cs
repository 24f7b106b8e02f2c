/*
 * Lists every group in CodeGroupSet as a scrollable column of rows, one nested
 * UICodeGroupSet_UICodes_UICodeGroup per group. Rows are built from Keys in Start and added by
 * OnAddCodeGroup. Each row reports clicks as "main", "edit" or "remove" to OnClick_CodeGroup. That
 * handler opens a group only while nothing is being edited, keeps at most one row in Editing
 * through curEdit, and after a removal passes editing to a neighbouring row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UICodeGroupSetCodes : MonoBehaviour
{
	Scrollbar scrollbar;
	Transform handle;
	Transform codeGroupTmp;
	GridLayoutGroup grid;

	public UICodeGroupSetMenu menu;

	void Awake()
	{
		scrollbar = transform.FindChild("Scrollbar").GetComponent<Scrollbar>();
		scrollbar.gameObject.AddComponent<ScrollbarInertiaEffect>();
		scrollbar.gameObject.AddComponent<ScrollbarAutoSize>();
		
		{
			Transform trans = scrollbar.transform;
			handle = trans.FindChild("Handle");
			
			grid = handle.GetComponent<GridLayoutGroup>();
			
			codeGroupTmp = handle.FindChild("CodeGroupTmp");
			codeGroupTmp.gameObject.SetActive(false);
		}
	}

	void Start()
	{
		// Each cell spans the screen width and a quarter of 70% of its height. For example,
		// 1080x1920 gives cells of 1080x336.
		grid.cellSize = new Vector2( Screen.width, Screen.height * 0.7f / 4f);
		
		foreach(string k in Codes.CodeGroupSet.Self.Keys)
		{
			GameObject go = GameObject.Instantiate(codeGroupTmp.gameObject);
			go.SetActive(true);
			go.transform.parent = handle;
			go.transform.localScale = Vector3.one;

			UICodeGroupSet_UICodes_UICodeGroup view =  go.AddComponent<UICodeGroupSet_UICodes_UICodeGroup>();
			// Awake has already run inside AddComponent; codeGroup is set here, before the row's
			// Start reads it.
			view.codeGroup = Codes.CodeGroupSet.Self.Find(k);
			view.OnClick = OnClick_CodeGroup;
		}
	}

	public void UpdateCounts()
	{
		// Passing true includes inactive rows.
		var items = handle.transform.GetComponentsInChildren<UICodeGroupSet_UICodes_UICodeGroup>(true);
		for(int i=0; i<items.Length; ++i)
		{
			items[i].UpdateCount();
		}
	}

	/// <summary>
	/// One row for a group, showing its name and code count, with a name field, a remove button and
	/// an edit button that start hidden.
	/// </summary>
	public class UICodeGroupSet_UICodes_UICodeGroup : MonoBehaviour
	{
		public OnClickDelegate OnClick;
		
		public Codes.CodeGroup codeGroup;
		
		Text groupName;
		
		InputField nameEdit;
		
		Button remove;

		Button activeEdit;

		Text Number;
		
		void Awake()
		{
			groupName = transform.FindChild("Name").GetComponent<Text>();
			remove = transform.FindChild("Remove").GetComponent<Button>();
			remove.onClick.AddListener(OnClick_Remove);
			remove.gameObject.SetActive(false);
			
			nameEdit = groupName.transform.FindChild("NameEdit").GetComponent<InputField>();
			nameEdit.onEndEdit.AddListener(OnClick_NameEndEdit);
			nameEdit.gameObject.SetActive(false);
			
			activeEdit = transform.FindChild("ActiveEdit").GetComponent<Button>();
			activeEdit.onClick.AddListener(OnClick_ActiveEdit);
			activeEdit.gameObject.SetActive(false);
			
			transform.GetComponent<Button>().onClick.AddListener(OnClick_Main);

			Number = transform.FindChild("Number").GetComponent<Text>();
		}

		void Start()
		{
			// Needs codeGroup to be set, which the list does right after AddComponent.
			nameEdit.text = codeGroup.Name;
			groupName.text = codeGroup.Name;

			UpdateCount();
		}

		public void UpdateCount()
		{
			Number.text = "数量：" + codeGroup.Codes.Count;
		}
		
		void OnClick_NameEndEdit(string value)
		{
			// Renaming has no duplicate or empty check; the value is stored as typed.
			codeGroup.Name = value;
			groupName.text = value;
		}
		
		void OnClick_Remove()
		{
			OnClick("remove", this);
		}
		
		void OnClick_Main()
		{
			OnClick("main", this);
		}
		
		void OnClick_ActiveEdit()
		{
			OnClick("edit", this);
		}
		
		public void SetEditMode(EditMode mode)
		{
			switch(mode)
			{
			case EditMode.No:
				nameEdit.gameObject.SetActive(false);
				remove.gameObject.SetActive(false);
				activeEdit.gameObject.SetActive(false);
				break;
			case EditMode.Pre:
				nameEdit.gameObject.SetActive(false);
				remove.gameObject.SetActive(false);
				activeEdit.gameObject.SetActive(true);
				break;
			case EditMode.Editing:
				// Renaming and removal are offered only when the group's Edit flag is not "0".
				nameEdit.gameObject.SetActive(codeGroup.Edit != "0");
				remove.gameObject.SetActive(codeGroup.Edit != "0");
				activeEdit.gameObject.SetActive(false);
				break;
			}
		}
		
		public delegate void OnClickDelegate(string type, UICodeGroupSet_UICodes_UICodeGroup code);
	}

	public enum EditMode {
		No,
		Pre,
		Editing,
	}

	public delegate void OnEventDelegate(string type, UICodeGroupSet_UICodes_UICodeGroup group);
	private void OnClick_CodeGroup(string type, UICodeGroupSet_UICodes_UICodeGroup group)
	{
		if(type == "main")
		{
			if(curEdit == null) {
				UIAllCode.Self.Active_CodeGroup(group.codeGroup);
			}
		}
		else if(type == "remove")
		{
			UICodeGroupSet_UICodes_UICodeGroup pre = null;
			UICodeGroupSet_UICodes_UICodeGroup next = null;
			UICodeGroupSet_UICodes_UICodeGroup[] arr = handle.transform.GetComponentsInChildren<UICodeGroupSet_UICodes_UICodeGroup>();
			// The row is matched by Guid while the rows before it are tracked, so pre is the row
			// before and next the row after. For example, removing B from A,B,C passes editing to
			// C, and removing C passes it to B.
			for(int i=0; i<arr.Length; ++i)
			{
				if(group.codeGroup.Guid == arr[i].codeGroup.Guid)
				{
					if(i < arr.Length - 1)
						next = arr[i + 1];

					Codes.CodeGroupSet.Self.Remove(group.codeGroup.Guid);
					// Destroying the row at once keeps it out of any later GetComponentsInChildren
					// lookup.
					GameObject.DestroyImmediate(group.gameObject);

					break;
				}
				pre = arr[i];
			}

			if(next != null)
				OnClick_CodeGroup("edit", next);
			else if(pre != null)
				OnClick_CodeGroup("edit", pre);
		}
		else if(type == "edit")
		{
			// Clicking the row already being edited does nothing.
			if(curEdit != group)
			{
				if(curEdit != null) 
					curEdit.SetEditMode(EditMode.Pre);

				curEdit = group;
				
				if(curEdit != null) 
					curEdit.SetEditMode(EditMode.Editing);
			}
		}
	}

	UICodeGroupSet_UICodes_UICodeGroup curEdit = null;

	public void OnAddCodeGroup()
	{
		GameObject go = GameObject.Instantiate(codeGroupTmp.gameObject);
		go.SetActive(true);
		go.transform.parent = handle;
		go.transform.localScale = Vector3.one;
		
		UICodeGroupSet_UICodes_UICodeGroup g = go.AddComponent<UICodeGroupSet_UICodes_UICodeGroup>();
		g.codeGroup = Codes.CodeGroupSet.Self.Create("请编辑");

		g.OnClick = OnClick_CodeGroup;

		// Edit "1" makes the new group's name field and remove button appear in Editing.
		g.codeGroup.Edit = "1";

		menu.SetEdit(true);
		// Every row goes to Pre first; the following "edit" call then raises the new row to
		// Editing.
		OnSetEditMode(true);

		OnClick_CodeGroup("edit", g);

		MoveToEnd();
	}

	void MoveToEnd()
	{
		// Adds one cell height to the content height, so the value is the view height divided by
		// that sum. For example, a 1344 view with 2016 of content gives 1344/2352, about 0.57.
		float height = handle.GetComponent<RectTransform>().rect.size.y + grid.cellSize.y;
		float value = GetComponent<RectTransform>().rect.size.y / height;
		scrollbar.value = value;
	}

	public void OnSetEditMode(bool edit)
	{
		EditMode em = edit ? EditMode.Pre : EditMode.No;
		
		var items = handle.transform.GetComponentsInChildren<UICodeGroupSet_UICodes_UICodeGroup>();
		for(int i=0; i<items.Length; ++i)
		{
			items[i].SetEditMode(em);
		}
		
		// Leaving edit mode clears the current row, so a following "main" click opens a group.
		if(edit == false)
			curEdit = null;
	}
}
