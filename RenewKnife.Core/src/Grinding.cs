/*
 * Declares the enums for stone kinds and sharpness test kinds.
 */
using UnityEngine;

namespace RenewKnife.Core
{
    public enum StoneKind { RiverStone, Coarse240, Fine800, Strop }
    public enum SharpnessTestKind { Paper, Tomato }
}
