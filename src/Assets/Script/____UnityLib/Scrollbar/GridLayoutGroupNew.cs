/*
 * Lays out a fixed pool of child rects as a scrolling grid over a longer list of maxItemCount
 * items, reusing children as rows scroll past. PixPos stores the scroll offset in pixels,
 * splitting it into a first visible row and a negative top padding for the part-row offset.
 * SetCellsAlongAxis then moves rows cyclically through the pool, positions each child, and reports
 * its item index through OnRefreshItem. Children past the last item are pushed off-screen.
 * Scrolling with inertia is delegated to a GridLayoutGroupNew_InertiaEffect that Awake finds or
 * adds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GridLayoutGroupNew : GridLayoutGroup
{
    /// <summary>
    /// Number of data items; layout indices at or above it are hidden.
    /// </summary>
    int maxItemCount;

    /// <summary>
    /// Index of the first data row at the top of the view, derived from PixPos.
    /// </summary>
    int row;

    int pixPos;
    public int PixPos
    {
        get
        {
            return pixPos;
        }
        set
        {
            if (pixPos == value) return;
            pixPos = value;
            // With spacing.y 10 and cellSize.y 90, one row is 100 px; PixPos 250 gives row 2 and
            // padding.top -50, so the grid is shifted up half a row.
            int ypixOfRow = (int)(spacing.y + cellSize.y);
            row = pixPos / ypixOfRow;
            padding.top = -pixPos % ypixOfRow;
            // Marks the layout for rebuild so the new row and padding are applied.
            SetDirty();
        }
    }

    public Vector2 CellSize
    {
        get
        {
            return cellSize;
        }
        set
        {
            cellSize = value;
        }
    }

    /// <summary>
    /// Called per visible child with its data index and rect, so the caller can fill the reused
    /// child with that item.
    /// </summary>
    public Action<int, RectTransform> OnRefreshItem;
    GridLayoutGroupNew_InertiaEffect effect;

    public void _Reset()
    {
        if (effect != null)
        {
            effect.Reset();
        }
        SetDirty();
    }

    public Vector2 _Size
    {
        get
        {
            return rectTransform.rect.size;
        }
    }

    /// <summary>
    /// Writes through to effect, so it must be set after Awake has assigned it.
    /// </summary>
    public int MaxItemCount
    {
        set
        {
            maxItemCount = value;
            effect.MaxItemCount = value;
        }
    }

    public void MoveToEnd()
    {
        if (effect != null)
        {
            effect.MoveToEnd();
        }
    }

    protected override void Awake()
    {
        effect = GetComponent<GridLayoutGroupNew_InertiaEffect>();
        if (effect == null)
        {
            effect = gameObject.AddComponent<GridLayoutGroupNew_InertiaEffect>();
        }
    }

    protected override void Start()
    {
        // Top padding is owned by PixPos from here on, so any padding set in the inspector is
        // discarded.
        padding = new RectOffset(0, 0, 0, 0);

        Rect pixelRect = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), GetComponent<Canvas>());
        // Columns that fit the pixel width; with width 720, cell 200x100 and spacing 10, crow = 3.
        int crow = (int)(pixelRect.size.x / (spacing.x + cellSize.x));
        // Continuing the example: 720 / 3 - 10 = 230 wide, and height 230 * 100 / 200 = 115.
        float cellwidth = pixelRect.size.x / crow - spacing.x;
        float cellheight = cellwidth * cellSize.y / cellSize.x;
        cellSize = new Vector2(cellwidth, cellheight);
        // Passes on any count set before Start.
        effect.MaxItemCount = maxItemCount;
    }

    public override void SetLayoutVertical()
    {
        // With no children allRows would be 0, and row % allRows would divide by zero.
        if (rectChildren.Count > 0)
        {
            SetCellsAlongAxis(1);
        }
    }

    void SetCellsAlongAxis(int axis)
    {
        // Normally a Layout Controller should only set horizontal values when invoked for the horizontal axis
        // and only vertical values when invoked for the vertical axis.
        // However, in this case we set both the horizontal and vertical position when invoked for the vertical axis.
        // Since we only set the horizontal position and not the size, it shouldn't affect children's layout,
        // and thus shouldn't break the rule that all horizontal layout must be calculated before all vertical layout.
        if (axis == 0)
        {
            // Only set the sizes when invoked for horizontal axis, not the positions.
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform rect = rectChildren[i];

                m_Tracker.Add(this, rect,                    DrivenTransformProperties.Anchors |                    DrivenTransformProperties.AnchoredPosition |                    DrivenTransformProperties.SizeDelta);

                rect.anchorMin = Vector2.up;
                rect.anchorMax = Vector2.up;
                rect.sizeDelta = cellSize;
            }
            return;
        }

        float width = rectTransform.rect.size.x;
        float height = rectTransform.rect.size.y;

        int cellCountX = 1;
        int cellCountY = 1;
        if (m_Constraint == Constraint.FixedColumnCount)
        {
            cellCountX = m_ConstraintCount;
            cellCountY = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX - 0.001f);
        }
        else if (m_Constraint == Constraint.FixedRowCount)
        {
            cellCountY = m_ConstraintCount;
            cellCountX = Mathf.CeilToInt(rectChildren.Count / (float)cellCountY - 0.001f);
        }
        else
        {
            // The 0.001 tolerance keeps an exact fit from rounding down: (720 + 10 + 0.001) / 240
            // gives 3 columns for 230-wide cells.
            cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
        }

        // startCorner's bit 0 selects a right start and bit 1 a bottom start, so each axis can be
        // mirrored.
        int cornerX = (int)startCorner % 2;
        int cornerY = (int)startCorner / 2;

        int cellsPerMainAxis, actualCellCountX, actualCellCountY;
        if (startAxis == Axis.Horizontal)
        {
            cellsPerMainAxis = cellCountX;
            actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
            actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
        }
        else
        {
            cellsPerMainAxis = cellCountY;
            actualCellCountY = Mathf.Clamp(cellCountY, 1, rectChildren.Count);
            actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
        }

        Vector2 requiredSpace = new Vector2(
            actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
            actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y
        );
        Vector2 startOffset = new Vector2(
            GetStartOffset(0, requiredSpace.x),
            GetStartOffset(1, requiredSpace.y)
        );
        // Pool rows, rounded up: 12 children in 3 columns give 4.
        int allRows = rectChildren.Count / cellCountX + (rectChildren.Count % cellCountX > 0 ? 1 : 0);

        // Only the rows of a horizontal start axis are rotated: the pool row holding data row
        // `row` moves to the top.
        int realRow = row % allRows;
        for (int i = 0; i < rectChildren.Count; i++)
        {

            int positionX;
            int positionY;
            if (startAxis == Axis.Horizontal)
            {
                positionX = i % cellsPerMainAxis;
                positionY = i / cellsPerMainAxis;

                // With 3 columns, 12 children and row 5, realRow is 1: child 3 goes to the top and
                // child 0 wraps to the bottom row 3.
                positionY -= realRow;
                if (positionY < 0)
                {
                    positionY += allRows;
                }
            }
            else
            {
                positionX = i / cellsPerMainAxis;
                positionY = i % cellsPerMainAxis;
            }

            if (cornerX == 1)
                positionX = actualCellCountX - 1 - positionX;
            if (cornerY == 1)
                positionY = actualCellCountY - 1 - positionY;

            // Continuing: child 3 shows item (5 + 0) * 3 + 0 = 15, and child 0 shows (5 + 3) * 3 =
            // 24.
            int idx = (row + positionY) * cellCountX + positionX;
            if (idx < maxItemCount)
            {
                SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize[0] + spacing[0]) * positionX, cellSize[0]);
                SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * positionY, cellSize[1]);
                if (OnRefreshItem != null) OnRefreshItem(idx, rectChildren[i]);
            }
            else
            {
                // Moved out of view rather than deactivated, so it stays in the rectChildren pool.
                rectChildren[i].anchoredPosition = new Vector2(-Screen.width, -Screen.height);
            }
        }
    }

    public void MoveTo(float dis, bool withEffect)
    {
        if (withEffect)
        {
            effect.MoveTo(dis);
        }
        else
        {
            // Without inertia the offset is set at once, truncated to whole pixels.
            PixPos = (int)dis;
        }
    }

    /// <summary>
    /// 把要显示的物体定位到最上方
    /// </summary>
    public void MoveByIndex(int idx, bool withEffect)
    {
        // idx is multiplied by the row height, so it counts rows: idx 7 with 100 px rows gives
        // 700.
        float dis = idx * (cellSize.y + spacing.y);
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
        // Maps the index onto a pool slot; the child in that slot may show a different item.
        idx = idx % rectChildren.Count;
        // Children are anchored top-left with negative y, so this is the child's bottom edge, e.g.
        // -540 for anchoredPosition.y -495, height 90, pivot 0.5.
        float objPos = rectChildren[idx].anchoredPosition.y - rectChildren[idx].sizeDelta.y * rectChildren[idx].pivot.y;
        // Amount the bottom edge overhangs the view: with height 500 that is 40, so the child
        // counts as hidden.
        dis = System.Math.Abs(objPos) - rectTransform.rect.size.y;
        if (dis > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 显示指定序号的子物体，不能显示也要尽量让他显示出来~
    /// </summary>
    public void IsHideMoveTo(int idx, bool withEffect)
    {
        // An index past the data jumps to the top, with no inertia.
        if (idx >= maxItemCount)
        {
            MoveByIndex(0, false);
            return;
        }
        float needReplace = 0;
        if (IsHide(idx, ref needReplace))
        {
            // Scrolls by the overhang so the child's bottom edge meets the view's bottom.
            MoveByDistance(needReplace, withEffect);
        }
    }
}
