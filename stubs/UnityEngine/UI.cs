// Stand-in for UnityEngine.UI: graphics (Text, Image, RawImage), controls (Button, Toggle, InputField,
// Scrollbar) and the layout groups with the per-frame layout pass. Nothing is drawn. Not the real engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{

    /// <summary>
    /// Imitates UnityEngine.UI without drawing anything. Controls expose Press, Type and OnDrag to
    /// stand in for taps, typing and drags, and toggles keep the toggles of their group exclusive.
    /// Layout groups go into a static dirty set, and LayoutPass lays them out horizontally, then
    /// vertically, from the children's sizeDelta.
    /// </summary>
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
    }

    public class Text : Graphic
    {
        string m_Text = string.Empty;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }

    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// Any pointer button clicks here; Unity's Button responds to the left button only.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { Press(); }
        /// <summary>What a tap does: the click listeners, when active and interactable.</summary>
        public void Press() { if (IsActive() && interactable) onClick.Invoke(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal readonly ToggleList toggles = new ToggleList();
        // an Instantiate'd group starts empty: its toggles join it when enabled, as in Unity
        internal class ToggleList : List<Toggle>, ICloneableState { public object CloneState() { return new ToggleList(); } }
        internal void NotifyToggleOn(Toggle t) { foreach (var o in toggles.ToArray()) if (o != t && o.isOn) o.isOn = false; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup m_Group;
        bool m_IsOn;
        public ToggleGroup group
        {
            get { return m_Group; }
            set { if (m_Group != null) m_Group.toggles.Remove(this); m_Group = value; if (value != null) { value.toggles.Add(this); if (m_IsOn) value.NotifyToggleOn(this); } }
        }
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (value && m_Group != null) m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }
        protected override void OnEnable() { base.OnEnable(); if (m_Group != null && !m_Group.toggles.Contains(this)) m_Group.toggles.Add(this); }
        /// <summary>
        /// As with Button, the pointer button is not checked, where Unity's Toggle responds to the
        /// left button only.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { Press(); }
        /// <summary>What a tap does: flips it (a toggle of a group that can't be switched off stays on).</summary>
        public void Press()
        {
            if (!IsActive() || !interactable) return;
            if (m_IsOn && m_Group != null && !m_Group.allowSwitchOff) return;
            isOn = !isOn;
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard }
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        string m_Text = string.Empty;
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
        /// <summary>What typing does: sets the text and ends the edit.</summary>
        public void Type(string value)
        {
            if (!IsActive() || !interactable) return;
            text = value;
            onEndEdit.Invoke(text);
        }
    }

    public class Scrollbar : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public RectTransform handleRect;
        public Direction direction;
        float m_Value, m_Size = 0.2f;
        public float value
        {
            get { return m_Value; }
            set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(this.value); }
        }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        /// <summary>What dragging does: the handle follows the pointer over the free length of its container (handleRect's parent).</summary>
        public void OnDrag(PointerEventData e)
        {
            // The value moves by the pointer's delta over the free length, where Unity places the
            // handle from the pointer's position in the container.
            if (!IsActive() || !interactable || handleRect == null || handleRect.parent == null) return;
            int axis = direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
            float remaining = ((RectTransform)handleRect.parent).rect.size[axis] * (1f - size);
            if (remaining <= 0f) return;
            float d = e.delta[axis] / remaining;
            value += direction == Direction.RightToLeft || direction == Direction.TopToBottom ? -d : d;
        }
    }

    public interface ILayoutElement { void CalculateLayoutInputHorizontal(); void CalculateLayoutInputVertical(); }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }

    /// <summary>
    /// Lays out the active children. The frame's layout pass calls CalculateLayoutInput*/SetLayout* on the
    /// groups that are dirty (a child added, removed or resized, a property set, SetDirty).
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        static readonly HashSet<LayoutGroup> dirty = new HashSet<LayoutGroup>();

        protected RectOffset m_Padding = new RectOffset();
        protected DrivenRectTransformTracker m_Tracker;
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; SetDirty(); } }
        protected RectTransform rectTransform { get { return (RectTransform)transform; } }
        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            foreach (Transform t in transform)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                m_RectChildren.Add((RectTransform)t);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { m_Tracker.Clear(); base.OnDisable(); }

        protected void SetDirty() { dirty.Add(this); }

        /// <summary>Where the children start (the children are aligned to the upper left).</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            return axis == 0 ? padding.left : padding.top;
        }

        /// <summary>Places the child from the top left of this rect, along one axis.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            var min = rect.anchorMin; var max = rect.anchorMax;
            min[axis] = axis == 0 ? 0 : 1; max[axis] = min[axis];
            rect.anchorMin = min; rect.anchorMax = max;
            var sd = rect.sizeDelta; sd[axis] = size; rect.sizeDelta = sd;
            var ap = rect.anchoredPosition;
            ap[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = ap;
        }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) { SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]); }

        internal static void MarkDirty(Transform t)
        {
            if (t == null || t.gameObject == null) return;
            foreach (var g in t.gameObject.GetComponents<LayoutGroup>()) dirty.Add(g);
        }

        /// <summary>The layout pass of a frame: horizontal, then vertical, for each dirty active group.</summary>
        internal static void LayoutPass()
        {
            // Unity rebuilds layouts through its canvas update. Here, groups dirtied during the
            // pass itself get up to two more rounds, and any still dirty after that stay in the
            // set.
            for (int round = 0; round < 3 && dirty.Count > 0; round++)
            {
                var groups = dirty.ToArray();
                dirty.Clear();
                foreach (var g in groups)
                {
                    if (g.destroyed || !g.isActiveAndEnabled) continue;
                    g.CalculateLayoutInputHorizontal();
                    g.SetLayoutHorizontal();
                    g.CalculateLayoutInputVertical();
                    g.SetLayoutVertical();
                }
            }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        protected float m_Spacing;
        protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }

        public override void CalculateLayoutInputVertical() { }

        /// <summary>Stacks the children along axis (0 horizontal, 1 vertical); across it they fill the rect when forced to expand.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool alongOtherAxis = (isVertical ^ (axis == 1));
            float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
            if (alongOtherAxis)
            {
                bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
                foreach (var child in rectChildren)
                {
                    float s = expand ? inner : child.sizeDelta[axis];
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, s), s);
                }
                return;
            }
            // Child sizes along the stacking axis come from sizeDelta, not from the preferred,
            // minimum and flexible sizes of layout elements that Unity uses.
            float total = rectChildren.Sum(c => c.sizeDelta[axis]) + m_Spacing * Math.Max(0, rectChildren.Count - 1);
            float pos = GetStartOffset(axis, total);
            foreach (var child in rectChildren)
            {
                float s = child.sizeDelta[axis];
                SetChildAlongAxis(child, axis, pos, s);
                pos += s + m_Spacing;
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        protected Corner m_StartCorner;
        protected Axis m_StartAxis;
        protected Vector2 m_CellSize = new Vector2(100, 100);
        protected Vector2 m_Spacing;
        protected Constraint m_Constraint;
        protected int m_ConstraintCount = 2;

        public Corner startCorner { get { return m_StartCorner; } set { m_StartCorner = value; SetDirty(); } }
        public Axis startAxis { get { return m_StartAxis; } set { m_StartAxis = value; SetDirty(); } }
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; SetDirty(); } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); SetDirty(); } }

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { SetCellsAlongAxis(0); }
        public override void SetLayoutVertical() { SetCellsAlongAxis(1); }

        void SetCellsAlongAxis(int axis)
        {
            if (axis == 0)
            {
                foreach (var rect in rectChildren) { rect.anchorMin = Vector2.up; rect.anchorMax = Vector2.up; rect.sizeDelta = cellSize; }
                return;
            }
            float width = rectTransform.rect.size.x, height = rectTransform.rect.size.y;
            int cellCountX, cellCountY;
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
                cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            }
            int cornerX = (int)startCorner % 2, cornerY = (int)startCorner / 2;
            int cellsPerMainAxis = startAxis == Axis.Horizontal ? cellCountX : cellCountY;
            int actualX = startAxis == Axis.Horizontal ? Mathf.Clamp(cellCountX, 1, rectChildren.Count)
                : Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(rectChildren.Count / (float)Math.Max(1, cellsPerMainAxis)));
            int actualY = startAxis == Axis.Horizontal ? Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)Math.Max(1, cellsPerMainAxis)))
                : Mathf.Clamp(cellCountY, 1, rectChildren.Count);
            var required = new Vector2(actualX * cellSize.x + (actualX - 1) * spacing.x, actualY * cellSize.y + (actualY - 1) * spacing.y);
            var start = new Vector2(GetStartOffset(0, required.x), GetStartOffset(1, required.y));
            for (int i = 0; i < rectChildren.Count; i++)
            {
                int px = startAxis == Axis.Horizontal ? i % Math.Max(1, cellsPerMainAxis) : i / Math.Max(1, cellsPerMainAxis);
                int py = startAxis == Axis.Horizontal ? i / Math.Max(1, cellsPerMainAxis) : i % Math.Max(1, cellsPerMainAxis);
                if (cornerX == 1) px = actualX - 1 - px;
                if (cornerY == 1) py = actualY - 1 - py;
                SetChildAlongAxis(rectChildren[i], 0, start.x + (cellSize[0] + spacing[0]) * px, cellSize[0]);
                SetChildAlongAxis(rectChildren[i], 1, start.y + (cellSize[1] + spacing[1]) * py, cellSize[1]);
            }
        }
    }
}
