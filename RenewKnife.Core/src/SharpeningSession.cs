using System;
using UnityEngine;

namespace RenewKnife.Core
{
    public enum CutOutcome { None, ForgivenByGlove, Bandaged, DayOver }

    /// <summary>
    /// Inputs are clamped on use: EdgePosition and Pressure to 0–1, Speed to 0–1.4, and a negative
    /// DeltaTime is treated as zero.
    /// </summary>
    public struct StrokeSample
    {
        public float EdgePosition; // 0 heel .. 1 tip
        public float AngleDeg;
        public float Pressure;
        public float Speed;
        public float Jerk;
        public bool EdgeLeading;
        public bool TowardHand;
        public float DeltaTime;
    }

    public struct StrokeFeedback
    {
        public float AngleError;
        public float Quality;
        public float Contact;
        public bool StropDamaged;
        public bool Cut;
    }

    /// <summary>Structured pipeline of one pass: sample → signed angle → burr↔sharpness state →
    /// coverage-gated chip/scratch → hands-on cut risk.</summary>
    public sealed class SharpeningSession
    {
        public BladeSide Side { get; private set; } = BladeSide.Right; // which face the artisan works first
        public KnifeState Knife { get; }
        public StoneState Stone { get; }

        public bool StrokeActive { get; private set; }
        public bool LastStrokeCounted { get; private set; }
        public CutOutcome LastCutOutcome { get; private set; }

        readonly DayState day;
        readonly ToolSet tools;
        readonly System.Random rng;
        float noise;
        float cutCooldown;
        /// <summary>
        /// Per-stroke coverage flags, one per edge segment; cleared at both the start and the end
        /// of a stroke.
        /// </summary>
        readonly bool[] touched = new bool[KnifeState.SegmentCount];
        readonly KnifeDefinition def;
        readonly StoneSpec spec;

        public const float ContactHalfWidthM = 0.04f; // burr/chip work reaches only a few centimetres either side of the contact point
        public const float StrokeCoverageNeeded = 0.6f; // finger-width stroke counts when ≥60 % of segments were touched at useful pressure
        public const float SteepDullRate = 2.5f;     // sharpness points lost per second when held too steep
        public const float ShallowScratchRate = 0.4f;// scratch added per second when held too shallow
        public const float StropCutDamageRate = 3.0f;// sharpness lost per second of edge-leading stroke
        public const float GrindLossRate = 0.0015f;  // edge material removed per second at ideal pressure, on a segment at full contact
        public const float ChipLossFactor = 0.25f;   // the sliver a stone actually takes off when it knocks a chip out
        public const float ApproachBand = 15f;       // sharpness band where reaching a stone's usable ceiling takes its longest
        public const float BurrThreshold = 0.5f;

        public SharpeningSession(KnifeState knife, StoneState stone, DayState day, ToolSet tools, System.Random rng)
        {
            // A null knife falls back to a lightly damaged copy of the first catalogue entry. The
            // edge is rebuilt whenever its length differs, because Sample indexes Edge up to
            // SegmentCount.
            Knife = knife ?? KnifeFactory.Create(KnifeCatalog.All[0], Severity.Light, 0);
            if (Knife.Edge == null || Knife.Edge.Length != KnifeState.SegmentCount)
                Knife.Edge = KnifeState.CreateEdge();
            Stone = stone ?? new StoneState(StoneKind.RiverStone);
            this.day = day;
            this.tools = tools ?? new ToolSet();
            // The fallback generator is seeded from the knife, so the same knife replays the same
            // noise and cut rolls.
            this.rng = rng ?? new System.Random(Knife.Seed);
            def = Knife.Definition;
            spec = StoneSpec.For(Stone.Kind);
        }

        /// <summary>Turns the knife to the other face.</summary>
        public void Flip() => Side = Side == BladeSide.Right ? BladeSide.Left : BladeSide.Right;

        public void BeginStroke()
        {
            Array.Clear(touched, 0, touched.Length);
            StrokeActive = true;
        }

        /// <summary>Fraction of segments touched so far this stroke (useful-pressure sensor hits).</summary>
        public float StrokeCoverage
        {
            get { int n = 0; foreach (var t in touched) if (t) n++; return (float)n / touched.Length; }
        }

        /// <summary>Ends the stroke; counts it only when coverage warrants (finger-width rule).</summary>
        public void EndStroke()
        {
            // The test is a ratio, so a stroke touching 6 of every 10 segments just counts and 5
            // of 10 does not.
            LastStrokeCounted = StrokeCoverage >= StrokeCoverageNeeded;
            if (LastStrokeCounted)
            {
                if (Side == BladeSide.Right) Knife.StrokesRight++;
                else Knife.StrokesLeft++;
            }
            Array.Clear(touched, 0, touched.Length);
            StrokeActive = false;
        }

        /// <summary>
        /// Reports the burr on the face opposite the one being worked, since that is where grinding
        /// raises it.
        /// </summary>
        public float BurrProgress => Knife.BurrFraction(Side == BladeSide.Right ? BladeSide.Left : BladeSide.Right, BurrThreshold);
        public float IdealPressure => spec.IdealPressure;

        /// <summary>The angle this face is ground at. The left face of a single-bevel knife is its flat back,
        /// held at about 1° on the stones.</summary>
        public float TargetAngleDeg => def.SingleBevel && Side == BladeSide.Left && Stone.Kind != StoneKind.Strop
                                        ? 1f
                                        : def.TargetAngleDeg;

        /// <summary>Quality from angle error alone: flat zone inside the tolerance band, fading to 0 over 3° beyond it.</summary>
        static float AngleQuality(float absErr, float tol)
        {
            // For example, with tolerance 2° an error of 3.5° gives 1 − 1.5/3 = 0.5, and any error
            // of 5° or more gives 0.
            if (absErr <= tol) return 1f;
            return Mathf.Clamp01(1f - (absErr - tol) / 3f);
        }

        /// <summary>Harder knives slow the approach a little.</summary>
        float DifficultyFactor => 1f / (1f + 0.12f * Mathf.Max(0, def.Difficulty - 1));

        /// <summary>Advance the session with one stroke sample. Works the segments around the current contact point each call.</summary>
        public StrokeFeedback Sample(StrokeSample s)
        {
            var fb = new StrokeFeedback();
            // The cooldown still runs down on samples that are skipped below for too little
            // pressure.
            float dt = Mathf.Max(0f, s.DeltaTime);
            cutCooldown = Mathf.Max(0f, cutCooldown - dt);

            // held-angle control noise: stone wear increases it
            float noiseTarget = spec.BaseNoise + Mathf.Clamp01(Stone.Wear) * 4f;
            // This smooths the noise toward a fresh random jitter, 4·dt of the way per call, so a
            // dt of 0.25 s or more jumps fully. Full stone wear adds 4° to the jitter amplitude.
            if (noiseTarget > 0 && dt > 0)
            {
                float jitter = ((float)rng.NextDouble() * 2f - 1f) * noiseTarget;
                noise += (jitter - noise) * Mathf.Clamp01(dt * 4f);
            }
            else if (noiseTarget <= 0) noise = 0f;

            // flat back of a single-bevel knife: the left face is held nearly flat on the stone
            bool back = def.SingleBevel && Side == BladeSide.Left && Stone.Kind != StoneKind.Strop;
            // This must match TargetAngleDeg, which repeats the same flat-back rule.
            float target = back ? 1f : def.TargetAngleDeg;
            // Signed: a positive value means the knife is held steeper than the target and a
            // negative value means shallower.
            float err = s.AngleDeg + noise - target;
            float absErr = Mathf.Abs(err);
            fb.AngleError = err;

            float P = Mathf.Clamp01(s.Pressure);
            // Under 3 % pressure nothing changes: no coverage, no wear and no cut roll.
            if (P < 0.03f || dt <= 0f)
            {
                fb.Quality = 0f; fb.Contact = 0f;
                return fb;
            }

            float ideal = spec.IdealPressure;
            float contact = Mathf.Clamp01(P / ideal);
            float excess = Mathf.Max(0f, P - ideal);
            float speed = Mathf.Clamp(s.Speed, 0f, 1.4f);
            // Serrated edges progress at 60 % of the normal rate.
            float pressureFactor = contact * speed * DifficultyFactor * (def.Serrated ? 0.6f : 1f);
            float angleQ = AngleQuality(absErr, spec.Tolerance);
            bool strop = Stone.Kind == StoneKind.Strop;
            bool stropBack = strop && s.EdgeLeading;

            // only segments near the contact point are worked
            float bladeLen = Mathf.Max(0.02f, def.BladeLengthCm * 0.01f);
            // For example, a 20 cm blade gives 0.04 / 0.2 = 0.2 of the edge either side of
            // contact, kept within 0.08–0.35. Blade length is floored at 2 cm.
            float halfW = Mathf.Clamp(ContactHalfWidthM / bladeLen, 0.08f, 0.35f);
            float centre = Mathf.Clamp01(s.EdgePosition);
            bool anyTouched = false;
            float weightedLoss = 0f;
            for (int i = 0; i < KnifeState.SegmentCount; i++)
            {
                float segT = KnifeState.SegmentT(i);
                // Falls off linearly from 1 at the contact point to 0 at halfW.
                float weight = 1f - Mathf.Abs(segT - centre) / halfW;
                if (weight <= 0f) continue;
                anyTouched = true;
                // Only the inner three quarters of the contact width count toward stroke coverage.
                if (weight > 0.25f) touched[i] = true;
                float w = weight * dt;
                var seg = Knife.Edge[i];

                // An edge-leading strop stroke only does damage and skips angle tracking and burr
                // work. Contact is floored at 0.5, so even a light touch cuts in.
                if (stropBack)
                {
                    // edge-leading stroke on the strop cuts into it and dulls the edge
                    seg.Sharpness = Mathf.Max(0f, seg.Sharpness - StropCutDamageRate * w * Mathf.Max(contact, 0.5f));
                    seg.ChipDepth = Mathf.Min(1f, seg.ChipDepth + 0.05f * w);
                    continue;
                }

                // track the held angle error
                if (!back) seg.AngleError += (absErr - seg.AngleError) * Mathf.Clamp01(w * 1.5f);

                // Strop is tested first; back is always false on the strop.
                if (strop) StropSegment(seg, err, absErr, angleQ, contact, speed, w);
                else if (back) BackSegment(seg, err, contact, w, ref weightedLoss);
                else StoneSegment(seg, err, angleQ, contact, pressureFactor, excess, P, w, ref weightedLoss);
            }
            // Loss is averaged over all segments, so working a few segments adds only a fraction.
            // The total is clamped to 0–1.
            Knife.MaterialLoss = Mathf.Clamp01(Knife.MaterialLoss + weightedLoss / KnifeState.SegmentCount);
            // Excess pressure multiplies wear, up to 5× at an excess of 1. Edge-leading strop
            // strokes add a fixed 0.02 per second on top.
            Stone.Wear = Mathf.Clamp01(Stone.Wear + dt * P * spec.WearRate * (1f + 4f * excess) + (stropBack ? 0.02f * dt : 0f));

            // result of this stroke
            if (stropBack)
            {
                fb.StropDamaged = true;
                fb.Quality = 0f;
                fb.Contact = anyTouched ? Mathf.Clamp01(contact * speed) : 0f;
            }
            else
            {
                // For example, with ideal 0.5 and pressure 0.8: 1 − 0.3/0.7 ≈ 0.57.
                float forceFactor = 1f - Mathf.Clamp01(Mathf.Abs(P - ideal) / (ideal + 0.2f));
                // Jerk can at most halve the quality.
                fb.Quality = anyTouched ? Mathf.Clamp01(angleQ * forceFactor * (1f - 0.5f * Mathf.Clamp01(s.Jerk))) : 0f;
                fb.Contact = anyTouched ? Mathf.Clamp01(contact * speed) : 0f;
            }

            // hands-on cut risk
            if (day != null && !day.IsOver && cutCooldown <= 0f)
            {
                float sharpness01 = Mathf.Clamp01(Knife.AverageSharpness(tools.SharpnessCap) / 100f);
                // The per-second rate times dt is used as a probability, which stays accurate only
                // while it is below 1.
                float risk = CutRisk.PerSecond(sharpness01, s.Jerk, s.TowardHand, false) * dt;
                if (risk > 0f && rng.NextDouble() < risk)
                {
                    var outcome = day.RegisterCut(tools);
                    LastCutOutcome = outcome;
                    fb.Cut = true;
                    // A cut that the glove forgives leaves no blood stain.
                    if (outcome == CutOutcome.Bandaged || outcome == CutOutcome.DayOver) Knife.BloodStain = Mathf.Max(Knife.BloodStain, 0.35f);
                    // No further cut roll happens for 3 seconds after a cut.
                    cutCooldown = 3f;
                }
            }

            return fb;
        }

        /// <summary>
        /// Sample passes contact as pf, pressureFactor as rateMul and the clamped raw pressure as
        /// pressure.
        /// </summary>
        void StoneSegment(EdgeSegment seg, float err, float aq, float pf, float rateMul, float excess, float pressure, float w, ref float lossSum)
        {
            float tol = spec.Tolerance;

            // microscopic chipping (coarse stone; hard pressure)
            if (seg.ChipDepth > 0f && spec.ChipRemoval > 0f)
            {
                // Removal never exceeds the chip depth, and angle quality counts as at least 0.4
                // here.
                float removed = Mathf.Min(seg.ChipDepth, spec.ChipRemoval * rateMul * w * Mathf.Max(aq, 0.4f));
                seg.ChipDepth -= removed;
                // Only a quarter of each removed chip counts as lost material.
                lossSum += removed * ChipLossFactor;
            }
            // New chips form only when pressure exceeds the ideal by more than 0.2.
            if (spec.ChipsUnderPressure && excess > 0.2f)
                seg.ChipDepth = Mathf.Min(1f, seg.ChipDepth + 0.4f * (excess - 0.2f) * w);

            // sharpening toward the stone's usable ceiling; late gain slows near it
            float ceiling = spec.MaxSharpness * (1f - 0.7f * seg.ChipDepth);
            // An 800 stone sharpens at 40 % speed on an edge duller than 40.
            float finePoor = spec.Kind == StoneKind.Fine800 && seg.Sharpness < 40f ? 0.4f : 1f;
            if (seg.Sharpness > ceiling)
            {
                // above the ceiling: lose the overshoot slowly
                seg.Sharpness -= (seg.Sharpness - ceiling) * Mathf.Clamp01(0.5f * w * pf);
            }
            else
            {
                // Gain runs at full rate until within ApproachBand of the ceiling, then tapers. At
                // 7.5 points below the ceiling it is half the rate.
                float gain = spec.SharpenRate * aq * rateMul * finePoor * w * Mathf.Clamp01((ceiling - seg.Sharpness) / ApproachBand);
                seg.Sharpness = Mathf.Min(ceiling, seg.Sharpness + gain);
            }

            // too steep dulls the edge
            if (err > tol)
            {
                // Dulling starts 1° past tolerance and reaches the full rate 6° past it.
                float loss = SteepDullRate * Mathf.Clamp01((err - tol - 1f) / 5f) * w * pf;
                seg.Sharpness = Mathf.Max(0f, seg.Sharpness - loss);
            }
            // scratches from grinding too shallow
            if (err < -tol)
                seg.Scratch = Mathf.Clamp01(seg.Scratch + ShallowScratchRate * Mathf.Clamp01((-err - tol) / 5f) * w * pf);

            // burr: forms on the far side once the edge nears the ceiling; the facing side's burr is worn off
            float burrSource = err > tol + 0.5f ? 0f : aq;
            // Worked values: 60 % of the ceiling gives 0, 75 % gives 0.5 and 90 % gives 1. The
            // Max(1, …) guards against a zero ceiling.
            var burrTarget = Mathf.Clamp01((seg.Sharpness / Mathf.Max(1f, ceiling) - 0.6f) / 0.3f);
            float formBurr = spec.BurrRate * burrSource * rateMul * pf * burrTarget * w;
            float removeBurr = spec.BurrRemoval * Mathf.Max(aq, 0.3f) * Mathf.Max(pf, 0.6f) * w;
            if (Side == BladeSide.Right)
            {
                // The far-side burr grows only up to the stone's BurrMax; the working-side burr is
                // ground down.
                if (seg.BurrLeft < spec.BurrMax) seg.BurrLeft = Mathf.Min(spec.BurrMax, seg.BurrLeft + formBurr);
                seg.BurrRight = Mathf.Max(0f, seg.BurrRight - removeBurr);
            }
            else
            {
                if (seg.BurrRight < spec.BurrMax) seg.BurrRight = Mathf.Min(spec.BurrMax, seg.BurrRight + formBurr);
                seg.BurrLeft = Mathf.Max(0f, seg.BurrLeft - removeBurr);
            }

            // Uses raw pressure, not contact, so overpressure costs up to 4× the material at an
            // excess of 1.
            lossSum += GrindLossRate * w * pressure * (1f + 3f * excess);
        }

        void StropSegment(EdgeSegment seg, float err, float absErr, float aq, float pf, float sf, float w)
        {
            float tol = spec.Tolerance;
            // burr wire worn off on both sides
            float removed = spec.BurrRemoval * Mathf.Max(aq, 0.3f) * Mathf.Max(pf, 0.5f) * w;
            seg.BurrLeft = Mathf.Max(0f, seg.BurrLeft - removed);
            seg.BurrRight = Mathf.Max(0f, seg.BurrRight - removed);

            float ceiling = spec.MaxSharpness * (1f - 0.7f * seg.ChipDepth);
            if (seg.Sharpness < ceiling)
            {
                // Below 50, stropping adds only 30 % of its normal gain.
                float finishFactor = seg.Sharpness >= 50f ? 1f : 0.3f; // slow on a dull edge
                // Speed counts up to 1.2. The gain tapers over the last 10 points below the
                // ceiling.
                float gain = spec.SharpenRate * aq * pf * Mathf.Clamp(sf, 0f, 1.2f) * finishFactor * DifficultyFactor * w * Mathf.Clamp01((ceiling - seg.Sharpness) / 10f);
                seg.Sharpness = Mathf.Min(ceiling, seg.Sharpness + gain);
            }
            // too steep on the strop dulls the edge
            if (err > tol)
                seg.Sharpness = Mathf.Max(0f, seg.Sharpness - 1.0f * Mathf.Clamp01((err - tol) / 8f) * w * pf);
        }

        /// <summary>
        /// err is signed and measured from the 1° back target. Any angle up to 4°, including
        /// shallower than 1°, counts as flat.
        /// </summary>
        void BackSegment(EdgeSegment seg, float err, float pf, float w, ref float lossSum)
        {
            // flat back of a single-bevel knife
            if (err <= 3f)
            {
                // held flat: only the burr is worn off
                seg.BurrLeft = Mathf.Max(0f, seg.BurrLeft - 1.2f * Mathf.Max(pf, 0.5f) * w);
                return;
            }
            seg.Sharpness = Mathf.Max(0f, seg.Sharpness - SteepDullRate * Mathf.Clamp01((err - 3f) / 6f) * w * pf);
            // Scaled by 4 / SegmentCount, so one working segment adds far less than the whole
            // back.
            Knife.BackBevelDamage = Mathf.Clamp01(Knife.BackBevelDamage + 0.03f * w * pf / KnifeState.SegmentCount * 4f);
            lossSum += GrindLossRate * w * pf;
        }
    }
}
