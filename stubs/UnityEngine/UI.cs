// Stand-in for Unity's uGUI package (UnityEngine.UI, UnityEngine.EventSystems) and Canvas (the engine
// can't be had here): the components keep their settings; buttons invoke listeners; layout groups are
// laid out by Canvas.ForceUpdateCanvases. Nothing is drawn and no input arrives.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        public bool overrideSorting { get; set; }

        /// <summary>
        /// Lays out every active, enabled layout group of the scene: input sizes children first,
        /// then placement parents first.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
            // Unlike Unity, which rebuilds only layouts marked dirty and also drives other layout
            // controllers, this stub lays out every enabled LayoutGroup on active objects under
            // parentless scene objects on each call, and nothing else.
            var groups = EngineLoop.SceneObjects().Where(go => go.transform.parent is null)
                .SelectMany(root => root.GetComponentsInChildren<LayoutGroup>(false))
                .Where(g => g.enabled).ToList();
            for (var i = groups.Count - 1; i >= 0; i--)
            {
                groups[i].CalculateLayoutInputHorizontal();
                groups[i].CalculateLayoutInputVertical();
            }
            foreach (var group in groups)
            {
                group.SetLayoutHorizontal();
                group.SetLayoutVertical();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;

        public static EventSystem current
        {
            get => s_Current ? s_Current : null;
            set => s_Current = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>
        /// Unlike Unity, whose EventSystem stops being current when disabled, this stub has no
        /// OnDisable: the first one enabled stays current until current is set.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (!s_Current) s_Current = this;
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Empty here; in Unity it marks the graphic's layout, vertices and material for rebuild.
        /// </summary>
        public void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        private Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        /// <summary>
        /// Unlike Unity, where the override is a separate sprite shown in place of sprite, this
        /// stub shares one field, so setting overrideSprite replaces sprite.
        /// </summary>
        public Sprite overrideSprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Type type { get; set; }

        public FillMethod fillMethod { get; set; }

        public float fillAmount { get; set; } = 1f;

        public bool preserveAspect { get; set; }

        public void SetNativeSize()
        {
            if (m_Sprite && rectTransform) rectTransform.sizeDelta = m_Sprite.rect.size;
        }

        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
        public float minWidth => 0;
        /// <summary>
        /// Unlike Unity, which divides by pixels per unit and uses border minimums for Sliced and
        /// Tiled images, this stub returns the sprite rect's width or height whatever the type.
        /// </summary>
        public float preferredWidth => m_Sprite ? m_Sprite.rect.width : 0;
        public float flexibleWidth => -1;
        public float minHeight => 0;
        public float preferredHeight => m_Sprite ? m_Sprite.rect.height : 0;
        public float flexibleHeight => -1;
        public int layoutPriority => 0;
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";

        public int fontSize { get; set; } = 14;
    }

    public struct Navigation
    {
        public bool automatic { get; set; }

        public static Navigation defaultNavigation => new Navigation { automatic = true };
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        public virtual void Select()
        {
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public Graphic graphic { get; set; }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                // Unlike Unity, there is no toggle group, and the graphic is never faded in or
                // out.
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>
        /// Unlike Unity, changing minValue or maxValue here doesn't re-clamp the current value.
        /// </summary>
        public float minValue { get; set; }

        public float maxValue { get; set; } = 1f;

        public float value
        {
            get => m_Value;
            set
            {
                var clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == m_Value) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(float input) => m_Value = Mathf.Clamp(input, minValue, maxValue);
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public bool inertia { get; set; } = true;

        public float decelerationRate { get; set; } = 0.135f;

        public float scrollSensitivity { get; set; } = 1f;

        public Vector2 velocity { get; set; }

        /// <summary>
        /// Both normalized positions are plain stored values here. In Unity they are computed from
        /// the content's position, and setting them moves the content.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1f;

        public float horizontalNormalizedPosition { get; set; }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public void StopMovement() => velocity = Vector2.zero;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get; set; } = -1;
        public virtual float minHeight { get; set; } = -1;
        public virtual float preferredWidth { get; set; } = -1;
        public virtual float preferredHeight { get; set; } = -1;
        public virtual float flexibleWidth { get; set; } = -1;
        public virtual float flexibleHeight { get; set; } = -1;
        public virtual int layoutPriority { get; set; } = 1;
    }

    public static class LayoutUtility
    {
        /// <summary>The preferred size of the layout element of highest priority on the object; 0 when none.</summary>
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            if (!rect) return 0;
            var best = 0f;
            var bestPriority = int.MinValue;
            foreach (var element in rect.GetComponents<ILayoutElement>())
            {
                if (element is Behaviour b && !b.isActiveAndEnabled) continue;
                var size = axis == 0 ? element.preferredWidth : element.preferredHeight;
                if (size < 0) continue;
                if (element.layoutPriority > bestPriority)
                {
                    bestPriority = element.layoutPriority;
                    best = size;
                }
                else if (element.layoutPriority == bestPriority) best = Mathf.Max(best, size);
            }
            return best;
        }
    }

    /// <summary>Base of layout groups: collects the laid-out children and places them along an axis.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [System.NonSerialized] private List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalMinSize;
        private Vector2 m_TotalPreferredSize;
        private Vector2 m_TotalFlexibleSize;

        public RectOffset padding { get; set; } = new RectOffset();

        public RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren => m_RectChildren;

        internal override void ResetAfterClone()
        {
            base.ResetAfterClone();
            m_RectChildren = new List<RectTransform>();
        }

        /// <summary>Collects the active children that take part in layout.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            foreach (Transform child in transform)
            {
                if (child is not RectTransform rect || !child.gameObject.activeInHierarchy) continue;
                if (child.GetComponents<LayoutElement>().Any(e => e.enabled && e.ignoreLayout)) continue;
                m_RectChildren.Add(rect);
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        public virtual float minWidth => m_TotalMinSize.x;
        public virtual float preferredWidth => m_TotalPreferredSize.x;
        public virtual float flexibleWidth => m_TotalFlexibleSize.x;
        public virtual float minHeight => m_TotalMinSize.y;
        public virtual float preferredHeight => m_TotalPreferredSize.y;
        public virtual float flexibleHeight => m_TotalFlexibleSize.y;
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => axis == 0 ? m_TotalMinSize.x : m_TotalMinSize.y;
        protected float GetTotalPreferredSize(int axis) => axis == 0 ? m_TotalPreferredSize.x : m_TotalPreferredSize.y;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0)
            {
                m_TotalMinSize.x = totalMin;
                m_TotalPreferredSize.x = totalPreferred;
                m_TotalFlexibleSize.x = totalFlexible;
            }
            else
            {
                m_TotalMinSize.y = totalMin;
                m_TotalPreferredSize.y = totalPreferred;
                m_TotalFlexibleSize.y = totalFlexible;
            }
        }

        /// <summary>Anchors the child to the top left and places it <paramref name="pos"/> along the axis (down for y).</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect is null) return;
            rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
            var sizeDelta = rect.sizeDelta;
            var anchored = rect.anchoredPosition;
            if (axis == 0)
            {
                sizeDelta.x = size;
                anchored.x = pos + size * rect.pivot.x;
            }
            else
            {
                sizeDelta.y = size;
                anchored.y = -pos - size * (1f - rect.pivot.y);
            }
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = anchored;
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect is null) return;
            SetChildAlongAxis(rect, axis, pos, axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y);
        }
    }

    /// <summary>Stacks children along one axis with spacing, each at its preferred (or current) size.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        /// <summary>
        /// Unlike Unity, the childForceExpand and childControl settings are never read. Each child
        /// gets its preferred size, or its sizeDelta when that is 0, on both axes, and nothing is
        /// stretched to the group's size.
        /// </summary>
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            var along = axis == (isVertical ? 1 : 0);
            var sizes = rectChildren.Select(c => ChildSize(c, axis)).ToList();
            var pad = axis == 0 ? padding.horizontal : padding.vertical;
            var total = along ? sizes.Sum() + spacing * System.Math.Max(0, sizes.Count - 1) : sizes.DefaultIfEmpty(0).Max();
            SetLayoutInputForAxis(total + pad, total + pad, 0, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var along = axis == (isVertical ? 1 : 0);
            float pos = axis == 0 ? padding.left : padding.top;
            foreach (var child in rectChildren)
            {
                var size = ChildSize(child, axis);
                SetChildAlongAxis(child, axis, pos, size);
                if (along) pos += size + spacing;
            }
        }

        private static float ChildSize(RectTransform child, int axis)
        {
            var preferred = LayoutUtility.GetPreferredSize(child, axis);
            return preferred > 0 ? preferred : axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);

        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);

        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }
}
