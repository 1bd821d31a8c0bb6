/*
 * Checks the working day held by a new profile's Day: the glove forgiving the first cut, the third
 * cut ending the day, the clock and tremor running down under Tick, and StartNextDay resetting the
 * day or making a new one. It then checks the CutRisk and CleaningModel formulas by comparing
 * rates with each other rather than with exact values. Each test builds its own profile, day or
 * knife.
 */
using System.Collections.Generic;
using RenewKnife.Core;
using Xunit;

namespace RenewKnife.Tests
{
    public class CoreDayTests
    {
        [Fact]
        public void TheGloveTakesTheFirstCutOfEachDay()
        {
            var day = PlayerProfile.NewGame().Day;
            // Owning LeatherGlove makes the first RegisterCut of a day come back ForgivenByGlove,
            // counting no cut and starting no tremor; GloveUsed then stops it forgiving a second
            // time that day.
            var tools = new ToolSet { Owned = new List<ShopItemId> { ShopItemId.LeatherGlove } };
            Assert.Equal(CutOutcome.ForgivenByGlove, day.RegisterCut(tools));
            Assert.True(day.GloveUsed);
            Assert.Equal(0, day.Cuts);
            Assert.Equal(0f, day.TremorSecondsLeft);
            Assert.Equal(CutOutcome.Bandaged, day.RegisterCut(tools));
            Assert.Equal(1, day.Cuts);

            // BeginNextDay clears GloveUsed, so the glove forgives the first cut of the new day
            // again.
            day.BeginNextDay();
            Assert.Equal(CutOutcome.ForgivenByGlove, day.RegisterCut(tools));
        }

        [Fact]
        public void TheThirdCutEndsTheDayAndEachCutShakesTheHand()
        {
            var day = PlayerProfile.NewGame().Day;
            // Without a glove each cut is Bandaged and starts a tremor, and a null ToolSet is
            // taken as no glove.
            Assert.Equal(CutOutcome.Bandaged, day.RegisterCut(new ToolSet()));
            Assert.True(day.TremorSecondsLeft > 0f);
            Assert.Equal(CutOutcome.Bandaged, day.RegisterCut(null));
            Assert.False(day.IsOver);
            // The third cut returns DayOver and sets IsOver while minutes are still left, so the
            // day can end before its clock does.
            Assert.Equal(CutOutcome.DayOver, day.RegisterCut(new ToolSet()));
            Assert.Equal(3, day.Cuts);
            Assert.True(day.IsOver);
            Assert.True(day.MinutesLeft > 0f);
        }

        [Fact]
        public void TheClockRunsOutAndTheNextDayStartsAfresh()
        {
            var p = PlayerProfile.NewGame();
            var day = p.Day;
            float full = day.MinutesLeft;
            // A new day holds 8 hours, that is 480 minutes.
            Assert.Equal(8f * 60f, full);
            // A cut first, so there is a tremor for Tick to run down.
            day.RegisterCut(null);
            float tremor = day.TremorSecondsLeft;

            day.Tick(10f);
            // perTen is how many game minutes 10 real seconds take; the test asks only that it is
            // positive and the same for each step.
            float perTen = full - day.MinutesLeft;
            Assert.True(perTen > 0f);
            Assert.Equal(tremor - 10f, day.TremorSecondsLeft, 3); // the tremor runs in real seconds
            day.Tick(10f);
            // A second 10 s tick must take the same amount again, to three decimals, so the clock
            // runs at a steady rate.
            Assert.Equal(2f * perTen, full - day.MinutesLeft, 3);
            Assert.False(day.IsOver);

            // A huge step stops both counters at zero instead of going negative, and an empty
            // clock ends the day.
            day.Tick(100000f);
            Assert.Equal(0f, day.MinutesLeft);
            Assert.Equal(0f, day.TremorSecondsLeft);
            Assert.True(day.IsOver);

            // GloveUsed is set by hand so the reset below can be seen to clear it.
            day.GloveUsed = true;
            p.StartNextDay();
            // StartNextDay reuses the same Day object, so the local day reference sees the new
            // number, the full clock, zero cuts and cleared flags.
            Assert.Equal(2, day.DayNumber);
            Assert.Equal(full, day.MinutesLeft);
            Assert.Equal(0, day.Cuts);
            Assert.False(day.GloveUsed || day.IsOver);

            // With Day set to null, StartNextDay must still produce a day, expected here as number
            // 2 with a full clock.
            p.Day = null;
            p.StartNextDay();
            Assert.Equal(2, p.Day.DayNumber);
            Assert.Equal(full, p.Day.MinutesLeft);
        }

        [Fact]
        public void CutRiskIsSmallAwayFromTheEdgeAndGrowsWithSharpnessJerkAndDirection()
        {
            // Going by the comparisons, risk rises with the first argument (0 dull, 1 sharp), with
            // the second (jerk) and with true in the third (cutting toward oneself), while false
            // in the fourth keeps it small though above zero.
            float stone = CutRisk.PerSecond(1f, 1f, true, false);
            Assert.True(0f < stone && stone < CutRisk.PerSecond(1f, 1f, true, true));
            float dull = CutRisk.PerSecond(0f, 0f, false, true);
            float sharp = CutRisk.PerSecond(1f, 0f, false, true);
            float jerky = CutRisk.PerSecond(1f, 1f, false, true);
            float toward = CutRisk.PerSecond(1f, 1f, true, true);
            // The chain is strict at every step, so each factor raises the risk on its own; only
            // the dull case may be zero.
            Assert.True(0f <= dull && dull < sharp && sharp < jerky && jerky < toward);
            Assert.True(toward * 0.1f < 1f); // a probability even at a 0.1 s step
        }

        [Fact]
        public void CleaningToolsKeepToTheirWork()
        {
            // Rates are compared at one third argument, 0.5, except in the last RemovalRate check,
            // which raises it from 0 to 1 and expects more mud removed.
            float p = 0.5f;
            Assert.True(CleaningModel.RemovalRate(CleaningTool.WaterBrush, DamageKind.Mud, p)
                        > CleaningModel.RemovalRate(CleaningTool.Sand, DamageKind.Mud, p));
            // The water brush and the rag take off no surface rust at all.
            Assert.Equal(0f, CleaningModel.RemovalRate(CleaningTool.WaterBrush, DamageKind.SurfaceRust, p));
            Assert.Equal(0f, CleaningModel.RemovalRate(CleaningTool.Rag, DamageKind.SurfaceRust, p));
            foreach (var t in new[] { CleaningTool.Sand, CleaningTool.SteelWool, CleaningTool.Sandpaper })
            {
                // The abrasives are well over 1.5x better at rust than at mud, so the mud-first hint shows.
                Assert.True(CleaningModel.RemovalRate(t, DamageKind.SurfaceRust, p) > 1.5f * CleaningModel.RemovalRate(t, DamageKind.Mud, p));
                // Each abrasive also polishes, makes cross scratches when the second argument is 0
                // but none at 1, and scratches a wooden handle but not a metal one.
                Assert.True(CleaningModel.PolishRate(t) > 0f);
                Assert.True(CleaningModel.CrossScratchRate(t, 0f) > 0f);
                Assert.Equal(0f, CleaningModel.CrossScratchRate(t, 1f));
                Assert.True(CleaningModel.HandleScratchRate(t, HandleMaterial.Wood) > 0f);
                Assert.Equal(0f, CleaningModel.HandleScratchRate(t, HandleMaterial.Metal));
            }
            Assert.True(CleaningModel.RemovalRate(CleaningTool.Sandpaper, DamageKind.SurfaceRust, p)
                        > CleaningModel.RemovalRate(CleaningTool.Sand, DamageKind.SurfaceRust, p));
            // The rag leaves a wooden handle unscratched.
            Assert.Equal(0f, CleaningModel.HandleScratchRate(CleaningTool.Rag, HandleMaterial.Wood));
            Assert.True(CleaningModel.RemovalRate(CleaningTool.WaterBrush, DamageKind.Mud, 1f)
                        > CleaningModel.RemovalRate(CleaningTool.WaterBrush, DamageKind.Mud, 0f));

            // Handle cleaning depends on the knife's HandleGrime kind: spirit must beat the rag
            // more than three times on grease, the water brush does nothing to grease, and on
            // dried dirt no tool beats the rag.
            var greasy = new KnifeState { HandleGrime = HandleGrimeKind.Grease };
            var dirty = new KnifeState { HandleGrime = HandleGrimeKind.DriedDirt };
            Assert.True(CleaningModel.HandleRemovalRate(CleaningTool.Spirit, greasy, p) > 3f * CleaningModel.HandleRemovalRate(CleaningTool.Rag, greasy, p));
            Assert.Equal(0f, CleaningModel.HandleRemovalRate(CleaningTool.WaterBrush, greasy, p));
            foreach (CleaningTool t in System.Enum.GetValues(typeof(CleaningTool)))
                Assert.True(CleaningModel.HandleRemovalRate(CleaningTool.Rag, dirty, p) >= CleaningModel.HandleRemovalRate(t, dirty, p));

            // A default KnifeState scores 100, and mud, rust, handle grime and cross scratches all
            // at 1 take it down to 0.
            var k = new KnifeState();
            Assert.Equal(100f, CleaningModel.CleanlinessScore(k));
            k.MudRemaining = 1f; k.RustRemaining = 1f; k.HandleGrimeRemaining = 1f; k.CrossScratches = 1f;
            Assert.Equal(0f, CleaningModel.CleanlinessScore(k));
        }
    }
}
