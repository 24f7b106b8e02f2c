/*
 * Base behaviour for a game panel: Awake hooks the Head/Close button to hide the panel and call
 * GamesHome.Self.ReturnHome, and Enter shows it again.
 */
using UnityEngine;

public class BaseGame : MonoBehaviour {

    public string SaveName
    {
        get
        {
            return base.name;
        }
    }

    public virtual string Name
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual string Rule
    {
        get
        {
            return string.Empty;
        }
    }

    public int Score;

    public void Awake()
    {
        // Needs a Head child holding a Close child with a Button, or this line throws.
        base.transform.FindChild("Head").FindChild("Close").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnBack);
    }

    void OnBack()
    {
        base.gameObject.SetActive(false);

        GamesHome.Self.ReturnHome();
    }

    public virtual void Enter()
    {
        base.gameObject.SetActive(true);
    }
}
