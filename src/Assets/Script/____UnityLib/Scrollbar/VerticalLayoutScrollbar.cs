/*
 * Lays out a vertical list of rows of varying height by recycling a fixed set of child
 * RectTransforms, with an optional "[Head]" child drawn above them. Init pins the children to the
 * top edge and sets heights, measured from the children unless given. That also sets the scroll
 * limit on the nested inertia component. Setting PixPos calls Refresh, which finds the first row
 * at the scroll position and places pooled children from there down. Leftover children go
 * off-screen, and the row-to-child map is passed to OnRefreshItem. The MoveTo variants scroll
 * either at once or by easing through the inertia component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VerticalLayoutScrollbar : MonoBehaviour {
    /// <summary>
    /// Lets the shared inertia logic read and write this scroller's PixPos; vls is assigned in
    /// Awake right after the component is added.
    /// </summary>
    private class MyInertiaEffect : InertiaEffect
    {
        public VerticalLayoutScrollbar vls;

        protected override float GetPixPos()
        {
            return vls.PixPos;
        }

        protected override void SetPixPos(float pos)
        {
            vls.PixPos = pos;
        }
    }

    private MyInertiaEffect myInertiaEffect;
    private MyInertiaEffect InertiaEffect
    {
        get
        {
            return myInertiaEffect;
        }
    }

    private float selfHeight;
    private float bodyHeight;

    /// <summary>
    /// Starts at -1 so the first assignment of 0 still differs and triggers Refresh.
    /// </summary>
    float pixPos = -1;
    private RectTransform head;

    private float headHeight;

    /// <summary>
    /// One height per logical row; there can be more rows than pooled children.
    /// </summary>
    private float[] heights = null;
    public float[] Heights
    {
        set
        {
            heights = value;
            Init();
        }
    }

    private RectTransform[] childs;

    private float hSpace = 0;
    public float HSpace
    {
        get
        {
            return hSpace;
        }
        set
        {
            hSpace = value;
            RefreshHeight();
        }
    }

    void RefreshHeight()
    {
        if (heights != null)
        {
            // Example: three rows of 50, hSpace 10 and a 40 head give 30+40+150 = 220; with a 200
            // high view the scroll limit is 20, and content shorter than the view gives 0.
            float height = hSpace * heights.Length + headHeight;
            for (int i = 0; i < heights.Length; i++)
            {
                height += heights[i];
            }
            Rect pixelRect = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), GetComponent<Canvas>());
            InertiaEffect.maxPixSize = height - pixelRect.size.y < 0 ? 0 : height - pixelRect.size.y;
        }
    }

    public Action<Dictionary<int,RectTransform>> OnRefreshItem;

    public bool develop;

    void Awake()
    {
        myInertiaEffect = gameObject.AddComponent<MyInertiaEffect>();
        myInertiaEffect.vls = this;
    }

    void Start()
    {
        // With develop off, callers must call Init or assign Heights themselves. bodyHeight below
        // includes the head only if Init ran first.
        if (develop)
        {
            Init();
        }
            
        selfHeight = transform.GetComponent<RectTransform>().rect.size.y;
        bodyHeight = selfHeight - headHeight;
    }

    public void Init()
    {
        Transform headTransform = transform.FindChild("[Head]");
        if (headTransform != null)
        {
            head = headTransform.GetComponent<RectTransform>();
        }
        int rowCount = transform.childCount;
        if(head!=null)rowCount--;
        // One slot per child except the head.
        childs = new RectTransform[rowCount];
        int hidx = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            var rectT = transform.GetChild(i).GetComponent<RectTransform>();
            Rect _pixelRect = RectTransformUtility.PixelAdjustRect(rectT, GetComponent<Canvas>());

            //修改RectTransform运行时的参数
            rectT.anchorMin = new Vector2(0, 1);
            rectT.anchorMax = new Vector2(1, 1);
            rectT.sizeDelta = new Vector2(0, _pixelRect.height);//宽与父物体一致
            rectT.pivot = new Vector2(0, 1);
            if (head == rectT)
            {
                headHeight = _pixelRect.height;
            }
            else
            {
                childs[hidx++] = rectT;
            }
        }
        // Assigning Heights runs Init again; heights is then set, so that pass takes the
        // RefreshHeight branch.
        if(heights==null)
        {
            float[] _heights = new float[rowCount];
            int hidx2 = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var rectT = transform.GetChild(i).GetComponent<RectTransform>();
                if (head != rectT)
                {
                    Rect _pixelRect = RectTransformUtility.PixelAdjustRect(rectT, GetComponent<Canvas>());
                    _heights[hidx2++] = _pixelRect.height;
                }
            }
            Heights = _heights;
        }
        else
        {
            RefreshHeight();
        }
        if (headTransform != null)
        {
			// Detaching and reattaching moves the head to the last sibling, so it draws over the
			// rows.
			headTransform.SetParent(transform.root,false);
			headTransform.SetParent(transform,false);
        }
    }

    public void Refresh()
    {
        if (heights == null)
        {
            Debug.LogError("heights 需要初始化");
            return;
        }
        int idx = 0;
        int hIdx = 0;
        int n = childs.Length;

        // pp is the scroll position measured from the first row's top. The head moves up with the
        // content until it has risen half its height, then stays.
        float pp = pixPos;
        if (head != null)
        {
            pp = pixPos - headHeight;
            float halfHeadHeight = headHeight * 0.5f;
            head.anchoredPosition = new Vector2(0, pixPos > halfHeadHeight ? halfHeadHeight : pixPos);
        }
        float height = 0;
        // Finds the first row whose bottom lies below pp. idx advances with it, wrapping at n, so
        // row r is always held by child r mod n; e.g. 5 children put row 7 in child 2.
        for (int i = 0; i < heights.Length; i++)
        {
            height += heights[i] + hSpace;
            if (height > pp)
            {
                hIdx = i;
                break;
            }
            idx++;
            if (idx >= n)
            {
                idx = 0;
            }
        }
        Dictionary<int, RectTransform> rtList = new Dictionary<int, RectTransform>();
        // Top of that row relative to the view. Example: rows of 50, hSpace 10, pp 75 stop at row
        // 1 (bottom 120), so pos = 75-60 = 15.
        float pos = heights.Length == 0 ? pp : pp - (height - heights[hIdx] - hSpace);
        // Walks children from idx to the end, then wraps from 0, giving consecutive rows. Children
        // past the last row are parked at y 2000, out of view.
        for (int i = idx; i < childs.Length; i++)
        {
            var rtf = childs[i].GetComponent<RectTransform>();
            if (hIdx < heights.Length)
            {
                rtf.anchoredPosition = new Vector2(0, pos);
                pos = pos - (heights[hIdx] + hSpace);
                Vector2 size = rtf.sizeDelta;
                size.y = heights[hIdx];
                rtf.sizeDelta = size;
                rtList.Add(hIdx, rtf);
                hIdx++;
            }
            else
            {
                rtf.anchoredPosition = new Vector2(0, 2000);
            }
        }
        for (int i = 0; i < idx; i++)
        {
            var rtf = childs[i].GetComponent<RectTransform>();
            if (hIdx < heights.Length)
            {
                rtf.anchoredPosition = new Vector2(0, pos);
                pos = pos - (heights[hIdx] + hSpace);
                Vector2 size = rtf.sizeDelta;
                size.y = heights[hIdx];
                rtf.sizeDelta = size;
                rtList.Add(hIdx, rtf);
                hIdx++;
            }
            else
            {
                rtf.anchoredPosition = new Vector2(0, 2000);
            }
        }
        // Keys are row indices, values the children now showing them.
        if (OnRefreshItem != null) OnRefreshItem(rtList);
    }

    public float PixPos
    {
        get
        {
            return pixPos;
        }
        set
        {
            // Refresh only runs when the position actually changes.
            if (value != pixPos)
            {
                pixPos = value;
                Refresh();
            }
        }
    }

    public void _Reset()
    {
        InertiaEffect.Reset();
    }

    public void MoveTo(float dis, bool withEffect)
    {
        if (withEffect)
        {
            myInertiaEffect.MoveTo(dis);
        }
        else
        {
            // Truncated to whole pixels when moving without the effect.
            PixPos = (int)dis;
        }
    }

    /// <summary>
    /// 把要显示的物体定位到最上方
    /// </summary>
    public void MoveByIndex(int idx, bool withEffect)
    {
        float dis = 0;
        // Sums the rows above idx; e.g. idx 2 with rows of 50 and spacing 10 gives 120.
        for (int i = 0; i < idx; i++)
        {
            dis += heights[i] + HSpace;
        }
        MoveTo(dis, withEffect);
    }

    public void MoveByDistance(float dis, bool withEffect)
    {
        float alldis = PixPos + dis;
        MoveTo(alldis, withEffect);
    }

    /// <summary>
    /// 判断指定序号的子物体是否已经隐藏到显示区域下方
    /// </summary>
    public bool IsHide(int idx, ref float dis)
    {
        // The index wraps to a pooled child. With the top pivot set by Init, objPos is the child's
        // bottom edge, and dis is how far it lies below the body. Example: y -180, height 50,
        // bodyHeight 200 give dis 30.
        idx = idx % childs.Length;
        var rt = childs[idx];
        float objPos = rt.anchoredPosition.y - rt.sizeDelta.y * rt.pivot.y;
        dis=Math.Abs(objPos)-bodyHeight;
        if(dis>0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 显示指定序号的子物体，不能显示也要尽量让他显示出来~
    /// </summary>
    public void IsHideMoveTo(int idx,bool withEffect)
    {
        // An index past the last row scrolls straight back to the top.
        if (idx >= heights.Length)
        {
            MoveByIndex(0, false);
            return;
        }
        float needReplace = 0;
        if (IsHide(idx, ref needReplace))
        {
            // Scrolls down by exactly the overshoot so the child's bottom meets the body's bottom.
            MoveByDistance(needReplace, withEffect);
        }
    }
}
