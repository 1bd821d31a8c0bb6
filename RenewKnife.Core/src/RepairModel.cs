/*
 * Simulates the hands-on repair of a knife before sharpening: freeing a stiff folding mechanism
 * with oil and joint work, tightening rivets and gluing handle cracks with hammer taps,
 * straightening a bent tip, and buying or making missing parts. Each action method clamps its
 * inputs, changes the KnifeState directly and returns a result object that carries a localization
 * message key. Random outcomes such as chips, snapped tips and cracked scales come from a
 * caller-supplied System.Random, or from one seeded with the knife seed plus a per-action salt
 * when none is given. Inspect, Tasks and SharpenBlockers judge the current state against the
 * shared threshold constants, so they reflect whatever the action methods have done so far.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Core
{
    public static class RepairModel
    {
        /// <summary>
        /// Completion and blocking thresholds shared by the action methods, Inspect, Tasks and
        /// SharpenBlockers; stiffness, looseness and bend all use a 0..1 scale, and bend is also
        /// signed.
        /// </summary>
        public const float StiffFreeLimit = 0.15f;
        public const float TightLimit = 0.10f;
        public const float LooseBlockLimit = 0.60f;
        public const float StraightLimit = 0.05f;
        public const float BentBlockLimit = 0.35f;
        public const float CrackGlueDone = 0.95f;
        /// <summary>
        /// Converts a TipBend of 1 to 12 degrees in TipBendDegrees.
        /// </summary>
        public const float MaxBendDegrees = 12f;

        /// <summary>
        /// With a fully oiled pivot, joint work loosens 0.0025 stiffness per degree; a dry pivot
        /// works at DryWorkFactor of that rate.
        /// </summary>
        public const float LoosenPerDegree = 0.0025f;
        public const float DryWorkFactor = 0.15f;
        public const float OilUsePerDegree = 0.0006f;
        /// <summary>
        /// The safe force ramps from SafeForceDry to SafeForceOiled as the pivot is oiled, and any
        /// force above it counts as forcing.
        /// </summary>
        public const float SafeForceDry = 0.35f;
        public const float SafeForceOiled = 0.85f;
        public const float ForceLoosen = 0.25f;
        public const float ForcedRepairPenalty = 6f;
        public const float ForcedRepairPenaltyMax = 18f;

        /// <summary>
        /// A tap at FullTapForce or harder removes the whole TightenPerTap from one rivet;
        /// CrackRamp is how far above the handle's safe force a crack becomes certain.
        /// </summary>
        public const float TightenPerTap = 0.12f;
        public const float FullTapForce = 0.5f;
        public const float CrackRamp = 0.15f;

        /// <summary>
        /// A tap at IdealTipForce straightens by the full StraightenPerTap; snapping starts above
        /// SnapForce and is certain SnapRamp above it.
        /// </summary>
        public const float StraightenPerTap = 0.10f;
        public const float IdealTipForce = 0.45f;
        public const float SnapForce = 0.7f;
        public const float SnapRamp = 0.25f;
        public const float FatiguePerTap = 0.05f;

        /// <summary>
        /// A made part's quality is MadePartBaseQuality plus up to MadePartCraftQuality for craft,
        /// so it ranges from 0.5 to 0.85, against 1 for a bought original; it costs
        /// MadePartCostShare of the original price.
        /// </summary>
        public const float MadePartBaseQuality = 0.5f;
        public const float MadePartCraftQuality = 0.35f;
        public const float MadePartCostShare = 0.3f;

        /// <summary>
        /// For a null knife this falls back to the first catalog entry, though most public methods
        /// return before they reach it with null.
        /// </summary>
        private static KnifeDefinition Def(KnifeState k)
        {
            return k == null ? KnifeCatalog.All[0] : k.Definition;
        }

        /// <summary>
        /// A passed generator is used unchanged, so callers control the sequence; otherwise a new
        /// one is seeded with Seed * 31 + salt, using 0 as the seed for a null knife, and each call
        /// site passes its own salt.
        /// </summary>
        private static System.Random Rng(System.Random rng, KnifeState k, int salt)
        {
            return rng != null ? rng : new System.Random((k != null ? k.Seed : 0) * 31 + salt);
        }

        /// <summary>
        /// Stiffness at or below StiffFreeLimit opens fully, because 1 - 0.15 equals
        /// the 0.85 divisor. Stiffness 0.575 gives 0.425 / 0.85 = 0.5. Non-folding knives count as
        /// open, and an automatic missing its button cannot open.
        /// </summary>
        public static float Open01(KnifeState k)
        {
            if (k == null) return 1f;
            KnifeDefinition def = Def(k);
            if (!def.Folding) return 1f;
            if (def.Automatic && k.IsPartMissing(KnifePartKind.Button)) return 0f;
            return Mathf.Clamp01((1f - Mathf.Clamp01(k.MechanismStiffness)) / 0.85f);
        }

        public static bool OpensFully(KnifeState k)
        {
            // The 0.999 threshold absorbs float rounding in the division, so stiffness at
            // StiffFreeLimit still counts as fully open.
            return Open01(k) >= 0.999f;
        }

        public static bool SnapsOpen(KnifeState k)
        {
            // Only automatics snap open, and only when fully open, so a missing button or any
            // leftover stiffness stops it.
            if (k == null || !Def(k).Automatic) return false;
            return OpensFully(k);
        }

        public static float SafeJointForce(KnifeState k)
        {
            if (k == null) return 1f;
            // Once the mechanism is free, any force is safe; otherwise, for example, oil 0.5 gives
            // a safe force of 0.6.
            if (k.MechanismStiffness <= StiffFreeLimit) return 1f;
            return Mathf.Lerp(SafeForceDry, SafeForceOiled, Mathf.Clamp01(k.PivotOil));
        }

        public static bool ApplyOil(KnifeState k, ToolSet tools, float amount)
        {
            if (k == null || tools == null || !tools.Has(ShopItemId.Oil)) return false;
            if (!Def(k).Folding) return false;
            // The negated comparison rejects NaN as well as zero and negative amounts, and oil
            // saturates at 1.
            if (!(amount > 0f)) return false;
            k.PivotOil = Mathf.Clamp01(k.PivotOil + amount);
            return true;
        }

        /// <summary>
        /// Loosening scales with the angle travelled and with the oil; forcing beyond
        /// SafeJointForce adds extra loosening but risks a chipped edge or a snapped tip, and oil
        /// is used up by the travel afterward.
        /// </summary>
        public static JointWorkResult WorkJoint(KnifeState k, float degreesTravelled, float force01, System.Random rng)
        {
            JointWorkResult r = new JointWorkResult();
            // Knives that cannot be worked report fully open and blocked; an automatic with no
            // button reports closed, with the needbutton key.
            if (k == null) { r.Open01 = 1f; r.Blocked = true; return r; }
            KnifeDefinition def = Def(k);
            if (!def.Folding) { r.Open01 = 1f; r.Blocked = true; return r; }
            if (def.Automatic && k.IsPartMissing(KnifePartKind.Button))
            {
                r.Open01 = 0f; r.Blocked = true; r.Stiffness = k.MechanismStiffness;
                r.MessageKey = "repair.msg.needbutton";
                return r;
            }
            // Travel is limited to one full turn and force to 0..1, and NaN inputs count as zero.
            float deg = Mathf.Clamp(float.IsNaN(degreesTravelled) ? 0f : degreesTravelled, 0f, 360f);
            float force = Mathf.Clamp01(float.IsNaN(force01) ? 0f : force01);
            float oil = Mathf.Clamp01(k.PivotOil);
            float stiff = Mathf.Clamp01(k.MechanismStiffness);

            // Example: 90 degrees on a dry pivot loosens 90 * 0.0025 * 0.15 = 0.03375; on a fully
            // oiled pivot it loosens 0.225.
            float loosen = deg * LoosenPerDegree * (DryWorkFactor + (1f - DryWorkFactor) * oil);
            float safe = SafeJointForce(k);
            // Forcing is judged against the stiffness before this call's loosening.
            bool forced = stiff > StiffFreeLimit && force > safe;
            if (forced)
            {
                // Example: on a dry pivot, force 0.6 gives over 0.25 and adds 0.0625 loosening; at
                // stiffness 0.5 the chance of damage is 0.5 * (0.4 + 0.6 * 0.5) = 0.35.
                float over = force - safe;
                loosen += over * ForceLoosen;
                k.ForcedCount++;
                r.Forced = true;
                r.MessageKey = "repair.msg.forced";
                // ForcedCount is raised first, so without a passed generator each forced move
                // seeds a different sequence.
                System.Random fr = Rng(rng, k, 101 + k.ForcedCount);
                double chance = Mathf.Clamp01(over * 2f) * (0.4f + 0.6f * stiff);
                if (fr.NextDouble() < chance)
                {
                    // About 30% of damaging outcomes snap the tip, and a tip that is already
                    // snapped always gets a chip instead; either result replaces the forced
                    // message.
                    if (!k.TipSnapped && fr.NextDouble() < 0.30)
                    {
                        SnapTip(k, 0.06f);
                        r.TipBroken = true;
                        r.MessageKey = "repair.msg.snapped";
                    }
                    else
                    {
                        ChipNearTip(k, fr);
                        r.EdgeChipped = true;
                        r.MessageKey = "repair.msg.chipped";
                    }
                }
            }

            // Stiffness and oil are written only after forcing has been judged; oil drops by
            // 0.0006 per degree, so 90 degrees use 0.054.
            k.MechanismStiffness = Mathf.Max(0f, stiff - loosen);
            k.PivotOil = Mathf.Max(0f, oil - deg * OilUsePerDegree);

            r.Stiffness = k.MechanismStiffness;
            r.Open01 = Open01(k);
            // The free message is given only on the call that crosses StiffFreeLimit, and only
            // when no forcing message was set.
            if (r.MessageKey == null && stiff > StiffFreeLimit && k.MechanismStiffness <= StiffFreeLimit)
                r.MessageKey = "repair.msg.free";
            return r;
        }

        /// <summary>
        /// Picks a segment among the last six of the edge, chips it to depth 0.4 and each neighbour
        /// to 0.2, and takes 15 sharpness off all three; ChipDepth only grows, sharpness stops at
        /// 0, and the bounds check skips a neighbour past the end.
        /// </summary>
        private static void ChipNearTip(KnifeState k, System.Random r)
        {
            if (k.Edge == null) return;
            int idx = EdgeMath.SegmentCount - 6 + r.Next(6);
            for (int i = idx - 1; i <= idx + 1; i++)
            {
                if (i >= 0 && i < k.Edge.Length && k.Edge[i] != null)
                {
                    k.Edge[i].ChipDepth = Mathf.Max(k.Edge[i].ChipDepth, i == idx ? 0.4f : 0.2f);
                    k.Edge[i].Sharpness = Mathf.Max(0f, k.Edge[i].Sharpness - 15f);
                }
            }
        }

        /// <summary>
        /// TipLost keeps the larger of the old and new loss, and half of this loss is added to
        /// MaterialLoss, so 0.06 adds 0.03.
        /// </summary>
        private static void SnapTip(KnifeState k, float loss)
        {
            k.TipSnapped = true;
            k.TipLost = Mathf.Clamp01(Mathf.Max(k.TipLost, loss));
            k.TipBend = 0f;
            k.MaterialLoss = Mathf.Clamp01(k.MaterialLoss + 0.5f * loss);
        }

        /// <summary>
        /// The default of 2 is above any clamped force, so other materials never crack.
        /// </summary>
        public static float SafeTapForce(HandleMaterial m)
        {
            switch (m)
            {
                case HandleMaterial.Antler:  return 0.50f;
                case HandleMaterial.Bone:    return 0.50f;
                case HandleMaterial.Horn:    return 0.55f;
                case HandleMaterial.Wood:    return 0.60f;
                case HandleMaterial.Plastic: return 0.90f;
                default:                     return 2.00f;
            }
        }

        /// <summary>
        /// Tightens one rivet with a hammer tap and then, if the force was above the handle
        /// material's safe value, may crack the handle scale; a bad rivet index sets Invalid.
        /// </summary>
        public static RivetTapResult TapRivet(KnifeState k, ToolSet tools, int rivet, float force01, System.Random rng)
        {
            RivetTapResult r = new RivetTapResult();
            if (tools == null || !tools.Has(ShopItemId.Hammer))
            { r.NoTool = true; r.MessageKey = "repair.msg.needhammer"; return r; }
            if (k == null || k.RivetLooseness == null || rivet < 0 || rivet >= k.RivetLooseness.Length)
            { r.Invalid = true; return r; }

            float f = Mathf.Clamp01(float.IsNaN(force01) ? 0f : force01);
            float ls = Mathf.Clamp01(k.RivetLooseness[rivet]);
            // Example: force 0.25 removes 0.12 * 0.5 = 0.06 looseness, and force 0.5 or more
            // removes 0.12; the tightening applies even when the tap cracks the handle.
            ls = Mathf.Max(0f, ls - TightenPerTap * Mathf.Clamp01(f / FullTapForce));
            k.RivetLooseness[rivet] = ls;

            float safe = SafeTapForce(Def(k).HandleMaterial);
            if (f > safe)
            {
                System.Random cr = Rng(rng, k, 211 + rivet);
                // Example with wood, whose safe force is 0.6: force 0.675 gives a chance of 0.5,
                // and force 0.75 makes the crack certain.
                double chance = Mathf.Clamp01((f - safe) / CrackRamp);
                if (cr.NextDouble() < chance)
                {
                    // Severity is the excess over the safe force as a share of the room left up to
                    // full force, with the room floored at 0.05; wood struck at 0.75 gives 0.375,
                    // so a fresh crack becomes 0.4 + 0.075 = 0.475.
                    float severity = (f - safe) / Mathf.Max(0.05f, 1f - safe);
                    k.ScaleCrack = Mathf.Clamp01(Mathf.Max(k.ScaleCrack, 0.40f) + 0.2f * Mathf.Clamp01(severity));
                    k.CrackFromPlayer = true;
                    // A new crack caps existing glue at half, so the GlueCrack task needs more
                    // glue before it is done again.
                    k.CrackGlued = Mathf.Min(k.CrackGlued, 0.5f);
                    r.Cracked = true;
                    r.MessageKey = "repair.msg.cracked";
                }
            }
            r.Looseness = ls;
            // The tight message is used only when no crack message took its place.
            r.Tight = ls <= TightLimit;
            if (r.MessageKey == null && r.Tight) r.MessageKey = "repair.msg.tight";
            return r;
        }

        /// <summary>
        /// Needs the rivet kit and an existing crack; glue builds up to 1, and the task counts as
        /// done at CrackGlueDone.
        /// </summary>
        public static bool GlueCrack(KnifeState k, ToolSet tools, float amount)
        {
            if (k == null || tools == null || !tools.Has(ShopItemId.RivetKit)) return false;
            if (k.ScaleCrack <= 0.001f || !(amount > 0f)) return false;
            k.CrackGlued = Mathf.Clamp01(k.CrackGlued + amount);
            return true;
        }

        public static float TipBendDegrees(KnifeState k)
        {
            return k == null ? 0f : Mathf.Clamp(k.TipBend, -1f, 1f) * MaxBendDegrees;
        }

        public static bool IsTipStraight(KnifeState k)
        {
            return k == null || Mathf.Abs(k.TipBend) <= StraightLimit;
        }

        /// <summary>
        /// Striking the right face moves TipBend negative and the other face moves it positive;
        /// every tap adds fatigue, and hard taps or a fatigued tip may snap it.
        /// </summary>
        public static TipTapResult TapTip(KnifeState k, ToolSet tools, BladeSide struckFace, float force01, System.Random rng)
        {
            TipTapResult r = new TipTapResult();
            if (tools == null || !tools.Has(ShopItemId.Hammer))
            { r.NoTool = true; r.MessageKey = "repair.msg.needhammer"; return r; }
            // A null knife gets an empty result, and a snapped tip reports straight without any
            // change.
            if (k == null) return r;
            if (k.TipSnapped) { r.Snapped = true; r.Straight = true; return r; }

            float f = Mathf.Clamp01(float.IsNaN(force01) ? 0f : force01);
            // Example: force 0.45 moves the bend by 0.10, and force 0.65 moves it by 0.10 * (1 +
            // 0.2 * 2.5) = 0.15, so hard taps overshoot more easily.
            float mag = StraightenPerTap * Mathf.Clamp01(f / IdealTipForce);
            if (f > IdealTipForce) mag *= 1f + (f - IdealTipForce) * 2.5f;

            float before = k.TipBend;
            float dir = struckFace == BladeSide.Right ? -1f : 1f;
            k.TipBend = Mathf.Clamp(before + dir * mag, -1f, 1f);
            // Overshot means a clearly bent tip was pushed past straight into a clear bend the
            // other way; Unity's Mathf.Sign returns 1 for zero.
            r.Overshot = Mathf.Abs(before) > StraightLimit &&
                         Mathf.Sign(before) != Mathf.Sign(k.TipBend) &&
                         Mathf.Abs(k.TipBend) > StraightLimit;

            // Fatigue grows with the square of the force, so force 0.65 adds about 0.021, plus
            // 0.05 for an overshoot; nothing here lowers it.
            k.TipFatigue += f * f * FatiguePerTap + (r.Overshot ? 0.05f : 0f);

            // Fatigue grows with every tap that can snap, so each such tap draws a different seeded
            // sequence.
            System.Random sr = Rng(rng, k, 307 + System.BitConverter.SingleToInt32Bits(k.TipFatigue));
            // The snap chance ramps from 0 at force 0.7 to 1 at 0.95, so 0.85 gives 0.6; once
            // fatigue passes 1, even light taps carry a chance of half their force.
            double fail = Mathf.Clamp01((f - SnapForce) / SnapRamp);
            if (k.TipFatigue > 1f) fail = Mathf.Max((float)fail, 0.5f * f);
            if (sr.NextDouble() < fail)
            {
                // A snapped tip loses between 0.08 and 0.12.
                SnapTip(k, 0.08f + 0.04f * (float)sr.NextDouble());
                r.Snapped = true;
                r.MessageKey = "repair.msg.snapped";
            }

            r.Bend = k.TipBend;
            r.Straight = Mathf.Abs(k.TipBend) <= StraightLimit;
            // The snap message takes precedence, then overshoot, then straight.
            if (r.MessageKey == null)
            {
                if (r.Overshot) r.MessageKey = "repair.msg.overshot";
                else if (r.Straight) r.MessageKey = "repair.msg.straight";
            }
            return r;
        }

        /// <summary>
        /// Unlisted kinds give a factor of 0, which leaves only the price floor of
        /// OriginalPartPrice.
        /// </summary>
        public static float PartPriceFactor(KnifePartKind part)
        {
            switch (part)
            {
                case KnifePartKind.Brush:       return 0.12f;
                case KnifePartKind.HandleScale: return 0.18f;
                case KnifePartKind.Guard:       return 0.14f;
                case KnifePartKind.LockRing:    return 0.12f;
                case KnifePartKind.Button:      return 0.10f;
                case KnifePartKind.Rivet:       return 0.02f;
                default:                        return 0f;
            }
        }

        public static int OriginalPartPrice(KnifeDefinition def, KnifePartKind part)
        {
            if (def == null || part == KnifePartKind.None) return 0;
            // The result comes from FleaMarket.RoundTo5 and is never below 15.
            return Mathf.Max(15, FleaMarket.RoundTo5(def.BasePrice * PartPriceFactor(part)));
        }

        public static int ReplacementPartCost(KnifeDefinition def, KnifePartKind part)
        {
            if (def == null || part == KnifePartKind.None) return 0;
            // A made part costs 30% of the original part's price, goes through the same rounding
            // and is never below 5.
            return Mathf.Max(5, FleaMarket.RoundTo5(OriginalPartPrice(def, part) * MadePartCostShare));
        }

        public static bool NeedsPart(KnifeState k, KnifePartKind part)
        {
            PartState ps = k != null ? k.GetPart(part) : null;
            // A part is needed only while it is missing and not yet bought or made, which prevents
            // a second purchase of the same part.
            return ps != null && ps.Missing && !ps.Acquired;
        }

        public static bool BuyOriginalPart(PlayerProfile p, KnifeState k, KnifePartKind part)
        {
            // Buying needs no tools, and money is checked before it is taken, so a failed purchase
            // changes nothing.
            if (p == null || !NeedsPart(k, part)) return false;
            int cost = OriginalPartPrice(Def(k), part);
            if (p.Money < cost) return false;
            p.Money -= cost;
            p.TotalSpent += cost;
            PartState ps = k.GetPart(part);
            ps.Acquired = true; ps.Original = true; ps.Quality = 1f;
            return true;
        }

        public static bool MakeReplacementPart(PlayerProfile p, KnifeState k, KnifePartKind part, float craft01)
        {
            if (p == null || p.Tools == null || !p.Tools.Has(ShopItemId.File) || !NeedsPart(k, part)) return false;
            int cost = ReplacementPartCost(Def(k), part);
            if (p.Money < cost) return false;
            p.Money -= cost;
            p.TotalSpent += cost;
            PartState ps = k.GetPart(part);
            ps.Acquired = true; ps.Original = false;
            // Craft 1 gives quality 0.85, and craft 0 or NaN gives 0.5.
            ps.Quality = MadePartBaseQuality + MadePartCraftQuality * Mathf.Clamp01(float.IsNaN(craft01) ? 0f : craft01);
            return true;
        }

        /// <summary>
        /// Fit quality is seating times part quality, so seating 0.8 with a 0.85 made part gives
        /// 0.68; the method returns -1 when no part was acquired, and clearing Missing is what
        /// completes NeedsPart and the ReplacePart task.
        /// </summary>
        public static float FitPart(KnifeState k, KnifePartKind part, float seating01)
        {
            PartState ps = k != null ? k.GetPart(part) : null;
            if (ps == null || !ps.Acquired) return -1f;
            float s = Mathf.Clamp01(float.IsNaN(seating01) ? 0f : seating01);
            ps.FitQuality = Mathf.Clamp01(s * Mathf.Clamp01(ps.Quality));
            ps.Fitted = true;
            ps.Missing = false;
            return ps.FitQuality;
        }

        /// <summary>
        /// Only a missing lock ring or button blocks sharpening; other parts just add repair tasks.
        /// </summary>
        public static bool IsEssentialPart(KnifePartKind part)
        {
            return part == KnifePartKind.LockRing || part == KnifePartKind.Button;
        }

        /// <summary>
        /// Unrepaired covers stiffness, rivets, bend and missing parts only; the crack and fit
        /// quality are reported separately as CrackCost and FitShortfall.
        /// </summary>
        public static RepairStatus Inspect(KnifeState k)
        {
            RepairStatus r = new RepairStatus();
            if (k == null) return r;
            KnifeDefinition def = Def(k);
            r.Stiffness = def.Folding ? Mathf.Clamp01(k.MechanismStiffness) : 0f;
            r.ForcedCount = Mathf.Max(0, k.ForcedCount);
            r.MaxLoose = Mathf.Clamp01(k.MaxRivetLooseness());
            r.AverageLoose = Mathf.Clamp01(k.AverageRivetLooseness());
            // Full glue halves a crack's cost, so a crack of 0.4 that is fully glued costs 0.2.
            r.CrackCost = Mathf.Clamp01(k.ScaleCrack) * (1f - 0.5f * Mathf.Clamp01(k.CrackGlued));
            r.Bend = k.TipSnapped ? 0f : Mathf.Clamp01(Mathf.Abs(k.TipBend));
            r.Snapped = k.TipSnapped;
            if (k.Parts != null)
                for (int i = 0; i < k.Parts.Count; i++)
                {
                    PartState ps = k.Parts[i];
                    if (ps == null) continue;
                    // Missing parts are counted and skipped; only fitted parts add to the
                    // non-original count and to the shortfall, which sums 1 - FitQuality per part.
                    if (ps.Missing) { r.MissingParts++; continue; }
                    if (ps.Fitted)
                    {
                        if (!ps.Original) r.NonOriginalParts++;
                        r.FitShortfall += 1f - Mathf.Clamp01(ps.FitQuality);
                    }
                }
            r.Unrepaired = r.Stiffness > StiffFreeLimit || r.MaxLoose > TightLimit ||
                           r.Bend > StraightLimit || r.MissingParts > 0;
            return r;
        }

        /// <summary>
        /// A task is listed if the knife needed it at first or needs it now, so finished tasks stay
        /// listed as done, in the fixed order cleaning, parts, mechanism, rivets, crack, tip.
        /// </summary>
        public static List<RepairTask> Tasks(KnifeState k)
        {
            List<RepairTask> list = new List<RepairTask>();
            if (k == null) return list;
            KnifeDefinition def = Def(k);
            // Cleaning is listed above 0.02 grime but counts as done at 0.03 or less.
            if (k.InitialHandleGrime > 0.02f || k.HandleGrimeRemaining > 0.02f)
                list.Add(Task(RepairKind.CleanHandle, KnifePartKind.None, k.HandleGrimeRemaining <= 0.03f, false));
            if (k.Parts != null)
                for (int i = 0; i < k.Parts.Count; i++)
                {
                    PartState ps = k.Parts[i];
                    if (ps == null || !(ps.WasMissing || ps.Missing)) continue;
                    // Parts that were ever missing stay listed, and a missing lock ring or button
                    // blocks.
                    list.Add(Task(RepairKind.ReplacePart, ps.Kind, !ps.Missing, IsEssentialPart(ps.Kind)));
                }
            // An unfreed mechanism always blocks.
            if (def.Folding && (k.InitialMechanismStiffness > StiffFreeLimit || k.MechanismStiffness > StiffFreeLimit))
                list.Add(Task(RepairKind.FreeMechanism, KnifePartKind.None, OpensFully(k), true));
            // Loose rivets block only above LooseBlockLimit.
            if (k.InitialRivetLooseness > TightLimit || k.MaxRivetLooseness() > TightLimit)
                list.Add(Task(RepairKind.TightenRivets, KnifePartKind.Rivet, k.MaxRivetLooseness() <= TightLimit, k.MaxRivetLooseness() > LooseBlockLimit));
            if (k.ScaleCrack > 0.001f)
                list.Add(Task(RepairKind.GlueCrack, KnifePartKind.None, k.CrackGlued >= CrackGlueDone, false));
            // A snapped tip counts as straightened, and the tip blocks only when bent beyond
            // BentBlockLimit.
            if (Mathf.Abs(k.InitialTipBend) > StraightLimit || Mathf.Abs(k.TipBend) > StraightLimit)
                list.Add(Task(RepairKind.StraightenTip, KnifePartKind.None,
                              k.TipSnapped || Mathf.Abs(k.TipBend) <= StraightLimit,
                              Mathf.Abs(k.TipBend) > BentBlockLimit));
            return list;
        }

        private static RepairTask Task(RepairKind kind, KnifePartKind part, bool done, bool blocking)
        {
            // A finished task is never blocking.
            return new RepairTask { Kind = kind, Part = part, Done = done, Blocking = blocking && !done, LabelKey = CoreKeys.RepairTaskLabel(kind) };
        }

        /// <summary>
        /// Returns true when there are no tasks, which includes a null knife.
        /// </summary>
        public static bool AllTasksDone(KnifeState k)
        {
            List<RepairTask> ts = Tasks(k);
            for (int i = 0; i < ts.Count; i++)
                if (!ts[i].Done) return false;
            return true;
        }

        /// <summary>
        /// Adds at most one message key per kind, since the part loop stops at the first missing
        /// essential part; a snapped tip never blocks.
        /// </summary>
        public static List<string> SharpenBlockers(KnifeState k)
        {
            List<string> b = new List<string>();
            if (k == null) return b;
            KnifeDefinition def = Def(k);
            if (k.Parts != null)
                for (int i = 0; i < k.Parts.Count; i++)
                {
                    PartState ps = k.Parts[i];
                    if (ps != null && ps.Missing && IsEssentialPart(ps.Kind)) { b.Add("repair.block.part"); break; }
                }
            // For an automatic missing its button, this adds a mechanism blocker as well as the
            // part blocker, because Open01 is 0.
            if (def.Folding && !OpensFully(k)) b.Add("repair.block.mechanism");
            if (k.MaxRivetLooseness() > LooseBlockLimit) b.Add("repair.block.loose");
            if (!k.TipSnapped && Mathf.Abs(k.TipBend) > BentBlockLimit) b.Add("repair.block.bent");
            return b;
        }

        public static bool CanSharpen(KnifeState k)
        {
            return SharpenBlockers(k).Count == 0;
        }
    }
}
