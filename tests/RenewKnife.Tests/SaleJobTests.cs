/*
 * Builds a finished knife directly in code, walks it through the director's stages to the rating
 * screen, and checks the rating and the timed auction through clicks, keys and host time. AtRating
 * is the setup every test here uses. It starts a new game, sets every flaw of a chef knife to a
 * known value, charges the fixed price Paid and calls FinishStage until the phase is Rating.
 * StartBidding then moves the start price slider to one end and starts the auction. Tests run host
 * time past Auction.AuctionSeconds to get a result, then check money, inventory, the day's tallies
 * and the buttons offered.
 */
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

namespace RenewKnife.Tests
{
    /// <summary>Jobs of the rating screen and the auction, run as Play runs them.</summary>
    [Collection("Game")]
    public class SaleJobTests
    {
        /// <summary>
        /// This amount is both taken from the money and set as PurchasePrice, so the profit on
        /// screen is the sale price minus 100.
        /// </summary>
        const int Paid = 100;

        /// <summary>
        /// A new game, then a chef's knife bought for 100, cleaned, repaired and sharpened evenly
        /// (the paper test passed when asked), taken through the stages to the rating screen.
        /// </summary>
        static KnifeState AtRating(bool paperPassed, float mud = 0f)
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            var d = GameJob.Director;
            // A Light knife from seed 3 is created, and the following lines zero every flaw, so
            // only the mud and the edge values below decide the rating.
            var k = KnifeFactory.Create(KnifeCatalog.Get("chef20"), Severity.Light, 3);
            k.MudRemaining = k.RustRemaining = k.BloodStain = k.HandleGrimeRemaining = k.RustTraces = k.CrossScratches = 0f;
            k.TipBend = k.ScaleCrack = 0f;
            k.MudRemaining = mud;
            for (int i = 0; i < k.RivetLooseness.Length; i++) k.RivetLooseness[i] = 0f;
            foreach (var p in k.Parts) p.Missing = false;
            // Every edge point gets sharpness 58 with no chips, burrs, angle error or scratches,
            // and 20 strokes are set on each side, so the sharpening scores as even.
            foreach (var e in k.Edge) { e.Sharpness = 58f; e.ChipDepth = e.BurrLeft = e.BurrRight = e.AngleError = e.Scratch = 0f; }
            k.StrokesLeft = k.StrokesRight = 20;
            // When asked, the paper test is passed straight through the core call, so the label is
            // earned without any pointer work.
            if (paperPassed) SharpnessTests.Paper(k, d.Profile.Tools, 1f);
            k.PurchasePrice = Paid;
            d.Profile.Money -= Paid;
            d.Profile.Inventory.Add(k);
            d.StartWorkOn(k);
            while (d.Phase != GamePhase.Rating) Assert.True(d.FinishStage(), "stuck in " + d.Phase);
            // One frame is run before returning, so the caller reads the screen after the switch
            // to Rating.
            Host.RunFrame();
            return k;
        }


        /// <summary>Sets the start price slider to its lowest or highest step and starts the bidding.</summary>
        static void StartBidding(bool lowest)
        {
            var s = HostUi.Sliders()[0];
            // The lowest start price draws bids and sells the knife in these tests, while the
            // highest one ends with no bids.
            s.value = lowest ? s.minValue : s.maxValue;
            GameJob.Click("ui.auction.start");
        }

        [Fact]
        public void RatingShowsScoresVerdictAndLabels_BackGoesToTheStone_SpaceToTheAuction()
        {
            var k = AtRating(true);
            var r = GameJob.Director.LastRating;

            foreach (var key in new[] { "ui.rating.cleanliness", "ui.rating.repair", "ui.rating.sharpness", "ui.rating.symmetry", "ui.rating.overall", "ui.rating.before", "ui.rating.after", "ui.test.labels", "ui.label.paper" })
                Assert.True(GameJob.Shows(key), key);
            Assert.False(GameJob.Shows("ui.rating.nosnapshot")); // both pictures were taken (blank here)
            Assert.True(GameJob.ShowsText(UIFormat.Score(r.Overall)));
            Assert.True(GameJob.ShowsText(UIFormat.Score(r.Sharpness)));
            Assert.True(GameJob.Shows("ui.rating.verdict.4")); // overall 90, nothing wrong with the knife
            // A knife with every flaw zeroed gets no condition note, which matches verdict 4.
            Assert.Null(Rating.ConditionNoteKey(k, GameJob.Director.Profile.Tools));

            GameJob.Click("ui.rating.back");
            Assert.Equal(GamePhase.Sharpening, GameJob.Director.Phase);

            // FinishStage moves from the stone to the tests. The first Space then goes to the
            // rating and the second to the auction, one stage per press.
            GameJob.Director.FinishStage(); // to the tests
            Host.RunFrame();
            GameJob.Press(Key.Space);       // the testing HUD's Next: the rating, not on to the auction
            Assert.Equal(GamePhase.Rating, GameJob.Director.Phase);
            GameJob.Press(Key.Space);
            Assert.Equal(GamePhase.Auction, GameJob.Director.Phase);
        }

        [Fact]
        public void MuddyKnife_RatingNamesOnlyTheMud_AndTheVerdictFallsBelowTheOverallScore()
        {
            AtRating(false, 0.2f);
            var r = GameJob.Director.LastRating;

            // Mud of 0.2 caps the price and pulls the verdict down to 1, even though the overall
            // score is still at least 65.
            Assert.True(r.PriceCapped);
            Assert.True(r.Overall >= 65f);
            Assert.True(GameJob.Shows(Rating.NoteMud));
            Assert.False(GameJob.Shows("rating.pricecapped")); // the condition note takes its place
            Assert.True(GameJob.Shows("ui.rating.verdict.1"));
            // No sharpness test was passed, so the label list shows the none line.
            Assert.True(GameJob.Shows("ui.test.none"));
        }

        [Fact]
        public void AuctionSellsTheKnife_MoneyRisesByThePrice_AndTheKnifeLeavesTheBench()
        {
            var k = AtRating(false);
            var d = GameJob.Director;
            int suggested = d.GetSuggestedPrice();
            GameJob.Click("ui.rating.toauction");
            Assert.True(GameJob.ShowsText(Loc.Format("ui.auction.suggested", UIFormat.Money(suggested))));
            // The default start price is 90% of the suggested price, rounded to the nearest 10.
            // For example, 347 gives 312.3, which divided by 10 is 31.23, rounds to 31 and becomes
            // 310.
            Assert.True(GameJob.ShowsText(Loc.Format("ui.auction.startprice", UIFormat.Money(Mathf.RoundToInt(suggested * 0.9f / 10f) * 10))));
            GameJob.Click("ui.auction.back");
            Assert.Equal(GamePhase.Rating, d.Phase);
            GameJob.Click("ui.rating.toauction");

            int money = d.Profile.Money;
            StartBidding(true);
            Host.RunFor(3f);
            Assert.True(GameJob.Shows("ui.auction.bidders"));
            Assert.True(GameJob.ShowsText(UIFormat.Seconds(Auction.AuctionSeconds - 3f)));
            // The Fill transform of the auction screen is its clock bar. After 3 seconds its
            // anchorMax.x must be 1 − 3/AuctionSeconds, to two decimal places.
            var clock = System.Array.Find(Object.FindAnyObjectByType<AuctionScreen>().GetComponentsInChildren<RectTransform>(), t => t.name == "Fill");
            Assert.Equal(1f - 3f / Auction.AuctionSeconds, clock.anchorMax.x, 2); // the clock bar runs down
            GameJob.Click("ui.auction.demo");
            Assert.True(GameJob.Shows("ui.auction.demo.done"));
            Assert.True(GameJob.Shows("ui.auction.demo.used"));
            // After use, no button with the demo text is left, so the demonstration can be given
            // once per auction.
            Assert.Null(HostUi.FindButton(Loc.Get("ui.auction.demo"))); // once only
            Host.RunFor(Auction.AuctionSeconds);

            // The sale price is measured as the rise in money since the bidding started.
            int price = d.Profile.Money - money;
            Assert.True(price > 0);
            Assert.True(GameJob.ShowsText(Loc.Format("ui.auction.result.sold", UIFormat.Money(price))));
            Assert.True(GameJob.ShowsText(Loc.Format("ui.auction.profit", UIFormat.Money(price - Paid))));
            Assert.DoesNotContain(k, d.Profile.Inventory);
            // The day's tallies count this one sale and its full price as earnings.
            Assert.Equal(1, d.SoldToday);
            Assert.Equal(price, d.EarnedToday);
            Assert.False(GameJob.Shows("ui.auction.again"));

            GameJob.Click("ui.auction.tomarket");
            Assert.Equal(GamePhase.Market, d.Phase);
        }

        [Fact]
        public void NoBids_KeepsTheKnifeAndMoney_AgainReturnsToTheSetup_KeepItToTheMarket()
        {
            var k = AtRating(false);
            var d = GameJob.Director;
            // Enter on the rating screen opens the auction setup, the same as the toauction
            // button.
            GameJob.Press(Key.Enter);
            int money = d.Profile.Money;
            StartBidding(false);
            // At the highest start price, with one second past the clock, no bids come in.
            Host.RunFor(Auction.AuctionSeconds + 1f);

            Assert.True(GameJob.Shows("ui.auction.result.unsold"));
            Assert.True(GameJob.Shows("auction.nobids"));
            Assert.Equal(money, d.Profile.Money);
            Assert.Contains(k, d.Profile.Inventory);
            Assert.False(GameJob.Shows("ui.auction.toshop"));

            GameJob.Click("ui.auction.again");
            Assert.True(GameJob.Shows("ui.auction.start"));
            Assert.Equal(HostUi.Sliders()[0].maxValue, HostUi.Sliders()[0].value); // the last start price is kept

            GameJob.Click("ui.auction.start");
            Host.RunFor(Auction.AuctionSeconds + 1f);
            GameJob.Click("ui.auction.keep");
            Assert.Equal(GamePhase.Market, d.Phase);
            Assert.Contains(k, d.Profile.Inventory);
            // Keeping the knife returns to the market, which then offers to resume work on it.
            Assert.True(GameJob.Shows("ui.market.resume"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AfterASale_ToTheShop_OrOnlyEndTheDayOnceTheClockRanOut(bool dayRunsOut)
        {
            AtRating(false);
            var d = GameJob.Director;
            GameJob.Click("ui.rating.toauction");
            if (dayRunsOut) d.Profile.Day.MinutesLeft = 1f; // the auction takes longer than a minute of the day
            StartBidding(true);
            Host.RunFor(Auction.AuctionSeconds + 1f);

            // When time is left after a sale, the market button is shown and the shop is reached.
            // Once the clock has run out, only End day is offered and it leads to the day summary.
            Assert.Equal(!dayRunsOut, GameJob.Shows("ui.auction.tomarket"));
            GameJob.Click(dayRunsOut ? "ui.auction.endday" : "ui.auction.toshop");
            Assert.Equal(dayRunsOut ? GamePhase.DaySummary : GamePhase.Shop, d.Phase);
        }
    }
}
