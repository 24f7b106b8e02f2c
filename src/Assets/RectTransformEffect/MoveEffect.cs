/*
 * Slides a UI element's RectTransform in from off screen each time the component is enabled, and
 * slides it back out when told to leave. OnEnable calls InitPosition, which parks the element one
 * screen width or height away on the side chosen by inDir and sets fSpeed so that distance takes
 * fMoveTime seconds; startMoveIn then sets isMoving and moveType. Each Update routes to MoveIn or
 * MoveOut, which pick a unit direction, step anchoredPosition by direction * deltaTime * fSpeed
 * through one of the isInOfScreen/isOutOfScreen checks, and clear isMoving once the check reports
 * arrival. An "OnLeave" message, or startMoveOut, switches to the slide-out, reusing the fSpeed
 * set by the last InitPosition.
 */
using UnityEngine;

public class MoveEffect : MonoBehaviour {

    /// <summary>
    /// Gates Update: while false no step is taken; startMoveIn and startMoveOut set it, and
    /// stopMove and the arrival checks in MoveIn and MoveOut clear it.
    /// </summary>
    bool isMoving = false;

    /// <summary>
    /// Read by isInOfScreen_original as the arrival line; Start fills it from anchoredPosition, and
    /// the z of the Vector3 built there is dropped when stored into this Vector2.
    /// </summary>
    private Vector2 originalPosition = new Vector2();

    //移动持续时间
    public float fMoveTime = 0.5f;

    //移动速度
    float fSpeed = 0.1f;

    /// <summary>
    /// Chooses which of MoveIn or MoveOut Update runs; with move_null, its initial value, Update
    /// does nothing even if isMoving is true.
    /// </summary>
    private eMoveType moveType = eMoveType.move_null;
    //移动类型
    enum eMoveType
    {
        move_null,      //无移动
        move_in,
        move_out,//滑出
    }

    //进入时的到位判断方式
    private eMoveInPosition moveInPosition = eMoveInPosition.move_normal;
    /// <summary>
    /// Selects the arrival test in MoveIn: move_normal calls isInOfScreen_normal, which snaps to an
    /// edge-aligned position, while move_original calls isInOfScreen_original, which stops once the
    /// original point is passed.
    /// </summary>
    public enum eMoveInPosition
    {
        move_normal,        //以边界为线作为判断
        move_original,       //以初始点作为判断
    }

    //进入时的移动方向
    public eMoveDir inDir = eMoveDir.move_left;

    //退出时的移动方向
    public eMoveDir outDir = eMoveDir.move_left;

    //移动方向
    public enum eMoveDir
    {
        move_left,      //向左移动
        move_right,     //向右移动
        move_top,       //向上移动
        move_bottom,    //向下移动

        /// <summary>
        /// No branch in InitPosition matches this value, so the element is not repositioned; MoveIn
        /// and MoveOut fall back to the leftward default direction, and the checks, which have no
        /// case for it, keep returning false.
        /// </summary>
        max,
    }

    void Start()
    {
        RectTransform rectTransform = this.GetComponent<RectTransform>();
        originalPosition = new Vector3(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y);
    }

    void Update()
    {
        if (!isMoving)
        {
            return;
        }

        if (moveType == eMoveType.move_out)
        {
            MoveOut();
        }
        else if (moveType == eMoveType.move_in)
        {
            MoveIn();
        }
    }

    /// <summary>
    /// Runs on every enable, and in Unity before Start on the first one; it repositions off screen
    /// and immediately begins the slide-in, so re-enabling the object replays the entrance.
    /// </summary>
    private void OnEnable()
    {
        InitPosition();

        startMoveIn();
    }

    private void OnDisable()
    {

    }

    //消息接受
    public void OnReceiveMessage(string[] strParams)
    {
        // Expects at least two entries: [0] is the command and [1] the numeric outDir, e.g. "3"
        // becomes move_bottom. An empty or null [1] keeps the current outDir, a non-numeric one
        // makes Convert.ToInt32 throw, and commands other than "OnLeave" are ignored.
        if (strParams[0] == "OnLeave")
        {
            if (!string.IsNullOrEmpty(strParams[1]))
            {
                //把字符串转换为枚举
                this.outDir = (eMoveDir)System.Convert.ToInt32(strParams[1]);
            }

            startMoveOut();
        }
    }

    //初始化移动坐标
    void InitPosition()
    {
        // Guards the divisions below: a zero or negative duration is replaced by 0.5 seconds.
        if (fMoveTime <= 0)
        {
            fMoveTime = 0.5f;
        }

        RectTransform rectTransform = this.GetComponent<RectTransform>();

        // Places the element a full screen away on the side it enters from and sets fSpeed so that
        // distance takes fMoveTime; e.g. Screen.width 1080 and fMoveTime 0.5 give 2160 units per
        // second, about 36 per frame at 60 fps. The other coordinate is kept as it is.
        if (inDir == eMoveDir.move_left)
        {
            rectTransform.anchoredPosition = new Vector2(Screen.width, rectTransform.anchoredPosition.y);

            fSpeed = Screen.width / fMoveTime;
        }
        else if (inDir == eMoveDir.move_right)
        {
            rectTransform.anchoredPosition = new Vector2(-Screen.width, rectTransform.anchoredPosition.y);

            fSpeed = Screen.width / fMoveTime;
        }
        else if (inDir == eMoveDir.move_top)
        {
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, -Screen.height);

            fSpeed = Screen.height / fMoveTime;
        }
        else if (inDir == eMoveDir.move_bottom)
        {
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, Screen.height);

            fSpeed = Screen.height / fMoveTime;
        }
    }

    /// <summary>
    /// Takes its direction from outDir but its speed from the fSpeed set in InitPosition, which
    /// follows inDir's axis, so a vertical exit after a horizontal entrance moves at Screen.width /
    /// fMoveTime.
    /// </summary>
    void MoveOut()
    {
        Vector2 direction = new Vector2(-1.0f, 0.0f);

        if (outDir == eMoveDir.move_left)
        {
            direction = new Vector2(-1.0f, 0.0f);
        }
        else if (outDir == eMoveDir.move_right)
        {
            direction = new Vector2(1.0f, 0.0f);
        }
        else if (outDir == eMoveDir.move_top)
        {
            direction = new Vector2(0.0f, 1.0f);
        }
        else if (outDir == eMoveDir.move_bottom)
        {
            direction = new Vector2(0.0f, -1.0f);
        }

        //获取RectTransform
        RectTransform rectTransform = this.GetComponent<RectTransform>();

        //计算当前帧移动距离
        Vector2 vnewDir = direction * Time.deltaTime * fSpeed;

        // isOutOfScreen applies the step itself, so this call moves the element as well as testing
        // it.
        if (isOutOfScreen(rectTransform, vnewDir))
        {
            isMoving = false;
        }
    }

    /// <summary>
    /// The step per frame is direction * Time.deltaTime * fSpeed, so the slide does not depend on
    /// frame rate and covers the starting distance in about fMoveTime seconds.
    /// </summary>
    void MoveIn()
    {
        Vector2 direction = new Vector2(-1.0f, 0.0f);

        if (inDir == eMoveDir.move_left)
        {
            direction = new Vector2(-1.0f, 0.0f);
        }
        else if (inDir == eMoveDir.move_right)
        {
            direction = new Vector2(1.0f, 0.0f);
        }
        else if (inDir == eMoveDir.move_top)
        {
            direction = new Vector2(0.0f, 1.0f);
        }
        else if (inDir == eMoveDir.move_bottom)
        {
            direction = new Vector2(0.0f, -1.0f);
        }

        //获取RectTransform
        RectTransform rectTransform = this.GetComponent<RectTransform>();

        //计算当前帧移动距离
        Vector2 vnewDir = direction * Time.deltaTime * fSpeed;

        //设置最终坐标点
        if (moveInPosition == eMoveInPosition.move_normal)
        {
            // isInOfScreen_normal both applies the step and snaps to the final position when it
            // reports arrival.
            if (isInOfScreen_normal(rectTransform, vnewDir))
            {
                isMoving = false;
            }
        }
        else if (moveInPosition == eMoveInPosition.move_original)
        {
            if (isInOfScreen_original(rectTransform, vnewDir))
            {
                isMoving = false;
            }
        }
    }

    /// <summary>
    /// 判断元素是否已经滑出屏幕
    /// </summary>
    bool isOutOfScreen(RectTransform rectTransform, Vector2 vnewDir)
    {
        //记录旧的坐标位置
        Vector2 oldPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y);

        //设置新的坐标位置
        rectTransform.anchoredPosition += vnewDir;

        // Each case tests the position after the step and, once past the exit line, snaps to that
        // line so the overshoot of the last frame is removed.
        switch (outDir)
        {
            case eMoveDir.move_left:
                {
                    // The left exit finishes when the right edge, x plus rect.width, reaches 0;
                    // e.g. a 300 wide element at x = -290 stepping -36 lands at -326, giving -26,
                    // so x is set to -300.
                    float newX = rectTransform.anchoredPosition.x + rectTransform.rect.width;

                    //退出屏幕外的坐标
                    if (newX <= 0)
                    {
                        rectTransform.anchoredPosition = new Vector2(-rectTransform.rect.width, rectTransform.anchoredPosition.y);

                        return true;
                    }
                }
                break;
            case eMoveDir.move_right:
                {
                    // The right exit compares x itself, not x plus width, against Screen.width.
                    float newX = rectTransform.anchoredPosition.x;

                    //退出屏幕外的坐标
                    if (newX >= Screen.width)
                    {
                        rectTransform.anchoredPosition = new Vector2(Screen.width, rectTransform.anchoredPosition.y);

                        return true;
                    }
                }
                break;
            case eMoveDir.move_top:
                {
                    // Top uses a strict > against Screen.height and bottom a strict < against
                    // -Screen.height, so landing exactly on the line takes one more step before it
                    // snaps.
                    float newY = rectTransform.anchoredPosition.y;

                    //退出屏幕外的坐标
                    if (newY > Screen.height)
                    {
                        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, Screen.height);

                        return true;
                    }
                }
                break;
            case eMoveDir.move_bottom:
                {
                    float newY = rectTransform.anchoredPosition.y;

                    //退出屏幕外的坐标
                    if (newY < -Screen.height)
                    {
                        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, -Screen.height);

                        return true;
                    }
                }
                break;
        }

        return false;

    }

    /// <summary>
    /// 判断元素是否已经移入屏幕(以边界为线作为判断)
    /// </summary>
    bool isInOfScreen_normal(RectTransform rectTransform, Vector2 vnewDir)
    {
        //记录旧的坐标位置
        Vector2 oldPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y);

        //设置新的坐标位置
        rectTransform.anchoredPosition += vnewDir;

        // Each case tests the position after the step: left and bottom entries test the far edge
        // (x + width or y + height) against the screen size, right and top test x or y against 0,
        // and all four snap the moving coordinate to 0 on arrival.
        switch (inDir)
        {
            case eMoveDir.move_left:
                {
                    // E.g. Screen.width 1080 and a width of 400: arrival comes once x <= 680,
                    // after which x is set to 0 rather than left at 680.
                    float newX = rectTransform.anchoredPosition.x + rectTransform.rect.width;

                    if (newX <= Screen.width)
                    {
                        //到达视野范围内
                        rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);

                        return true;
                    }
                }
                break;
            case eMoveDir.move_right:
                {
                    float newX = rectTransform.anchoredPosition.x;

                    if (newX >= 0)
                    {
                        //到达视野范围内
                        rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);

                        return true;
                    }
                }
                break;
            case eMoveDir.move_top:
                {
                    float newY = rectTransform.anchoredPosition.y;

                    if (newY >= 0)
                    {
                        //到达视野范围内
                        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0);

                        return true;
                    }
                }
                break;
            case eMoveDir.move_bottom:
                {
                    float newY = rectTransform.anchoredPosition.y + rectTransform.rect.height;

                    if (newY <= Screen.height)
                    {
                        //到达视野范围内
                        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0);

                        return true;
                    }
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// 判断元素是否已经移入屏幕(以初始点作为判断)
    /// </summary>
    bool isInOfScreen_original(RectTransform rectTransform, Vector2 vnewDir)
    {
        //记录旧的坐标位置
        Vector2 oldPosition = new Vector2(rectTransform.position.x, rectTransform.position.y);

        //设置新的坐标位置
        rectTransform.anchoredPosition += vnewDir;

        // No snapping here: arrival is reported once the stepped coordinate lies past
        // originalPosition on the compared axis, with left and bottom testing greater and right
        // and top testing smaller, and the element stays where that step left it.
        bool arrived = false;

        switch (inDir)
        {
            case eMoveDir.move_left:
                {
                    if (rectTransform.anchoredPosition.x > originalPosition.x)
                    {
                        arrived = true;
                    }


                }
                break;
            case eMoveDir.move_right:
                {
                    if (rectTransform.anchoredPosition.x < originalPosition.x)
                    {
                        arrived = true;
                    }

                }
                break;
            case eMoveDir.move_top:
                {
                    if (rectTransform.anchoredPosition.y < originalPosition.y)
                    {
                        arrived = true;
                    }

                }
                break;
            case eMoveDir.move_bottom:
                {
                    if (rectTransform.anchoredPosition.y > originalPosition.y)
                    {
                        arrived = true;
                    }
                }
                break;
        }

        return arrived;
    }

    /// <summary>
    /// 开始滑出
    /// </summary>
    public void startMoveOut()
    {
        // Does not reposition the element, so the slide-out starts from wherever it is; calling it
        // during the slide-in turns the element around.
        this.isMoving = true;

        this.moveType = eMoveType.move_out;
    }

    /// <summary>
    /// 开始移入
    /// </summary>
    public void startMoveIn()
    {
        this.isMoving = true;

        this.moveType = eMoveType.move_in;
    }

    /// <summary>
    /// 停止移动
    /// </summary>
    public void stopMove()
    {
        // Only clears isMoving; the element stays where the last step left it and moveType is
        // kept.
        this.isMoving = false;
    }
}
