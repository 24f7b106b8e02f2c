/*
 * Holds the edit toggle and the add button for the label list. Each change of the toggle swaps its
 * caption and colour and passes the new state to the list's SetEdit. Add passes straight to
 * AddLable.
 */
using UnityEngine;
using UnityEngine.UI;
using Codes;

public class UICodeMenu : MonoBehaviour
{
    public UILables uiLables;
    private Toggle toggle;
    private Text title;


	void Awake()
	{
        toggle = transform.FindChild("Edit").FindChild("Toggle").GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnValueChange_Eidt);
        title = toggle.transform.FindChild("Title").GetComponent<Text>();

        Button btn_add = transform.FindChild("Add").FindChild("Add").GetComponent<Button>();
        btn_add.onClick.AddListener(OnClick_Add);
	}

    void OnClick_Add()
    {
        uiLables.AddLable();
    }

    void OnValueChange_Eidt(bool value)
    {
        // When on, the caption offers to cancel in red; when off, it shows the edit caption in
        // black.
        if (value) {
            title.text = "取消";
            title.color = Color.red;
        }
        else {
            title.text = "编辑";
            title.color = Color.black;
        }
        uiLables.SetEdit(value);
    }

    public void Enter()
    {
        // Setting isOn to the value it already has does not raise onValueChanged, so the list is
        // also reset directly.
        toggle.isOn = false;
        uiLables.SetEdit(false);
    }

    public void Leave()
    {
    }

    public void SetEdit(bool v)
    {
        toggle.isOn = v;
    }
}
