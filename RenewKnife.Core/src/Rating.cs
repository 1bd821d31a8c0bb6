/*
 * Cut tests and price grading for a worked knife. SharpnessTests measures each edge segment
 * against the sharpness cap of the player's tools. It turns snags and a player input (smoothness
 * or pressure) into a score, a pass flag and a label key, and writes the pass or fail onto the
 * knife's PassedTests list. Rating.Evaluate builds four 0..100 scores (cleanliness, repair,
 * sharpness, symmetry) and averages them into Overall. It maps Overall to a base multiplier and
 * multiplies that by ConditionFactor, capping it when the knife is visibly dirty. ConditionNoteKey
 * uses the same penalty constants to name the single costliest fault.
 */
using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>
    /// Cut tests on the blade: the paper test, graded by how smoothly it is cut, and the tomato
    /// test, graded by the pressure used. Each result is recorded on the knife.
    /// </summary>
    public static class SharpnessTests
    {
        // a segment snags when it is below the sharpness or its chip is deeper than the limit
        public const float PaperSnagBelow = 32f;
        public const float PaperChipSnag = 0.3f;
        public const float PaperPassAverage = 38f;
        public const float PaperMinSmoothness = 0.35f;
        /// <summary>
        /// The paper test tolerates one snag; the tomato test passes only with zero snags.
        /// </summary>
        public const int PaperMaxSnags = 1;

        // the tomato is harder on the edge, and pressure counts against it
        public const float TomatoSnagBelow = 50f;
        public const float TomatoChipSnag = 0.15f;
        public const float TomatoPassAverage = 62f;
        public const float TomatoMaxPressure = 0.35f;

        /// <summary>
        /// The paper test is open to anyone, including a null profile. Every other kind needs
        /// ToolSet.Level 2, which means owning the double stone or the strop.
        /// </summary>
        public static bool IsUnlocked(SharpnessTestKind kind, PlayerProfile p) =>
            kind == SharpnessTestKind.Paper || (p != null && p.Tools != null && p.Tools.Level >= 2);

        /// <summary>
        /// Score is the average sharpness minus 3 per snag minus up to 15 for a jerky cut. Example:
        /// avg 45, one snag, smoothness 0.6 gives 45 - 3 - 6 = 36. It passes, because 1 &lt;= 1, 45
        /// &gt;= 38 and 0.6 &gt;= 0.35.
        /// </summary>
        public static TestResult Paper(KnifeState k, ToolSet tools, float smoothness01)
        {
            // Without a tool set, the level-1 cap of 60 limits the sharpness used.
            float cap = tools != null ? tools.SharpnessCap : ToolSet.CapLevel1;
            float smooth = Mathf.Clamp01(smoothness01);
            var snags = Snags(k, cap, PaperSnagBelow, PaperChipSnag);
            float avg = k.EffectiveSharpness(cap);
            var r = new TestResult
            {
                SnagPositions = snags.ToArray(),
                Score = Mathf.Clamp(avg - 3f * snags.Count - (1f - smooth) * 15f, 0f, 100f),
                Passed = snags.Count <= PaperMaxSnags && avg >= PaperPassAverage && smooth >= PaperMinSmoothness,
            };
            // A jerky cut is named ahead of any other failure, even when the edge also snagged.
            r.LabelKey = r.Passed ? CoreKeys.TestPass(SharpnessTestKind.Paper)
                : (smooth < PaperMinSmoothness ? "test.paper.jerky" : CoreKeys.TestFail(SharpnessTestKind.Paper));
            // Recording follows every run, so a failed retest removes a pass the knife earned
            // earlier.
            Record(k, SharpnessTestKind.Paper, r.Passed);
            return r;
        }

        /// <summary>
        /// Pressure up to 0.35 is free; each unit above it costs 60 points. Example: avg 70, no
        /// snags, pressure 0.5 gives 70 - 9 = 61. The test fails on pressure and gets the pressure
        /// label.
        /// </summary>
        public static TestResult Tomato(KnifeState k, ToolSet tools, float pressureUsed01)
        {
            float cap = tools != null ? tools.SharpnessCap : ToolSet.CapLevel1;
            float p = Mathf.Clamp01(pressureUsed01);
            var snags = Snags(k, cap, TomatoSnagBelow, TomatoChipSnag);
            float avg = k.EffectiveSharpness(cap);
            var r = new TestResult
            {
                SnagPositions = snags.ToArray(),
                Score = Mathf.Clamp(avg - 4f * snags.Count - 60f * Mathf.Max(0f, p - TomatoMaxPressure), 0f, 100f),
                Passed = snags.Count == 0 && avg >= TomatoPassAverage && p <= TomatoMaxPressure,
            };
            r.LabelKey = r.Passed ? CoreKeys.TestPass(SharpnessTestKind.Tomato)
                : (p > TomatoMaxPressure ? "test.tomato.pressure" : CoreKeys.TestFail(SharpnessTestKind.Tomato));
            Record(k, SharpnessTestKind.Tomato, r.Passed);
            return r;
        }

        /// <summary>
        /// Returns the SegmentT position of each snagging segment, in segment order. A segment
        /// snags when it is too dull or too chipped. Edge must have at least SegmentCount entries.
        /// </summary>
        static System.Collections.Generic.List<float> Snags(KnifeState k, float cap, float below, float chip)
        {
            var list = new System.Collections.Generic.List<float>();
            for (int i = 0; i < KnifeState.SegmentCount; i++)
                if (k.SegmentEffectiveSharpness(i, cap) < below || k.Edge[i].ChipDepth > chip) list.Add(KnifeState.SegmentT(i));
            return list;
        }

        /// <summary>
        /// Keeps PassedTests free of duplicates. A pass adds the kind once, and a fail removes it.
        /// </summary>
        static void Record(KnifeState k, SharpnessTestKind kind, bool passed)
        {
            if (k.PassedTests == null) k.PassedTests = new System.Collections.Generic.List<SharpnessTestKind>();
            if (passed) { if (!k.PassedTests.Contains(kind)) k.PassedTests.Add(kind); }
            else k.PassedTests.Remove(kind);
        }
    }

    /// <summary>Grades a finished knife and turns the grade into a price multiplier.</summary>
    public static class Rating
    {
        /// <summary>
        /// QualityMultiplier from Evaluate is clamped to the range of MinMultiplier and
        /// MaxMultiplier. AverageMultiplier is what an Overall of 50 maps to.
        /// </summary>
        public const float MinMultiplier = 0.3f;
        public const float AverageMultiplier = 1f;
        public const float MaxMultiplier = 2.5f;

        // residue below this coverage isn't seen and costs nothing
        public const float VisibleResidue = 0.03f;
        /// <summary>
        /// Mud, rust and handle grime are charged on Visible coverage, so their first 0.03 is free.
        /// Traces, scratches and blood are charged from zero.
        /// </summary>
        public const float MudPricePenalty = 3f;
        public const float RustPricePenalty = 4f;
        public const float TracePricePenalty = 0.6f;
        public const float CrossScratchPricePenalty = 0.8f;
        public const float FlankScratchPricePenalty = 0.6f;
        public const float BloodPricePenalty = 1f;

        // above these a knife is visibly dirty and its multiplier is capped
        public const float DirtyMud = 0.06f;
        /// <summary>
        /// These thresholds sit above VisibleResidue. Mud at 0.05, for example, already lowers
        /// ConditionFactor but does not trigger the multiplier cap.
        /// </summary>
        public const float DirtyRust = 0.04f;
        public const float DirtyBlood = 0.05f;
        public const float DirtyMaxMultiplier = 1f;

        /// <summary>
        /// Applies only when the knife is not visibly dirty. Below this largest penalty,
        /// ConditionNoteKey names nothing.
        /// </summary>
        public const float NoteMinPenalty = 0.03f;
        public const string NoteMud = "rating.note.mud";
        public const string NoteRust = "rating.note.rust";
        public const string NoteBlood = "rating.note.blood";
        public const string NoteTraces = "rating.note.traces";
        public const string NoteCrossScratches = "rating.note.crossscratches";
        public const string NoteFlankScratches = "rating.note.flankscratches";

        public const float HandleGrimePricePenalty = 1.5f;
        public const float HandleScratchPricePenalty = 0.4f;
        public const float StiffPricePenalty = 0.35f;
        public const float LoosePricePenalty = 0.3f;
        public const float CrackPricePenalty = 0.35f;
        public const float BentTipPricePenalty = 0.3f;
        public const float SnappedTipPricePenalty = 0.45f;
        public const float MissingPartPricePenalty = 0.25f;
        public const float NonOriginalPricePenalty = 0.08f;
        public const float PoorFitPricePenalty = 0.25f;
        public const float DirtyHandle = 0.1f;

        /// <summary>
        /// Points that RepairScore subtracts from 100, scaled by the matching values from
        /// RepairModel.Inspect.
        /// </summary>
        public const float RepairStiffPoints = 35f;
        public const float RepairLoosePoints = 45f;
        public const float RepairCrackPoints = 40f;
        public const float RepairBendPoints = 40f;
        public const float RepairSnappedPoints = 40f;
        public const float RepairMissingPartPoints = 25f;
        public const float RepairPoorFitPoints = 25f;
        public const float RepairNonOriginalPoints = 8f;

        public const string NoteHandleGrime = "rating.note.handlegrime";
        public const string NoteHandleScratches = "rating.note.handlescratches";
        public const string NoteStiff = "rating.note.stiff";
        public const string NoteLoose = "rating.note.loose";
        public const string NoteCrack = "rating.note.crack";
        public const string NoteBentTip = "rating.note.benttip";
        public const string NoteBrokenTip = "rating.note.brokentip";
        public const string NoteMissingPart = "rating.note.missingpart";
        public const string NoteNotOriginal = "rating.note.notoriginal";

        /// <summary>
        /// Example: coverage 0.10 becomes 0.07, and coverage of 0.03 or less becomes 0.
        /// </summary>
        static float Visible(float coverage) => Mathf.Max(0f, Mathf.Clamp01(coverage) - VisibleResidue);

        /// <summary>
        /// A null knife counts as clean. Any one of the four thresholds is enough to cap the price.
        /// </summary>
        public static bool IsVisiblyDirty(KnifeState k)
        {
            if (k == null) return false;
            return k.MudRemaining > DirtyMud || k.RustRemaining > DirtyRust
                || k.BloodStain > DirtyBlood || k.HandleGrimeRemaining > DirtyHandle;
        }

        /// <summary>Price factor 0..1 for what is still wrong with the blade and the handle.</summary>
        public static float ConditionFactor(KnifeState k)
        {
            // A null knife gets factor 0, which Evaluate never reaches because it returns earlier
            // for null.
            if (k == null) return 0f;
            // Each fault multiplies the factor, so penalties compound rather than add. Example:
            // mud 0.10 gives 1 - 3 × 0.07 = 0.79, and traces 0.5 give 0.7, so the product is
            // 0.553. Each term is clamped so an oversized fault bottoms at 0 instead of turning
            // negative.
            float f = 1f;
            f *= Mathf.Clamp01(1f - MudPricePenalty * Visible(k.MudRemaining));
            f *= Mathf.Clamp01(1f - RustPricePenalty * Visible(k.RustRemaining));
            f *= Mathf.Clamp01(1f - TracePricePenalty * Mathf.Clamp01(k.RustTraces));
            f *= Mathf.Clamp01(1f - CrossScratchPricePenalty * Mathf.Clamp01(k.CrossScratches));
            f *= Mathf.Clamp01(1f - FlankScratchPricePenalty * Mathf.Clamp01(k.AverageScratch()));
            f *= Mathf.Clamp01(1f - BloodPricePenalty * Mathf.Clamp01(k.BloodStain));

            var repair = RepairModel.Inspect(k);
            f *= Mathf.Clamp01(1f - HandleGrimePricePenalty * Visible(k.HandleGrimeRemaining));
            f *= Mathf.Clamp01(1f - HandleScratchPricePenalty * Mathf.Clamp01(k.HandleScratches));
            f *= Mathf.Clamp01(1f - StiffPricePenalty * repair.Stiffness);
            f *= Mathf.Clamp01(1f - LoosePricePenalty * repair.MaxLoose);
            f *= Mathf.Clamp01(1f - CrackPricePenalty * repair.CrackCost);
            f *= Mathf.Clamp01(1f - BentTipPricePenalty * repair.Bend);
            // The snapped tip and each missing or non-original part apply flat, unclamped factors.
            // Two missing parts give 0.75 × 0.75 = 0.5625.
            if (repair.Snapped) f *= 1f - SnappedTipPricePenalty;
            for (int i = 0; i < repair.MissingParts; i++) f *= 1f - MissingPartPricePenalty;
            for (int i = 0; i < repair.NonOriginalParts; i++) f *= 1f - NonOriginalPricePenalty;
            f *= Mathf.Clamp01(1f - PoorFitPricePenalty * repair.FitShortfall);
            return Mathf.Clamp01(f);
        }

        /// <summary>Repair score 0..100: edge damage, material loss and the handle's faults cost points.</summary>
        public static float RepairScore(KnifeState k)
        {
            if (k == null) return 0f;
            // Each call to Inspect is separate; nothing is cached between ConditionFactor,
            // RepairScore and ConditionNoteKey.
            var repair = RepairModel.Inspect(k);
            // Chip depth weighs heaviest at 150 points per unit of average depth. Material loss
            // and back-bevel damage are clamped to 0..1, but chip depth and scratch average are
            // not.
            float edge = 150f * k.AverageChipDepth()
                         + 100f * Mathf.Clamp01(k.MaterialLoss)
                         + 50f * k.AverageScratch()
                         + 40f * Mathf.Clamp01(k.BackBevelDamage);
            // Forced repairs cost ForcedRepairPenalty each, but never more than
            // ForcedRepairPenaltyMax in total.
            float handle = RepairStiffPoints * repair.Stiffness
                           + Mathf.Min(RepairModel.ForcedRepairPenaltyMax, RepairModel.ForcedRepairPenalty * repair.ForcedCount)
                           + RepairLoosePoints * repair.AverageLoose
                           + RepairCrackPoints * repair.CrackCost
                           + RepairBendPoints * repair.Bend
                           + (repair.Snapped ? RepairSnappedPoints : 0f)
                           + RepairMissingPartPoints * repair.MissingParts
                           + RepairPoorFitPoints * repair.FitShortfall
                           + RepairNonOriginalPoints * repair.NonOriginalParts;
            // Edge and handle points can together exceed 100; the clamp keeps the score at 0
            // instead of going negative.
            return Mathf.Clamp(100f - edge - handle, 0f, 100f);
        }

        /// <summary>The note for what costs the most; on a visibly dirty knife only the dirt is named.
        /// Null when nothing costs enough to mention.</summary>
        public static string ConditionNoteKey(KnifeState k, ToolSet tools)
        {
            if (k == null) return null;
            string best = null;
            float worst = 0f;

            // On a dirty knife only the dirt is weighed, and the NoteMinPenalty floor is skipped.
            // Every fault above its threshold has a positive penalty, so this branch returns a
            // key.
            if (IsVisiblyDirty(k))
            {
                if (k.MudRemaining > DirtyMud) Pick(NoteMud, MudPricePenalty * Visible(k.MudRemaining), ref best, ref worst);
                if (k.RustRemaining > DirtyRust) Pick(NoteRust, RustPricePenalty * Visible(k.RustRemaining), ref best, ref worst);
                if (k.BloodStain > DirtyBlood) Pick(NoteBlood, BloodPricePenalty * Mathf.Clamp01(k.BloodStain), ref best, ref worst);
                if (k.HandleGrimeRemaining > DirtyHandle)
                    Pick(NoteHandleGrime, HandleGrimePricePenalty * Visible(k.HandleGrimeRemaining), ref best, ref worst);
                return best;
            }

            // Each penalty is computed with the same formula as ConditionFactor, so the note names
            // the term that cut the price most.
            Pick(NoteMud, MudPricePenalty * Visible(k.MudRemaining), ref best, ref worst);
            Pick(NoteRust, RustPricePenalty * Visible(k.RustRemaining), ref best, ref worst);
            Pick(NoteBlood, BloodPricePenalty * Mathf.Clamp01(k.BloodStain), ref best, ref worst);
            Pick(NoteTraces, TracePricePenalty * Mathf.Clamp01(k.RustTraces), ref best, ref worst);
            Pick(NoteCrossScratches, CrossScratchPricePenalty * Mathf.Clamp01(k.CrossScratches), ref best, ref worst);
            Pick(NoteFlankScratches, FlankScratchPricePenalty * Mathf.Clamp01(k.AverageScratch()), ref best, ref worst);
            Pick(NoteHandleGrime, HandleGrimePricePenalty * Visible(k.HandleGrimeRemaining), ref best, ref worst);
            Pick(NoteHandleScratches, HandleScratchPricePenalty * Mathf.Clamp01(k.HandleScratches), ref best, ref worst);

            var repair = RepairModel.Inspect(k);
            Pick(NoteStiff, StiffPricePenalty * repair.Stiffness, ref best, ref worst);
            Pick(NoteLoose, LoosePricePenalty * repair.MaxLoose, ref best, ref worst);
            Pick(NoteCrack, CrackPricePenalty * repair.CrackCost, ref best, ref worst);
            Pick(NoteBentTip, BentTipPricePenalty * repair.Bend, ref best, ref worst);
            // A snapped tip competes with its flat 0.45, which beats most scaled penalties.
            if (repair.Snapped) Pick(NoteBrokenTip, SnappedTipPricePenalty, ref best, ref worst);
            if (repair.MissingParts > 0)
                Pick(NoteMissingPart, MissingPartPricePenalty * repair.MissingParts, ref best, ref worst);
            // Poor fit is weighed only together with non-original parts. A shortfall on a knife
            // with no non-original parts is never named.
            if (repair.NonOriginalParts > 0)
                Pick(NoteNotOriginal, NonOriginalPricePenalty * repair.NonOriginalParts + PoorFitPricePenalty * repair.FitShortfall,
                     ref best, ref worst);

            return worst >= NoteMinPenalty ? best : null;
        }

        /// <summary>
        /// The strict comparison keeps the earlier key on a tie, so the call order above settles
        /// equal penalties.
        /// </summary>
        static void Pick(string key, float penalty, ref string best, ref float worst)
        {
            if (penalty > worst)
            {
                worst = penalty;
                best = key;
            }
        }

        /// <summary>
        /// For a null knife only the two multipliers are set, to the minimum; every score stays 0.
        /// </summary>
        public static KnifeRating Evaluate(KnifeState k, ToolSet tools)
        {
            var r = default(KnifeRating);
            if (k == null)
            {
                r.QualityMultiplier = MinMultiplier;
                r.BaseMultiplier = MinMultiplier;
                return r;
            }

            float cap = tools != null ? tools.SharpnessCap : ToolSet.CapLevel1;
            var def = k.Definition;
            r.Cleanliness = CleaningModel.CleanlinessScore(k);
            r.Repair = RepairScore(k);

            // an uneven edge scores below its average
            float avg = k.EffectiveSharpness(cap);
            // Spread is the root-mean-square deviation of the segments from avg. If every segment
            // sits 10 away from avg, spread is 10 and Sharpness is avg - 5.
            float sumSq = 0f;
            for (int i = 0; i < KnifeState.SegmentCount; i++)
            {
                float d = k.SegmentEffectiveSharpness(i, cap) - avg;
                sumSq += d * d;
            }
            float spread = Mathf.Sqrt(sumSq / KnifeState.SegmentCount);
            r.Sharpness = Mathf.Clamp(avg - 0.5f * spread, 0f, 100f);

            // Average angle error up to 1.5 is free; each unit beyond it costs 3 symmetry points.
            float anglePenalty = 3f * Mathf.Max(0f, k.AverageAngleError() - 1.5f);
            int strokes = k.StrokesLeft + k.StrokesRight;
            // Single-bevel knives are judged on back-bevel damage instead of stroke balance. An
            // unworked one starts from 50 rather than 100.
            if (def.SingleBevel)
            {
                float start = strokes == 0 ? 50f : 100f;
                r.Symmetry = Mathf.Clamp(start - 100f * Mathf.Clamp01(k.BackBevelDamage) - anglePenalty, 0f, 100f);
            }
            else if (strokes == 0)
            {
                // A double-bevel knife with no strokes gets a neutral 50 instead of dividing by
                // zero.
                r.Symmetry = 50f;
            }
            else
            {
                // Example: 30 left and 10 right strokes give 20 / 40 = 0.5, so symmetry is 100 -
                // 60 = 40 before the angle penalty.
                float imbalance = (float)Mathf.Abs(k.StrokesLeft - k.StrokesRight) / strokes;
                r.Symmetry = Mathf.Clamp(100f - 120f * imbalance - anglePenalty, 0f, 100f);
            }

            r.Overall = (r.Cleanliness + r.Repair + r.Sharpness + r.Symmetry) * 0.25f;
            r.RustTraces = 100f * Mathf.Clamp01(k.RustTraces);
            // Cross scratches and the flank scratch average are added, then clamped to 0..1, and
            // shown as 0..100.
            r.Scratches = 100f * Mathf.Clamp01(Mathf.Clamp01(k.CrossScratches) + k.AverageScratch());
            r.BaseMultiplier = MultiplierFromOverall(r.Overall);
            r.ConditionFactor = ConditionFactor(k);
            r.PriceCapped = IsVisiblyDirty(k);

            // Example: Overall 75 gives base 1.75, and condition 0.5 gives 0.875. If dirty, the
            // cap of 1 would not bind. A condition of 0 still ends at the 0.3 floor.
            float multiplier = r.BaseMultiplier * r.ConditionFactor;
            if (r.PriceCapped) multiplier = Mathf.Min(multiplier, DirtyMaxMultiplier);
            r.QualityMultiplier = Mathf.Clamp(multiplier, MinMultiplier, MaxMultiplier);
            return r;
        }

        /// <summary>0..50 overall maps to 0.3..1, 50..100 to 1..2.5.</summary>
        public static float MultiplierFromOverall(float overall)
        {
            // Two linear pieces meet at 1.0 for Overall 50. For example, 25 maps to 0.3 + 0.35 =
            // 0.65, and 75 maps to 1 + 0.75 = 1.75.
            float o = Mathf.Clamp(overall, 0f, 100f);
            if (o <= 50f) return MinMultiplier + 0.7f * (o / 50f);
            return AverageMultiplier + 1.5f * ((o - 50f) / 50f);
        }
    }
}
