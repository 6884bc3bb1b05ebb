// Stand-in for Unity's uGUI graphics and canvas (UnityEngine.UI Graphic, Image, RawImage, Text,
// GraphicRaycaster, layout components; UnityEngine Canvas and CanvasGroup from the UI module).
// They hold their values; nothing is drawn or laid out; the raycaster hit-tests rects.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        private int m_SortingOrder;

        /// <summary>Kept in the 16-bit range a canvas sorting order has (-32768..32767).</summary>
        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = Mathf.Clamp(value, short.MinValue, short.MaxValue); }
        }

        /// <summary>Nothing is laid out here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        /// <summary>When off, the Selectables under this group are not interactable.</summary>
        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The nearest Canvas in the parents.</summary>
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        /// <summary>No frame-by-frame fade runs here: the color's alpha is set to the target at once.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Color c = color;
            c.a = alpha;
            color = c;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>Shown instead of sprite when set; reading it gives the sprite shown.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }

        /// <summary>Clamped to 0..1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>
        /// Hit-tests the active graphics below this raycaster against the pointer's point (a
        /// screen-space overlay canvas: world units are pixels), the last drawn first; nothing
        /// masks or blocks.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<RaycastResult>();
            foreach (Graphic graphic in GetComponentsInChildren<Graphic>())
                if (graphic.isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position))
                    hits.Add(new RaycastResult { gameObject = graphic.gameObject });
            hits.Reverse();
            resultAppendList.AddRange(hits);
        }
    }

    public class HorizontalLayoutGroup : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }
}
