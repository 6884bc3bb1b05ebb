/*
 * When this element is selected, its parent ScrollRect is scrolled vertically so the element lies
 * inside the viewport with a margin. Start caches the ScrollRect and this RectTransform, and
 * OnSelect does nothing when no ScrollRect was found.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Extension for scrolling rect, so that selectable remains visible when being selected (but is currently outside of the viewport)
/// Helps with for-example gamepad navigation
/// </summary>
public class ScrollOnSelect : MonoBehaviour, ISelectHandler
{
    private ScrollRect scrollRect;
    private RectTransform target;

    private void Start()
    {
        scrollRect = GetComponentInParent<ScrollRect>();
        target = (RectTransform)transform;
    }

    /// <summary>
    /// Sums localPosition up the parent chain until reaching the ancestor, ignoring rotation and
    /// scale; if the ancestor is never met, it stops after the root.
    /// </summary>
    private Vector3 GetLocalPositionInHierarchy(Transform ancestor, Transform target)
    {
        Vector3 calc = Vector3.zero;

        while (ancestor != target && target != null)
        {
            calc += target.localPosition;
            target = target.parent;
        }

        return calc;
    }

    public void ForceVisible()
    {
        Canvas.ForceUpdateCanvases();

        Vector3 localPosition = GetLocalPositionInHierarchy(scrollRect.content, target);

        // Example: element at y -500 with height 40 gives top 480 and bottom 520. A content y of
        // 600 exceeds 380, so it becomes 380.
        float top = -localPosition.y - target.rect.height / 2;
        float bottom = -localPosition.y + target.rect.height / 2;
        int margin = 100;

        Vector2 viewport = scrollRect.content.anchoredPosition;
        if (viewport.y > top - margin)
            viewport.y = top - margin;

        // Then, with a viewport height of 300, 380 + 300 is not below 520, so no further change is
        // needed.
        if (viewport.y + scrollRect.viewport.rect.height < bottom)
            viewport.y = bottom - scrollRect.viewport.rect.height;

        scrollRect.content.anchoredPosition = viewport;
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (scrollRect != null)
            ForceVisible();
    }
}
