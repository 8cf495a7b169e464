// Stand-in for Unity's UI components (UnityEngine.UI): state and events only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        internal Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        internal string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public int fontSize = 14;
        public bool supportRichText = true;

        // Fixed glyph metric: a character is fontSize*0.6 wide (CJK and other wide characters twice that), a line fontSize*1.2 high.
        static readonly Regex tags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>");
        string Plain => supportRichText ? tags.Replace(m_Text, "") : m_Text;
        static float Units(string line) => line.Sum(c => c >= 0x1100 ? 2f : 1f);
        public float preferredWidth => Plain.Split('\n').Max(l => Units(l)) * fontSize * 0.6f;
        /// <summary>
        /// With no width given, the height here never wraps and counts one line per newline;
        /// Unity's Text wraps to its current rect width when wrapping is on.
        /// </summary>
        public float preferredHeight => PreferredHeight(0);
        internal float PreferredHeight(float wrapWidth)
        {
            float cw = fontSize * 0.6f;
            // Wraps by character count, not at word breaks as Unity does: fontSize 10 (cw 6), a
            // 25-character line and wrapWidth 60 give ceil(150/60) = 3 lines, 36 high.
            int lines = Plain.Split('\n').Sum(l => wrapWidth > cw ? Math.Max(1, (int)Math.Ceiling(Units(l) * cw / wrapWidth - 1e-4)) : 1);
            return lines * fontSize * 1.2f;
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable = true;
        /// <summary>
        /// Returns only the field; Unity's also turns false under a CanvasGroup that isn't
        /// interactable.
        /// </summary>
        public bool IsInteractable() => interactable;
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
        /// <summary>
        /// Empty, so no pressed or highlighted state or color transition is tracked, unlike Unity.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// Only pointer clicks invoke onClick; Unity's Button also fires on submit.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        internal bool m_IsOn;
        public bool isOn
        {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable) isOn = !isOn;
        }
    }

    public class InputField : Selectable, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public Text textComponent;
        internal string m_Text = "";
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
        /// <summary>
        /// Empty: a click or drag never starts editing or moves a caret, and nothing here raises
        /// onEndEdit; Unity's InputField starts editing on click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public RectTransform handleRect;
        public Direction direction = Direction.LeftToRight;
        internal float m_Value, m_Size = 0.2f;
        Vector2 offset;
        int Axis => direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
        bool Reverse => direction == Direction.RightToLeft || direction == Direction.TopToBottom;
        public float value
        {
            get { return m_Value; }
            set { value = Mathf.Clamp01(value); if (m_Value == value) return; m_Value = value; UpdateVisuals(); onValueChanged.Invoke(value); }
        }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        void OnEnable() => UpdateVisuals();
        // Places the handle inside its parent (the sliding area) from value and size.
        void UpdateVisuals()
        {
            if (handleRect == null) return;
            Vector2 min = handleRect.anchorMin, max = handleRect.anchorMax;
            min[1 - Axis] = 0; max[1 - Axis] = 1;
            float move = m_Value * (1 - m_Size);
            min[Axis] = Reverse ? 1 - move - m_Size : move;
            max[Axis] = Reverse ? 1 - move : move + m_Size;
            handleRect.anchorMin = min; handleRect.anchorMax = max;
        }
        RectTransform Container => handleRect != null ? handleRect.parent as RectTransform : null;
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            // A click on the track moves the value by one size step once; Unity's Scrollbar
            // repeats that step while the pointer is held.
            if (handleRect == null || RectTransformUtility.RectangleContainsScreenPoint(handleRect, eventData.position, eventData.pressEventCamera)) return;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(handleRect, eventData.position, eventData.pressEventCamera, out var l))
            {
                float change = l[Axis] < 0 ? m_Size : -m_Size;
                value += Reverse ? change : -change;
            }
        }
        /// <summary>
        /// Begin-drag and drag run for any button, even when inactive or not interactable; Unity's
        /// Scrollbar ignores drags unless the left button is used and it is active and
        /// interactable.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            offset = Vector2.zero;
            if (handleRect != null && RectTransformUtility.RectangleContainsScreenPoint(handleRect, eventData.position, eventData.pressEventCamera)
                && RectTransformUtility.ScreenPointToLocalPointInRectangle(handleRect, eventData.position, eventData.pressEventCamera, out var l))
                offset = l - handleRect.rect.center;
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            var c = Container;
            if (c == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(c, eventData.position, eventData.pressEventCamera, out var l)) return;
            var corner = l - offset - c.rect.position - (handleRect.rect.size - handleRect.sizeDelta) * 0.5f;
            float remaining = (Axis == 0 ? c.rect.width : c.rect.height) * (1 - m_Size);
            if (remaining <= 0) return;
            float v = corner[Axis] / remaining;
            value = Reverse ? 1 - v : v;
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText;
        internal List<OptionData> m_Options = new List<OptionData>();
        internal int m_Value;
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Value == value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }
        public void RefreshShownValue() { if (captionText != null) captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : ""; }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { m_Options.AddRange(options.Select(s => new OptionData(s))); RefreshShownValue(); }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
        // Sizes the RectTransform from the Text on the same object (layout also runs once a frame, as Unity's canvas update does).
        public virtual void SetLayoutHorizontal()
        {
            var t = GetComponent<Text>();
            if (horizontalFit == FitMode.Unconstrained || t == null) return;
            ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, horizontalFit == FitMode.PreferredSize ? t.preferredWidth : 0);
        }
        public virtual void SetLayoutVertical()
        {
            var t = GetComponent<Text>();
            if (verticalFit == FitMode.Unconstrained || t == null) return;
            float wrap = horizontalFit == FitMode.PreferredSize ? 0 : ((RectTransform)transform).rect.width;
            ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, verticalFit == FitMode.PreferredSize ? t.PreferredHeight(wrap) : 0);
        }
    }
}
