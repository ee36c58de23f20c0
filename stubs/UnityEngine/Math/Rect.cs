// Stand-in for the Unity engine: Rect.
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 size
        {
            get { return new Vector2(width, height); }
            set { width = value.x; height = value.y; }
        }

        /// <summary>
        /// Negative sizes flip here, unlike Unity, whose xMin is x and whose Contains needs
        /// allowInverse for them.
        /// </summary>
        public float xMin => width < 0f ? x + width : x;
        public float xMax => width < 0f ? x : x + width;
        public float yMin => height < 0f ? y + height : y;
        public float yMax => height < 0f ? y : y + height;

        /// <summary>Inside when within [min, max) on both axes (negative sizes allowed).</summary>
        public bool Contains(Vector2 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
