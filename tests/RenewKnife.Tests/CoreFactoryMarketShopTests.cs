/*
 * Checks knife generation, the flea market and the tool shop. KnifeFactory.Create must repeat for
 * the same seed and keep within the caps for each severity and level; FleaMarket.GenerateOffers
 * must give three or four offers that repeat for the same generator seed and fit the player's
 * reputation and money. Buy and Shop.TryBuy must charge once and hand over the goods only when
 * paid for.
 */
using System.Collections.Generic;
using RenewKnife.Core;
using Xunit;

namespace RenewKnife.Tests
{
    public class CoreFactoryMarketShopTests
    {
        /// <summary>
        /// Each of stiffness, loose rivets, a cracked scale and a tip bent either way adds one, and
        /// so does each part flagged Missing, so a bent tip and two such parts count three.
        /// </summary>
        static int AppliedProblems(KnifeState k)
        {
            int n = 0;
            if (k.MechanismStiffness > 0f) n++;
            if (k.MaxRivetLooseness() > 0f) n++;
            if (k.ScaleCrack > 0f) n++;
            if (k.TipBend != 0f) n++;
            foreach (var p in k.Parts) if (p.Missing) n++;
            return n;
        }

        [Fact]
        public void SameSeedGivesSameKnife_OtherSeedAnother()
        {
            var def = KnifeCatalog.Get("rybicka");
            var a = KnifeFactory.Create(def, Severity.Medium, 42);
            var b = KnifeFactory.Create(def, Severity.Medium, 42);
            var c = KnifeFactory.Create(def, Severity.Medium, 43);
            // Same definition, severity and seed must give equal values field by field;
            // Assert.Equal on the RivetLooseness arrays compares them element by element.
            Assert.Equal(a.MudRemaining, b.MudRemaining);
            Assert.Equal(a.RustRemaining, b.RustRemaining);
            Assert.Equal(a.MechanismStiffness, b.MechanismStiffness);
            Assert.Equal(a.RivetLooseness, b.RivetLooseness);
            Assert.Equal(a.TipBend, b.TipBend);
            for (int i = 0; i < KnifeState.SegmentCount; i++)
            {
                Assert.Equal(a.Edge[i].Sharpness, b.Edge[i].Sharpness);
                Assert.Equal(a.Edge[i].ChipDepth, b.Edge[i].ChipDepth);
            }
            // Seed 43 need only differ in mud or in some segment's sharpness; the test does not
            // demand that every field changes.
            bool differs = a.MudRemaining != c.MudRemaining;
            for (int i = 0; i < KnifeState.SegmentCount; i++) differs |= a.Edge[i].Sharpness != c.Edge[i].Sharpness;
            Assert.True(differs);
        }

        [Fact]
        public void SeverityCapsRepairProblemsAndLevel1CapsLoosenessAndBend()
        {
            // Every catalog knife, every severity and seeds 0 to 29, with the id, severity and
            // seed in the failure message so a failing case can be rebuilt.
            foreach (var def in KnifeCatalog.All)
                foreach (Severity sev in System.Enum.GetValues(typeof(Severity)))
                    for (int seed = 0; seed < 30; seed++)
                    {
                        var k = KnifeFactory.Create(def, sev, seed);
                        Assert.True(AppliedProblems(k) <= KnifeFactory.MaxRepairProblems(sev), def.Id + " " + sev + " " + seed);
                        Assert.InRange(k.MudRemaining, 0f, 1f);
                        Assert.InRange(k.RustRemaining, 0f, 1f);
                        Assert.Equal(KnifeState.SegmentCount, k.Edge.Length);
                        // The looseness and tip bend caps hold only for level 1 definitions.
                        if (def.Level > 1) continue;
                        Assert.True(k.MaxRivetLooseness() <= KnifeFactory.Level1MaxLooseness);
                        Assert.True(System.Math.Abs(k.TipBend) <= KnifeFactory.Level1MaxTipBend);
                    }
            // A light knife starts sharper than a heavy one from the same seed.
            var chef = KnifeCatalog.Get("chef20");
            // Both knives use seed 5, so only the severity differs.
            Assert.True(KnifeFactory.Create(chef, Severity.Light, 5).InitialAverageSharpness
                        > KnifeFactory.Create(chef, Severity.Heavy, 5).InitialAverageSharpness);
        }

        [Fact]
        public void OffersAreThreeOrFourReproducibleAndOneAffordable()
        {
            var p = PlayerProfile.NewGame();
            // Two generators seeded 7 must give the same definitions in the same order at the same
            // prices, and each offer's price is written onto its knife as PurchasePrice.
            var a = FleaMarket.GenerateOffers(p, new System.Random(7));
            var b = FleaMarket.GenerateOffers(p, new System.Random(7));
            Assert.InRange(a.Count, 3, 4);
            Assert.Equal(a.Count, b.Count);
            for (int i = 0; i < a.Count; i++)
            {
                Assert.Equal(a[i].Knife.DefinitionId, b[i].Knife.DefinitionId);
                Assert.Equal(a[i].Price, b[i].Price);
                Assert.Equal(a[i].Price, a[i].Knife.PurchasePrice);
                // Reputation 0 offers level 1 knives only.
                Assert.Equal(1, a[i].Knife.Definition.Level);
            }
            // At least one offer must fit the starting money.
            Assert.Contains(a, o => o.Price <= p.Money);

            // At reputation 5 each seed from 0 to 9 must give exactly four offers.
            p.Reputation = 5;
            for (int s = 0; s < 10; s++) Assert.Equal(4, FleaMarket.GenerateOffers(p, new System.Random(s)).Count);
        }

        [Fact]
        public void BrokePlayerGetsCheapestHeavyKnifeAtWhatTheyHave()
        {
            var p = PlayerProfile.NewGame();
            // With no money the first offer must be a Heavy knife whose definition has the lowest
            // base price in the catalog, priced at 0, all the player has.
            p.Money = 0;
            var offers = FleaMarket.GenerateOffers(p, new System.Random(3));
            var first = offers[0];
            Assert.Equal(0, first.Price);
            Assert.Equal(0, first.Knife.PurchasePrice);
            Assert.Equal(Severity.Heavy, first.Knife.Severity);
            foreach (var d in KnifeCatalog.All) Assert.True(first.Knife.Definition.BasePrice <= d.BasePrice);
        }

        [Fact]
        public void BuyMovesKnifeOnceAndRefusesWithoutMoney()
        {
            var p = PlayerProfile.NewGame();
            // Money one short of the paring knife's price makes Buy fail and leaves money and
            // inventory untouched.
            var offer = FleaMarket.MakeOffer(KnifeCatalog.Get("paring"), Severity.Light, new System.Random(1));
            p.Money = offer.Price - 1;
            Assert.False(FleaMarket.Buy(p, offer));
            Assert.Empty(p.Inventory);
            Assert.Equal(offer.Price - 1, p.Money);

            // With twice the price the first Buy succeeds and the second of the same offer fails,
            // so a price of 30 takes money from 60 to 30 and TotalSpent to 30.
            p.Money = offer.Price * 2;
            Assert.True(FleaMarket.Buy(p, offer));
            Assert.False(FleaMarket.Buy(p, offer));     // bought already: not paid for twice
            Assert.Single(p.Inventory);
            Assert.Equal(offer.Price, p.Money);
            Assert.Equal(offer.Price, p.TotalSpent);
        }

        [Fact]
        public void TryBuyChargesOnceAndBringsTheStones()
        {
            var p = PlayerProfile.NewGame();
            // One short of the DoubleStone price fails with nothing charged and no stone; at the
            // exact price money drops to 0, Stones holds three including Fine800, and the
            // sharpness cap rises to CapLevel2.
            int price = Shop.Get(ShopItemId.DoubleStone).Price;
            p.Money = price - 1;
            Assert.False(Shop.TryBuy(p, ShopItemId.DoubleStone));
            Assert.Equal(price - 1, p.Money);
            Assert.Null(p.GetStone(StoneKind.Coarse240));

            p.Money = price;
            Assert.True(Shop.TryBuy(p, ShopItemId.DoubleStone));
            Assert.Equal(0, p.Money);
            Assert.Equal(price, p.TotalSpent);
            Assert.Equal(3, p.Stones.Count);
            Assert.NotNull(p.GetStone(StoneKind.Fine800));
            Assert.Equal(ToolSet.CapLevel2, p.Tools.SharpnessCap);

            // A second DoubleStone is refused without charging even with plenty of money, the
            // Strop can still be bought and adds its stone, and a null profile makes TryBuy return
            // false.
            p.Money = 10000;
            Assert.False(Shop.TryBuy(p, ShopItemId.DoubleStone));
            Assert.Equal(10000, p.Money);
            Assert.True(Shop.TryBuy(p, ShopItemId.Strop));
            Assert.NotNull(p.GetStone(StoneKind.Strop));
            Assert.False(Shop.TryBuy(null, ShopItemId.Oil));
        }
    }
}
