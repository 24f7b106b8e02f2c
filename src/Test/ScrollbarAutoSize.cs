/*
 * Each frame resizes the bar so its height is twice the content length of the handle's layout,
 * counting only active children.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ScrollbarAutoSize : MonoBehaviour {

    public Vector2 cellSize;

    void Update()
    {
        Scrollbar scrollbar = GetComponent<Scrollbar>();

        // 计算有效item数量
        int activeCount = 0;
        for (int i = 0; scrollbar.handleRect != null && i < scrollbar.handleRect.childCount; i++)
        {
            activeCount += scrollbar.handleRect.GetChild(i).gameObject.activeInHierarchy ? 1 : 0;
        }


        if (scrollbar.handleRect != null && scrollbar.handleRect.childCount > 0)
        {
            var rect = RectTransformUtility.PixelAdjustRect(scrollbar.handleRect, GetComponent<Canvas>());
            float length = 0f;

            // 按不同布局进行计算长度
            var layout = scrollbar.handleRect.GetComponent<GridLayoutGroup>();
            var verticalLayout = scrollbar.handleRect.GetComponent<VerticalLayoutGroup>();
            if (layout != null)
            {
                // Grid: items per row = rect width / cell width, at least 1, with rows rounded up;
                // e.g. width 600, cells 200×150, spacing 10, padding 20+20 and 7 items give 3
                // rows, 3×160+40 = 520, and a height of 1040.
                int perLineNum = Math.Max(1, (int)(rect.width / layout.cellSize.x));
                int lineNum = activeCount / perLineNum + ((activeCount % perLineNum) > 0 ? 1 : 0);
                length = (layout.cellSize.y + layout.spacing.y) * lineNum
                    + layout.padding.top + layout.padding.bottom;
            }
            else if (verticalLayout != null)
            {
                // The vertical layout uses this component's cellSize.y as the item height, not the
                // children's sizes.
                length = activeCount * (verticalLayout.spacing + cellSize.y)
                    + verticalLayout.padding.top + verticalLayout.padding.bottom;
            }
            else
            {
                // A handle with neither layout group throws here every frame.
                throw new Exception("无效的 LayoutGroup");
            }

            RectTransform selfRect = GetComponent<RectTransform>();

            Vector2 tempSize = selfRect.sizeDelta;
            // 计算需要设置的size
            tempSize.y = length * 2;
            selfRect.sizeDelta = tempSize;
        }
    }
}
