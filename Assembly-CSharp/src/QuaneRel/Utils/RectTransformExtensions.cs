using UnityEngine;

namespace QuaneRel.Utils
{
    /// <summary>
    /// Size of a rect transform in its own units; the pivot stays where it is.
    /// </summary>
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform trans)
        {
            return trans.rect.width;
        }

        public static float GetHeight(this RectTransform trans)
        {
            return trans.rect.height;
        }

        public static void SetSize(this RectTransform trans, Vector2 newSize)
        {
            trans.sizeDelta += newSize - trans.rect.size;
        }
    }
}
