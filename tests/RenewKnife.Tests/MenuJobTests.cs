using RenewKnife.Core;
using RenewKnife.Game.Flow;
using Xunit;

namespace RenewKnife.Tests
{
    /// <summary>Jobs of the main menu, run as Play runs them.</summary>
    [Collection("Game")]
    public class MenuJobTests
    {
        [Fact]
        public void NewGameFromTheMainMenuReachesTheFleaMarketWithTheDaysOffers()
        {
            GameJob.Start();
            Assert.True(GameJob.Shows("ui.menu.newgame"));
            Assert.False(GameJob.Shows("ui.menu.continue"));

            GameJob.Click("ui.menu.newgame");

            Assert.Equal(GamePhase.Market, GameJob.Director.Phase);
            Assert.Equal(1, GameJob.Director.Profile.Day.DayNumber);
            Assert.Equal(PlayerProfile.StartingMoney, GameJob.Director.Profile.Money);
            Assert.NotEmpty(GameJob.Director.Offers);
            Assert.True(GameJob.Shows("ui.market.title"));
            Assert.Contains(GameJob.Screen(), l => l.Contains(Loc.Get(GameJob.Director.Offers[0].Knife.Definition.NameKey)));
        }
    }
}
