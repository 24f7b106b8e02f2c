/*
 * Shows one code group's codes in a recycled grid. Start creates only enough cells to cover the
 * view plus two extra rows, and GridLayoutGroupNew calls OnRefreshItem to bind a cell to a code
 * index. Editing state is kept twice: curEditItem is the cell and curEditCode is the code. Because
 * cells are reused while scrolling, each rebind moves the Ing mode to whichever cell currently
 * shows curEditCode. A cell's name caches its bound index, and setting it to "********" forces a
 * rebind.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICodeGroupCodeList : MonoBehaviour
{
	public UICodeGroupMenu menu;

	Codes.CodeGroup codeGroup;
	public Codes.CodeGroup _CodeGroup{
		get {
			return codeGroup;
		}
		set {
			codeGroup = value;

			// grid exists only after Awake, so a group set earlier gets its count in Start.
			if(grid != null)
			{
				grid.MaxItemCount = codeGroup.Count;
			}
		}
	}

	Transform handle;
	GridLayoutGroupNew grid;
	Transform codeTmp;
	UICodeGroupCodeItem curEditItem = null;
	Codes.Code curEditCode = null;

	void Awake()
	{
		handle = transform.FindChild("Handle");

		grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();
		grid.spacing = new Vector2(1f, 1f);
		grid.cellSize = new Vector2(200f, 155f);
		grid.OnRefreshItem = OnRefreshItem;

		codeTmp = handle.FindChild("CodeTmp");
		codeTmp.gameObject.SetActive(false);
	}

	void OnRefreshItem(int idx, RectTransform t)
	{
		// A cell whose name already equals idx is taken as still bound and is skipped.
		if(t.name != idx.ToString())
		{
			t.name = idx.ToString();
			UICodeGroupCodeItem item = t.GetComponent<UICodeGroupCodeItem>();
			
			item.codeGroupEdit = codeGroup.Edit;
			item._Code = codeGroup.Find(idx);
			if(item._Code == null)
			{
				// No code at this index: the cell is parked a whole screen away, off view.
				t.anchoredPosition = new Vector2(-Screen.width, -Screen.height);
			}
			else 
			{
				if(curEditCode != null)
				{
					// The cell now showing the edited code takes Ing, and the previous edit cell
					// falls back to Pre. The changes are queued and applied on the cells' next
					// Update.
					if(item._Code == curEditCode)
					{
						if(curEditItem != null) 
							curEditItem.PushEditMode(EditMode.Pre);

						curEditItem = item;
						curEditItem.PushEditMode(EditMode.Ing);
					}
					else if(curEditItem == item)
					{
						if(curEditItem != null) {
							curEditItem.PushEditMode(EditMode.Pre);
							curEditItem = null;
						}
					}
				}
			}
		}
	}

	void Start()
	{
		RectTransform rect = GetComponent<RectTransform>();
		Rect r = RectTransformUtility.PixelAdjustRect(rect, GetComponent<Canvas>());

		// Example: an 800x600 area with 200x155 cells gives 4 columns and 3+2=5 rows, so 20 cells.
		int colCount = (int)(r.size.x / grid.cellSize.x);
		int rowCount = (int)(r.size.y / grid.cellSize.y) + 2;

		int count = colCount * rowCount;
		for(int i=0; i<count; ++i)
		{
			GameObject go = GameObject.Instantiate(codeTmp.gameObject);
			go.SetActive(true);
			go.transform.parent = handle;
			go.transform.localScale = Vector3.one;

			UICodeGroupCodeItem item = go.AddComponent<UICodeGroupCodeItem>();
			// Not bound yet; OnRefreshItem supplies codes once MaxItemCount is set.
			item._Code = null;

			item.onClickEvent = OnEvent_CodeItem;
		}

		grid.MaxItemCount = codeGroup.Count;

		SetEditMode(false);
	}

	void OnEvent_CodeItem(string type, UICodeGroupCodeItem item)
	{
		if(type == "view")
		{
			// Viewing is blocked while a code is being edited.
			if (curEditCode == null)
			{
				UIAllCode.Self.Active_Code(item._Code, item);
			}
		}
		else if(type == "edit")
		{
			if(curEditItem != null) 
				curEditItem.SetEditMode(EditMode.Pre);

			curEditItem = item;
			curEditCode = item != null ? item._Code : null;
			if(curEditItem != null)
				curEditItem.SetEditMode(EditMode.Ing);
		}
		else if(type == "remove")
		{
			// Codes are removed by name, which OnNameEndEdit keeps unique within the group.
			codeGroup.Remove(item._Code.Name);

			curEditItem.SetEditMode(EditMode.Pre);
			curEditItem = null;
			curEditCode = null;
			bool fill = false;
			// Cells before the removed one keep their binding. The removed cell and every later
			// sibling are renamed, so the grid rebinds them to the shifted indexes.
			for(int i=0; i<handle.childCount; ++i)
			{
				if(fill)
				{
					handle.GetChild(i).name = "********";
				}
				else
				{
					fill = handle.GetChild(i).GetComponent<UICodeGroupCodeItem>() == item;
					handle.GetChild(i).name = "********";
				}
			}
			grid.MaxItemCount = codeGroup.Count;
			grid._Reset();

			UIAllCode.Self.UpdateGroupSetCounts();
		}
	}

	public void Enter()
	{
		// Scrolls to the top, then unbinds every cell and parks it off view before the new group
		// is shown.
		grid.PixPos = 0;
		grid.MaxItemCount = codeGroup.Count;
		grid._Reset();

		for(int i=0; i<handle.childCount; ++i)
		{
			Transform trans = handle.GetChild(i);

			trans.name = "********";
			
			RectTransform t = trans.GetComponent<RectTransform>();
			t.anchoredPosition = new Vector2(-Screen.width, -Screen.height);
		}

		SetEditMode(false);
	}

	public void Leave()
	{
		curEditItem = null;
		curEditCode = null;
	}

	public enum EditMode {
		No,
		Pre,
		Ing,
	}

	public void SetEditMode(bool edit)
	{
		EditMode mode = edit ? EditMode.Pre : EditMode.No;

		UICodeGroupCodeItem[] items = handle.GetComponentsInChildren<UICodeGroupCodeItem>();
		foreach(UICodeGroupCodeItem k in items)
		{
			// Entering edit mode makes the first cell the edited one through the "edit" path, and
			// the other cells go to Pre.
			if(edit == true && k == items[0])
				OnEvent_CodeItem("edit", k);
			else
				k.SetEditMode(mode);
		}
		
		if(edit == false)
		{
			curEditItem = null;
			curEditCode = null;
		}
	}

	public void OnAddCode()
	{
		Codes.Code code = codeGroup.Create();
		code.Create("请编辑");

		// No cell is bound yet. OnRefreshItem puts the cell to Ing once MoveToEnd brings this code
		// into view.
		curEditCode = code;

		grid.MaxItemCount = codeGroup.Count;
		grid._Reset();
		grid.MoveToEnd();

		UIAllCode.Self.UpdateGroupSetCounts();
	}
}
