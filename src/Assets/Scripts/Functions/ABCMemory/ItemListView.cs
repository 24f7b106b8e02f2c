/*
 * Arranges the sortItem rects in a grid once at startup: equal-width columns span the screen minus
 * both edge margins, fixed-height rows run downward, and all items shrink uniformly if a column is
 * narrower than an item plus 10.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemListView : MonoBehaviour
{
    public RectTransform[] sortItem;

    public int edgeWidth = 20;

    public int rowCount = 4;

    public int height = 200;

    void Start()
    {
        int itemWidth = (int)sortItem[0].rect.width;
        int surplusWidth = Screen.width - edgeWidth * 2;
        int width = surplusWidth / rowCount;
        int halfwidth = width / 2;
        int halfheight = height / 2;
        Vector3 scale = Vector3.one;
        if (width < itemWidth + 10)
        {
            // With Screen.width 800, edgeWidth 20 and rowCount 4, width is 760/4 = 190; a 200-wide
            // item gets scale 190/210 ≈ 0.905.
            scale = Vector3.one * ((float)width / (float)(itemWidth + 10));
        }
        for (int i = 0; i < sortItem.Length; i++)
        {
            sortItem[i].transform.localScale = scale;
            int x = i % rowCount;
            int y = i / rowCount;
            sortItem[i].anchoredPosition = new Vector2(x * width + halfwidth + edgeWidth, -(y * height + halfheight));
        }
    }

}
