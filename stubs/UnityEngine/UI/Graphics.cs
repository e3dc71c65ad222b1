// Stand-in for the Unity engine (UnityEngine.UI): Graphic, Image, Text and the layout helpers; graphics keep their values and draw nothing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        // Both are added on first use when the object lacks them (Unity requires them on a Graphic).
        public RectTransform rectTransform { get { return (transform as RectTransform) ?? gameObject.AddComponent<RectTransform>(); } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }

        // Nothing is drawn, so a cross-fade lands on its target at once.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            Color c = canvasRenderer.GetColor();
            canvasRenderer.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, c.a));
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private float m_FillAmount = 1f;
        public Sprite sprite;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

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

    public class Text : Graphic, ILayoutElement
    {
        public string text = string.Empty;
        public int fontSize = 14;

        // No font metrics here: a fixed-pitch estimate, half the font size per character, one font size per line.
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in (text ?? string.Empty).Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }
        public virtual float preferredHeight { get { return string.IsNullOrEmpty(text) ? 0f : text.Split('\n').Length * fontSize; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class VerticalLayoutGroup : UIBehaviour { }

    public static class LayoutUtility
    {
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0
                ? Mathf.Max(GetLayoutProperty(rect, e => e.minWidth), GetLayoutProperty(rect, e => e.preferredWidth))
                : Mathf.Max(GetLayoutProperty(rect, e => e.minHeight), GetLayoutProperty(rect, e => e.preferredHeight));
        }

        // The enabled layout element of highest priority wins; among equals the largest value; negative values are ignored.
        private static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property)
        {
            if (rect == null) return 0f;
            float result = 0f;
            int maxPriority = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                ILayoutElement e = c as ILayoutElement;
                if (e == null || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                float value = property(e);
                if (value < 0) continue;
                if (e.layoutPriority > maxPriority) { maxPriority = e.layoutPriority; result = value; }
                else if (e.layoutPriority == maxPriority && value > result) result = value;
            }
            return result;
        }
    }

    public static class LayoutRebuilder
    {
        // Only the layout input pass runs (children before parents); nothing is positioned.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
        }

        private static void Calculate(Transform t, Action<ILayoutElement> pass)
        {
            if (t == null || !t.gameObject.activeInHierarchy) return;
            for (int i = 0; i < t.childCount; i++) Calculate(t.GetChild(i), pass);
            foreach (Component c in t.GetComponents<Component>())
                if (c is ILayoutElement e && !(c is Behaviour b && !b.isActiveAndEnabled)) pass(e);
        }
    }
}
