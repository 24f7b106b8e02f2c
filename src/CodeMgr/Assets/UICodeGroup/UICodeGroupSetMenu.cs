/*
 * A panel with an add button that is shown only while edit mode is on. The last instance
 * constructed is held statically, so SetEditEx can switch edit mode without a reference.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICodeGroupSetMenu : MonoBehaviour
{
	static	UICodeGroupSetMenu _This;
	
	public UICodeGroupSetCodes codes;

	UICodeGroupSetMenu()
	{
		_This = this;
	}

	public static UICodeGroupSetMenu Self{
		get { return _This; }
	}

	public static void SetEditEx(bool v)
	{
		if(_This != null) {
			_This.SetEdit(v);
		}
	}

	Button btnAdd;

	void Awake()
	{
		btnAdd = transform.FindChild("Add").GetComponent<Button>();
		btnAdd.onClick.AddListener(OnClick_Add);

		// It starts hidden; SetEdit(true) shows it and puts the codes part into edit mode.
		gameObject.SetActive(false);
	}

	void OnClick_Add()
	{
		codes.OnAddCodeGroup();
	}

	public void OnValueChange_Edit(bool v)
	{
		codes.OnSetEditMode(v);
		gameObject.SetActive(v);
	}

	public delegate void OnEventDelegate(string name, string param);

	public void SetEdit(bool v)
	{
		OnValueChange_Edit(v);
	}
}
