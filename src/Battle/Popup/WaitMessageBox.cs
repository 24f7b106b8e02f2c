/*
 * Shows a wait indicator with a text line and a spinning image. CreateBox instantiates the prefab,
 * stores fmt as the spin speed and sets the text. It then calls Init, which caches the image.
 * Leave hides the box and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitMessageBox : MonoBehaviour {			
	Image img_ration = null;
	Text txt_info = null;
	/// <summary>
	/// Rotation around z in degrees per second, replaced by fmt in CreateBox.
	/// </summary>
	float fSpeed = -100;

	private bool isNeedDestroy =true;

	void Update()
	{
		// Spinning starts only once Init has cached the image.
		if(img_ration != null)
		{
			RectTransform rtf = img_ration.GetComponent<RectTransform>();
			rtf.Rotate(0,0,fSpeed*Time.deltaTime,Space.Self);
		}
	}
	
	public static WaitMessageBox CreateBox(Transform _parent,string str,float fmt)
	{	
		GameObject pref = WebResources.Load<GameObject>("WaitMessageBox.prefab");
		WaitMessageBox _self = Instantiate (pref).AddComponent<WaitMessageBox> ();
		_self.transform.SetParent(_parent, false);

		_self.fSpeed = fmt;
		_self.setString (str);
		_self.Init ();
		return _self;
	}
	
	public void setString(string str)
	{
		//找到Pop下面的txt_info上捞组件，然后用text赋值
		Transform _txtInfo = this.transform.Find("txt_info");
		_txtInfo.GetComponent<Text>().text = str;
	}
	
	public void Init()
	{
		
		RectTransform rtf = this.gameObject.GetComponent<RectTransform>();
		rtf.anchoredPosition = new Vector2(0, 0);

		// Init must follow SetParent, because it also recentres the box at anchoredPosition zero.
		img_ration = rtf.FindChild("img_ration").GetComponent<Image>();
		txt_info = rtf.FindChild("txt_info").GetComponent<Text>();
	}
	
	public void Leave()
	{
        gameObject.SetActive(false);
		if(isNeedDestroy)
		{
            DestroyImmediate(gameObject);
		}
	}	
}
