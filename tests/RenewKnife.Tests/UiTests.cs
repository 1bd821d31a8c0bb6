using System;
using System.IO;
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace RenewKnife.Tests
{
    [Collection("Game")]
    public class UiTests
    {
        /// <summary>A fresh data folder, loaded as a new start of the game would load it.</summary>
        static void FreshStart()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rk-ui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("RENEWKNIFE_DATA", dir);
            Host.Reset();
        }

        [Fact]
        public void AHintReadOnceStaysReadInTheNextGame()
        {
            FreshStart();
            Assert.False(Hints.Seen("cleaning"));
            Hints.MarkSeen("cleaning");
            Host.Reset();
            Assert.True(Hints.Seen("cleaning"));
            Assert.False(Hints.Seen("sharpening"));
        }

        [Fact]
        public void TheGuideRunsForANewPlayerCoversThePhaseHintsAndStaysOffOnceFinished()
        {
            FreshStart();
            Assert.True(Guide.Active);
            Assert.True(Guide.Covers("cleaning"));
            Assert.False(Guide.Covers("paper"));

            Guide.Finish();
            Host.Reset();
            Assert.False(Guide.Active);
            Assert.False(Guide.Covers("cleaning"));

            Guide.Restart();
            Host.Reset();
            Assert.True(Guide.Active);
        }

        [Fact]
        public void TheGuideWalksTheFirstKnifeFromMudToRustToTheHandle()
        {
            FreshStart();
            new GameObject("Bootstrap").AddComponent<Bootstrap>();
            Host.RunFrame();
            Assert.True(HostUi.Click(Loc.Get("ui.menu.newgame")));
            Host.RunFrame();
            Assert.True(HostUi.Click(Loc.Get("ui.market.buy")));
            Host.RunFrame();

            KnifeState k = GameDirector.Instance.CurrentKnife;
            k.MudRemaining = 0.5f; k.RustRemaining = 0.5f;
            k.HandleGrime = HandleGrimeKind.Grease; k.HandleGrimeRemaining = 0.5f;
            Assert.Equal(new[] { Loc.Format("ui.guide.title.step", "1", "4"), Loc.Get("ui.guide.clean.mud") }, GuideLines());
            k.MudRemaining = 0f;
            Assert.Equal(Loc.Get("ui.guide.clean.rust"), GuideLines()[1]);
            k.RustRemaining = 0f;
            Assert.Equal(Loc.Get("ui.guide.clean.handle.grease"), GuideLines()[1]);
            k.HandleGrimeRemaining = 0f;
            Assert.Equal(new[] { Loc.Format("ui.guide.title.step", "4", "4"), Loc.Get("ui.guide.clean.done") }, GuideLines());
        }

        /// <summary>The guide box's two lines after a frame: its title and its text.</summary>
        static string[] GuideLines()
        {
            Host.RunFrame();
            var lines = HostUi.ScreenLines();
            int at = lines.FindIndex(l => l.StartsWith(Loc.Get("ui.guide.title")));
            Assert.True(at >= 0);
            return new[] { lines[at], lines[at + 1] };
        }
    }
}
