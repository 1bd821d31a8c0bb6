/*
 * Checks that hints and the guide keep their state across Host.Reset. Each test starts from an
 * empty temporary folder named through the RENEWKNIFE_DATA environment variable.
 */
using System;
using System.IO;
using RenewKnife.Game.UI;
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
            // Guid format "N" gives 32 hex digits without hyphens, so each call gets its own new
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "rk-ui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("RENEWKNIFE_DATA", dir);
            // The reset comes after the variable is set, so the new start reads the empty folder.
            Host.Reset();
        }

        [Fact]
        public void AHintReadOnceStaysReadInTheNextGame()
        {
            FreshStart();
            Assert.False(Hints.Seen("cleaning"));
            Hints.MarkSeen("cleaning");
            // Checking again after a reset shows that the seen mark was stored, not only held in
            // memory.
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
            // A new player's guide covers the cleaning hint but not the paper one.
            Assert.False(Guide.Covers("paper"));

            Guide.Finish();
            Host.Reset();
            Assert.False(Guide.Active);
            Assert.False(Guide.Covers("cleaning"));

            // Restart turns the guide back on, and the reset shows that this is stored too.
            Guide.Restart();
            Host.Reset();
            Assert.True(Guide.Active);
        }
    }
}
