// Stand-in for Unity's RectTransform and its helpers, written for this project from its callers; not Unity's code.
// The values and Unity's relations between them are kept; no layout is computed and nothing is drawn.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [System.Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>Position of the pivot relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition { get; set; }
        /// <summary>Size minus the distance between the anchors (the size itself when the anchors meet).</summary>
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>Lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta = sizeDelta - d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        /// <summary>Upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta = sizeDelta + d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>No layout is computed, so no rect has a place on the screen: always false.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) { return false; }
    }
}
