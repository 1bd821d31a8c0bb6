/*
 * Plays the game through its screens with GameJob's clicks, key presses and frames to check the
 * flea market, the tool shop, and the day's clock and endings. Each test starts a fresh game in a
 * new data folder; D, P and Left read the running GameDirector, its profile and the minutes left.
 * Buy notes the first affordable offer before clicking Buy, and the tests then check phase
 * changes, money and the text on screen. The class shares the Game collection, so it never runs in
 * parallel with the view tests.
 */
using System.Linq;
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

namespace RenewKnife.Tests
{
    /// <summary>Jobs of the flea market, the tool shop and the working day, run as Play runs them.</summary>
    [Collection("Game")]
    public class MarketJobTests
    {
        static GameDirector D => GameJob.Director;
        static PlayerProfile P => GameJob.Director.Profile;
        static float Left => P.Day.MinutesLeft;

        /// <summary>New game, then Buy on the first card the money covers; returns that offer.</summary>
        static MarketOffer NewGameAndBuy()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            return Buy();
        }

        static MarketOffer Buy()
        {
            // First throws if no offer is affordable; the first Buy button on screen is expected
            // to buy this same offer.
            var offer = D.Offers.First(o => o.Price <= P.Money);
            GameJob.Click("ui.market.buy");
            return offer;
        }

        /// <summary>The market drawn again after a visit to the shop.</summary>
        static void ViaShop()
        {
            // Used after changing money or the clock directly, so the market cards reflect the new
            // values.
            GameJob.Click("ui.market.shop");
            GameJob.Click("ui.shop.back");
        }

        [Fact]
        public void MarketShowsTheOffersSellsWhatTheMoneyCoversAndNothingOnceTheDayIsOver()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            // Every offer's name, price and hint must be on the market screen.
            var screen = GameJob.Screen();
            foreach (var o in D.Offers)
            {
                Assert.Contains(screen, l => l.Contains(Loc.Get(o.Knife.Definition.NameKey)));
                Assert.Contains(UIFormat.Money(o.Price), screen);
                Assert.Contains(screen, l => l.Contains(Loc.Get(o.HintKey)));
            }

            // Buying moves to Cleaning with the bought knife current and its price taken from the
            // starting money.
            var bought = Buy();
            Assert.Equal(GamePhase.Cleaning, D.Phase);
            Assert.Same(bought.Knife, D.CurrentKnife);
            Assert.Equal(PlayerProfile.StartingMoney - bought.Price, P.Money);

            // Back at the market with an empty purse: every card says so and none can be bought.
            GameJob.Press(Key.Escape);
            GameJob.Click("ui.pause.mainmenu");
            GameJob.Click("ui.menu.continue");
            P.Money = 0;
            ViaShop();
            Assert.True(GameJob.Shows("ui.market.cantafford"));
            // No Buy button is shown and BuyOffer itself refuses, so the refusal holds beyond the
            // screen.
            Assert.Null(HostUi.FindButton(Loc.Get("ui.market.buy")));
            Assert.False(D.BuyOffer(D.Offers[0]));

            // Money again, but the clock has run out: the stall is closed.
            P.Money = 5000;
            // With zero minutes left the market shows the day over and closed, offers no Buy, and
            // money stays at 5000.
            P.Day.MinutesLeft = 0f;
            ViaShop();
            Assert.True(GameJob.Shows("ui.market.dayover"));
            Assert.True(GameJob.Shows("ui.market.closed"));
            Assert.Null(HostUi.FindButton(Loc.Get("ui.market.buy")));
            Assert.False(D.BuyOffer(D.Offers[0]));
            Assert.Equal(5000, P.Money);
        }

        [Fact]
        public void KnivesBoughtAndNotSoldWaitOnTheBenchAndKeepWorkingResumesThem()
        {
            // A bought knife left via the pause menu waits on the bench, and resuming reopens
            // Cleaning with the inventory's first knife current.
            var bought = NewGameAndBuy();
            GameJob.Press(Key.Escape);
            GameJob.Click("ui.pause.mainmenu");
            GameJob.Click("ui.menu.continue");

            Assert.Equal(GamePhase.Market, D.Phase);
            Assert.True(GameJob.Shows("ui.market.bench"));
            GameJob.Click("ui.market.resume");

            Assert.Equal(GamePhase.Cleaning, D.Phase);
            Assert.Same(P.Inventory[0], D.CurrentKnife);
            Assert.Equal(bought.Knife.DefinitionId, D.CurrentKnife.DefinitionId);
        }

        [Fact]
        public void ShopSellsWhatTheMoneyCoversOnceAndPutsTheToolOnTheBench()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            GameJob.Click("ui.market.shop");
            Assert.Equal(GamePhase.Shop, D.Phase);
            var screen = GameJob.Screen();
            foreach (var item in Shop.Items)
            {
                Assert.Contains(Loc.Get(item.NameKey), screen);
                Assert.Contains(UIFormat.Money(item.Price), screen);
            }
            // The cards the money doesn't cover say so and offer no Buy.
            var tooDear = Shop.Items.Where(i => i.Price > P.Money).ToList();
            // Exactly one can't-afford line for each item priced above the money.
            Assert.Equal(tooDear.Count, screen.Count(l => l == Loc.Get("ui.market.cantafford")));

            // The first affordable item is expected to be SteelWool, whose bench object starts
            // hidden and appears once bought.
            var item0 = Shop.Items.First(i => i.Price <= P.Money);
            var tool = D.Bench.GetComponentsInChildren<Transform>(true).First(t => t.name == "SteelWool").gameObject;
            Assert.False(tool.activeSelf);
            GameJob.Click("ui.shop.buy");

            Assert.Equal(ShopItemId.SteelWool, item0.Id);
            Assert.True(P.Tools.Has(item0.Id));
            Assert.Equal(PlayerProfile.StartingMoney - item0.Price, P.Money);
            Assert.True(tool.activeSelf);
            Assert.True(GameJob.Shows("ui.shop.owned"));
            // Buying an owned tool again fails and takes no money.
            Assert.False(D.BuyShopItem(item0.Id));
            Assert.Equal(PlayerProfile.StartingMoney - item0.Price, P.Money);

            GameJob.Click("ui.shop.back");
            Assert.Equal(GamePhase.Market, D.Phase);
        }

        [Fact]
        public void TheDayEndsEarlyOnTheClockOrOnTheThirdCutAndTheNextDayStartsAfresh()
        {
            // Day 1: the clock runs out during work.
            var bought = NewGameAndBuy();
            // With half a minute left, a second of frames runs the clock past zero and ends the
            // day on time; the summary shows day 1, the money spent and the money held.
            P.Day.MinutesLeft = 0.5f;
            Host.RunFor(1f);
            Assert.Equal(GamePhase.DaySummary, D.Phase);
            Assert.True(GameJob.Shows("ui.summary.reason.time"));
            Assert.Contains(Loc.Format("ui.summary.title", "1"), GameJob.Screen());
            Assert.Contains(UIFormat.Money(bought.Price), GameJob.Screen());          // spent
            Assert.Contains(UIFormat.Money(P.Money), GameJob.Screen());               // in the till

            // Day 1's offers are kept to check that day 2 has a new first offer.
            var oldOffers = D.Offers.ToList();
            GameJob.Click("ui.summary.next");
            Assert.Equal(GamePhase.Market, D.Phase);
            Assert.Equal(2, P.Day.DayNumber);
            Assert.Equal(GameDirector.DayMinutes, Left);
            Assert.DoesNotContain(D.Offers[0], oldOffers);

            // Day 2: ended early, asked first.
            GameJob.Click("ui.market.endday");
            Assert.True(GameJob.Shows("ui.market.endday.confirm"));
            GameJob.Click("ui.common.no");
            Assert.Equal(GamePhase.Market, D.Phase);
            GameJob.Click("ui.market.endday");
            GameJob.Click("ui.common.yes");
            Assert.Equal(GamePhase.DaySummary, D.Phase);
            Assert.True(GameJob.Shows("ui.summary.reason.early"));

            // Day 3: the third cut, registered as a stage registers one.
            GameJob.Click("ui.summary.next");
            Buy();
            // Three RegisterCut calls, then one frame, end the day with the cuts reason.
            for (int i = 0; i < 3; i++) P.Day.RegisterCut(P.Tools);
            Host.RunFrame();
            Assert.Equal(GamePhase.DaySummary, D.Phase);
            Assert.True(GameJob.Shows("ui.summary.reason.cuts"));

            // Main menu leaves the game saved: Continue comes back to the same day's end.
            int money = P.Money;
            GameJob.Click("ui.summary.menu");
            GameJob.Restart();
            GameJob.Click("ui.menu.continue");
            Assert.Equal(GamePhase.DaySummary, D.Phase);
            Assert.Equal(3, P.Day.DayNumber);
            Assert.Equal(money, P.Money);
        }

        [Fact]
        public void OnlyWorkAndTheAuctionUseUpTheDaysClockAtAMinuteASecond()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            // Five seconds at the market and five in the shop leave the clock unchanged.
            float left = Left;
            Host.RunFor(5f);
            GameJob.Click("ui.market.shop");
            Host.RunFor(5f);
            GameJob.Click("ui.shop.back");
            Assert.Equal(left, Left);

            // Once a knife is bought, five seconds of work take five minutes, within 0.2.
            Buy();
            Host.RunFor(5f);
            Assert.Equal(left - 5f, Left, 0.2f);
            // While paused, and in Rating, the clock stands still.
            GameJob.Press(Key.Escape);
            left = Left;
            Host.RunFor(5f);
            Assert.Equal(left, Left);
            GameJob.Click("ui.pause.resume");
            D.Go(GamePhase.Rating);
            left = Left;
            Host.RunFor(5f);
            Assert.Equal(left, Left);

            // The auction runs the clock again, within 0.1 of five minutes, and it stops once at
            // the main menu.
            D.Go(GamePhase.Auction);
            Host.RunFor(5f);
            Assert.Equal(left - 5f, Left, 0.1f);
            GameJob.Press(Key.Escape);
            GameJob.Click("ui.pause.mainmenu");
            left = Left;
            Host.RunFor(5f);
            Assert.Equal(left, Left);
        }
    }
}
