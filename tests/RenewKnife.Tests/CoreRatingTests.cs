/*
 * Checks the sharpness tests and the sale rating on a chef's knife restored to a chosen even
 * sharpness. Paper and Tomato take the knife, a ToolSet and a third value, smoothness for paper
 * and pressure for tomato going by the named constants, and record a pass on the knife or remove
 * it. Rating turns the knife and tools into a multiplier, a price cap for dirt, a condition note
 * and a symmetry score from the stroke counts; Level1 owns nothing and Level2 owns the
 * DoubleStone.
 */
using System.Collections.Generic;
using RenewKnife.Core;
using Xunit;

namespace RenewKnife.Tests
{
    public class CoreRatingTests
    {
        static readonly ToolSet Level1 = new ToolSet();
        static readonly ToolSet Level2 = new ToolSet { Owned = new List<ShopItemId> { ShopItemId.DoubleStone } };

        /// <summary>A chef's knife with nothing left wrong, every segment at <paramref name="sharpness"/>.</summary>
        static KnifeState Restored(float sharpness)
        {
            // Seed 1 sets everything not reset below; 10 strokes on each side keep the edge
            // balanced for Symmetry.
            var k = KnifeFactory.Create(KnifeCatalog.Get("chef20"), Severity.Light, 1);
            k.MudRemaining = k.RustRemaining = k.RustTraces = k.BloodStain = 0f;
            k.HandleGrimeRemaining = 0f; k.ScaleCrack = 0f; k.TipBend = 0f;
            for (int i = 0; i < k.RivetLooseness.Length; i++) k.RivetLooseness[i] = 0f;
            foreach (var s in k.Edge) { s.Sharpness = sharpness; s.ChipDepth = 0f; }
            k.StrokesLeft = k.StrokesRight = 10;
            return k;
        }

        [Fact]
        public void PaperPassesOnAverageAndOneSnagButNotJerkyOrDull()
        {
            // An even edge at exactly PaperPassAverage passes, so reaching the average is enough.
            var k = Restored(SharpnessTests.PaperPassAverage);
            Assert.True(SharpnessTests.Paper(k, Level1, 1f).Passed);
            Assert.True(k.HasPassed(SharpnessTestKind.Paper));

            // Smoothness just under PaperMinSmoothness fails with the PaperJerky label on the same
            // edge that just passed.
            var jerky = SharpnessTests.Paper(k, Level1, SharpnessTests.PaperMinSmoothness - 0.01f);
            Assert.False(jerky.Passed);
            Assert.Equal(CoreKeys.PaperJerky, jerky.LabelKey);
            Assert.False(k.HasPassed(SharpnessTestKind.Paper)); // a failed run removes the pass

            k = Restored(SharpnessTests.PaperPassAverage + 2f);
            // One snag is tolerated while the average holds; a second, from a chip deeper than
            // PaperChipSnag, fails and reports two SnagPositions.
            k.Edge[3].Sharpness = SharpnessTests.PaperSnagBelow - 1f;
            Assert.True(SharpnessTests.Paper(k, Level1, 1f).Passed);
            k.Edge[10].ChipDepth = SharpnessTests.PaperChipSnag + 0.01f;
            var snagged = SharpnessTests.Paper(k, Level1, 1f);
            Assert.False(snagged.Passed);
            Assert.Equal(2, snagged.SnagPositions.Length);

            // Half a point under the average fails with the general paper fail label.
            var dull = SharpnessTests.Paper(Restored(SharpnessTests.PaperPassAverage - 0.5f), Level1, 1f);
            Assert.False(dull.Passed);
            Assert.Equal(CoreKeys.TestFail(SharpnessTestKind.Paper), dull.LabelKey);
            // A burr takes its penalty off the effective sharpness.
            k = Restored(SharpnessTests.PaperPassAverage);
            // A 0.2 burr on one side of every segment is enough to fail an edge sitting exactly at
            // the average.
            foreach (var s in k.Edge) s.BurrLeft = 0.2f;
            Assert.False(SharpnessTests.Paper(k, Level1, 1f).Passed);
        }

        [Fact]
        public void TomatoNeedsLevel2EdgeNoSnagAndLightPressure()
        {
            var p = PlayerProfile.NewGame();
            // Tomato stays locked until the profile's Tools own the DoubleStone, while Paper is
            // open from the start.
            Assert.False(SharpnessTests.IsUnlocked(SharpnessTestKind.Tomato, p));
            Assert.True(SharpnessTests.IsUnlocked(SharpnessTestKind.Paper, p));
            p.Tools = Level2;
            Assert.True(SharpnessTests.IsUnlocked(SharpnessTestKind.Tomato, p));

            var k = Restored(SharpnessTests.TomatoPassAverage + 1f);
            // Level 1 tools cap the edge at 60, below the tomato's average.
            Assert.False(SharpnessTests.Tomato(k, Level1, 0.1f).Passed);
            // With Level2 the knife passes at exactly TomatoMaxPressure, so the limit is
            // inclusive; 0.05 over fails with the TomatoPressure label.
            Assert.True(SharpnessTests.Tomato(k, Level2, SharpnessTests.TomatoMaxPressure).Passed);
            var pressed = SharpnessTests.Tomato(k, Level2, SharpnessTests.TomatoMaxPressure + 0.05f);
            Assert.False(pressed.Passed);
            Assert.Equal(CoreKeys.TomatoPressure, pressed.LabelKey);
            // One segment under TomatoSnagBelow fails even at light pressure: unlike paper, tomato
            // tolerates no snag.
            k.Edge[0].Sharpness = SharpnessTests.TomatoSnagBelow - 1f;
            Assert.False(SharpnessTests.Tomato(k, Level2, 0.1f).Passed);
        }

        [Fact]
        public void GradeMapsToMultiplierAndDirtCapsIt()
        {
            // Overall 0, 50 and 100 map to the minimum, average and maximum multipliers, to four
            // decimals.
            Assert.Equal(Rating.MinMultiplier, Rating.MultiplierFromOverall(0f), 4);
            Assert.Equal(Rating.AverageMultiplier, Rating.MultiplierFromOverall(50f), 4);
            Assert.Equal(Rating.MaxMultiplier, Rating.MultiplierFromOverall(100f), 4);

            // Sharpened to the level 2 cap and rated with Level2 tools, a clean knife gets no
            // price cap and no condition note.
            var k = Restored(ToolSet.CapLevel2);
            var r = Rating.Evaluate(k, Level2);
            Assert.True(r.QualityMultiplier > Rating.DirtyMaxMultiplier);
            Assert.False(r.PriceCapped);
            Assert.Null(Rating.ConditionNoteKey(k, Level2));

            // Mud just over DirtyMud turns the cap on and holds the multiplier at
            // DirtyMaxMultiplier or below.
            k.MudRemaining = Rating.DirtyMud + 0.01f;
            foreach (var s in k.Edge) s.Scratch = 1f; // flank scratches would cost more, but dirt is named first
            r = Rating.Evaluate(k, Level2);
            Assert.True(r.PriceCapped);
            Assert.True(r.QualityMultiplier <= Rating.DirtyMaxMultiplier);
            Assert.Equal(Rating.NoteMud, Rating.ConditionNoteKey(k, Level2)); // only the dirt is named

            // A heavy cleaver with a snapped tip and full mud and rust falls to MinMultiplier.
            var ruined = KnifeFactory.Create(KnifeCatalog.Get("cleaver"), Severity.Heavy, 2);
            ruined.TipSnapped = true; ruined.MudRemaining = ruined.RustRemaining = 1f;
            Assert.Equal(Rating.MinMultiplier, Rating.Evaluate(ruined, Level1).QualityMultiplier, 4);
        }

        [Fact]
        public void SymmetryFollowsTheStrokeBalance()
        {
            var k = Restored(50f);
            float balanced = Rating.Evaluate(k, Level1).Symmetry;
            // 30 strokes against 10 must score below the 10-and-10 balance.
            k.StrokesLeft = 30; k.StrokesRight = 10;
            float lopsided = Rating.Evaluate(k, Level1).Symmetry;
            k.StrokesLeft = k.StrokesRight = 0;
            Assert.True(balanced > lopsided);
            Assert.Equal(50f, Rating.Evaluate(k, Level1).Symmetry); // never sharpened
        }
    }
}
