/*
 * Resizes a RawImage to the largest size that keeps its texture's aspect ratio and fits inside the
 * nearest RectTransform above it, shrunk by a fractional padding, then returns the new sizeDelta.
 */
using UnityEngine;
using UnityEngine.UI;

internal static class CanvasExtensions
{
    public static Vector2 SizeToParent(this RawImage image, float padding = 0.0f)
    {
        var parent = image.transform.parent.GetComponentInParent<RectTransform>();
        var imageTransform = image.GetComponent<RectTransform>();
        if (!parent) { return imageTransform.sizeDelta; }

        padding = 1 - padding;
        float w = 0, h = 0;
        float ratio = (float)image.texture.width / (float)image.texture.height;
        var bounds = new Rect(0, 0, parent.rect.width, parent.rect.height);
        if (Mathf.RoundToInt(imageTransform.eulerAngles.z) % 180 == 90)
        {
            //Invert the bounds if the image is rotated
            bounds.size = new Vector2(bounds.height, bounds.width);
        }
        //Size by height first
        h = bounds.height * padding;
        w = h * ratio;
        // Example with a parent of 800x600, a texture of 1920x1080 and padding 0: sizing by height
        // gives 1067x600, which is too wide, so width wins and the result is 800x450.
        if (w > bounds.width * padding)
        { //If it doesn't fit, fallback to width;  
            w = bounds.width * padding;
            h = w / ratio;
        }
        imageTransform.sizeDelta = new Vector2(w, h);
        return imageTransform.sizeDelta;
    }
}
