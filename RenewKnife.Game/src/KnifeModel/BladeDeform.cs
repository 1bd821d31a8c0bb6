/*
 * Reduces a knife state to a blade deform value: the tip bend clamped to -1..1 while the tip is
 * intact, or the lost tip amount clamped to 0..0.5 once it has snapped.
 */
using RenewKnife.Core;
using UnityEngine;

namespace RenewKnife.Game.KnifeModel
{
    /// <summary>
    /// 刀身の変形（刃先の曲がりと、折れて失った刃先の量）。
    /// </summary>
    public struct BladeDeform
    {
        public float TipBend;
        public float TipLost;

        public static BladeDeform None => default(BladeDeform);

        public static BladeDeform From(KnifeState k)
        {
            BladeDeform d = default(BladeDeform);
            // A null state gives the same all-zero value as None.
            if (k == null) return d;
            // 刃先が折れていれば曲がりは持たず、失った量だけを持つ。
            d.TipBend = k.TipSnapped ? 0f : Mathf.Clamp(k.TipBend, -1f, 1f);
            d.TipLost = k.TipSnapped ? Mathf.Clamp(k.TipLost, 0f, 0.5f) : 0f;
            return d;
        }
    }
}
