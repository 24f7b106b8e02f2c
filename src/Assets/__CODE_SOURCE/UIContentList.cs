/*
 * Fills a vertical list with one row for each voice item and each text question in an
 * IntroStudyData. Each row carries its source data, and rows are ordered by their Idx. ListItem
 * wraps a cloned row with a label, a width-scaled progress bar and paired play and lock icons. Row
 * clicks are passed on through ContentList.OnItemClick. Setting Contents rebuilds the whole list
 * and resizes the scroll area.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContentList : MonoBehaviour
{
    /// <summary>
    /// Hidden in Awake and only cloned, and each clone is switched on before its component is
    /// added.
    /// </summary>
    public GameObject itemTemplate;
    public RectTransform listView;
    public Transform listPlane;

    public IntroStudyData testStudyData;

    /// <summary>
    /// The rows currently shown, in sorted order. Each Contents assignment rebuilds this list from
    /// scratch.
    /// </summary>
    List<ListItem> listItem = new List<ListItem>();

    public class ListItem : MonoBehaviour
    {
        public delegate void OnItemClickDelegate(ListItem item);
        public event OnItemClickDelegate OnItemClick;

        int idx;
        public int Idx { get { return idx; } set { idx = value; } }

        Text lable;
        public string Lable { get { return lable.text; } set { lable.text = value; } }

        RectTransform progress;

        /// <summary>
        /// Index 0 is the stop icon and 1 is the play icon. Setting Playing to true shows [Play]
        /// and hides [Stop].
        /// </summary>
        Image[] play = new Image[2];
        public bool Playing
        {
            set
            {
                play[value ? 1 : 0].gameObject.SetActive(true);
                play[value ? 0 : 1].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Index 0 is the unlock icon and 1 is the lock icon, switched the same way as play.
        /// </summary>
        Image[] locked = new Image[2];
        public bool Locked
        {
            set
            {
                locked[value ? 1 : 0].gameObject.SetActive(true);
                locked[value ? 0 : 1].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The value is a fraction of the parent's width, so the row must already have a parent.
        /// With 0.5 and a 400-pixel parent, the bar becomes 200 pixels wide.
        /// </summary>
        public float Progress
        {
            set
            {
                float width = transform.parent.GetComponent<RectTransform>().rect.width;
                Vector2 size = progress.sizeDelta;
                size.x = value * width;
                progress.sizeDelta = size;
            }
        }

        /// <summary>
        /// Awake runs inside AddComponent because the clone is already active, so the label exists
        /// before the Idx and Lable setters are used.
        /// </summary>
        void Awake()
        {
            progress = transform.FindChild("[Progress]").GetComponent<RectTransform>();

            Button btn = transform.FindChild("[Button]").GetComponent<Button>();
            btn.onClick.AddListener(OnClick);

            lable = btn.transform.FindChild("[Lable]").GetComponent<Text>();
            play[0] = btn.transform.FindChild("[Stop]").GetComponent<Image>();
            play[1] = btn.transform.FindChild("[Play]").GetComponent<Image>();

            locked[0] = btn.transform.FindChild("[Unlock]").GetComponent<Image>();
            locked[1] = btn.transform.FindChild("[Lock]").GetComponent<Image>();
        }

        void OnClick()
        {
            if (OnItemClick != null) OnItemClick(this);
        }
    }

    public class ListItem_Movice : ListItem
    {
        public VoiceStudyData voiceStudyData;
    }

    public class ListItem_TextAsk : ListItem
    {
        public TextAskData textAskData;
    }

    public event ListItem.OnItemClickDelegate OnItemClick;
    void OnItemClickDelegate(ListItem item)
    {
        if (OnItemClick != null) OnItemClick(item);
    }

    public IntroStudyData Contents
    {
        set
        {
            // Old rows are destroyed first, so a null value leaves an empty list.
            foreach (ListItem item in listItem)
            {
                GameObject.DestroyImmediate(item.gameObject);
            }
            listItem.Clear();

            if (value == null) return;

            foreach (VoiceStudyData voice in value.voiceStudyData)
            {
                GameObject go = GameObject.Instantiate(itemTemplate);
                go.SetActive(true);
                ListItem_Movice item = go.AddComponent<ListItem_Movice>();
                item.Idx = voice.idx;
                item.Lable = voice.lable;
                item.voiceStudyData = voice;

                listItem.Add(item);
            }

            foreach (TextAskData ask in value.textAskData)
            {
                GameObject go = GameObject.Instantiate(itemTemplate);
                go.SetActive(true);
                ListItem_TextAsk item = go.AddComponent<ListItem_TextAsk>();
                item.Idx = ask.idx;
                item.Lable = ask.lable;
                item.textAskData = ask;

                listItem.Add(item);
            }

            // Sorts ascending by Idx so voice and text rows interleave. List.Sort is not stable,
            // so rows with equal Idx can come out in any order.
            listItem.Sort(
                (ListItem l, ListItem r) =>
                {
                    if (l.Idx > r.Idx) return 1;
                    else if (l.Idx < r.Idx) return -1;
                    return 0;
                });

            Vector2 size = listView.sizeDelta;
            // The area is set to twice the stacked row height. With 40-pixel rows and 5 items,
            // that is 41 × 5 × 2 = 410.
            size.y = (itemTemplate.GetComponent<RectTransform>().rect.height + 1f) * listItem.Count * 2f;
            listView.sizeDelta = size;

            Vector2 pos = listView.anchoredPosition;
            // Scrolls back to the top for the new contents.
            pos.y = 0f;
            listView.anchoredPosition = pos;

            int i = 0;
            foreach (ListItem item in listItem)
            {
                item.transform.SetParent(listPlane, true);
                // Progress is set only after SetParent, because its setter reads the parent's
                // width.
                item.Progress = 0f;
                item.Playing = false;
                item.Locked = true;
                // Each row is newly created, so it subscribes exactly once.
                item.OnItemClick += OnItemClickDelegate;

                RectTransform rect = item.GetComponent<RectTransform>();
                pos = rect.anchoredPosition;
                // Rows stack downward with a 1-pixel gap. Rows 40 pixels tall sit at 0, -41 and
                // -82.
                pos.y = -i * (rect.rect.height + 1f);
                rect.anchoredPosition = pos;
                ++i;
            }
        }
    }

    void Awake()
    {
        this.itemTemplate.SetActive(false);
    }
}
