using System;

namespace RenewKnife.Core
{
    // Persisted wear of one whetstone in the workshop.
    [Serializable]
    public sealed class StoneState
    {
        public StoneKind Kind;
        public float Wear;

        public StoneState()
        {
        }

        public StoneState(StoneKind kind)
        {
            Kind = kind;
            Wear = 0f;
        }
    }

    // Behaviour of one whetstone: how it trades hardness for finish.
    public sealed class StoneSpec
    {
        public StoneKind Kind;
        public float MaxSharpness;     // hardness ceiling of this stone
        public float SharpenRate;      // hardness units per full stroke
        public float Tolerance;        // cosine half-width of the working angle
        public float ChipRemoval;      // force removed per unit of angular roughness
        public float BurrRate;         // burr raised per stroke
        public float BurrMax;          // largest burr this stone can raise (coarser → taller)
        public float BurrRemoval;      // burr knocked off per full stroke
        public float BaseNoise;        // fixed roughness floor (river stone)
        public float WearRate;         // stone surface wear per stroke
        public bool ChipsUnderPressure; // heavy pressure recovers chips
        public float IdealPressure;

        /// <summary>
        /// Sharpness ceilings rise 55, 57, 74, 92 from river stone to strop. Only the river stone
        /// has a roughness floor, and the strop raises no burr and removes no chips.
        /// </summary>
        private static readonly StoneSpec river = new StoneSpec
        {
            Kind = StoneKind.RiverStone, MaxSharpness = 55f, SharpenRate = 2.7f, Tolerance = 2.0f,
            ChipRemoval = 0.22f, BurrRate = 0.6f, BurrMax = 1.0f, BurrRemoval = 1.2f, BaseNoise = 0.8f,
            WearRate = 0.0001f, ChipsUnderPressure = false, IdealPressure = 0.6f
        };

        private static readonly StoneSpec coarse = new StoneSpec
        {
            Kind = StoneKind.Coarse240, MaxSharpness = 57f, SharpenRate = 3.6f, Tolerance = 2.0f,
            ChipRemoval = 0.35f, BurrRate = 0.7f, BurrMax = 1.0f, BurrRemoval = 1.2f, BaseNoise = 0f,
            WearRate = 0.00015f, ChipsUnderPressure = false, IdealPressure = 0.6f
        };

        private static readonly StoneSpec fine = new StoneSpec
        {
            Kind = StoneKind.Fine800, MaxSharpness = 74f, SharpenRate = 2.0f, Tolerance = 2.0f,
            ChipRemoval = 0.03f, BurrRate = 0.35f, BurrMax = 0.5f, BurrRemoval = 1.5f, BaseNoise = 0f,
            WearRate = 0.0002f, ChipsUnderPressure = true, IdealPressure = 0.3f
        };

        private static readonly StoneSpec strop = new StoneSpec
        {
            Kind = StoneKind.Strop, MaxSharpness = 92f, SharpenRate = 1.5f, Tolerance = 3.0f,
            ChipRemoval = 0f, BurrRate = 0f, BurrMax = 0f, BurrRemoval = 1.6f, BaseNoise = 0f,
            WearRate = 0.00005f, ChipsUnderPressure = true, IdealPressure = 0.2f
        };

        /// <summary>
        /// The same shared instance is returned every time, so changing a field affects all
        /// callers. Unknown kinds get the river stone.
        /// </summary>
        public static StoneSpec For(StoneKind kind)
        {
            switch (kind)
            {
                case StoneKind.Coarse240: return coarse;
                case StoneKind.Fine800:   return fine;
                case StoneKind.Strop:     return strop;
                default:                  return river;
            }
        }
    }
}
