/*
 * Plays the sharpening stone and the paper and tomato tests with the pointer, using world points
 * that GameJob.OnScreen turns into screen positions frame by frame. Begin finds a paring knife
 * whose only repair task clears once its handle grime is zeroed, puts it on the bench and moves on
 * to the stone. Stroke drags the grip across the active stone's pad. Cut holds a grab point and
 * follows a displacement over time until the director reports a test result. Paper and Tomato are
 * Cut with fixed paths, and each test reads the director's state or the screen afterwards.
 */
using System;
using System.Linq;
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.UI;
using RenewKnife.Game.Workbench;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

namespace RenewKnife.Tests
{
    /// <summary>Jobs of the stone and the sharpness tests, run as Play runs them.</summary>
    [Collection("Game")]
    public class SharpenJobTests
    {
        /// <summary>New game, then a washed paring knife whose only repair (the handle) is done, opened at the bench.</summary>
        static KnifeState Begin(float sharpness = -1f, bool strop = false)
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            var d = GameJob.Director;
            // Money is topped up by 450 before buying the strop, which raises the tools to level 2
            // and owns the second stone.
            if (strop) { d.Profile.Money += 450; Assert.True(d.BuyShopItem(ShopItemId.Strop)); }
            KnifeState k = null;
            // Seeds are tried from 1 upward, and the first knife whose tasks are all done once its
            // handle grime is zeroed is kept.
            for (int seed = 1; k == null; seed++)
            {
                var c = KnifeFactory.Create(KnifeCatalog.Get("paring"), Severity.Light, seed);
                c.HandleGrimeRemaining = 0f;
                if (RepairModel.AllTasksDone(c)) k = c;
            }
            k.MudRemaining = k.RustRemaining = 0f;
            // The default of -1 leaves the generated edge as it is; any value of 0 or more sets
            // every edge point to that sharpness with no chips.
            if (sharpness >= 0f) foreach (var e in k.Edge) { e.Sharpness = sharpness; e.ChipDepth = 0f; }
            d.Profile.Inventory.Add(k);
            d.StartWorkOn(k);
            GameJob.Click("ui.hud.next.repair");
            GameJob.Click("ui.hud.next.sharpen");
            Host.RunFor(1.5f);
            return k;
        }


        static void Move(Vector2 from, Vector2 to, float seconds)
        {
            // The frame count is the duration divided by the frame step, rounded. Because i starts
            // at 1, the first frame already moves, and the last frame lands exactly on the end
            // point; for example, 0.6 s at a step of 1/60 s gives 36 frames.
            int n = Mathf.RoundToInt(seconds / Host.FrameStep);
            for (int i = 1; i <= n; i++) { HostInput.SetMouse(Vector2.Lerp(from, to, i / (float)n)); Host.RunFrame(); }
        }

        /// <summary>One stroke along the stone (grip from +6.5 cm to -6.5 cm of the pad centre), pressing for `hold` seconds first.</summary>
        static void Stroke(float hold)
        {
            Vector3 c = GameJob.Director.Bench.ActiveStone.CenterWorld;
            // The two grip points lie 6.5 cm either side of the pad centre along world x, and the
            // stroke runs from the + side to the − side.
            Vector2 a = GameJob.OnScreen(c + new Vector3(0.065f, 0f, 0f)), b = GameJob.OnScreen(c - new Vector3(0.065f, 0f, 0f));
            // The pointer rests 0.2 s over the start point before the button goes down.
            HostInput.SetMouse(a); Host.RunFor(0.2f);
            HostInput.SetMouseButton(0, true); Host.RunFor(hold);
            Move(a, b, 0.6f);
            HostInput.SetMouseButton(0, false); Host.RunFrame();
        }

        static void Click(int button) { HostInput.SetMouseButton(button, true); Host.RunFrame(); HostInput.SetMouseButton(button, false); Host.RunFrame(); }

        /// <summary>Grabs the knife at a world point of its ready pose and moves the grab by displacement(t), frame by frame, until the test has a result.</summary>
        static TestResult Cut(Vector3 grab, Func<float, Vector3> displacement)
        {
            var d = GameJob.Director;
            Host.RunFor(1.5f);
            HostInput.SetMouse(GameJob.OnScreen(grab)); Host.RunFrame();
            HostInput.SetMouseButton(0, true);
            // The loop ends when a result appears or after 12 seconds of host time. After release
            // and 2 more seconds, the test must have stopped, and reading Value fails the test if
            // no result came.
            for (float t = 0f; d.LastTestResult == null && t < 12f; t += Host.FrameStep)
            {
                HostInput.SetMouse(GameJob.OnScreen(grab + displacement(t)));
                Host.RunFrame();
            }
            HostInput.SetMouseButton(0, false);
            Host.RunFor(2f);
            Assert.False(d.TestRunning);
            return d.LastTestResult.Value;
        }

        // The paper's ready pose puts the edge at (0, 1.125, -0.13); down 4 cm/s, then 3.7 cm/s drifting 1.2 cm/s toward the handle.
        // Each dip first lowers the edge 3 mm into the sheet, rests 1 s and pulls it back out.
        static TestResult Paper(bool jerky = false, int dips = 0) => Cut(new Vector3(0f, 1.125f, -0.13f), t =>
        {
            // During the dips, each 1.8 s period moves down at 8 cm/s for up to 0.6 s, holds, then
            // ramps back to zero over the last 0.15 s. For example, at t = 0.3 the offset is −2.4
            // cm, and at t = 1.725 the ramp factor is 0.5, giving −0.08 × 0.6 × 0.5 = −2.4 cm.
            if (t < 1.8f * dips) return new Vector3(0f, -0.08f * Mathf.Min(t % 1.8f, 0.6f) * Mathf.Clamp01((1.8f - t % 1.8f) / 0.15f), 0f);
            // The cut's own clock restarts at zero once all dips are done.
            t -= 1.8f * dips;
            // At t = 2.25 the edge is 1.25 × 0.04 + 1.0 × 0.037 = 8.7 cm down and has drifted 1.2
            // cm along x.
            float down = Mathf.Min(t, 1.25f) * 0.04f + Mathf.Max(0f, t - 1.25f) * 0.037f;
            // A jerky cut adds a swing of ±1.2 cm up and down at 9 rad/s on top of the steady
            // descent.
            if (jerky) down += 0.012f * Mathf.Sin(t * 9f);
            return new Vector3(Mathf.Max(0f, t - 1.25f) * 0.012f, -down, 0f);
        });

        // The tomato's ready pose puts the edge at (0, 0.8938, -0.13); down 3 cm/s to the skin, then sawing ±1 cm at 1 Hz while sinking `push` m/s.
        static TestResult Tomato(float push) => Cut(new Vector3(0f, 0.8938f, -0.13f), t =>
            new Vector3(t < 1.4f ? 0f : 0.01f * Mathf.Sin(2f * Mathf.PI * (t - 1.4f)),
                -(Mathf.Min(t, 1.4f) * 0.03f + Mathf.Max(0f, t - 1.4f) * push), 0f));


        [Fact]
        public void StrokesOnTheStoneSharpenTheWorkedFaceCountedPerSideWithWheelFlipStonesAndBothPressureModes()
        {
            var k = Begin(strop: true);
            var d = GameJob.Director;
            var ss = d.Sharpening;
            Assert.Equal(GamePhase.Sharpening, d.Phase);

            HostInput.Scroll(8); Host.RunFor(0.1f);
            // Eight scroll notches end at an aimed angle of 20°, and the angle help then reports
            // it as right.
            Assert.Equal(20f, ss.AimedAngleDeg);
            Assert.True(GameJob.Shows("ui.hud.anglehelp.ok"));
            HostInput.SetKey(Key.LeftShift, true); HostInput.Scroll(-4); Host.RunFrame(); HostInput.SetKey(Key.LeftShift, false);
            Assert.Equal(19f, ss.AimedAngleDeg);

            float before = k.AverageSharpness(100f);
            for (int i = 0; i < 12; i++) Stroke(0.5f);           // Hold: pressure grows while the button is held
            Host.RunFrame();
            // With no side change yet, the strokes land on StrokesRight, and the strokes line
            // shows "0", "12", with the left count first.
            Assert.Equal(12, k.StrokesRight);
            Assert.True(k.AverageSharpness(100f) > before + 1f);
            Assert.True(k.Edge.Max(e => e.BurrLeft) > 0f);       // the burr rises on the far face
            Assert.True(GameJob.ShowsText(Loc.Format("ui.hud.strokes", "0", "12")));
            Assert.True(GameJob.ShowsText(Loc.Format("ui.hud.burr", UIFormat.Percent01(ss.BurrProgress))));

            // A right click flips the knife to the left face before the strokes in Stroke pressure
            // mode.
            Click(1); Host.RunFor(0.5f);
            Assert.Equal(BladeSide.Left, ss.Side);
            Assert.True(GameJob.ShowsText(Loc.Format("ui.hud.side", Loc.Get("ui.side.left"))));
            GameSettings.SetPressureMode(PressureMode.Stroke);    // Stroke: pressure comes from leading the knife
            for (int i = 0; i < 6; i++) Stroke(0f);
            Assert.Equal(6, k.StrokesLeft);

            // Digit2 selects the second stone, which is the strop bought in Begin.
            GameJob.Press(Key.Digit2);
            Assert.Equal(StoneKind.Strop, d.SelectedStone);
            Assert.Equal(StoneKind.Strop, ss.Stone);

            // Back and Next move between cleaning, repair, sharpening and testing, and the same
            // knife stays on the bench throughout.
            GameJob.Click("ui.hud.back.repair");
            Assert.Equal(GamePhase.Repair, d.Phase);
            GameJob.Click("ui.hud.next.sharpen");
            GameJob.Click("ui.hud.back.clean");
            Assert.Equal(GamePhase.Cleaning, d.Phase);
            GameJob.Click("ui.hud.next.repair");
            GameJob.Click("ui.hud.next.sharpen");
            GameJob.Click("ui.hud.next.test");
            Assert.Equal(GamePhase.Testing, d.Phase);
        }

        [Fact]
        public void ASmoothCutThroughThePaperPassesAndLabelsTheKnifeAndCancelPutsItBack()
        {
            var k = Begin(sharpness: 55f);
            var d = GameJob.Director;
            GameJob.Click("ui.hud.next.test");
            GameJob.Click("ui.test.try");
            Assert.Equal(SharpnessTestKind.Paper, d.RunningTest);

            // The default path is smooth and steady, with no dips, so a sharpness of 55 passes.
            var r = Paper();
            Assert.True(r.Passed);
            Assert.Contains(SharpnessTestKind.Paper, k.PassedTests);
            Assert.True(GameJob.ShowsText(Loc.Format("ui.test.earned", Loc.Get(r.LabelKey))));

            GameJob.Click("ui.test.again");
            Host.RunFor(1.5f);
            // Again restarts the paper test. Grabbing at the edge point and then cancelling must
            // leave no running test, no stage and no result.
            HostInput.SetMouse(GameJob.OnScreen(new Vector3(0f, 1.125f, -0.13f))); Host.RunFrame();
            HostInput.SetMouseButton(0, true); Host.RunFrame();
            GameJob.Click("ui.hud.test.cancel");
            HostInput.SetMouseButton(0, false);
            Assert.False(d.TestRunning);
            Assert.Null(d.CurrentStage);
            Assert.Null(d.LastTestResult);
            Assert.True(GameJob.Shows("ui.test.try") || GameJob.Shows("ui.test.again"));
        }

        [Fact]
        public void AShallowDipLiftedBackOutDoesNotCountAgainstTheCutThatFollows()
        {
            Begin(sharpness: 55f);
            GameJob.Click("ui.hud.next.test");
            GameJob.Click("ui.test.try");
            // Two dips take 3.6 s before the real cut starts, and the cut must still pass.
            Assert.True(Paper(dips: 2).Passed);
        }

        [Theory]
        [InlineData(20f, false, "ui.test.fail.paper")]      // dull: the paper tears at the dull spots
        [InlineData(55f, true, CoreKeys.PaperJerky)]        // sharp but jerky: the jerk is named, not dullness
        public void AFailedPaperCutShowsWhyItFailed(float sharpness, bool jerky, string reasonKey)
        {
            Begin(sharpness: sharpness);
            GameJob.Click("ui.hud.next.test");
            GameJob.Click("ui.test.try");

            var r = Paper(jerky);
            Assert.False(r.Passed);
            Assert.True(GameJob.Shows(reasonKey));
        }

        [Fact]
        public void TheTomatoIsLockedUntilLevelTwoToolsThenLightSawingPassesOnASharpEdge()
        {
            var k = Begin(sharpness: 70f);
            var d = GameJob.Director;
            GameJob.Click("ui.hud.next.test");
            // Before level 2 tools, the tomato is shown as locked, and Digit2 starts no test.
            Assert.True(GameJob.Shows("ui.test.locked"));
            GameJob.Press(Key.Digit2);
            Assert.False(d.TestRunning);

            d.Profile.Money += 450;
            Assert.True(d.BuyShopItem(ShopItemId.Strop));          // level 2 tools
            GameJob.Press(Key.Digit2);
            Assert.Equal(SharpnessTestKind.Tomato, d.RunningTest);

            // Sinking at 1.8 cm/s while sawing passes; at t = 2.4 the edge is 4.2 + 1.8 = 6.0 cm
            // down with the saw back at x = 0.
            var r = Tomato(0.018f);
            Assert.True(r.Passed);
            Assert.Contains(SharpnessTestKind.Tomato, k.PassedTests);
        }

        [Fact]
        public void PressingTooHardOnTheTomatoSquashesItAndSaysSo()
        {
            Begin(sharpness: 70f, strop: true);
            GameJob.Click("ui.hud.next.test");
            GameJob.Press(Key.Digit2);

            // Sinking at 7 cm/s, nearly four times as fast, squashes the tomato, and the pressure
            // key is both the result's label and the message on screen.
            var r = Tomato(0.07f);
            Assert.False(r.Passed);
            Assert.Equal(CoreKeys.TomatoPressure, r.LabelKey);
            Assert.True(GameJob.Shows(CoreKeys.TomatoPressure));
        }

        [Fact]
        public void FromTestingBackToTheStoneKeepingTheAngleAndNextToTheRating()
        {
            Begin();
            var d = GameJob.Director;
            HostInput.Scroll(8); Host.RunFrame();
            GameJob.Click("ui.hud.next.test");
            GameJob.Click("ui.hud.back.stone");
            Assert.Equal(GamePhase.Sharpening, d.Phase);
            // Going from the tests back to the stone keeps the 20° set before.
            Assert.Equal(20f, d.Sharpening.AimedAngleDeg);          // the same knife keeps its angle
            GameJob.Press(Key.Space);
            Assert.Equal(GamePhase.Testing, d.Phase);
            GameJob.Click("ui.hud.next.rating");
            Assert.Equal(GamePhase.Rating, d.Phase);
        }
    }
}
