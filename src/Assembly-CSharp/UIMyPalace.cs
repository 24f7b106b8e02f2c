/*
 * Shows the memory-palace groups from MemPalaceSets in a vertical scroll list that reuses a fixed
 * pool of row views cloned from a hidden template. Start sizes the rows and builds the pool, then
 * Enter loads the groups. Whenever the group list changes, the scrollbar's Heights array is
 * rebuilt with one entry per group. Refresh then calls back OnRefreshItem, which binds visible row
 * indices to groups. An edit toggle lets rows rename or remove their group; outside edit mode,
 * tapping a row opens the editPalace panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using xmlSets;

public class UIMyPalace : MonoBehaviour
{
	private Transform handle;

	private Transform temp;

	private Transform home;

	private VerticalLayoutScrollbar vlScrollbar;

	public UIEditPalace editPalace;

	private Button mBack;

	private Text editLable;

	private Toggle toggle;

	/// <summary>
	/// Pooled row views built in Start; OnRefreshItem rebinds them to groups, so there is not one
	/// row per group.
	/// </summary>
	private List<UIMyPalace.UIMyPalaceItem> palaceItems = new List<UIMyPalace.UIMyPalaceItem>();

	/// <summary>
	/// Groups in display order; index i matches the scroll row index passed to OnRefreshItem.
	/// </summary>
	private List<PalaceGroup> listPalaceGroups = new List<PalaceGroup>();

	public bool IsEdited = false;

	private bool isInited = false;

	/// <summary>
	/// Height shared by every entry in the scrollbar's Heights array.
	/// </summary>
	private float realHeight;

	private void Awake()
	{
		// editPalace starts hidden; rows open it when tapped outside edit mode.
		this.editPalace = base.transform.FindChild("editPalace").gameObject.AddComponent<UIEditPalace>();
		this.editPalace.gameObject.SetActive(false);
		this.home = base.transform.FindChild("Home");
		this.handle = this.home.FindChild("Handle");
		this.vlScrollbar = this.handle.gameObject.AddComponent<VerticalLayoutScrollbar>();
		this.vlScrollbar.HSpace = 1f;
		this.vlScrollbar.OnRefreshItem = new Action<Dictionary<int, RectTransform>>(this.OnRefreshItem);
		this.temp = this.home.FindChild("temp");
		this.temp.gameObject.SetActive(false);
		this.mBack = base.transform.FindChild("Head").FindChild("Back").GetComponent<Button>();
		this.mBack.onClick.AddListener(new UnityAction(this.OnClick_Back));
		Transform menu = base.transform.FindChild("Menu");
		Button add = menu.FindChild("Add").FindChild("Add").GetComponent<Button>();
		add.onClick.AddListener(new UnityAction(this.OnClick_Add));
		this.toggle = menu.FindChild("Edit").FindChild("Toggle").GetComponent<Toggle>();
		this.toggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnValueChange_Edit));
		this.editLable = this.toggle.transform.FindChild("EditLabel").GetComponent<Text>();
	}

	/// <summary>
	/// Row height splits 60% of the handle's height among three rows minus spacing; height 1000
	/// with HSpace 1 gives (600 - 3) / 3 = 199. The pool holds columns times (fitting rows + 2)
	/// clones so rows can be rebound while scrolling.
	/// </summary>
	private void Start()
	{
		float rowsShown = 3f;
		RectTransform rtHandle = this.handle.GetComponent<RectTransform>();
		this.realHeight = (rtHandle.rect.size.y * 0.6f - rowsShown * this.vlScrollbar.HSpace) / rowsShown;
		Rect rcHandle = RectTransformUtility.PixelAdjustRect(rtHandle, this.handle.GetComponent<Canvas>());
		Rect rcScrollbar = RectTransformUtility.PixelAdjustRect(this.vlScrollbar.GetComponent<RectTransform>(), this.vlScrollbar.GetComponent<Canvas>());
		int columns = (int)(rcHandle.size.x / rcScrollbar.size.x);
		int rows = (int)(rcHandle.size.y / this.realHeight) + 2;
		int total = columns * rows;
		for (int i = 0; i < total; i++)
		{
			GameObject gameObject = Instantiate<GameObject>(this.temp.gameObject);
			gameObject.SetActive(true);
			gameObject.transform.SetParent(this.handle, false);
			gameObject.transform.position = Vector3.zero;
			gameObject.AddComponent<UIMyPalace.UIMyPalaceItem>();
		}
		this.palaceItems.AddRange(this.handle.GetComponentsInChildren<UIMyPalace.UIMyPalaceItem>());
		// Start loads groups only once. An earlier Enter only activates the object, because
		// InitCodeGroup returns until isInited is set.
		if (!this.isInited)
		{
			this.isInited = true;
			this.Enter();
		}
	}

	/// <summary>
	/// Indices at or beyond the group count are skipped, leaving those rows unchanged.
	/// </summary>
	private void OnRefreshItem(Dictionary<int, RectTransform> dic)
	{
		foreach (int index in dic.Keys)
		{
			if (this.listPalaceGroups.Count > index)
			{
				UIMyPalace.UIMyPalaceItem item = dic[index].GetComponent<UIMyPalace.UIMyPalaceItem>();
				item.Enter(index, this.listPalaceGroups[index], this);
			}
		}
	}

	private void OnClick_Back()
	{
		// Turning the toggle off also runs OnValueChange_Edit, which closes any open row editor
		// before the panel hides.
		this.toggle.isOn = false;
		UIMemPalace.Self.gameObject.SetActive(false);
		AppMain.SetMainPanelActive(true);
		base.gameObject.SetActive(false);
	}

	private void OnClick_Add()
	{
		// The new group is appended locally instead of reloading the whole set, then edit mode is
		// switched on.
		PalaceGroup group = MemPalaceSets.Add("1");
		this.AddGroupItem(group);
		this.toggle.isOn = true;
	}

	private void OnValueChange_Edit(bool v)
	{
		if (v)
		{
			this.editLable.text = "取消编辑";
			this.editLable.color = Color.red;
		}
		else
		{
			this.editLable.text = "编辑编码";
			this.editLable.color = Color.black;
			this.CloseGroupItemEdit();
		}
		// Rows read IsEdited to choose between renaming and opening the editor.
		this.IsEdited = v;
	}

	public void CloseGroupItemEdit()
	{
		foreach (UIMyPalace.UIMyPalaceItem item in this.palaceItems)
		{
			item.SetEditMode(false);
		}
	}

	/// <summary>
	/// Heights needs one entry per group, so it is rebuilt after each append and before Refresh
	/// rebinds rows.
	/// </summary>
	private void AddGroupItem(PalaceGroup group)
	{
		this.listPalaceGroups.Add(group);
		List<float> list = new List<float>();
		for (int i = 0; i < this.listPalaceGroups.Count; i++)
		{
			list.Add(this.realHeight);
		}
		this.vlScrollbar.Heights = list.ToArray();
		this.vlScrollbar.Refresh();
	}

	/// <summary>
	/// Reloads in dictionary enumeration order and resets PixPos to 0 before refreshing.
	/// </summary>
	private void InitCodeGroup()
	{
		if (!this.isInited)
		{
			return;
		}
		List<float> list = new List<float>();
		this.listPalaceGroups.Clear();
		foreach (PalaceGroup group in MemPalaceSets.palaceGroups.Values)
		{
			this.listPalaceGroups.Add(group);
			list.Add(this.realHeight);
		}
		this.vlScrollbar.Heights = list.ToArray();
		this.vlScrollbar.PixPos = 0f;
		this.vlScrollbar.Refresh();
	}

	public void Enter()
	{
		base.gameObject.SetActive(true);
		this.InitCodeGroup();
	}

	/// <summary>
	/// Escape closes the edit panel first if it is showing; otherwise it leaves this screen.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (this.editPalace.gameObject.activeSelf)
			{
				this.editPalace.OnClick_Back();
			}
			else
			{
				this.OnClick_Back();
			}
		}
	}

	public class UIMyPalaceItem : MonoBehaviour
	{
		/// <summary>
		/// Character count at which GetMaxName stops adding labels.
		/// </summary>
		private static int maxDescLength = 70;

		private int Index;

		private Text mName;

		private Text mDesc;

		private InputField mInputName;

		private Button mRemove;

		private PalaceGroup group;

		private UIMyPalace parentPalace;

		private void Awake()
		{
			this.transform.GetComponent<Button>().onClick.AddListener(new UnityAction(this.OnClick_Self));
			this.mName = this.transform.FindChild("Name").gameObject.GetComponent<Text>();
			this.mDesc = this.transform.FindChild("Desc").gameObject.GetComponent<Text>();
			this.mRemove = this.transform.FindChild("Remove").gameObject.GetComponent<Button>();
			this.mInputName = this.mName.transform.FindChild("InputName").gameObject.GetComponent<InputField>();
			this.mRemove.onClick.AddListener(new UnityAction(this.OnClick_Remove));
			this.mInputName.onEndEdit.AddListener(new UnityAction<string>(this.On_EditEnd));
			this.SetEditMode(false);
		}

		/// <summary>
		/// Closes every row's editor first, so at most one row is in edit mode. It then either
		/// seeds the rename field or opens editPalace with this row's group.
		/// </summary>
		private void OnClick_Self()
		{
			this.parentPalace.CloseGroupItemEdit();
			this.SetEditMode(this.parentPalace.IsEdited);
			if (this.parentPalace.IsEdited)
			{
				this.mInputName.text = this.mName.text;
			}
			else
			{
				this.parentPalace.editPalace.Enter(this.group, this);
			}
		}

		/// <summary>
		/// Removes by the displayed name, which Enter and On_EditEnd keep equal to group.name, then
		/// rebuilds Heights as AddGroupItem does.
		/// </summary>
		private void OnClick_Remove()
		{
			base.gameObject.SetActive(false);
			MemPalaceSets.Remove(this.mName.text);
			this.parentPalace.listPalaceGroups.Remove(this.group);
			List<float> list = new List<float>();
			for (int i = 0; i < this.parentPalace.listPalaceGroups.Count; i++)
			{
				list.Add(this.parentPalace.realHeight);
			}
			this.parentPalace.vlScrollbar.Heights = list.ToArray();
			this.parentPalace.vlScrollbar.Refresh();
		}

		/// <summary>
		/// A name rejected by CanUseName restores the old one. Otherwise the entry is re-keyed: the
		/// old key is removed before the rename because it is the old name, and IsDirty marks the
		/// set as changed.
		/// </summary>
		private void On_EditEnd(string value)
		{
			if (!MemPalaceSets.CanUseName(value))
			{
				this.mInputName.text = this.group.name;
				return;
			}
			MemPalaceSets.palaceGroups.Remove(this.group.name);
			this.group.name = value;
			MemPalaceSets.palaceGroups.Add(value, this.group);
			MemPalaceSets.IsDirty = true;
			this.mName.text = value;
		}

		public void SetEditMode(bool mode)
		{
			this.mRemove.gameObject.SetActive(mode);
			this.mInputName.gameObject.SetActive(mode);
		}

		/// <summary>
		/// Builds text such as "1.a 2.b " label by label. Once it reaches 70 characters it stops,
		/// adding "..." only if more labels remain. With no labels the result is empty.
		/// </summary>
		public string GetMaxName()
		{
			string text = string.Empty;
			for (int i = 0; i < this.group.Lables.Count; i++)
			{
				PalaceLable palaceLable = this.group.Lables[i];
				text += string.Format("{0}.{1} ", i + 1, palaceLable.name);
				if (text.Length >= UIMyPalace.UIMyPalaceItem.maxDescLength)
				{
					if (i != this.group.Lables.Count - 1)
					{
						text += "...";
					}
					break;
				}
			}
			return text;
		}

		/// <summary>
		/// Binds this pooled row to a group at a scroll index and makes it visible.
		/// </summary>
		public void Enter(int idx, PalaceGroup group, UIMyPalace parentPalace)
		{
			this.Index = idx;
			base.gameObject.SetActive(true);
			this.group = group;
			this.parentPalace = parentPalace;
			this.mInputName.text = group.name;
			this.mName.text = group.name;
			this.mDesc.text = this.GetMaxName();
		}

		/// <summary>
		/// Re-reads the name and label summary from the bound group without rebinding.
		/// </summary>
		public void Reset()
		{
			this.mName.text = this.group.name;
			this.mDesc.text = this.GetMaxName();
		}

		/// <summary>
		/// Shows or hides the parent's scroll view object.
		/// </summary>
		public void SetScrollbar(bool v)
		{
			this.parentPalace.vlScrollbar.gameObject.SetActive(v);
		}
	}
}
