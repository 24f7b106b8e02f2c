/*
 * Scrolls a GridLayoutGroupNew vertically by dragging, with inertia, through its PixPos. A press
 * records the start position and time, a drag moves PixPos one-to-one with the pointer's y offset,
 * and a release sets a target. A quick release flings the target by pointer speed; a slow one sets
 * the current position as the target. Either target is clamped to 0..maxPixPos. Update then eases
 * PixPos toward that target by a capped fraction of the remaining distance each frame. It sets FPS
 * to Animation for this object's hierarchy path while a drag or ease is active, and back to
 * Default when idle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GridLayoutGroupNew_InertiaEffect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// speed scales fling velocity, step is the per-second fraction of the remaining distance
    /// covered while easing, max_step caps pixels per frame, mindis is the step size at which
    /// easing snaps to the target.
    /// </summary>
    public float speed = 0.4f;
    public float step = 15;
    public float max_step = 50;

    public float mindis=1;

    GridLayoutGroupNew grid;

    bool down = false;
    float startPos;

    Vector2 startPoint;
    float startTime = 0;
    /// <summary>
    /// float.MaxValue means no target, so Update does not ease.
    /// </summary>
    float destPos = float.MaxValue;

    /// <summary>
    /// Upper scroll limit; stays 0 until MaxItemCount is assigned.
    /// </summary>
    int maxPixPos = 0;

    string fullName = string.Empty;

    public int MaxItemCount
    {
        set
        {
            // Example: grid width 400 and cell width 100 give 4 columns; 10 items give 3 rows;
            // with spacing 10, cell height 100 and height 200 the limit is 110*3-200 = 130. Zero
            // columns leaves the limit unchanged.
            int crow = (int)(grid._Size.x / grid.cellSize.x);
            if (crow == 0) return;
            int maxrow = value / crow + (value % crow > 0 ? 1 : 0);
            maxPixPos = (int)((grid.spacing.y + grid.cellSize.y) * maxrow - grid._Size.y);
            if (maxPixPos < 0)
            {
                maxPixPos = 0;
            }
        }
    }

    /// <summary>
    /// Built once from the parent names joined by slashes, then cached, so later renames are not
    /// picked up.
    /// </summary>
    string FullName
    {
        get
        {
            if (fullName == string.Empty)
            {
                fullName = gameObject.name;
                for(Transform t= transform.parent;t!=null;t=t.parent)
                {
                    fullName = t.name + "/" + fullName;
                }
            }
            return fullName;
        }
    }

    public void Reset()
    {
        destPos = float.MaxValue;
    }

    public void MoveToEnd()
    {
        destPos = maxPixPos;
    }

    void Awake()
    {
        grid = GetComponent<GridLayoutGroupNew>();
    }

    void Start()
    {

    }

    /// <summary>
    /// Turns raw touch or mouse input into the same press and release handlers. A touch that starts
    /// in the Moved phase also counts as a press.
    /// </summary>
    void Update_Input()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                {
                    if (Input.touchCount > 0)
                    {
                        switch (Input.touches[0].phase)
                        {
                            case TouchPhase.Began:
                                OnMouseDown(Input.touches[0].position);
                                break;
                            case TouchPhase.Moved:
                                if (!down)
                                {
                                    OnMouseDown(Input.touches[0].position);
                                }
                                break;
                            case TouchPhase.Ended:
                            case TouchPhase.Canceled:
                                OnMouseUp(Input.touches[0].position);
                                break;
                        }
                    }
                }
                break;
            case RuntimePlatform.IPhonePlayer: break;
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
        }
    }

    void Update()
    {
        if (destPos != float.MaxValue)
        {
            float val = destPos - grid.PixPos;
            // Example: 100 pixels left, deltaTime 0.02 and step 15 give 30 pixels this frame. The
            // step shrinks as the target nears and is capped at max_step either way.
            float step = val * Time.deltaTime * this.step;
            if (step > max_step)
            {
                step = max_step;
            }
            else if (step < -max_step)
            {
                step = -max_step;
            }
            // With mindis at 1 or more, every step that does not snap truncates to at least one
            // whole pixel.
            if (Mathf.Abs(step) <= mindis || Mathf.Abs(val) < 0.0005f)
            {
                grid.PixPos = (int)destPos;
                destPos = float.MaxValue;
            }
            else
            {
                grid.PixPos += (int)step;
            }
        }
        else if (!down)
        {
            // Runs every idle frame while no target is set and no press is held.
            FPS.Set(FullName, FPS._Type.Default);
        }
    }

    void OnMouseDown(Vector2 point)
    {
        // Clearing destPos cancels any running ease, so the finger takes over at once.
        down = true;
        startPos = grid.PixPos;
        startPoint = point;
        destPos = float.MaxValue;
        startTime = Time.time;
        FPS.Set(FullName, FPS._Type.Animation);
    }

    void OnMouseMove(Vector2 point)
    {
        if (down)
        {
            // Not clamped while dragging; the range is only enforced on release.
            grid.PixPos = (int)(startPos + (point.y - startPoint.y));
        }
    }

    void OnMouseUp(Vector2 point)
    {
        if (down)
        {
            down = false;
            float dis = point.y - startPoint.y;
            // A release with no vertical movement sets no target, so the list stays where it was
            // left.
            if (dis == 0) return;
            float usetime = Time.time - startTime;
            if (usetime < 0.4f)
            {
                // Example: 60 pixels in 0.2 s is 300 px/s; times 0.4 that gives 120 pixels beyond
                // the current PixPos, which already includes the drag.
                destPos = grid.PixPos + dis / usetime * this.speed;
            }
            else
            {
                // A slow release targets the current spot, and the clamp below can pull a list
                // dragged out of range back inside.
                destPos = grid.PixPos;
            }
            if (destPos < 0)
            {
                destPos = 0;
            }
            else if (destPos > maxPixPos)
            {
                destPos = maxPixPos;
            }
        }
    }

    /// <summary>
    /// EventSystem drag callbacks go to the same handlers as raw input.
    /// </summary>
    public void OnBeginDrag(PointerEventData _EventData)
    {
        OnMouseDown(_EventData.position);
    }

    public void OnDrag(PointerEventData _EventData)
    {
        OnMouseMove(_EventData.position);
    }

    public void OnEndDrag(PointerEventData _EventData)
    {
        OnMouseUp(_EventData.position);
    }


    /// <summary>
    /// Clears press and target so re-enabling does not resume an old scroll.
    /// </summary>
    void OnDisable()
    {
        down = false;
        destPos = float.MaxValue;
        FPS.Set(FullName, FPS._Type.Default);
    }

    /// <summary>
    /// Clamps the target to 0..maxPixPos; Update then eases toward it.
    /// </summary>
    public void MoveTo(float dis)
    {
        destPos = dis;
        if (destPos < 0)
        {
            destPos = 0;
        }
        else if (destPos > maxPixPos)
        {
            destPos = maxPixPos;
        }
    }
}
