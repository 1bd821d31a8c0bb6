/*
 * Round-trips a PlayerProfile through SaveSystem.ToJson and FromJson to check what survives, what
 * loading corrects and what unreadable input gives. The first test sets distinct values on money,
 * reputation, language, a bought tool and its stone, the day and one knife, then compares each
 * after the trip. The second saves inconsistent data on purpose and checks that the loaded profile
 * is brought in line with defaults and with the knife's catalog entry. The third checks that null
 * or malformed text loads as a new game.
 */
using System.Collections.Generic;
using RenewKnife.Core;
using Xunit;

namespace RenewKnife.Tests
{
    public class CoreSaveTests
    {
        [Fact]
        public void ProfileSurvivesTheRoundTrip()
        {
            var p = PlayerProfile.NewGame();
            p.Money = 1234; p.Reputation = 7; p.Language = "en";
            // Buying the Strop takes its price from the 1234 set above, so the loaded money must
            // be 1234 minus that price.
            Shop.TryBuy(p, ShopItemId.Strop);
            p.GetStone(StoneKind.Strop).Wear = 0.25f;
            p.Day.DayNumber = 4; p.Day.MinutesLeft = 100.5f; p.Day.Cuts = 2; p.Day.GloveUsed = true;
            var k = KnifeFactory.Create(KnifeCatalog.Get("mushroom"), Severity.Medium, 9);
            k.PassedTests.Add(SharpnessTestKind.Paper);
            k.Edge[5].BurrLeft = 0.3f;
            p.Inventory.Add(k);

            var back = SaveSystem.FromJson(SaveSystem.ToJson(p));
            Assert.Equal(1234 - Shop.Get(ShopItemId.Strop).Price, back.Money);
            Assert.Equal(7, back.Reputation);
            Assert.Equal("en", back.Language);
            Assert.True(back.Tools.Has(ShopItemId.Strop));
            Assert.Equal(0.25f, back.GetStone(StoneKind.Strop).Wear);
            Assert.Equal(4, back.Day.DayNumber);
            Assert.Equal(100.5f, back.Day.MinutesLeft);
            Assert.Equal(2, back.Day.Cuts);
            Assert.True(back.Day.GloveUsed);
            var bk = Assert.Single(back.Inventory);
            Assert.Equal(k.DefinitionId, bk.DefinitionId);
            Assert.Equal(k.Severity, bk.Severity);
            Assert.Equal(k.MudRemaining, bk.MudRemaining);
            Assert.Equal(0.3f, bk.Edge[5].BurrLeft);
            Assert.Equal(k.Edge[7].Sharpness, bk.Edge[7].Sharpness);
            // xUnit compares the two arrays element by element.
            Assert.Equal(k.RivetLooseness, bk.RivetLooseness);
            Assert.Equal(k.GetPart(KnifePartKind.Brush).Missing, bk.GetPart(KnifePartKind.Brush).Missing);
            Assert.True(bk.HasPassed(SharpnessTestKind.Paper));
        }

        [Fact]
        public void LoadingRepairsWhatTheSaveGotWrong()
        {
            var p = PlayerProfile.NewGame();
            // de comes back as cs, and day 0 as day 1.
            p.Language = "de";
            p.Day.DayNumber = 0;
            p.Tools.Owned.Add(ShopItemId.DoubleStone);   // owned without its stones
            // With the stones list cleared, loading ends with three stones, Fine800 among them.
            p.Stones.Clear();
            // A knife whose DefinitionId names no catalog entry is dropped on load, leaving only
            // the chef20.
            var gone = KnifeFactory.Create(null, Severity.Light, 1);
            gone.DefinitionId = "no-such-knife";
            var k = KnifeFactory.Create(KnifeCatalog.Get("chef20"), Severity.Light, 1);
            float firstSharpness = k.Edge[0].Sharpness;
            // Two edge segments come back as SegmentCount with segment 0 kept; one rivet value is
            // padded to the catalog's RivetCount with 0.5 kept; scratches of 4 come back as 1.
            k.Edge = new[] { k.Edge[0], k.Edge[1] };
            k.RivetLooseness = new[] { 0.5f };
            k.HandleScratches = 4f;
            k.MechanismStiffness = 0.7f;                // a fixed blade has no mechanism
            // A Button part on this knife is removed on load, and its stiffness comes back 0.
            k.Parts.Add(new PartState { Kind = KnifePartKind.Button });
            p.Inventory.Add(gone); p.Inventory.Add(k);

            var back = SaveSystem.FromJson(SaveSystem.ToJson(p));
            Assert.Equal("cs", back.Language);
            Assert.Equal(1, back.Day.DayNumber);
            Assert.Equal(3, back.Stones.Count);
            Assert.NotNull(back.GetStone(StoneKind.Fine800));
            var bk = Assert.Single(back.Inventory);
            Assert.Equal(KnifeState.SegmentCount, bk.Edge.Length);
            Assert.Equal(firstSharpness, bk.Edge[0].Sharpness);
            Assert.Equal(KnifeCatalog.Get("chef20").RivetCount, bk.RivetLooseness.Length);
            Assert.Equal(0.5f, bk.RivetLooseness[0]);
            Assert.Equal(1f, bk.HandleScratches);
            Assert.Equal(0f, bk.MechanismStiffness);
            Assert.Null(bk.GetPart(KnifePartKind.Button));
        }

        /// <summary>
        /// Both null and unparseable text load as a new game: starting money, day 1 and a
        /// RiverStone.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("{ not json")]
        public void UnreadableSaveStartsANewGame(string json)
        {
            var p = SaveSystem.FromJson(json);
            Assert.Equal(PlayerProfile.StartingMoney, p.Money);
            Assert.Equal(1, p.Day.DayNumber);
            Assert.NotNull(p.GetStone(StoneKind.RiverStone));
        }
    }
}
