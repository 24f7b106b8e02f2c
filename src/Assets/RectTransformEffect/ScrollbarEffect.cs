/*
 * Turns a Scrollbar into a paged, swipe-driven carousel whose pages are the active children of the
 * handle, and moves an optional background in parallax with it. Start sizes the bar and the grid
 * cells from the screen and the page count. Each Update reads the first touch or the left mouse
 * button, and on release picks the page index idx from the swipe and turns it into a target value
 * destPos. Update_Move then eases scrollbar.value toward destPos and moves the background, and a
 * page change raises OnIndexChange 0.3 seconds later. MoveTo, MoveNext and MovePre set idx and
 * destPos directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ScrollbarEffect : MonoBehaviour {

    RectTransform rect;
    Scrollbar scrollbar;

    public float minPos = 0.5f;
    public float maxPos = 1.0f;

    public GameObject backGround;

    public System.Action<int> OnIndexChange;

    bool down = false;
    float startPos;
    Vector2 startPxy = Vector2.zero;

    /// <summary>
    /// float.MaxValue marks "no target": Update_Move animates only while this holds a real value,
    /// and OnMouseDown and OnDisable reset it.
    /// </summary>
    public float destPos = float.MaxValue;

    float startTime;
    

    string fullName = string.Empty;

    /// <summary>
    /// Built on first use from the object's name followed by each ancestor's name, child first,
    /// e.g. "Page/Content/Canvas", then cached and passed to FPS.Set.
    /// </summary>
    string FullName
    {
        get
        {
            if(fullName == string.Empty)
            {
                fullName = base.name;

                Transform t = base.transform.parent;
                while(t != null)
                {
                    fullName += "/" + t.name;
                    t = t.parent;
                }
            }
            return fullName;
        }
    }

    /// <summary>
    /// The current page, 0 for the first; page i maps to scrollbar value 1 - i / count, so the
    /// value falls from 1 as idx grows.
    /// </summary>
    int idx = 0;

    int count = 0;


    void Awake()
    {
        rect = GetComponent<RectTransform>();
        scrollbar = GetComponent<Scrollbar>();
        scrollbar.onValueChanged.AddListener(this.OnValueChanged);
    }

    /// <summary>
    /// Screen height minus a button height derived from screen width: btn_width = (W - 0.18W) / 5 =
    /// 0.164W and btn_height = btn_width * 170 / 120, so W = 1000 gives about 232.3.
    /// </summary>
    float Height()
    {
        float leftMargin = Screen.width * 0.03f;
        float rightMargin = Screen.width * 0.03f;
        float btnWidth = 170;
        float BtnHeight = 120;
        float btn_width = (Screen.width - leftMargin * 2 - rightMargin * 4) / 5;
        float btn_height = btn_width * btnWidth / BtnHeight;

        return Screen.height - btn_height;
    }

    /// <summary>
    /// count includes only children active in the hierarchy when Start runs, so pages activated
    /// later are not counted. The bar's width becomes twice the screen width per page, e.g. 3 pages
    /// on a 1080 screen give 6480, and each grid cell becomes one screen.
    /// </summary>
    void Start () 
    {
        count = 0;
        for (int i = 0; i < scrollbar.handleRect.childCount;i++)
        {
            if(scrollbar.handleRect.GetChild(i).gameObject.activeInHierarchy)
            {
                ++count;
            }
        }


        RectTransform tempRect = GetComponent<RectTransform>();
        Vector2 tempSize = tempRect.sizeDelta;
        tempSize.x = Screen.width * count * 2;
        tempRect.sizeDelta = tempSize;

        GridLayoutGroup layout = scrollbar.handleRect.GetComponent<GridLayoutGroup>();
        layout.cellSize = new Vector2(Screen.width, Screen.height);
    }

    public int fps = 1;

    void Update()
    {
        fps = FPS.Get();

        Update_Input();

        Update_Move();
    }

    void Update_Input()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }

        // Only Android, iOS and the listed Windows targets read input; on other platforms swipes
        // are ignored, though MoveTo, MoveNext and MovePre still work.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.IPhonePlayer:
                {
                    if(Input.touchCount > 0)
                    {
                        switch (Input.touches[0].phase)
                        {
                            case TouchPhase.Began:
                                {
                                    OnMouseDown(Input.touches[0].position);
                                }
                                break;
                            case TouchPhase.Moved:
                                {
                                    // A touch first seen in the Moved phase still starts a drag,
                                    // so down is set even if Began was missed.
                                    if (!down)
                                    {
                                        OnMouseDown(Input.touches[0].position);
                                    }
                                }
                                break;
                            case TouchPhase.Canceled:
                            case TouchPhase.Ended:
                                {
                                    OnMouseUp(Input.touches[0].position);
                                }
                                break;
                        }
                    }
                }
                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsWebPlayer:
            case RuntimePlatform.WindowsEditor:
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        OnMouseDown(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
                    }

                    if (Input.GetMouseButtonUp(0))
                    {
                        OnMouseUp(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
                    }
                }
                break;
            default:
                break;
        }
    }

    void Update_Move()
    {
        if (destPos != float.MaxValue)
        {
            float offset = destPos - scrollbar.value;
            // Moves 10 * deltaTime of the remaining gap per frame, easing out, about a sixth of it
            // at 60 fps. It snaps to destPos when the step would overshoot, the gap is under
            // 0.0005, or the value already sits at 0 or 1 and the step pushes further out.
            float dis = offset * Time.deltaTime * 10;

            float absOffset = Math.Abs(offset);
            if (absOffset <= Math.Abs(dis) || absOffset < 0.0005f || (scrollbar.value <= 0 && dis < 0) || (scrollbar.value >= 1.0f && dis > 0))
            {
                scrollbar.value = destPos;
                destPos = float.MaxValue;
            }
            else
            {
                scrollbar.value += dis;
            }
        }
        else
        {
            if (!down)
            {
                // With no target and no drag, FPS is set back to Default every frame.
                FPS.Set(FullName, FPS._Type.Default);
            }
        }

        if (backGround)
        {
            RectTransform backRect = backGround.GetComponent<RectTransform>();

            Vector2 backPos = backRect.anchoredPosition;
            // Parallax: a value at maxPos puts the background at x = 0, and a value at minPos puts
            // it at -(background width - Screen.width) so its right edge meets the screen; e.g.
            // width 3000 on a 1000 screen, halfway between, gives -1000.
            backPos.x = -(backRect.rect.width - Screen.width) * (1.0f - (scrollbar.value - minPos) / (maxPos - minPos));
            backRect.anchoredPosition = backPos;

        }
    }

    void OnMouseDown(Vector2 pos)
    {
        startPxy = pos;
        down = true;
        startPos = scrollbar.value;
        destPos = float.MaxValue;

        startTime = Time.time;

        FPS.Set(FullName, FPS._Type.Animation);
    }

    void OnMouseUp(Vector2 pos)
    {
        if (down)
        {
            // A release counts as horizontal when |dx| exceeds 0.8 |dy|; vertical swipes only
            // re-snap to the current page.
            bool horizontal = Mathf.Abs(pos.x - startPxy.x) > Mathf.Abs(pos.y - startPxy.y) * 0.8;

            int last = idx;

            down = false;

            float offset = 1.0f / count;
            float dis = scrollbar.value - startPos;

            float delta = Time.time - startTime;
            if (horizontal)
            {
                // The page turns when the release comes within 0.4 s of the press or the drag
                // covered a third of a page; a drop in value goes to the next page, a rise to the
                // previous. E.g. count 4 gives pages of 0.25, so a slow 0.1 drag turns the page
                // and a 0.05 one does not.
                if (delta < 0.4f || Math.Abs(dis) >= offset / 3.0f)
                {
                    if (dis < 0)
                    {
                        ++idx;
                    }
                    else if (dis > 0)
                    {
                        --idx;
                    }
                }

            }

            if(idx < 0)
            {
                idx = 0;
            }
            else if(idx > count - 1)
            {
                idx = count - 1;
            }

            // E.g. count 4 and idx 2 give destPos 0.5.
            destPos = 1.0f - offset * idx;

            if(last != idx)
            {
                // Invoke finds the method by name, so renaming Invok_IndexChange would make this
                // call find nothing, with no compile error.
                base.Invoke("Invok_IndexChange", 0.3f);
            }

        }
    }


    void Invok_IndexChange()
    {
        if (OnIndexChange != null)
        {
            OnIndexChange.Invoke(idx);
        }
    }

    /// <summary>
    /// Keeps the value within [minPos, maxPos]; the write fires onValueChanged again with an
    /// in-range value, so it does not recurse further.
    /// </summary>
    void OnValueChanged(float v)
    {
        if (v < minPos)
        {
            scrollbar.value = minPos;
        }

        if (v > maxPos)
        {
            scrollbar.value = maxPos;
        }
    }

    /// <summary>
    /// Ignores indices outside 0..count-1; otherwise it sets the target at once and schedules
    /// OnIndexChange even when idx is unchanged.
    /// </summary>
    public void MoveTo(int idx)
    {
        if (idx < 0 || idx >= count)
        {
            return;
        }

        FPS.Set(FullName, FPS._Type.Animation);

        this.idx = idx;

        float offset = 1.0f / count;
        destPos = 1f - offset * idx;

        base.Invoke("Invok_IndexChange", 0.3f);
    }

    public void MoveNext()
    {
        // Stops at the last page, just as MovePre stops at page 0.
        if(idx < 0 || idx >= count - 1)
        {
            return;
        }

        FPS.Set(FullName, FPS._Type.Animation);

        ++idx;

        float offset = 1.0f / count;
        destPos = 1f - offset * idx;

        base.Invoke("Invok_IndexChange", 0.3f);
    }

    public void MovePre()
    {
        if(idx <= 0 || idx >= count)
        {
            return;
        }

        FPS.Set(FullName, FPS._Type.Animation);

        -- this.idx;

        float offset = 1.0f / count;
        destPos = 1f - offset * idx;

        base.Invoke("Invok_IndexChange", 0.3f);
    }


    /// <summary>
    /// Drops any drag and target so that re-enabling does not resume an old animation.
    /// </summary>
    void OnDisable()
    {
        down = false;
        destPos = float.MaxValue;

        FPS.Set(FullName, FPS._Type.Default);
    }
}
