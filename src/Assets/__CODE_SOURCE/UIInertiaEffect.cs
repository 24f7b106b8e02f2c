/*
 * Adds drag scrolling with inertial coasting along one axis to a UI element; subclasses read and
 * write the scrolled position by overriding GetPixPos and SetPixPos. Drag events go through
 * OnMouseDown, OnMouseMove and OnMouseUp. These record the start, follow the pointer and, on
 * release, set destPos from the flick speed, clamped to 0..maxPixSize. Update then eases PixPos
 * toward destPos each frame, with float.MaxValue meaning no target. Every drag event is also
 * passed to the nearest ancestor InertiaEffect. FPS.Set gets Animation on press and Default when
 * idle or reset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InertiaEffect : MonoBehaviour,
                             IBeginDragHandler,
                             IDragHandler,
                             IEndDragHandler
{
    string fullName = string.Empty;
    /// <summary>
    /// Built once and then cached: own name followed by each ancestor's name, child first, for
    /// example "Item/List/Canvas". An empty cache means not yet built.
    /// </summary>
    string FullName
    {
        get
        {
            if (fullName == string.Empty)
            {
                fullName = this.name;
                for (Transform t = this.transform.parent; t != null; t = t.parent)
                {
                    fullName += "/" + t.name;
                }
            }
            return fullName;
        }
    }

    public enum Direction
    {
        Horizontal, HorizontalOnly,
        Vertical, VerticalOnly
    }
    /// <summary>
    /// The Only variants drop a drag whose first movement runs mostly across the axis; the other
    /// two variants always follow the pointer.
    /// </summary>
    public Direction directon = Direction.VerticalOnly;

    /// <summary>
    /// Scales flick velocity (pixels per second) into coasting distance.
    /// </summary>
    public float speed = 0.4f;
    /// <summary>
    /// Fraction per second of the remaining distance covered while easing; max_step caps the
    /// per-frame move.
    /// </summary>
    public float step = 15f;

    public float max_step = 50f;
    public float mindis = 0.001f;

    bool down;
    float startPos;
    Vector2 startPoint;
    float startTime;

    /// <summary>
    /// Upper clamp for every destination; the lower clamp is 0.
    /// </summary>
    public float maxPixSize;

    public void Reset()
    {
        this.down = false;
        this.destPos = float.MaxValue;
        FPS.Set(FullName, FPS._Type.Default);
    }

    /// <summary>
    /// Sets the target directly without clamping.
    /// </summary>
    public void MoveToEnd()
    {
        this.destPos = this.maxPixSize;
    }

    /// <summary>
    /// float.MaxValue means no easing target is active.
    /// </summary>
    float destPos = float.MaxValue;
    float PixPos
    {
        get { return GetPixPos(); }
        set { SetPixPos(value); }
    }

    /// <summary>
    /// The base versions return 0 and ignore writes, so without an override nothing moves.
    /// </summary>
    protected virtual float GetPixPos() { return 0f; }
    protected virtual void SetPixPos(float pos) { }

    InertiaEffect _parent;
    void Start() 
    {
        // Stops at the first ancestor that has an InertiaEffect, so only the closest one receives
        // forwarded events.
        for (Transform t = this.transform.parent; 
            t != null && _parent == null; t = t.parent)
        {
            _parent = t.GetComponent<InertiaEffect>();
        }
    }

    void Update() 
    {
        Update_Move(Time.deltaTime);
    }

    void Update_Move(float delta)
    {
        if (this.destPos != float.MaxValue)
        {
            // Example: destPos 100, PixPos 0, delta 0.02 and step 15 give 100*0.02*15 = 30, under
            // max_step 50, so the move is 30. Next frame d = 70 and the move is 21, shrinking
            // until the snap below.
            float d = this.destPos - PixPos;
            float step = d * delta * this.step;
            if (step > this.max_step) step = this.max_step;
            else if (step < -this.max_step) step = -this.max_step;

            // Snaps exactly onto the target and clears it once the move is tiny or the gap is
            // nearly gone.
            if (System.Math.Abs(step) < this.mindis || System.Math.Abs(d) < 0.0005f)
            {
                PixPos = this.destPos;
                this.destPos = float.MaxValue;
            }
            else
            {
                PixPos += step;
            }
        }
        else if (!this.down)
        {
            FPS.Set(FullName, FPS._Type.Default);
        }
    }

    bool Enter(Vector2 p)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(
            this.GetComponent<RectTransform>(), p, Camera.main);
    }

    void Update_Input()
    {
        if (!this.gameObject.activeInHierarchy) return;

        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                if (Input.touchCount > 0)
                {
                    switch (Input.touches[0].phase)
                    {
                        case TouchPhase.Began:
                            if (Enter(Input.touches[0].position))
                            {
                                OnMouseDown(Input.touches[0].position);
                            }
                            break;
                        case TouchPhase.Moved:
                            if (!down && Enter(Input.touches[0].position))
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
                break;
            case RuntimePlatform.IPhonePlayer:

                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsWebPlayer:
            case RuntimePlatform.WindowsEditor:
                {
                    Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    if (Input.GetMouseButtonDown(0) && Enter(mousePos))
                    {
                        OnMouseDown(mousePos);
                    }
                    else if (Input.GetMouseButtonUp(0))
                    {
                        OnMouseUp(mousePos);
                    }
                    else if (down)
                    {
                        OnMouseMove(mousePos);
                    }
                }
                break;
        }
    }

    void OnMouseDown(Vector2 point)
    {
        down = true;
        startPos = PixPos;
        startPoint = point;
        destPos = float.MaxValue;
        startTime = Time.time;

        FPS.Set(FullName, FPS._Type.Animation);
    }

    void OnMouseMove(Vector2 point)
    {
        if (down)
        {
            switch (directon)
            {
                case Direction.VerticalOnly:
                    // PixPos still equal to startPos means nothing has moved since the press, so
                    // the axis check runs only until the first move. The break leaves the switch,
                    // and because down is now false, OnMouseUp ignores the drag.
                    if (startPos == PixPos)
                    {
                        Vector2 d = point - startPoint;
                        if (Mathf.Abs(d.y) < Mathf.Abs(d.x))
                        {
                            down = false; break;
                        }
                    }
                    // Vertical maps upward pointer motion (rising y) to a larger PixPos;
                    // horizontal uses startPoint.x - point.x, so dragging left increases it.
                    PixPos = startPos + (point.y - startPoint.y);
                    break;

                case Direction.Vertical:
                    PixPos = startPos + (point.y - startPoint.y);
                    break;

                case Direction.HorizontalOnly:
                    if (startPos == PixPos)
                    {
                        Vector2 d = startPoint - point;
                        if (Mathf.Abs(d.x) < Mathf.Abs(d.y))
                        {
                            down = false; break;
                        }
                    }
                    PixPos = startPos + (startPoint.x - point.x);
                    break;

                case Direction.Horizontal:
                    PixPos = startPos + (startPoint.x - point.x);
                    break;
            }
        }
    }

    /// <summary>
    /// Uses the same sign conventions as OnMouseMove and is measured from the press point.
    /// </summary>
    float MoveDis(Vector2 point)
    {
        switch (directon)
        {
            case Direction.Horizontal:
            case Direction.HorizontalOnly:
                return startPoint.x - point.x;

            case Direction.Vertical:
            case Direction.VerticalOnly:
                return point.y - startPoint.y;

            default: return 0f;
        }
    }

    void OnMouseUp(Vector2 point)
    {
        if (down)
        {
            down = false;
            float dis = MoveDis(point);
            // With zero distance, destPos stays float.MaxValue from the press, so there is no
            // coasting.
            if (dis == 0f) return;
            float diff = Time.time - startTime;
            if (diff < 0.4f)
            {
                // Example: 60 px in 0.2 s with speed 0.4 gives 60/0.2*0.4 = 120 past the current
                // position. Drags of 0.4 s or longer only clamp the current position.
                destPos = PixPos + dis / diff * speed;
            }
            else
            {
                destPos = PixPos;
            }

            if (destPos < 0f) destPos = 0f;
            else if (destPos > this.maxPixSize) destPos = this.maxPixSize;
        }
    }

    public void OnBeginDrag(PointerEventData _EventData)
    {
        OnMouseDown(_EventData.position);

        // Forwarding lets nested scrollers react to the same gesture.
        if (_parent != null)
        {
            _parent.OnBeginDrag(_EventData);
        }
    }

    public void OnDrag(PointerEventData _EventData)
    {
        OnMouseMove(_EventData.position);

        if (_parent != null)
        {
            _parent.OnDrag(_EventData);
        }
    }

    public void OnEndDrag(PointerEventData _EventData)
    {
        OnMouseUp(_EventData.position);

        if (_parent != null)
        {
            _parent.OnEndDrag(_EventData);
        }
    }

    void OnEnable()
    {
        // Clears the press and the target so a re-enabled element starts at rest.
        down = false;
        destPos = float.MaxValue;
    }

    void OnDisable()
    {
        Reset();
    }

    /// <summary>
    /// Clamped the same way as a release destination.
    /// </summary>
    public void MoveTo(float dis)
    {
        this.destPos = dis;
        if (destPos < 0f) destPos = 0f;
        else if (destPos > this.maxPixSize) destPos = this.maxPixSize;
    }
}
