// Stand-in for the Unity engine: RectTransform (layout values kept as set).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; }

        /// <summary>The rectangle in local space: sizeDelta's size around the centre.</summary>
        public Rect rect => new Rect(-0.5f * sizeDelta.x, -0.5f * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
