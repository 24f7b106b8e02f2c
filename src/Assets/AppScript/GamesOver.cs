/*
 * Result screen. Enter reads curGame from GamesHome, shows its name and logo, stores the score
 * through xmlSets and shows the returned best score next to the current one. The again button
 * restarts the same game through GamesHome.BeginGame, whose Enter resets it; close returns to the
 * home panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamesOver : MonoBehaviour
{
	#region [Singleton]
	
	private static GamesOver _This;

	public static GamesOver Self
	{ 
		get { return _This; }
	}

	/// <summary>
	/// Self lets each game open this screen when it ends.
	/// </summary>
	private GamesOver(){_This = this;}
	#endregion

    private  Text result;
    private  Image Logo;
    private  Image Head;
    private  Text headName;
    private  Text History;

    void Awake()
    {
        result = transform.FindChild("result").GetComponent<Text>();
        History = transform.FindChild("History").GetComponent<Text>();
        Head = transform.FindChild("[Head]").GetComponent<Image>();
        Logo = Head.transform.FindChild("Logo").GetComponent<Image>();
        headName = Head.transform.FindChild("Name").GetComponent<Text>();

        var btn = transform.FindChild("again").GetComponent<Button>();
        btn.onClick.AddListener(OnAgin);
        var close = transform.FindChild("Close").GetComponent<Button>();
        close.onClick.AddListener(OnBack);
    }
    void OnBack()
    {
        gameObject.SetActive(false);
        GamesHome.Self.ReturnHome();
    }
    void OnAgin()
    {
        gameObject.SetActive(false);
        GamesHome.Self.BeginGame();
    }

    public void Enter()
    {
        gameObject.SetActive(true);
        headName.text = GamesHome.Self.curGame.Name;
        if (GamesHome.dicLogos.ContainsKey(GamesHome.Self.curGame.SaveName))
        {
            Logo.sprite = GamesHome.dicLogos[GamesHome.Self.curGame.SaveName];
        }
        // The record returned by SetValue supplies the best score shown below.
        var data = xmlSets.GamesSets.SetValue(GamesHome.Self.curGame.SaveName, GamesHome.Self.curGame.Score, 0, 1);
        History.text = "历史最佳成绩：" + data.score;
        result.text = "当前成绩：" + GamesHome.Self.curGame.Score;
    }

}
