/*
 * Shows a statistics panel on Enter and hides it when the Close button under its Head child is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Code main statistics.
/// </summary>
public class CodeMainStatistics : MonoBehaviour 
{
	public void Enter()
	{
		gameObject.SetActive(true);
	}

	private void Awake()
	{
		transform.FindChild("Head").FindChild("Close").GetComponent<Button>().onClick.AddListener(OnClose);
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}
}
