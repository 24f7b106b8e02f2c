/*
 * Labels each grid item with its index when the grid refreshes it, and renames the item to that
 * index so the text is only rewritten when its index changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutSetting : MonoBehaviour {

    void Awake()
    {
        GridLayoutGroupNew grid = GetComponent<GridLayoutGroupNew>();
        grid.OnRefreshItem = OnRefreshItem;
    }

    void OnRefreshItem(int idx,RectTransform t)
    {
        if (t.name != idx.ToString())
        {
            t.GetComponentInChildren<Text>().text = idx.ToString();
            t.name = idx.ToString();
        }
    }
}
