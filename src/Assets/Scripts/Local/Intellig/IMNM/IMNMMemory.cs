/*
 * Runs the memory phase of the number drill: InitGroup fills IMNMMain.Self.memContent with random
 * digits, maxGroupCount rows of ten, and a pooled grid shows them row by row while a timer runs.
 * OK stores the elapsed time text and moves on to the answer phase.
 */
using UnityEngine;
using UnityEngine.UI;
using GlobalUtility;

public class IMNMMemory : MonoBehaviour
{
    Transform handle;
    Transform itemTmp;
    Text timeTicks; // 用时
    float startTime;
    GridLayoutGroupNew grid;

    UnityEngine.UI.Toggle[] toggles = new UnityEngine.UI.Toggle[10];

    /// <summary>
    /// One row on screen: its 1-based range label and the ten digits of the row index it is given.
    /// </summary>
    public class IMNMItemI : MonoBehaviour
    {
        Text Name;
        Text[] Numbers = new Text[IMNMMain.maxOneGroupCount];

        void Awake()
        {
            Name = transform.FindChild("Name").gameObject.GetComponent<Text>();
            var panel = transform.FindChild("Panel");
            for (int i = 1; i <= IMNMMain.maxOneGroupCount; i++)
            {
                Numbers[i - 1] = panel.FindChild("Text " + i).gameObject.GetComponent<Text>();
            }

            // 为了加速渲染
            // http://wiki.unity3d.com/index.php?title=GUIPerformance#GUITexture_Optimization
            Invoke("Optimizing", 3);
        }

        public void Enter(int index)
        {
            int min = index * IMNMMain.maxOneGroupCount + 1;
            int max = index * IMNMMain.maxOneGroupCount + IMNMMain.maxOneGroupCount;
            Name.text = min.ToString() + "-" + max.ToString();

            for (int i = 0; i < IMNMMain.maxOneGroupCount; i++)
            {
                Numbers[i].text = IMNMMain.Self.memContent[index][i].ToString();
            }
        }

        public void Optimizing()
        {
            GridLayoutGroup glp = transform.FindChild("Panel").GetComponent<GridLayoutGroup>();
            if (glp != null)
            {
                UnityEngine.Object.Destroy(glp);
            }
        }
    }

    void Awake()
    {
        handle = transform.FindChild("Handle");
        grid = handle.gameObject.AddComponent<GridLayoutGroupNew>();

        grid.spacing = new Vector2(0, 1);
        // Row height is 81% of the screen height divided by seven, e.g. 1000 px gives 810 / 7 =
        // 115 with integer division.
        grid.cellSize = new Vector2(Screen.width, (int)(Screen.height * 0.9f * 0.9f) / 7);
        grid.OnRefreshItem = OnRefreshItem;

        itemTmp = handle.FindChild("ITem");
        itemTmp.gameObject.SetActive(false);

        var menu = transform.FindChild("Menu");
        timeTicks = menu.FindChild("time").FindChild("Text").GetComponent<Text>();
        menu.FindChild("OK").GetComponent<Button>().onClick.AddListener(OnClick_OK);
    }

    void Start()
    {
        Rect rect = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), GetComponent<Canvas>());
        int viewCol = (int)(rect.size.x / grid.cellSize.x);
        // The pool holds the rows that fit in the view plus two; grid.OnRefreshItem gives each one
        // a row index to show.
        int viewRow = (int)(rect.size.y / grid.cellSize.y) + 2;

        int _maxCount = viewCol * viewRow;
        for(int i = 0; i < _maxCount; ++i)
        {
            GameObject obj = UnityEngine.Object.Instantiate(itemTmp.gameObject);
            obj.SetActive(true);
            obj.transform.SetParent(handle, false);
            obj.AddComponent<IMNMItemI>();
        }

        // Start runs after the first Enter, so this sets the count again once the pool exists.
        grid.MaxItemCount = IMNMMain.Self.maxGroupCount;
    }

    void Update()
    {
        int secands = (int)(Time.time - startTime);
        timeTicks.text = (GUFunc.SecondToTime(secands));
    }

    void OnRefreshItem(int index, RectTransform t)
    {
        // Indexes past the last row are ignored, since memContent has only maxGroupCount rows.
        if (index >= IMNMMain.Self.maxGroupCount)
        {
            return;
        }

        IMNMItemI item = t.GetComponent<IMNMItemI>();
        item.Enter(index);
    }

    void OnClick_OK()
    {
        IMNMMain.Self.memTime = timeTicks.text;
        IMNMMain.Self.EnterAnswer();
    }

    void InitGroup()
    {
        IMNMMain.Self.memContent = new int[IMNMMain.Self.maxGroupCount][];
        for (int i = 0; i < IMNMMain.Self.memContent.Length; i++)
        {
            IMNMMain.Self.memContent[i] = new int[IMNMMain.maxOneGroupCount];
            for (int j = 0; j < IMNMMain.maxOneGroupCount; j++)
            {
                // With int arguments Range excludes the upper bound, so each digit is 0 to 9.
                IMNMMain.Self.memContent[i][j] = UnityEngine.Random.Range(0, 10);

            }
        }

        grid.PixPos = 0;
        grid.MaxItemCount = IMNMMain.Self.maxGroupCount;
        grid._Reset();
        // The timer shown by Update counts from here.
        startTime = Time.time;
    }

    public void Enter()
    {
        gameObject.SetActive(true);
        InitGroup();
    }
}
