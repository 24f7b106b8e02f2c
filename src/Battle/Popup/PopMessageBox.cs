/*
 * Shows a popup text box that grows in with a slight overshoot and shrinks away when dismissed.
 * CreateBox builds a new box from a prefab, while ShowBox reactivates an existing one. Both paths
 * set the text, wire click handlers for the close type and store any callbacks, then call Init to
 * reset scale and visible parts before startMoveIn. Update runs the animation chosen by the
 * isMoving and moveType pair that startMoveIn and startMoveOut set. When the shrink finishes, the
 * object is deactivated, and it is destroyed as well unless ShowBox has been called on it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopMessageBox : MonoBehaviour {	
	/// <summary>
	/// move_click closes the box when the box itself is clicked and shows the txt_infoclick hint.
	/// move_okcannel shows pnl_btns and closes through the left and right buttons, which run the
	/// stored callbacks.
	/// </summary>
	public enum eCloseType
	{
		move_click,
		move_okcannel,
	}
	
	/// <summary>
	/// OK and Cancel callbacks both receive the same stored mfuncValues object.
	/// </summary>
	public delegate void moxDelegateFunc(object values);

	private moxDelegateFunc mfuncOK = null;
	private moxDelegateFunc mfuncCancel = null;
	private object mfuncValues = null;

	private bool isNeedDestroy =true;
	private bool isModalBox = false;


	private Vector3 originalScale = new Vector3();

	private bool isMoving = false;
	private int iShakingCount = 0;
	/// <summary>
	/// fSpeed is derived as 1/fMoveTime scale units per second, so the default 0.1 gives a speed of
	/// 10.
	/// </summary>
	private float fMoveTime = 0.1f;
	private float fSpeed = 10;
	
	/// <summary>
	/// Peak scale of the grow phase before it settles back to 1.
	/// </summary>
	static float maxScaleTimes = 1.05f;
	
	private enum eMoveType
	{
		move_null,
		move_in,
		move_out,
	}
	private Transform _effectPart;

	private eMoveType moveType = eMoveType.move_null;
	private eCloseType closeType;
	void Awake ()
	{
		//得到rectTransform
		RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
		//记录初始缩放
		originalScale =new Vector3(rectTransform.localScale.x,rectTransform.localScale.y,rectTransform.localScale.z);
	}

	void Update()
	{
		if(!isMoving)
			return;
		if(moveType == eMoveType.move_out)
		{
			MoveOut ();
		}
		else if(moveType == eMoveType.move_in)
		{
			MoveIn ();
		}
	}

	public void ShowBox(string str,float fmt,eCloseType ct,moxDelegateFunc funcOK = null,moxDelegateFunc funcCancel = null,object funcValues = null)
	{
		gameObject.SetActive (true);
		// ShowBox always animates the "moveMain" child, which is the modal prefab layout.
		_effectPart = transform.FindChild ("moveMain");
        
		fMoveTime = fmt;
		closeType = ct;
		setString (str);
		isModalBox = true;
		isNeedDestroy = false;
		

		if (ct == eCloseType.move_okcannel)
		{
			mfuncOK = funcOK;
			mfuncCancel = funcCancel;
            mfuncValues = funcValues;

            Transform okTrans = _effectPart.FindChild("pnl_btns").FindChild("btn_left");
            Transform cTrans = _effectPart.FindChild("pnl_btns").FindChild("btn_right");
            // Listeners are added in code only when the button has no listeners assigned in the
            // inspector. Removing before adding keeps a single registration when ShowBox runs
            // again on the same instance.
            if (okTrans.GetComponent<Button>().onClick.GetPersistentEventCount() == 0)
            {
                okTrans.GetComponent<Button>().onClick.RemoveListener(click_OK);
                okTrans.GetComponent<Button>().onClick.AddListener(click_OK);
                cTrans.GetComponent<Button>().onClick.RemoveListener(click_Cancel);
                cTrans.GetComponent<Button>().onClick.AddListener(click_Cancel);
            }
		}
		else
		{
            Button selfBtn = _effectPart.GetComponent<Button>();
            if (selfBtn == null)
                selfBtn = _effectPart.gameObject.AddComponent<Button>();
            // Remove-then-add stops repeated ShowBox calls from stacking click_Self handlers.
            selfBtn.onClick.RemoveListener(click_Self);
            selfBtn.onClick.AddListener(click_Self);
		}
		Init ();
		startMoveIn ();		
	}


	public static PopMessageBox CreateBox(Transform _parent,string str,float fmt,bool ModalBox,eCloseType ct,moxDelegateFunc funcOK,moxDelegateFunc funcCancel,object funcValues)
	{	
		PopMessageBox _self;
		//创建gameobject
		if(ModalBox)
		{
            GameObject pref = WebResources.Load<GameObject>("PopMessageBoxModal.prefab");
			_self = Instantiate(pref).AddComponent<PopMessageBox> ();
			// The modal prefab scales only its moveMain child, leaving the rest of the prefab
			// unscaled.
			_self._effectPart = _self.transform.FindChild("moveMain");
		}
		else
		{
            GameObject pref = WebResources.Load<GameObject>("PopMessageBox.prefab");
            _self = Instantiate(pref).AddComponent<PopMessageBox>();
			// A non-modal box scales its whole root.
			_self._effectPart = _self.transform;
		}
		// Passing false keeps the prefab's local layout instead of preserving its world position.
		_self.transform.SetParent(_parent, false);
		
		_self.fMoveTime = fmt;
		_self.closeType = ct;
		// setString reads _effectPart, so _effectPart must be assigned before this call.
		_self.setString (str);
		_self.isModalBox = ModalBox;

		if (ct == eCloseType.move_okcannel)
		{
			_self.mfuncOK = funcOK;
			_self.mfuncCancel = funcCancel;
			_self.mfuncValues = funcValues;

            Transform okTrans = _self._effectPart.FindChild("pnl_btns").FindChild("btn_left");
            okTrans.GetComponent<Button>().onClick.AddListener(_self.click_OK);

            Transform cTrans = _self._effectPart.FindChild("pnl_btns").FindChild("btn_right");
            cTrans.GetComponent<Button>().onClick.AddListener(_self.click_Cancel);
		}
		else
		{
            _self._effectPart.gameObject.AddComponent<Button>().onClick.AddListener(_self.click_Self);
		}
		_self.Init ();
		_self.startMoveIn ();		
		return _self;
	}

	public void setString(string str)
	{
		//找到Pop下面的txt_info上捞组件，然后用text赋值
		Transform _txtInfo = this._effectPart.Find("txt_info");
		_txtInfo.GetComponent<Text>().text = str;
	}
	
	public void click_OK()
	{
		if(mfuncOK != null)
			mfuncOK(mfuncValues);
		startMoveOut ();
	}
	
	public void click_Cancel()
	{
		if(mfuncCancel != null)
			mfuncCancel(mfuncValues);
		startMoveOut ();
	}
	
	public void click_Self()
	{
		if(this.closeType == eCloseType.move_click)
			startMoveOut ();
	}
	
	public void Init()
	{
		// A non-positive duration falls back to 0.5, which gives fSpeed 2 and avoids dividing by
		// zero.
		if(fMoveTime <= 0)
			fMoveTime = 0.5f;
		
		RectTransform rtf = this.gameObject.GetComponent<RectTransform>();
		rtf.anchoredPosition = new Vector2(0, 0);
		
		fSpeed = 1/fMoveTime;
		
		// The box starts invisible at zero scale, and MoveIn grows it from here.
		this._effectPart.localScale = new Vector3 (0, 0, 0);
		Transform txtTrans = this._effectPart.Find ("txt_infoclick");
		txtTrans.gameObject.SetActive (closeType == eCloseType.move_click);

		Transform btnsTrans = this._effectPart.FindChild ("pnl_btns");
		btnsTrans.gameObject.SetActive (this.closeType == eCloseType.move_okcannel);

		iShakingCount = 0;
	}
	
	void MoveOut()
	{
		Vector3 v = new Vector3 (-1, -1, -1);
		// The box shrinks at twice the grow speed: with fSpeed 10 it goes from scale 1 to 0 in
		// about 0.05 s.
		this._effectPart.localScale += Time.deltaTime * fSpeed * v * 2;
		if(this._effectPart.localScale.x <= 0)
		{
			this._effectPart.localScale = new Vector3(0,0,0);
			isMoving = false;
            base.transform.gameObject.SetActive(false);
			if(isNeedDestroy)
			{
                DestroyImmediate(base.transform.gameObject);
			}
		}
	}
	
	void MoveIn()
	{
		// A frame longer than 0.1 s does not advance the grow, so one hitch cannot jump the scale
		// far past the peak.
		if(Time.deltaTime > 0.1f)
			return;
		// Phase 1 shrinks at a third of the grow speed until it snaps to exactly 1. For example,
		// fmt 0.2 gives fSpeed 5: the grow to 1.05 takes about 0.21 s, and the settle takes
		// 0.05/(5/3) = 0.03 s.
		if(iShakingCount == 1)
		{
			Vector3 v = new Vector3 (1, 1, 1);
			this._effectPart.localScale -= Time.deltaTime * fSpeed * v/3;
			if(this._effectPart.localScale.x <= 1)
			{
				isMoving = false;
				this._effectPart.localScale = new Vector3(1,1,1);
			}
		}
		else if(iShakingCount == 0)
		{
			Vector3 v = new Vector3 (1, 1, 1);
			this._effectPart.localScale += Time.deltaTime * fSpeed * v;
			
			if(this._effectPart.localScale.x >= maxScaleTimes)
			{
				iShakingCount = 1;
			}
		}
	}
	
	public void startMoveOut()
	{
		isMoving = true;
		moveType = eMoveType.move_out;
	}
	
	public void startMoveIn()
	{
		isMoving = true;
		moveType = eMoveType.move_in;
	}
	
	
	public void stopMove()
	{
		isMoving = false;
	}
}
