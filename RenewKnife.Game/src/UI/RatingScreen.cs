/*
 * Builds the rating screen from the director's current knife and last rating. It lays out a card
 * with before/after snapshots, score bars with a repair breakdown, the overall score with a
 * verdict and notes, a list of passed tests, and two navigation buttons. Build reads all of this
 * from GameDirector in one pass. The static helpers RepairBreakdown, VerdictKey and ScoreRow turn
 * model values into localized text and coloured bars. Update polls the keyboard each frame and
 * sends the director to the auction phase, but only while the rating phase is active and no modal
 * is open.
 */
using System.Collections.Generic;
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using RenewKnife.Game.Flow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static RenewKnife.Game.UI.UIKit;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// Shows the finished knife's rating: before/after snapshots, the score breakdown, passed tests
    /// and a verdict line. Enter/Space moves on to the auction.
    /// </summary>
    public sealed class RatingScreen : UIScreen
    {
        protected override void Build()
        {
            GameDirector d = Director;
            // Nothing is built without a director and a current knife, so the screen stays empty
            // in that case.
            if (d == null || d.CurrentKnife == null) return;
            KnifeState knife = d.CurrentKnife;
            KnifeRating rating = d.LastRating;

            // The shade takes raycasts, so clicks on the dimmed area do not reach anything beneath
            // the overlay.
            FullScreenShade(transform, 0.45f).raycastTarget = true;
            RectTransform card = Card(transform, "Rating", 34, 16f);
            Place(card, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1560f, 0f));
            FitContent(card.gameObject, false, true);

            Label(card, Loc.Format("ui.rating.title", KnifeName(knife)), 40f, Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);

            RectTransform compare = Row(card, 40f, TextAnchor.MiddleCenter, false, 380f);
            Snapshot(compare, Loc.Get("ui.rating.before"), d.BeforeSnapshot);
            Snapshot(compare, Loc.Get("ui.rating.after"), d.AfterSnapshot);

            Divider(card, WithAlpha(BrassDark, 0.5f), 2f);

            RectTransform scoreSection = Row(card, 40f, TextAnchor.UpperLeft, false, -1f);
            RectTransform bars = Column(scoreSection, 12f, TextAnchor.UpperLeft);
            Size(bars, 820f, -1f);
            ScoreRow(bars, Loc.Get("ui.rating.cleanliness"), rating.Cleanliness);
            ScoreRow(bars, Loc.Get("ui.rating.repair"), rating.Repair);
            // A null breakdown means there was nothing to note and no repair phase was needed, so
            // no line is added under the repair bar.
            string breakdown = RepairBreakdown(knife, d.NeedsRepairPhase(knife));
            if (breakdown != null) Label(bars, breakdown, 22f, InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            ScoreRow(bars, Loc.Get("ui.rating.sharpness"), rating.Sharpness);
            ScoreRow(bars, Loc.Get("ui.rating.symmetry"), rating.Symmetry);
            // Rust traces are only mentioned when they exceed 1, which keeps negligible residue
            // off the screen.
            if (rating.RustTraces > 1f)
                Label(bars, Loc.Get("rating.rusttraces") + ": " + UIFormat.Score(rating.RustTraces) + " %", 23f, InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Normal);

            RectTransform verdict = Column(scoreSection, 6f, TextAnchor.UpperLeft);
            Size(verdict, 580f, -1f);
            Label(verdict, Loc.Get("ui.rating.overall"), 26f, InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            Label(verdict, UIFormat.Score(rating.Overall), 72f, BrassDark, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            Label(verdict, Loc.Format("ui.rating.multiplier", UIFormat.Dec(rating.QualityMultiplier, 2)), 26f, Ink, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            // The verdict grade uses a penalised score: Overall times ConditionFactor clamped to
            // 0..1, times 0.6 when the price is capped. For example, overall 90 with factor 0.8
            // gives 72 (verdict 3), but if capped it gives 43.2 (verdict 2).
            string grade = VerdictKey(rating.Overall * Mathf.Clamp01(rating.ConditionFactor) * (rating.PriceCapped ? 0.6f : 1f));
            Label(verdict, Loc.Get(grade), 23f, InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Italic);
            // Only one of the two notes is shown: a condition note wins over the price-capped
            // note. Tools are passed as null when there is no profile.
            string conditionNote = Rating.ConditionNoteKey(knife, d.Profile != null ? d.Profile.Tools : null);
            if (conditionNote != null) Label(verdict, Loc.Get(conditionNote), 23f, Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            else if (rating.PriceCapped) Label(verdict, Loc.Get("rating.pricecapped"), 23f, Ink, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            // The list defaults to the "none" text. Otherwise it is a header followed by one "-
            // label" line per passed test, in stored order.
            string tests = Loc.Get("ui.test.none");
            if (knife.PassedTests != null && knife.PassedTests.Count > 0)
            {
                tests = Loc.Get("ui.test.labels");
                for (int i = 0; i < knife.PassedTests.Count; ++i)
                    tests += "\n- " + TestLabel(knife.PassedTests[i]);
            }
            Label(verdict, tests, 23f, Ink, TextAlignmentOptions.TopLeft, FontStyles.Normal);

            RectTransform buttons = Row(card, 16f, TextAnchor.MiddleRight, false, 70f);
            Size(Button(buttons, Loc.Get("ui.rating.back"), () => d.BackToStone(), ButtonStyle.Secondary, 26f), 320f, 66f);
            // This button performs the same transition as the keyboard shortcut in Update.
            Size(Button(buttons, Loc.Get("ui.rating.toauction"), () => d.Go(GamePhase.Auction), ButtonStyle.Primary, 26f), 360f, 66f);
        }

        /// <summary>One line listing what held back the repair grade.</summary>
        private static string RepairBreakdown(KnifeState k, bool hadRepairs)
        {
            // Inspects the knife once, then adds one note for each problem past its threshold, in
            // a fixed order.
            RepairStatus r = RepairModel.Inspect(k);
            List<string> notes = new List<string>();
            if (r.Stiffness > RepairModel.StiffFreeLimit) notes.Add(Loc.Get(CoreKeys.Damage(DamageKind.StiffMechanism)));
            if (r.ForcedCount > 0) notes.Add(Loc.Format("ui.rating.repairs.forced", r.ForcedCount.ToString()));
            if (r.MaxLoose > RepairModel.TightLimit) notes.Add(Loc.Get(CoreKeys.Damage(DamageKind.LooseHandle)));
            if (k.ScaleCrack > 0.001f)
            {
                string crack = Loc.Get(CoreKeys.Damage(DamageKind.CrackedScale));
                // A cracked scale is still listed after gluing. It is only marked as glued once
                // CrackGlued reaches CrackGlueDone.
                notes.Add(k.CrackGlued >= RepairModel.CrackGlueDone ? Loc.Format("ui.damage.glued", crack) : crack);
            }
            if (r.Bend > RepairModel.StraightLimit) notes.Add(Loc.Get(CoreKeys.Damage(DamageKind.BentTip)));
            if (r.Snapped) notes.Add(Loc.Get(CoreKeys.Damage(DamageKind.BrokenTip)));
            if (r.MissingParts > 0) notes.Add(Loc.Get(CoreKeys.Damage(DamageKind.MissingPart)));
            if (r.NonOriginalParts > 0) notes.Add(Loc.Get("ui.rating.repairs.notoriginal"));
            if (r.FitShortfall > 0.15f) notes.Add(Loc.Get("ui.rating.repairs.poorfit"));
            if (k.HandleScratches > 0.1f) notes.Add(Loc.Get("ui.damage.handlescratches"));
            // With no notes, the "ok" line appears only if a repair phase took place. Otherwise
            // null tells Build to skip the line.
            if (notes.Count == 0) return hadRepairs ? Loc.Get("ui.rating.repairs.ok") : null;
            return Loc.Format("ui.rating.repairs", string.Join(" · ", notes.ToArray()));
        }

        /// <summary>
        /// The bands are 85 and up for verdict 4, 65 to below 85 for 3, 40 to below 65 for 2, and
        /// anything lower for 1. So 64.9 maps to verdict 2.
        /// </summary>
        private static string VerdictKey(float overall)
        {
            if (overall >= 85f) return "ui.rating.verdict.4";
            if (overall >= 65f) return "ui.rating.verdict.3";
            if (overall >= 40f) return "ui.rating.verdict.2";
            return "ui.rating.verdict.1";
        }

        /// <summary>
        /// Each snapshot is a fixed 726 by 380 column with a caption above a dark frame. The
        /// texture is inset 6 units on each side and ignores raycasts. A missing texture shows
        /// placeholder text instead.
        /// </summary>
        private void Snapshot(RectTransform parent, string caption, Texture2D tex)
        {
            RectTransform col = Column(parent, 6f, TextAnchor.UpperCenter);
            Size(col, 726f, 380f);
            Size(Label(col, caption, 26f, Ink, TextAlignmentOptions.Center, FontStyles.Bold), -1f, 36f);
            Image frame = Panel(col, "Frame", WoodDark, true);
            Size(frame, 726f, 338f);
            if (tex != null)
            {
                RectTransform shot = Rect("Shot", frame.rectTransform);
                Stretch(shot, 6f, 6f, 6f, 6f);
                RawImage img = shot.gameObject.AddComponent<RawImage>();
                img.texture = tex;
                img.raycastTarget = false;
            }
            else
            {
                var t = Label(frame.rectTransform, Loc.Get("ui.rating.nosnapshot"), 22f, TextMuted, TextAlignmentOptions.Center, FontStyles.Normal);
                Stretch(t.rectTransform, 20f, 20f, 20f, 20f);
            }
        }

        private static void ScoreRow(RectTransform parent, string name, float value)
        {
            RectTransform row = Row(parent, 16f, TextAnchor.MiddleLeft, false, 40f);
            Size(Label(row, name, 26f, Ink, TextAlignmentOptions.MidlineLeft, FontStyles.Normal), 300f, 40f);
            // The colour bands match VerdictKey's 65 and 40 cut-offs. Scores are read on a 0 to
            // 100 scale, so 72 fills the bar to 0.72 and is drawn in Good.
            ProgressBar bar = new ProgressBar(row, value >= 65f ? Good : (value >= 40f ? Brass : Bad), false);
            Size(bar.Root, 380f, 16f);
            bar.Set(value / 100f);
            Size(Label(row, UIFormat.Score(value), 26f, Ink, TextAlignmentOptions.MidlineRight, FontStyles.Bold), 80f, 40f);
        }

        private void Update()
        {
            // The phase check keeps the shortcut inert whenever the director is in any phase other
            // than Rating, even if this screen is still updating.
            if (JustShown || Root.IsModalOpen || Director == null || Director.Phase != GamePhase.Rating) return;
            var kb = UnityEngine.InputSystem.Keyboard.current;
            // With no keyboard device there is nothing to poll.
            if (kb == null) return;
            // Space, Enter or numpad Enter each play the click sound and then advance to the
            // auction.
            if (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame)
            {
                GameAudio.PlayOneShot("ui_click", 1f);
                Director.Go(GamePhase.Auction);
            }
        }
    }
}
