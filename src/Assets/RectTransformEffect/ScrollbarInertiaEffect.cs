/*
 * Gives a Scrollbar flick scrolling: a quick swipe sets a target value ahead of the current one,
 * and Update_Move approaches it frame by frame with a capped step. Every Update first remeasures
 * the bar and its parent with PixelAdjustRect to refresh scrollRect and the lower bound minPos,
 * then handles input, then moves. OnMouseDown cancels any target and records where the press
 * started; OnMouseUp turns the swipe distance and duration into destPos, clamped to [minPos, 1].
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ScrollbarInertiaEffect : MonoBehaviour {

    RectTransform rect;
    Scrollbar scrollbar;

    bool down = false;
    float startPos;
    Vector2 startPoint;

    float startTime;

    /// <summary>
    /// The parent's length divided by half the bar's length along the scroll axis; e.g. a parent of
    /// 800 and a bar of 3200 give 0.5, the lowest target a flick may set.
    /// </summary>
    float minPos;

    float speed = 1f;
    /// <summary>
    /// step scales the remaining gap into a per-frame distance in rect units, max_step caps that
    /// distance, and mindis is the distance below which Update_Move snaps.
    /// </summary>
    float step = 50000;
    float max_step = 200f;

    Rect scrollRect;

    float mindis = 0.001f;

    string fullName = string.Empty;

    string FullName
    {
        get
        {
            if (fullName == string.Empty)
            {
                fullName = base.name;

                Transform t = base.transform.parent;
                while (t != null)
                {
                    fullName += "/" + t.name;
                    t = t.parent;
                }
            }
            return fullName;
        }
    }

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        scrollbar = GetComponent<Scrollbar>();
    }

    void Start()
    {

    }

    //目标坐标
    float destPos = float.MaxValue;

    void Update()
    {
        Rect parentRect = RectTransformUtility.PixelAdjustRect(((transform as RectTransform).parent as RectTransform), ((transform as RectTransform).parent as RectTransform).GetComponent<Canvas>());
        scrollRect = RectTransformUtility.PixelAdjustRect(rect, GetComponent<Canvas>());

        minPos = GetScrollbarSize(parentRect) / (GetScrollbarSize(scrollRect) / 2);

        Update_Input();

        Update_Move();
    }

    void Update_Input()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }

        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.IPhonePlayer:
                {
                    if (Input.touchCount > 0)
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
                        OnMouseDown(Input.mousePosition);
                    }

                    if (Input.GetMouseButtonUp(0))
                    {
                        OnMouseUp(Input.mousePosition);
                    }
                }
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Length along the scroll axis: height for vertical directions, width for horizontal ones, and
    /// height otherwise.
    /// </summary>
    float GetScrollbarSize(Rect rect)
    {
        switch (scrollbar.direction)
        {
            case Scrollbar.Direction.BottomToTop:
            case Scrollbar.Direction.TopToBottom:
                return rect.height;
            case Scrollbar.Direction.LeftToRight:
            case Scrollbar.Direction.RightToLeft:
                return rect.width;
            default:
                return rect.height;
        }
    }

    void Update_Move()
    {
        if (destPos != float.MaxValue)
        {
            float offset = destPos - scrollbar.value;
            // E.g. a gap of 0.3 at deltaTime 0.016 gives 240, capped to 200, then divided by a
            // 3200 length into a 0.0625 step; the cap makes large gaps move at a constant rate and
            // small ones ease out.
            float dis = offset * Time.deltaTime * step;

            if (dis > max_step)
            {
                dis = max_step;
            }
            else if (dis < -max_step)
            {
                dis = -max_step;
            }

            float absOffset = Mathf.Abs(offset);

            // mindis is compared before the division by the bar length, so it is in rect units; a
            // value at or past 0 or 1 also jumps straight to destPos.
            if (Math.Abs(dis) < mindis || absOffset < 0.0005f || scrollbar.value <= 0 || scrollbar.value >= 1.0f)
            {
                scrollbar.value = destPos;
                destPos = float.MaxValue;
            }
            else
            {
                dis = dis / GetScrollbarSize(scrollRect);
                scrollbar.value += dis;
            }
        }
        else
        {
            if (!down)
            {
                FPS.Set(FullName, FPS._Type.Default);
            }
        }

    }


    void OnMouseDown(Vector2 point)
    {
        down = true;
        startPos = scrollbar.value;
        startPoint = point;
        destPos = float.MaxValue;

        startTime = Time.time;

        //进入滑动状态
        FPS.Set(FullName, FPS._Type.Animation);
    }

    void OnMouseUp(Vector2 point)
    {
        if (down)
        {
            down = false;

            float s = 0;
            switch (scrollbar.direction)
            {
                case Scrollbar.Direction.BottomToTop:
                case Scrollbar.Direction.TopToBottom:
                    s = startPoint.y - point.y;
                    break;
                case Scrollbar.Direction.LeftToRight:
                case Scrollbar.Direction.RightToLeft:
                    s = startPoint.x - point.x;
                    break;
            }

            // A press with no movement along the axis leaves destPos at float.MaxValue, so nothing
            // moves.
            if (s == 0) return;


            float t = Time.time - startTime;

            // Only releases within 0.4 s fling: the velocity s / t, times speed and divided by the
            // bar length, is added to the value, so 200 px in 0.2 s on a 3200 bar adds 0.3125.
            // Slower drags target the current value.
            if (t < 0.4f)
            {
                destPos = scrollbar.value + (s / t) * speed / GetScrollbarSize(scrollRect);
            }
            else
            {
                destPos = scrollbar.value;
            }

            // Clamps to [minPos, 1]; minPos is applied last, so it wins if it exceeds 1.
            if (destPos > 1.0f)
            {
                destPos = 1.0f;
            }


            if (destPos < minPos)
            {
                destPos = minPos;
            }
        }
    }


    /// <summary>
    /// Cancels any drag and target and sets FPS back to Default.
    /// </summary>
    void OnDisable()
    {
        down = false;
        destPos = float.MaxValue;

        FPS.Set(FullName, FPS._Type.Default);
    }
}
