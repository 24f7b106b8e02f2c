/*
 * At startup, attaches a UICodeGroupSetMenu to child "Add" and a UICodeGroupSetCodes to child
 * "Codes", then links the two.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICodeGroupSet : MonoBehaviour
{
	UICodeGroupSetMenu menu;
	UICodeGroupSetCodes codes;

	void Awake()
	{
		{
			Transform trans = transform.FindChild("Add");
			menu = trans.gameObject.AddComponent<UICodeGroupSetMenu>();
		}

		{
			Transform trans = transform.FindChild("Codes");
			codes = trans.gameObject.AddComponent<UICodeGroupSetCodes>();
		}

		codes.menu = menu;
		menu.codes = codes;
		// The menu stays hidden until edit mode is turned on.
		menu.gameObject.SetActive(false);
	}

	public void UpdateCounts()
	{
		codes.UpdateCounts();
	}
}
