// Stand-in for the Unity engine: RectTransform (layout values kept as set).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>The rectangle in local space: size from sizeDelta (plus the parent's span between the anchors), placed by the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p)
                {
                    Rect parentRect = p.rect;
                    size = new Vector2(size.x + parentRect.width * (anchorMax.x - anchorMin.x), size.y + parentRect.height * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
