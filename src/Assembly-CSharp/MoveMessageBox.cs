/*
 * Builds a message box from a loaded prefab, places it just beyond one screen edge, and slides it
 * in and later back out by moving its anchoredPosition each frame. CreateBox sets the direction,
 * duration and close mode and wires the clicks. It then calls Init to place the box and set its
 * speed, then startMoveIn. Update runs MoveIn or MoveOut while isMoving is set. Each of those
 * shifts the box by direction times speed times deltaTime until an edge check clamps it. Closing
 * deactivates the box and, with isNeedDestroy set, destroys it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MoveMessageBox : MonoBehaviour
{
	public enum eMoveDir
	{
		move_left,
		move_right,
		move_top,
		move_bottom,
		max
	}

	public enum eMoveInPosition
	{
		move_normal,
		move_original
	}

	private enum eMoveType
	{
		move_null,
		move_in,
		move_out
	}

	public enum eCloseType
	{
		move_click,
		move_okcannel
	}

	/// <summary>
	/// Callback signature for OK and cancel; it receives the funcValues object given to CreateBox.
	/// </summary>
	public delegate void moxDelegateFunc(object values);

	private MoveMessageBox.moxDelegateFunc mfuncOK;

	private MoveMessageBox.moxDelegateFunc mfuncCancel;

	private object mfuncValues;

	/// <summary>
	/// Margin in pixels the box keeps from the far screen edge once slid in; offy is the vertical
	/// counterpart.
	/// </summary>
	private static float offx = 10f;

	private static float offy = 10f;

	private bool isMoving;

	/// <summary>
	/// Unit step for sliding in; Start sets it from inDir, and MoveOut uses its negation.
	/// </summary>
	private Vector2 vDir = new Vector2(-1f, 0f);

	private Vector2 originalPosition = default(Vector2);

	private MoveMessageBox.eMoveType moveType;

	private MoveMessageBox.eCloseType closeType;

	private MoveMessageBox.eMoveDir inDir;

	private bool isNeedDestroy = true;

	private float fMoveTime = 0.5f;

	/// <summary>
	/// Pixels per second, set by Init to the screen width or height divided by fMoveTime.
	/// </summary>
	private float fSpeed = 0.1f;

	/// <summary>
	/// Start runs after CreateBox has already called Init, so originalPosition is the off-screen
	/// start point. Start still runs before the first Update, so MoveIn uses the chosen direction.
	/// </summary>
	private void Start()
	{
		RectTransform component = base.gameObject.GetComponent<RectTransform>();
		this.originalPosition = new Vector3(component.anchoredPosition.x, component.anchoredPosition.y);
		if (this.inDir == MoveMessageBox.eMoveDir.move_left)
		{
			this.vDir = new Vector2(-1f, 0f);
		}
		else if (this.inDir == MoveMessageBox.eMoveDir.move_right)
		{
			this.vDir = new Vector2(1f, 0f);
		}
		else if (this.inDir == MoveMessageBox.eMoveDir.move_top)
		{
			this.vDir = new Vector2(0f, 1f);
		}
		else if (this.inDir == MoveMessageBox.eMoveDir.move_bottom)
		{
			this.vDir = new Vector2(0f, -1f);
		}
	}

	private void Update()
	{
		if (!this.isMoving)
		{
			return;
		}
		if (this.moveType == MoveMessageBox.eMoveType.move_out)
		{
			this.MoveOut();
		}
		else if (this.moveType == MoveMessageBox.eMoveType.move_in)
		{
			this.MoveIn();
		}
	}

	/// <summary>
	/// Maps a command string to the matching click handler; any other string is ignored.
	/// </summary>
	public void OnSendMessageEx(string vlaue)
	{
		if (vlaue == "click_self")
		{
			this.click_Self();
		}
		else if (vlaue == "click_OK")
		{
			this.click_OK();
		}
		else if (vlaue == "click_Cancel")
		{
			this.click_Cancel();
		}
	}

	/// <summary>
	/// Returns null when no instance was produced. inDir, fMoveTime and closeType are set before
	/// Init because Init reads them, and startMoveIn comes last.
	/// </summary>
	public static MoveMessageBox CreateBox(Transform _parent, string str, MoveMessageBox.eMoveDir mdir, float fmt, MoveMessageBox.eCloseType ct, MoveMessageBox.moxDelegateFunc funcOK, MoveMessageBox.moxDelegateFunc funcCancel, object funcValues)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(WebResources.Load<GameObject>("MoveMessageBox.prefab"));
		MoveMessageBox moveMessageBox = (gameObject == null) ? null : gameObject.AddComponent<MoveMessageBox>();
		if (moveMessageBox != null)
		{
			moveMessageBox.inDir = mdir;
			moveMessageBox.fMoveTime = fmt;
			moveMessageBox.closeType = ct;
			moveMessageBox.transform.SetParent(_parent, false);
			moveMessageBox.setString(str);
			// In OK/cancel mode the callbacks and values are stored and hooked to the two panel
			// buttons. Otherwise a Button added to the whole box makes any click close it, and the
			// callbacks are not kept.
			if (ct == MoveMessageBox.eCloseType.move_okcannel)
			{
				moveMessageBox.mfuncOK = funcOK;
				moveMessageBox.mfuncCancel = funcCancel;
				moveMessageBox.mfuncValues = funcValues;
				Transform okTrans = moveMessageBox.transform.FindChild("pnl_btns").FindChild("btn_left");
				Transform cancelTrans = moveMessageBox.transform.FindChild("pnl_btns").FindChild("btn_right");
				okTrans.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(moveMessageBox.click_OK));
				cancelTrans.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(moveMessageBox.click_Cancel));
			}
			else
			{
				moveMessageBox.transform.gameObject.AddComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(moveMessageBox.click_Self));
			}
			moveMessageBox.Init();
			moveMessageBox.startMoveIn();
		}
		return moveMessageBox;
	}

	public void setString(string str)
	{
		base.transform.Find("txt_info").GetComponent<Text>().text = str;
	}

	/// <summary>
	/// Starts the slide-out, then calls the OK callback; funcOK must be non-null in OK/cancel mode
	/// since it is invoked directly.
	/// </summary>
	public void click_OK()
	{
		this.startMoveOut();
		this.mfuncOK(this.mfuncValues);
	}

	/// <summary>
	/// Unlike click_OK, calls the cancel callback before starting the slide-out.
	/// </summary>
	public void click_Cancel()
	{
		this.mfuncCancel(this.mfuncValues);
		this.startMoveOut();
	}

	/// <summary>
	/// Does nothing in OK/cancel mode, so only the buttons close the box.
	/// </summary>
	public void click_Self()
	{
		if (this.closeType == MoveMessageBox.eCloseType.move_click)
		{
			this.startMoveOut();
		}
	}

	/// <summary>
	/// A non-positive duration falls back to 0.5 seconds, keeping fSpeed finite and positive.
	/// </summary>
	public void Init()
	{
		if (this.fMoveTime <= 0f)
		{
			this.fMoveTime = 0.5f;
		}
		RectTransform component = base.gameObject.GetComponent<RectTransform>();
		UnityEngine.Debug.Log(component.rect);
		// Each direction puts the box just past the edge it enters from, centred on the other
		// axis. Speed is set so a full screen crossing takes fMoveTime; e.g. width 1080 and 2 s
		// give 540 px/s.
		if (this.inDir == MoveMessageBox.eMoveDir.move_left)
		{
			component.anchoredPosition = new Vector2((float)Screen.width, ((float)Screen.height - component.rect.height) / 2f);
			this.fSpeed = (float)Screen.width / this.fMoveTime;
		}
		else if (this.inDir == MoveMessageBox.eMoveDir.move_right)
		{
			component.anchoredPosition = new Vector2(-component.rect.width, ((float)Screen.height - component.rect.height) / 2f);
			this.fSpeed = (float)Screen.width / this.fMoveTime;
		}
		else if (this.inDir == MoveMessageBox.eMoveDir.move_top)
		{
			component.anchoredPosition = new Vector2(((float)Screen.width - component.rect.width) / 2f, -component.rect.height);
			this.fSpeed = (float)Screen.height / this.fMoveTime;
		}
		else if (this.inDir == MoveMessageBox.eMoveDir.move_bottom)
		{
			component.anchoredPosition = new Vector2(((float)Screen.width - component.rect.width) / 2f, (float)Screen.height);
			this.fSpeed = (float)Screen.height / this.fMoveTime;
		}
		// Shows the tap hint only in click mode and the button panel only in OK/cancel mode.
		base.transform.Find("txt_infoclick").gameObject.SetActive(this.closeType == MoveMessageBox.eCloseType.move_click);
		base.transform.FindChild("pnl_btns").gameObject.SetActive(this.closeType == MoveMessageBox.eCloseType.move_okcannel);
	}

	private void MoveOut()
	{
		RectTransform component = base.gameObject.GetComponent<RectTransform>();
		// Moves against vDir. Once isOutOfScreen reports the box fully gone, the box is
		// deactivated, stopped and destroyed at once.
		Vector2 vector = this.vDir * Time.deltaTime * this.fSpeed * -1f;
		if (this.isOutOfScreen(component, vector))
		{
			base.transform.gameObject.SetActive(false);
			this.isMoving = false;
			if (this.isNeedDestroy)
			{
				UnityEngine.Object.DestroyImmediate(base.transform.gameObject);
			}
		}
	}

	private void MoveIn()
	{
		RectTransform component = base.gameObject.GetComponent<RectTransform>();
		// Movement ends when isInOfScreen_normal reports the box has reached its resting place.
		Vector2 vector = this.vDir * Time.deltaTime * this.fSpeed;
		if (this.isInOfScreen_normal(component, vector))
		{
			this.isMoving = false;
		}
	}

	/// <summary>
	/// Adds the step to anchoredPosition before testing, so every call moves the box. Once the box
	/// is past the edge it entered from, it is snapped to a fixed coordinate beyond that edge and
	/// true is returned.
	/// </summary>
	private bool isOutOfScreen(RectTransform rectTransform, Vector2 vnewDir)
	{
		rectTransform.anchoredPosition += vnewDir;
		switch (this.inDir)
		{
		case MoveMessageBox.eMoveDir.move_left:
		{
			float x = rectTransform.anchoredPosition.x;
			if (x >= (float)Screen.width)
			{
				rectTransform.anchoredPosition = new Vector2((float)Screen.width, rectTransform.anchoredPosition.y);
				return true;
			}
			break;
		}
		case MoveMessageBox.eMoveDir.move_right:
		{
			float right = rectTransform.anchoredPosition.x + rectTransform.rect.width;
			if (right <= 0f)
			{
				rectTransform.anchoredPosition = new Vector2(-rectTransform.rect.width, rectTransform.anchoredPosition.y);
				return true;
			}
			break;
		}
		case MoveMessageBox.eMoveDir.move_top:
		{
			float top = rectTransform.anchoredPosition.y + rectTransform.rect.height;
			if (top <= 0f)
			{
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, -(float)Screen.height);
				return true;
			}
			break;
		}
		case MoveMessageBox.eMoveDir.move_bottom:
		{
			float y = rectTransform.anchoredPosition.y;
			UnityEngine.Debug.Log(y);
			if (y >= (float)Screen.height)
			{
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, (float)Screen.height);
				return true;
			}
			break;
		}
		}
		return false;
	}

	/// <summary>
	/// Applies the step first, like isOutOfScreen. Once the box crosses its rest line it is clamped
	/// there and true is returned. For move_left with width 1080 and a 400-wide box, it stops at x
	/// = 1080 - 400 - 10 = 670.
	/// </summary>
	private bool isInOfScreen_normal(RectTransform rectTransform, Vector2 vnewDir)
	{
		rectTransform.anchoredPosition += vnewDir;
		switch (this.inDir)
		{
		case MoveMessageBox.eMoveDir.move_left:
		{
			float right = rectTransform.anchoredPosition.x + rectTransform.rect.width;
			if (right <= (float)Screen.width - MoveMessageBox.offx)
			{
				rectTransform.anchoredPosition = new Vector2((float)Screen.width - rectTransform.rect.width - MoveMessageBox.offx, rectTransform.anchoredPosition.y);
				return true;
			}
			break;
		}
		case MoveMessageBox.eMoveDir.move_right:
		{
			float x = rectTransform.anchoredPosition.x;
			if (x >= MoveMessageBox.offx)
			{
				rectTransform.anchoredPosition = new Vector2(MoveMessageBox.offx, rectTransform.anchoredPosition.y);
				return true;
			}
			break;
		}
		case MoveMessageBox.eMoveDir.move_top:
		{
			float y = rectTransform.anchoredPosition.y;
			if (y >= MoveMessageBox.offy)
			{
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, MoveMessageBox.offy);
				return true;
			}
			break;
		}
		case MoveMessageBox.eMoveDir.move_bottom:
		{
			float top = rectTransform.anchoredPosition.y + rectTransform.rect.height;
			if (top <= (float)Screen.height - MoveMessageBox.offy)
			{
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, (float)Screen.height - rectTransform.rect.height - MoveMessageBox.offx);
				return true;
			}
			break;
		}
		}
		return false;
	}

	/// <summary>
	/// Applies the step, then compares the new position with originalPosition on the moving axis;
	/// unlike the other checks it never clamps.
	/// </summary>
	private bool isInOfScreen_original(RectTransform rectTransform, Vector2 vnewDir)
	{
		rectTransform.anchoredPosition += vnewDir;
		bool result = false;
		switch (this.inDir)
		{
		case MoveMessageBox.eMoveDir.move_left:
			if (rectTransform.anchoredPosition.x > this.originalPosition.x)
			{
				result = true;
			}
			break;
		case MoveMessageBox.eMoveDir.move_right:
			if (rectTransform.anchoredPosition.x < this.originalPosition.x)
			{
				result = true;
			}
			break;
		case MoveMessageBox.eMoveDir.move_top:
			if (rectTransform.anchoredPosition.y < this.originalPosition.y)
			{
				result = true;
			}
			break;
		case MoveMessageBox.eMoveDir.move_bottom:
			if (rectTransform.anchoredPosition.y > this.originalPosition.y)
			{
				result = true;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Only sets flags; Update performs the motion each frame.
	/// </summary>
	public void startMoveOut()
	{
		this.isMoving = true;
		this.moveType = MoveMessageBox.eMoveType.move_out;
	}

	public void startMoveIn()
	{
		this.isMoving = true;
		this.moveType = MoveMessageBox.eMoveType.move_in;
	}

	/// <summary>
	/// Halts the box where it is, without hiding it.
	/// </summary>
	public void stopMove()
	{
		this.isMoving = false;
	}
}
