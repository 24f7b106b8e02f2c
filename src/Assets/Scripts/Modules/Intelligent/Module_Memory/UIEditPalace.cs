/*
 * Edits one palace group's labels and image. Enter clones a hidden template row for each
 * PalaceLable, and Leave destroys every row. An edit toggle reveals the remove buttons, name
 * inputs and the image-edit button. Adding, removing and renaming change the shared data through
 * MemPalaceSets or the PalaceLable objects, then mark it dirty and call Reset on the calling
 * UIMyPalaceItem. The Items list is kept in the same order as group.Lables, so a label's index in
 * one is its index in the other. The owning item's scrollbar is switched off while this screen is
 * open and back on in Leave.
 */
using UnityEngine;
using UnityEngine.UI;
using xmlSets;
using System.Collections.Generic;
using System;

public class UIEditPalace : MonoBehaviour
{
    private Scrollbar scrollbar;

    private Transform handle;

    private Transform itemTmp;

    private Button mBack;

    private PalaceGroup group;

    /// <summary>
    /// Row from UIMyPalace that opened this screen; it is refreshed after every change and its
    /// scrollbar is toggled by Enter and Leave.
    /// </summary>
    private UIMyPalace.UIMyPalaceItem palaceItem;

    private Button imageEdit;

    private WebImage imgPalace;

    private Text Title;

    private Text editLable;

    private Toggle toggle;

    /// <summary>
    /// Read by each row when clicked, to decide whether to open its edit controls.
    /// </summary>
    public bool IsEdited;

    private List<UIEditPalace_Item> Items = new List<UIEditPalace_Item>();

    /// <summary>
    /// Wires the header, menu and image controls. The template row stays under the handle but
    /// inactive and has no UIEditPalace_Item, so Leave never destroys it.
    /// </summary>
    private void Awake ()
    {
        Transform codes = transform.FindChild("Codes");
        scrollbar = codes.FindChild("Scrollbar").GetComponent<Scrollbar>();
        scrollbar.gameObject.AddComponent<ScrollbarInertiaEffect>();
        scrollbar.gameObject.AddComponent<ScrollbarAutoSize>().cellSize = new Vector2(0, 70);
        handle = scrollbar.transform.FindChild("Handle");
        itemTmp = handle.FindChild("ItemTmp");
        itemTmp.gameObject.SetActive(false);


        mBack = transform.FindChild("Head").FindChild("Back").GetComponent<Button>();
        mBack.onClick.AddListener(OnClick_Back);
        Title = transform.FindChild("Head").FindChild("Title").GetComponent<Text>();
        Transform menu = transform.FindChild("Menu");
        Button add = menu.FindChild("Add").FindChild("Add").GetComponent<Button>();
        add.onClick.AddListener(OnClick_Add);

        toggle = menu.FindChild("Edit").FindChild("Toggle").GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnValueChange_Edit);
        editLable = toggle.transform.FindChild("EditLabel").GetComponent<Text>();

        imgPalace = transform.FindChild("Codesimg").FindChild("Image").gameObject.AddComponent<WebImage>();
        imgPalace.loadImageCompletedFunc = AutoImageRect;
        imageEdit = imgPalace.transform.FindChild("ImageEdit").GetComponent<Button>();
        imageEdit.onClick.AddListener(OnClick_ImageEdit);
        imageEdit.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fits the loaded image into its parent while keeping its aspect ratio. Tall images fill the
    /// parent height and wide or square ones fill the width. For example, a 200x400 image (ratio 2)
    /// in a parent 300 tall becomes 150x300, and a 400x200 image in a parent 500 wide becomes
    /// 500x250.
    /// </summary>
    public void AutoImageRect (WebImage wimg)
    {
        RectTransform parent = wimg.transform.parent.GetComponent<RectTransform>();
        RectTransform rt = wimg.GetComponent<RectTransform>();
        Vector2 size = wimg.GetNativeSize();

        float height = parent.rect.height, width = parent.rect.width;

        float ratio = size.y / size.x;

        if (ratio > 1)
        {
            float rw = height / ratio;
            rt.sizeDelta = new Vector2(rw, height);
        }
        else
        {
            float rh = width * ratio;
            rt.sizeDelta = new Vector2(width, rh);
        }
    }

    /// <summary>
    /// Turning the toggle off first runs OnValueChange_Edit, which restores the label and closes
    /// row editors before Leave tears the rows down.
    /// </summary>
    public void OnClick_Back ()
    {
        toggle.isOn = false;
        Leave();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The callback is registered before the library opens so a selection can be delivered back
    /// here.
    /// </summary>
    private void OnClick_ImageEdit ()
    {
        UICodeLibary.Self.OnImageSelect = OnImageSelect;
        UICodeLibary.Self.Enter(group.name);
    }

    /// <summary>
    /// A null name means nothing was chosen; the library is closed in either case.
    /// </summary>
    private void OnImageSelect (string name)
    {
        if (name != null)
        {
            imgPalace.NewImage = name;
            group.image = name;
            MemPalaceSets.IsDirty = true;
        }
        UICodeLibary.Self.Leave();
    }

    /// <summary>
    /// Adding forces edit mode on so the new row's default name can be changed at once. The label
    /// is appended to the end of the group, matching the row appended to Items.
    /// </summary>
    private void OnClick_Add ()
    {
        toggle.isOn = true;
        AddItem(MemPalaceSets.AddLable(group.name));
        palaceItem.Reset();
    }

    private void OnValueChange_Edit (bool v)
    {
        if (v == true)
        {
            editLable.text = "取消编辑";
            editLable.color = Color.red;
        }
        else
        {
            editLable.text = "编辑编码";
            editLable.color = Color.black;
            CloseGroupItemEdit();
        }
        imageEdit.gameObject.SetActive(v);
        IsEdited = v;
    }

    public void CloseGroupItemEdit ()
    {
        foreach (var item in Items)
        {
            item.SetEditMode(false);
        }
    }

    /// <summary>
    /// Linear search by guid, returning -1 when absent. Row numbers and removal both depend on it.
    /// </summary>
    public int GetItemIndex (string guid)
    {
        for (int i = 0; i < group.Lables.Count; i++)
        {
            if (group.Lables[i].guid == guid)
            {
                return i;
            }
        }
        return -1;
    }

    private void ResetItems ()
    {
        foreach (var item in Items)
        {
            item.Reset();
        }
    }

    /// <summary>
    /// The index is taken from group.Lables before anything is removed, and the same index is used
    /// for Items because both lists share one order. The remaining rows are then renumbered. The
    /// removed row is only hidden by its own click handler; Leave destroys it later because it
    /// collects inactive children too.
    /// </summary>
    private void RemoveItem (string guid)
    {
        int id = GetItemIndex(guid);
        Items.RemoveAt(id);
        MemPalaceSets.RemoveLable(group.name, id);
        ResetItems();
        palaceItem.Reset();
    }

    /// <summary>
    /// The clone is activated before AddComponent so the new row's Awake runs at once and its
    /// fields exist when Enter is called.
    /// </summary>
    private void AddItem (PalaceLable lable)
    {
        GameObject item = GameObject.Instantiate(itemTmp.gameObject);
        item.SetActive(true);
        item.transform.SetParent(handle, false);
        UIEditPalace_Item ep = item.AddComponent<UIEditPalace_Item>();
        ep.Enter(lable, this);
        Items.Add(ep);
    }

    /// <summary>
    /// Rows are built from the group's current labels each time, and Leave must have cleared the
    /// previous set to avoid duplicates.
    /// </summary>
    public void Enter (PalaceGroup group, UIMyPalace.UIMyPalaceItem palaceItem)
    {
        this.gameObject.SetActive(true);
        this.group = group;
        this.palaceItem = palaceItem;
        imgPalace.NewImage = group.image;
        this.scrollbar.value = 1f;
        palaceItem.SetScrollbar(false);
        Title.text = group.name;
        foreach (var item in group.Lables)
        {
            AddItem(item);
        }
    }

    /// <summary>
    /// Items is cleared, and every row component under the handle, including hidden ones, is
    /// destroyed immediately so the next Enter starts with an empty list.
    /// </summary>
    public void Leave ()
    {
        Items.Clear();
        UIEditPalace_Item[] eps = handle.GetComponentsInChildren<UIEditPalace_Item>(true);
        for (int i = 0; i < eps.Length; i++)
        {
            DestroyImmediate(eps[i].gameObject);
        }
        palaceItem.SetScrollbar(true);
    }

    public class UIEditPalace_Item : MonoBehaviour
    {
        private Text mName;

        private Text mNumber;

        private InputField mInputName;

        private Button mRemove;

        public PalaceLable lable;

        private UIEditPalace parentPalace;

        private void Awake ()
        {
            transform.GetComponent<Button>().onClick.AddListener(OnClick_Self);
            mName = transform.FindChild("Name").gameObject.GetComponent<Text>();
            mNumber = transform.FindChild("Number").gameObject.GetComponent<Text>();
            mRemove = transform.FindChild("Remove").gameObject.GetComponent<Button>();
            mInputName = transform.FindChild("InputName").gameObject.GetComponent<InputField>();
            mRemove.onClick.AddListener(OnClick_Remove);
            mInputName.onEndEdit.AddListener(On_EditEnd);
            SetEditMode(false);
        }

        /// <summary>
        /// Closes every row's editor and then reopens only this one when editing, so at most one
        /// row shows its input and remove button. The input is preloaded with the shown name.
        /// </summary>
        private void OnClick_Self ()
        {
            parentPalace.CloseGroupItemEdit();
            SetEditMode(parentPalace.IsEdited);
            if (parentPalace.IsEdited)
            {
                mInputName.text = mName.text;
            }

        }

        private void OnClick_Remove ()
        {
            gameObject.SetActive(false);
            parentPalace.RemoveItem(lable.guid);
        }

        /// <summary>
        /// Writes into the same PalaceLable object held by the group, so the data changes without a
        /// lookup. It runs on any end of edit, even when the text is unchanged.
        /// </summary>
        private void On_EditEnd (string value)
        {
            lable.name = value;
            MemPalaceSets.IsDirty = true;
            mName.text = value;
            parentPalace.palaceItem.Reset();
        }

        public void SetEditMode (bool mode)
        {
            mRemove.gameObject.SetActive(mode);
            mInputName.gameObject.SetActive(mode);
        }

        /// <summary>
        /// The shown number is the label's one-based position in the group.
        /// </summary>
        public void Enter (PalaceLable lable, UIEditPalace parentPalace)
        {
            this.lable = lable;
            this.parentPalace = parentPalace;
            mNumber.text = Convert.ToString(parentPalace.GetItemIndex(lable.guid) + 1);
            mInputName.text = lable.name;
            mName.text = lable.name;
        }

        /// <summary>
        /// Re-reads the name and position after another row was added or removed.
        /// </summary>
        public void Reset ()
        {
            mName.text = lable.name;
            mNumber.text = Convert.ToString(parentPalace.GetItemIndex(lable.guid) + 1);
        }

        public void Leave ()
        {

        }

    }
}
