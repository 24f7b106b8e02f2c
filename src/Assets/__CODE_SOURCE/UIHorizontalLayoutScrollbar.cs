/*
 * Lays out the children side by side at set widths and spacing, and scrolls them horizontally by
 * PixPos. A nested InertiaEffect subclass reads and writes PixPos, so drag inertia moves the row.
 * RefreshWidth limits that motion to the content width minus the visible width. Changing widths,
 * spacing or position repositions the children through Refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HorizontalLayoutScrollbar : MonoBehaviour
{
    /// <summary>
    /// Routes the inertia component's position reads and writes to the owning scrollbar's PixPos.
    /// </summary>
    class HLS_InertiaEffect : InertiaEffect
    {
        public HorizontalLayoutScrollbar hls;
        protected override float GetPixPos()
        {
            return hls.PixPos;
        }

        protected override void SetPixPos(float pos)
        {
            hls.PixPos = pos;
        }
    }
    HLS_InertiaEffect myInertiaEffect;

    HLS_InertiaEffect Inertia { get { return myInertiaEffect; } }

    float[] widths;
    public float[] Widths
    {
        set { widths = value; RefreshWidth(); }
    }

    float wSpace;
    public float WSpace
    {
        get { return wSpace; }
        set { wSpace = value; RefreshWidth(); }
    }

    /// <summary>
    /// Total width is wSpace for each item plus the sum of the widths. With three 720 widths, 10
    /// spacing and 720 visible, the total is 2190 and the limit is 1470. Content narrower than the
    /// view gives a limit of 0. Inertia is created in Awake, so this must not run before Awake.
    /// </summary>
    void RefreshWidth()
    {
        if (this.widths != null)
        {
            int count = widths.Length;
            float size = wSpace * count;
            for (int i = 0; i < widths.Length; i++)
            {
                size += widths[i];
            }

            Rect rt = RectTransformUtility.PixelAdjustRect(
                base.GetComponent<RectTransform>(), base.GetComponent<Canvas>());
            Inertia.maxPixSize = (size - rt.size.x < 0f ? 0f : size - rt.size.x);
            Refresh();
        }
    }

    float pixPos = 0f;
    public float PixPos
    {
        get { return pixPos; }
        // Refresh runs only when the position actually changes.
        set { if (value != pixPos) { pixPos = value; Refresh(); } }
    }

    void Awake()
    {
        myInertiaEffect = base.gameObject.AddComponent<HLS_InertiaEffect>();
        myInertiaEffect.directon = InertiaEffect.Direction.HorizontalOnly;
        myInertiaEffect.hls = this;
    }

    void Start()
    {
        // When no widths were assigned before Start, every child gets 720.
        if (this.widths == null)
        {
            float[] w = new float[this.transform.childCount];
            for (int i = 0; i < this.transform.childCount; i++)
            {
                RectTransform rt = this.transform.GetChild(i).GetComponent<RectTransform>();

                w[i] = 720f;
            }
            this.Widths = w;
        }
    }

    public void Refresh()
    {
        // Layout starts at -pixPos. With pixPos 100, widths of 720 and spacing 10, children land
        // at -100, 630 and 1360. Refresh reads widths, so it needs widths set first.
        float x = -pixPos;
        for (int i = 0; i < this.transform.childCount; i++)
        {
            RectTransform rt = this.transform.GetChild(i).GetComponent<RectTransform>();
            if (i < widths.Length)
            {
                rt.anchoredPosition = new Vector2(x, 0f);
                x += widths[i] + wSpace;

                Vector2 size = rt.sizeDelta;
                size.x = widths[i];
                rt.sizeDelta = size;
            }
            else
            {
                // Children without a width entry are moved 1000 pixels up, out of the row.
                rt.anchoredPosition = new Vector2(0f, 1000f);
            }
        }
    }
}
