/*
 * Shows one row per label of a Code. The list clones a hidden template under the scrollbar handle,
 * adds a UILable component to each clone and gives it the code name and its Lable. A row reports
 * "remove" and "select" back through OnEvent, and the list keeps at most one row as curSelect. In
 * None a row hides all its controls, in Pre it shows only its select button, and in Ing it shows
 * the editors, with remove shown only while more than one row exists. Edits write into the Lable
 * and then refresh the item in the group list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Codes;

public class UILable : MonoBehaviour
{
    public enum Edit
    {
        None,
        Pre,
        Ing,
    }

    public delegate void OnEventDelegate(string type, UILable l);
    /// <summary>
    /// Assigned by UILables as soon as the row is created; the click handlers call it directly.
    /// </summary>
    public OnEventDelegate OnEvent;
    public Lable lable;
    public string codeName;
    private Text code;
    private Text _lable;
    private InputField lableEdit;
    private Text desc;
    private InputField descEdit;
    private WebImage image;
    private Button imageEdit;
    private Button remove;
    private Button select;


    void Awake()
    {
        code = transform.FindChild("Code").GetComponent<Text>();
        _lable = transform.FindChild("Lable").GetComponent<Text>();
        lableEdit = _lable.transform.FindChild("LableEdit").GetComponent<InputField>();
        lableEdit.onEndEdit.AddListener(OnEndEdit_Lable);
        desc = transform.FindChild("Desc").GetComponent<Text>();
        descEdit = desc.transform.FindChild("DescEdit").GetComponent<InputField>();
        descEdit.onEndEdit.AddListener(OnEndEdit_Desc);
        image = transform.FindChild("Image").gameObject.AddComponent<WebImage>();
        // Runs each time an image finishes loading, so its size fits the row.
        image.loadImageCompletedFunc = AutoImageRect;
        imageEdit = image.transform.FindChild("ImageEdit").GetComponent<Button>();
        imageEdit.onClick.AddListener(OnClick_ImageEdit);
        remove = transform.FindChild("Remove").GetComponent<Button>();
        remove.onClick.AddListener(OnClick_Remove);
        select = transform.FindChild("Select").GetComponent<Button>();
        select.onClick.AddListener(OnClick_Select);
    }

    /// <summary>
    /// The image takes 70% of the row's height, and its width keeps the native aspect ratio. For a
    /// row 300 high and an image of 200×100, newY is 210, x2y is 0.5 and newX is 420.
    /// </summary>
    public void AutoImageRect(WebImage wimg)
    {
        RectTransform rtrans = GetComponent<RectTransform>();
        RectTransform imgrtrans = image.GetComponent<RectTransform>();
        Vector2 size = wimg.GetNativeSize();
        float newY = rtrans.rect.height * 0.7f;
        float x2y = size.y / size.x;
        float newX = newY / x2y;

        imgrtrans.sizeDelta = new Vector2(newX, newY);
    }

    /// <summary>
    /// Runs after AddComponent, so codeName and lable, which are set right after creation, are
    /// already filled in here.
    /// </summary>
    void Start()
    {
        code.text = codeName;
        lableEdit.text = lable.Name;
        _lable.text = lable.Name;
        descEdit.text = lable.Desc;
        desc.text = lable.Desc;
        image.Name = lable.Image;
    }

    /// <summary>
    /// Saves the text into the Lable and the shown text, then refreshes the group item so it shows
    /// the change.
    /// </summary>
    private void OnEndEdit_Lable(string v)
    {
        this.lable.Name = v;
        _lable.text = v;
        UICode.CodeGroupCodeItemUpdate();
    }

    private void OnEndEdit_Desc(string v)
    {
        this.lable.Desc = v;
        desc.text = v;
        UICode.CodeGroupCodeItemUpdate();
    }

    private void OnClick_ImageEdit()
    {
        // The library calls this callback back with the chosen image name, or null if nothing was
        // chosen.
        UICodeLibary.Self.OnImageSelect = OnImageSelect;
        UICodeLibary.Self.Enter(lable.Name);
    }

    private void OnImageSelect(string name)
    {
        // A null name keeps the current image, but the library still closes.
        if (name != null) {
            lable.Image = name;
            image.NewImage = name;
        }
        UICodeLibary.Self.Leave();
    }

    private void OnClick_Remove()
    {
        // The list removes the label from the Code before the group item is refreshed.
        OnEvent("remove", this);
        UICode.CodeGroupCodeItemUpdate();
    }
    private void OnClick_Select()
    {
        OnEvent("select", this);
    }

    /// <summary>
    /// show_remove only matters in Ing; the other modes always hide remove.
    /// </summary>
    public void SetEdit(Edit e, bool show_remove)
    {
        switch (e) {
            case Edit.None:
                lableEdit.gameObject.SetActive(false);
                descEdit.gameObject.SetActive(false);
                imageEdit.gameObject.SetActive(false);
                remove.gameObject.SetActive(false);
                select.gameObject.SetActive(false);

                break;
            case Edit.Pre:
                lableEdit.gameObject.SetActive(false);
                descEdit.gameObject.SetActive(false);
                imageEdit.gameObject.SetActive(false);
                remove.gameObject.SetActive(false);
                select.gameObject.SetActive(true);

                break;
            case Edit.Ing:
                lableEdit.gameObject.SetActive(true);
                descEdit.gameObject.SetActive(true);
                imageEdit.gameObject.SetActive(true);
                remove.gameObject.SetActive(show_remove);
                select.gameObject.SetActive(false);

                break;
        }
    }
}


public class UILables : MonoBehaviour
{
    public UICodeMenu uiMenu;
    public Code code;
    private Scrollbar scrollbar;
    private Transform handle;
    private Transform lableTmp;
    /// <summary>
    /// The single row in Ing mode; it is null whenever edit mode is off.
    /// </summary>
    private UILable curSelect;


	void Awake()
	{
        scrollbar = transform.FindChild("Scrollbar").GetComponent<Scrollbar>();
        scrollbar.gameObject.AddComponent<ScrollbarInertiaEffect>();
        scrollbar.gameObject.AddComponent<ScrollbarAutoSize>().cellSize = new Vector2(0, 300);

        handle = scrollbar.transform.FindChild("Handle");
        lableTmp = handle.FindChild("LableTmp");
        // The template stays inactive so it never shows; each clone is turned on after it is made.
        lableTmp.gameObject.SetActive(false);
	}

    /// <summary>
    /// Adds a placeholder label to the Code, turns on edit mode and selects the new row.
    /// </summary>
    public void AddLable()
    {
        GameObject obj = GameObject.Instantiate(lableTmp.gameObject);
        obj.transform.SetParent(handle);
        obj.SetActive(true);
        obj.transform.localScale = Vector3.one;
        UILable l = obj.AddComponent<UILable>();
        l.codeName = code.Name;
        l.lable = code.Create("请编辑");
        l.OnEvent = OnEvent_UILable;

        // 进入编辑模式
        uiMenu.SetEdit(true);
        // This comes after the toggle, which may have selected the first row, so the new row ends
        // up selected.
        OnEvent_UILable("select", l);

        UICode.CodeGroupCodeItemUpdate();
    }

    public void SetEdit(bool v)
    {
        // Every row goes to Pre, and the first row is then raised to Ing through select.
        UILable.Edit e = v ? UILable.Edit.Pre : UILable.Edit.None;
        UILable[] children = handle.GetComponentsInChildren<UILable>();
        for (int i = 0; i < children.Length; i++) {
            children[i].SetEdit(e, (children.Length > 1));

            // if enter edit, first select is 1th
            if (i == 0 && v) {
                OnEvent_UILable("select", children[i]);
            }
        }

        // When leaving edit mode every row is already None, so only the selection needs clearing.
        if (!v) {
            curSelect = null;
        }
    }

    public void Enter()
    {
        // One row per key, with the Lable looked up by that key.
        foreach (string key in code.Keys)
        {
            GameObject obj = GameObject.Instantiate(lableTmp.gameObject);
            obj.transform.SetParent(handle);
            obj.SetActive(true);
            obj.transform.localScale = Vector3.one;
            UILable l = obj.AddComponent<UILable>();
            l.codeName = code.Name;
            l.lable = code.Find(key);
            l.OnEvent = OnEvent_UILable;
        }
    }

    public void Leave()
    {
        UILable[] children = handle.GetComponentsInChildren<UILable>();
        for (int i = 0; i < children.Length; i++) {
            // Destroyed immediately so that rows built by the next Enter are not mixed with old
            // ones in later child lookups.
            GameObject.DestroyImmediate(children[i].gameObject);
        }

        curSelect = null;
    }

    /// <summary>
    /// On remove, the row with the same Guid is found, removed from the Code and destroyed, and
    /// then the next row is selected, or the previous one if there is no next. With rows A, B, C,
    /// removing B selects C, and removing C selects B.
    /// </summary>
    private void OnEvent_UILable(string type, UILable l)
    {
        if (type == "remove") {
            UILable pre = null, next = null;
            UILable[] children = handle.GetComponentsInChildren<UILable>();
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].lable.Guid == l.lable.Guid) {
                    if (i < children.Length - 1) {
                        next = children[i+1];
                    }
                    code.Remove(l.lable.Guid);
                    // Destroyed at once, so the row count checked when selecting the neighbour no
                    // longer includes it.
                    GameObject.DestroyImmediate(children[i].gameObject);
                    break;
                }
                else {
                    pre = children[i];
                }
            }

            if (next != null) {
                OnEvent_UILable("select", next);
            }
            else if (pre != null) {
                OnEvent_UILable("select", pre);
            }
        }
        else if (type == "select") {
            // Selecting the row already selected does nothing; otherwise the old row drops back to
            // Pre and the new one enters Ing.
            if (curSelect != l) {
                if (curSelect != null)
                    curSelect.SetEdit(UILable.Edit.Pre, false);

                curSelect = l;
                if (curSelect != null)
                    curSelect.SetEdit(UILable.Edit.Ing, (handle.GetComponentsInChildren<UILable>().Length > 1));
            }
        }
    }
}
