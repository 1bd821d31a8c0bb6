using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>Chance of cutting yourself while the edge is handled.</summary>
    public static class CutRisk
    {
        /// <summary>Cuts per second for a sharp, steady edge in contact with the hand.</summary>
        const float BaseRate = 0.15f;

        /// <summary>
        /// Cuts per second: 0 without contact, rising with sharpness (a dull edge still carries a
        /// fifth of the risk), with jerk (up to 3×) and doubled on a stroke toward the hand. The
        /// largest rate is 0.9/s, so rate × dt stays a small probability at frame steps.
        /// </summary>
        public static float PerSecond(float sharpness01, float jerk, bool towardHand, bool contact)
        {
            if (!contact) return 0f;
            float rate = BaseRate * (0.2f + 0.8f * Mathf.Clamp01(sharpness01)) * (1f + 2f * Mathf.Clamp01(jerk));
            return towardHand ? rate * 2f : rate;
        }
    }
}
