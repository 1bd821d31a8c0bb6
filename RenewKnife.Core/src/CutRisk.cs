using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>Chance of cutting yourself while the edge is handled.</summary>
    public static class CutRisk
    {
        /// <summary>Cuts per second for a sharp, steady edge at the hand.</summary>
        const float BaseRate = 0.15f;

        /// <summary>
        /// Cuts per second: rising with sharpness (a dull edge still carries a fifth of the risk),
        /// with jerk (up to 3×), doubled on a stroke toward the hand, and a twentieth of that when
        /// the hand is not at the edge (fingers on the blade while the edge runs on the stone). The
        /// largest rate is 0.9/s, so rate × dt stays a small probability at frame steps.
        /// </summary>
        public static float PerSecond(float sharpness01, float jerk, bool towardHand, bool handAtEdge)
        {
            float rate = BaseRate * (0.2f + 0.8f * Mathf.Clamp01(sharpness01)) * (1f + 2f * Mathf.Clamp01(jerk));
            if (!handAtEdge) rate /= 20f;
            return towardHand ? rate * 2f : rate;
        }
    }
}
