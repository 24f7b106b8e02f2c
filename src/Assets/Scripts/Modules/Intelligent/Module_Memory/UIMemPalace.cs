/*
 * Builds the memory palace screen: Awake attaches a UIMyPalace to the "myPalace" child, hides it
 * and optionally loads palace data; every enable then moves the code library under this object and
 * enters the palace.
 */
using GlobalUtility;
using UnityEngine;
using UnityEngine.UI;
using xmlSets;

public class UIMemPalace : StatisticsModuleTime
{
    private static UIMemPalace _This;

    private UIMyPalace myPalace;

    public bool IsInitTest;
    private UIMemPalace() { _This = this; }
    public static UIMemPalace Self { get { return _This; } }

    private void Awake()
    {
        myPalace = transform.FindChild("myPalace").gameObject.AddComponent<UIMyPalace>();
        myPalace.gameObject.SetActive(false);
        if (IsInitTest)
        {
            MemPalaceSets.Load();
        }

    }

    private void OnEnable()
    {
        base.OnEnable();
        // Awake runs before OnEnable, so myPalace is already assigned when Enter uses it.
        Enter();
    }

    public void Enter()
    {
        if (UICodeLibary.Self != null)
        {
            // Passing false keeps the library's local layout values instead of its world position.
            UICodeLibary.Self.transform.SetParent(this.transform, false);
        }
        myPalace.Enter();
    }

    private void Start()
    {
        GUFunc.ChangeFontSize(gameObject);
    }


}
