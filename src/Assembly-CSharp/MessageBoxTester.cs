/*
 * Spawns a sliding message box under this object at start, passing an OK handler, an empty cancel
 * handler and two strings as values.
 */
using UnityEngine;

public class MessageBoxTester : MonoBehaviour
{
	private void Start()
	{
		MoveMessageBox.CreateBox(base.transform, "是的噶速度噶速度过", MoveMessageBox.eMoveDir.move_left, 2f, MoveMessageBox.eCloseType.move_click, new MoveMessageBox.moxDelegateFunc(this.OK), delegate(object v)
		{
		}, new string[]
		{
			"1111",
			"2222"
		});
	}

	private void OK(object values)
	{
		string[] strArray = values as string[];
		UnityEngine.Debug.Log(strArray[0]);
	}
}
