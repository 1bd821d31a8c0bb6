using UnityEngine;
using UnityEngine.UI;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// A flat bar on a dark track. The fill is anchored to the track and grows from the left, or
    /// from the bottom when vertical, so Set only moves one anchor. The caller sizes and places
    /// <see cref="Root"/>.
    /// </summary>
    public sealed class ProgressBar
    {
        public RectTransform Root { get; private set; }
        public Image Fill { get; private set; }

        private readonly bool m_Vertical;

        public ProgressBar(Transform parent, Color color, bool vertical = false)
        {
            m_Vertical = vertical;
            Image track = UIKit.Panel(parent, "Bar", UIKit.WithAlpha(UIKit.WoodDark, 0.45f), true);
            track.raycastTarget = false;
            Root = track.rectTransform;

            Fill = UIKit.Panel(Root, "Fill", color, true);
            Fill.raycastTarget = false;
            UIKit.Stretch(Fill.rectTransform);
            Set(0f);
        }

        /// <summary>Shows a fraction; values outside 0..1 are clamped.</summary>
        public void Set(float value01)
        {
            float v = Mathf.Clamp01(value01);
            Fill.rectTransform.anchorMax = m_Vertical ? new Vector2(1f, v) : new Vector2(v, 1f);
        }
    }
}
