using UnityEngine;

namespace TabTale
{
    public static class RectTransformExtensions
    {
        // Makes the rect this tall, whatever its vertical anchors stretch over in the parent.
        public static void SetHeight(this RectTransform rectTransform, float height)
        {
            RectTransform parent = rectTransform.parent as RectTransform;
            float anchored = parent == null ? 0f : parent.rect.height * (rectTransform.anchorMax.y - rectTransform.anchorMin.y);
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height - anchored);
        }
    }
}
