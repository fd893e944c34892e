// Stand-in for UnityEngine.UI and the engine's UI components (Canvas, CanvasGroup, CanvasRenderer, RectTransform):
// graphics and layout are inert holders of their fields; Button, Toggle (with its group) and Slider (moved by a drag along it)
// keep their values and raise their events, so a host or test can press them; an InputField holds the text typed in it.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// Width and height come from sizeDelta alone here, unlike Unity, whose rect also grows
        /// with the anchors' spread over the parent.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
    public sealed class CanvasRenderer : Component
    {
        float alpha = 1;
        public float GetAlpha() => alpha;
        public void SetAlpha(float alpha) => this.alpha = alpha;
    }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
        public Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
    }
    public abstract class MaskableGraphic : Graphic { }
    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get; set; } = 1;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which sizes the rect to the sprite's pixels.
        /// </summary>
        public void SetNativeSize() { }
    }
    public class RawImage : MaskableGraphic { public Texture texture { get; set; } }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public Graphic targetGraphic { get; set; }
        public bool interactable { get; set; } = true;
        public virtual bool IsInteractable() => interactable;
        public virtual void OnPointerDown(PointerEventData eventData) { }
    }
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>
        /// Any pointer button clicks here and only the interactable field counts, unlike Unity's
        /// Button, which answers the left button only and also honours parent CanvasGroups.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        ToggleGroup toggleGroup;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group
        {
            get => toggleGroup;
            set { toggleGroup?.toggles.Remove(this); toggleGroup = value; value?.toggles.Add(this); if (on && value != null) SwitchOthersOff(); }
        }
        // In an active group that does not allow switching off, the last toggle on stays on.
        public bool isOn
        {
            get => on;
            set
            {
                bool grouped = toggleGroup != null && isActiveAndEnabled;
                if (on == value || (!value && grouped && !toggleGroup.allowSwitchOff && !toggleGroup.toggles.Exists(o => o != this && o.on))) return;
                on = value;
                if (value && grouped) SwitchOthersOff();
                onValueChanged.Invoke(value);
            }
        }
        void SwitchOthersOff()
        {
            foreach (Toggle o in toggleGroup.toggles.ToArray())
                if (o != this && o.on) { o.on = false; o.onValueChanged.Invoke(false); }
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (interactable && isActiveAndEnabled) isOn = !isOn; }
    }
    public class ToggleGroup : UIBehaviour
    {
        internal List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
    }
    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IDragHandler
    {
        public class SliderEvent : UnityEvent<float> { }
        float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get => current;
            set { float v = Mathf.Clamp(value, minValue, maxValue); if (v == current) return; current = v; onValueChanged.Invoke(v); }
        }
        // A drag along the slider moves its value by the drag's share of the slider's width.
        public virtual void OnDrag(PointerEventData eventData)
        {
            // Moves the value by the pointer's delta here, whereas Unity's Slider sets it from the
            // pointer's position along its track.
            if (interactable && isActiveAndEnabled) value += eventData.delta.x / ((RectTransform)transform).rect.width * (maxValue - minValue);
        }
    }
    public class InputField : Selectable
    {
        public Text textComponent;
        string value = "";
        public string text
        {
            get => value;
            // Setting text raises no event in this stub, unlike Unity's InputField, which raises
            // onValueChanged.
            set { this.value = value ?? ""; if (textComponent != null) textComponent.text = this.value; }
        }
    }
    public class Scrollbar : Selectable { public float size { get; set; } }
    public class Dropdown : Selectable
    {
        /// <summary>
        /// Keeps neither argument, unlike Unity's, which stores the text and the image.
        /// </summary>
        public class OptionData { public OptionData(string text, Sprite image) { } }
    }
    public class ScrollRect : UIBehaviour { }
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }
    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
    }
    public abstract class LayoutGroup : UIBehaviour { }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing { get; set; } }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public static class LayoutUtility
    {
        /// <summary>
        /// Without a LayoutElement this gives the rect's width, whereas Unity asks every layout
        /// element, Text included, and does not fall back to the rect.
        /// </summary>
        public static float GetPreferredWidth(RectTransform rect) => rect.GetComponent<LayoutElement>()?.preferredWidth is float w && w >= 0 ? w : rect.rect.width;
    }
}
