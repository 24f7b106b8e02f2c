/*
 * Fits the sibling GridLayoutGroup's cells to a whole number of columns across this rect's padded
 * pixel width when the component starts, keeping each cell's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutGroupEx : MonoBehaviour {

    void Start()
    {
        Rect pixelRect = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), transform.parent.GetComponent<Canvas>());

        GridLayoutGroup glg = GetComponent<GridLayoutGroup>();
        float width = pixelRect.width - glg.padding.left - glg.padding.right;
        float cellBi = glg.cellSize.x / glg.cellSize.y;

        // With width 1000, cells 200x100 and spacing 10: crow = 4, so cells become 249x125.
        int crow = (int)(width / (glg.cellSize.x + glg.spacing.x));
        Vector2 targetSize = new Vector2(width / crow - 1, width / crow / cellBi);
        glg.cellSize = targetSize;
    }
}
