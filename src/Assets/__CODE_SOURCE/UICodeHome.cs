/*
 * Builds the code home screen in Awake and routes menu clicks, module toggling and the Escape key.
 * Awake finds the "Handle" child, hooks up to maxMenuCount buttons under [Head]/Menu and fills the
 * modules table, then selects menu 1. OnClickMenu recolors the menu labels and turns edit mode on
 * through UICodeGroupSetMenu.SetEditEx only for menu 0. OPModule shows or hides a module and
 * always sets the home handle to the opposite state. Escape first closes any open module; on the
 * home view it reactivates the main panel and hides this object.
 */
using Codes;
using UnityEngine;
using UnityEngine.UI;

public class UICodeHome : MonoBehaviour
{
    static UICodeHome _This;
    /// <summary>
    /// Stores the instance in _This so the static Self property can return it.
    /// </summary>
    private UICodeHome() { _This = this; }

    /// <summary>
    /// Sizes both menuText and modules, so valid menu and module indices are 0 to 4.
    /// </summary>
    static public int maxMenuCount = 5;

    public bool IsNeedInit;
    public Transform[] modules = null;
    Transform homeHandle = null;
    Text[] menuText = null;

    static public UICodeHome Self
    {
        get { return _This; }
    }

    void Awake()
    {
        homeHandle = this.transform.FindChild("Handle");

        Transform menus = homeHandle.FindChild("[Head]").FindChild("Menu");
        menuText = new Text[maxMenuCount];
        for (int i = 0; i < maxMenuCount; i++)
        {
            Transform menu = menus.FindChild("Button" + i);
            // A missing button leaves a null slot in menuText, which OnClickMenu skips.
            if (menu == null) continue;
            menuText[i] = menu.FindChild("Text").GetComponent<Text>();
            // Copies the index so each listener keeps its own value instead of sharing the loop
            // variable.
            int idx = i;
            menu.GetComponent<Button>().onClick.AddListener(() => { OnClickMenu(idx); });
        }

        modules = new Transform[maxMenuCount];
        modules[0] = this.transform.FindChild("AllCodeModule");
        modules[0].gameObject.SetActive(false);
        // Slots 0 and 1 hold the same AllCodeModule transform, and slots 2 to 4 stay null.
        modules[1] = modules[0];

        Transform pages = homeHandle.FindChild("Pages");
        pages.FindChild("AllCode").gameObject.AddComponent<UIAllCode>();
        // Starts on menu 1, so edit mode is off and label 0 shows its normal text.
        this.OnClickMenu(1);
    }

    void OnClickMenu(int idx)
    {
        for (int i = 0; i < modules.Length; i++)
        {
            if (menuText[i] != null)
            {
                menuText[i].color = (i != idx ? new Color(0.7f, 0.7f, 0.7f) : Color.white);
            }
        }

        // Menu 0 acts as the edit toggle: its label turns red and changes text when selected.
        if (idx == 0)
        {
            menuText[0].color = new Color(1f, 0.38f, 0.38f);
            menuText[0].text = "编辑中";
        }
        else
        {
            menuText[0].text = "编辑";
        }

        UICodeGroupSetMenu.SetEditEx(idx == 0);
    }

    public void OPModule(int idx, bool v)
    {
        // For an index that is out of range or null, no module is toggled, but the home handle
        // below is still set.
        if (idx >= 0 && idx < modules.Length)
        {
            if (modules[idx] != null)
            {
                modules[idx].gameObject.SetActive(v);
            }
        }
        this.homeHandle.gameObject.SetActive(!v);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // A hidden handle means a module is open, so Escape goes back to the home view.
            if (!homeHandle.gameObject.activeSelf)
            {
                for (int i = 0; i < modules.Length; i++)
                {
                    if (modules[i] != null)
                    {
                        modules[i].gameObject.SetActive(false);
                    }
                }
                homeHandle.gameObject.SetActive(true);
            }
            else
            {
                AppMain.SetMainPanelActive(true);
                this.gameObject.SetActive(false);
            }
        }
    }
}
