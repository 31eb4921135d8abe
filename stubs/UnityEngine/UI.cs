// Stand-in for Unity's uGUI: canvas groups, texts and images, selectables with their value events, scroll rect, layout groups.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        // Screen-space overlay: the rect's world position is in screen pixels.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            // cam is never read, so this test agrees with Unity only for screen-space overlay
            // canvases, where Unity expects a null camera.
            Vector3 p = rect.position, s = rect.lossyScale;
            Rect r = rect.rect;
            return screenPoint.x >= p.x + r.xMin * s.x && screenPoint.x <= p.x + r.xMax * s.x
                && screenPoint.y >= p.y + r.yMin * s.y && screenPoint.y <= p.y + r.yMax * s.y;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        [SerializeField] float m_FillAmount = 1f;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        public bool IsInteractable() { return interactable && GroupsAllow(false); }

        // Walks the parent CanvasGroups.
        protected bool GroupsAllow(bool raycast)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled)
                    continue;
                if (!(raycast ? g.blocksRaycasts : g.interactable))
                    return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // The host's click: only a shown, interactable button not behind a blocking group reacts.
        public void Press()
        {
            if (gameObject.activeInHierarchy && enabled && IsInteractable() && GroupsAllow(true))
                onClick.Invoke();
        }
    }

    public class ToggleGroup : UIBehaviour { }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        [SerializeField] bool m_IsOn = true;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                if (value && group != null)
                    foreach (Toggle t in FindObjectsOfType<Toggle>())
                        if (t != this && t.group == group)
                            t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_Value;

        public float value
        {
            get { return Clamp(m_Value); }
            set
            {
                float v = Clamp(value);
                if (v == m_Value)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        float Clamp(float v)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            return wholeNumbers ? Mathf.Round(v) : v;
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        [SerializeField] string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value)
                    return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;
        /// <summary>
        /// This is a plain field in this stub, so setting it moves nothing; in Unity, setting it
        /// scrolls the content.
        /// </summary>
        public float verticalNormalizedPosition;
    }

    // Places the active children one after the other (x for horizontal, -y for vertical) from 0.
    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        public float spacing;

        /// <summary>
        /// Runs on every late update and, unlike Unity's layout groups, applies no padding, child
        /// alignment or child sizing, and it ignores each child's pivot and anchors.
        /// </summary>
        internal override void EngineLateUpdate()
        {
            bool vertical = this is VerticalLayoutGroup;
            float p = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform c = transform.GetChild(i) as RectTransform;
                if (c == null || !c.gameObject.activeSelf)
                    continue;
                Vector2 a = c.anchoredPosition;
                if (vertical) a.y = -p; else a.x = p;
                c.anchoredPosition = a;
                p += (vertical ? c.rect.height : c.rect.width) + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
