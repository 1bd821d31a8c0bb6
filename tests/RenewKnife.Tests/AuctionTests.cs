/*
 * Checks the auction from start to end: a fully restored chef's knife is put up at different start
 * prices and generator seeds, ticked at 60 steps per second until it finishes, and checked for how
 * it ends, what ApplyResult does to the player profile, the price cap on a dirty knife and what
 * the suggested price depends on. Restored, Rate and Suggested build the shared knife and its
 * rating, and Run drives one Auction to its end and hands back the events of its final tick.
 */
using System;
using System.Collections.Generic;
using RenewKnife.Core;
using Xunit;

public class AuctionTests
{
    /// <summary>A chef's knife cleaned, repaired and sharpened evenly to 58.</summary>
    static KnifeState Restored()
    {
        // Every damage field zeroed below overwrites whatever the factory rolled for this seed and
        // severity, so those fields do not hinge on the roll.
        var k = KnifeFactory.Create(KnifeCatalog.Get("chef20"), Severity.Light, 3);
        k.MudRemaining = k.RustRemaining = k.BloodStain = k.HandleGrimeRemaining = k.RustTraces = k.CrossScratches = 0f;
        k.TipBend = k.ScaleCrack = 0f;
        for (int i = 0; i < k.RivetLooseness.Length; i++) k.RivetLooseness[i] = 0f;
        foreach (var p in k.Parts) p.Missing = false;
        // 58 on every segment with no chip, burr, angle error or scratch gives an even edge, and
        // 20 strokes on each side keeps the two stroke counts equal.
        foreach (var e in k.Edge) { e.Sharpness = 58f; e.ChipDepth = e.BurrLeft = e.BurrRight = e.AngleError = e.Scratch = 0f; }
        k.StrokesLeft = k.StrokesRight = 20;
        return k;
    }

    /// <summary>
    /// A ToolSet that owns nothing, the same as Level1 in the rating tests.
    /// </summary>
    static KnifeRating Rate(KnifeState k) => Rating.Evaluate(k, new ToolSet());

    /// <summary>
    /// Start price 1 and a generator seeded from the knife; the last test shows that neither the
    /// start price nor the generator seed changes SuggestedPrice.
    /// </summary>
    static int Suggested(KnifeState k, KnifeRating r) => new Auction(k, r, 1, new Random(k.Seed)).SuggestedPrice;

    /// <summary>Ticks frame by frame, as AuctionScreen does, until the end; returns the last batch.</summary>
    static List<AuctionEvent> Run(Auction a)
    {
        List<AuctionEvent> batch = null;
        // 3600 steps of 1/60 s cap the run at 60 simulated seconds, so an auction that never
        // finishes cannot hang the test; batch keeps only the events of the final Tick and stays
        // null if the auction was finished before the first step.
        for (int f = 0; f < 3600 && !a.Finished; f++) batch = a.Tick(1f / 60f);
        return batch;
    }

    /// <summary>
    /// A start at 0.9 of the suggested price should draw bids and sell; three times the suggested
    /// price should draw none.
    /// </summary>
    [Theory]
    [InlineData(0.9f, true)]
    [InlineData(3f, false)]
    public void EndsInSaleOrNoBids_AndApplyResultFollows(float startShare, bool sells)
    {
        var k = Restored();
        var r = Rate(k);
        // The int cast truncates: with a suggested price of 105, 0.9 gives 94 (from 94.5) and 3
        // gives 315.
        int start = (int)(Suggested(k, r) * startShare);
        // Seed 1 here, not the knife's seed as in Suggested, so the bidding runs on its own
        // generator.
        var a = new Auction(k, r, start, new Random(1));
        var p = PlayerProfile.NewGame();
        // The knife is put in the inventory so the test can see whether ApplyResult takes it out.
        p.Inventory.Add(k);

        var last = Run(a);
        a.ApplyResult(p);

        Assert.True(a.Finished);
        if (sells)
        {
            // The closing batch holds the sale and the winner's remark.
            Assert.Equal(AuctionEventKind.Sold, last[last.Count - 2].Kind);
            Assert.Equal(a.CurrentBid, last[last.Count - 2].Amount);
            Assert.Equal(AuctionEventKind.WinnerRemark, last[last.Count - 1].Kind);
            Assert.Equal(a.HighBidder, last[last.Count - 1].Bidder);
            Assert.True(a.CurrentBid >= start);
            // A sale takes the knife out and pays the winning bid into both Money and TotalEarned,
            // on top of the starting money.
            Assert.DoesNotContain(k, p.Inventory);
            Assert.Equal(PlayerProfile.StartingMoney + a.CurrentBid, p.Money);
            Assert.Equal(a.CurrentBid, p.TotalEarned);
            Assert.Equal(1, p.KnivesSold);
            Assert.Equal(2, p.Reputation); // fine work counts twice
        }
        else
        {
            // Without bids NoBids is the last event and ApplyResult leaves the profile as NewGame
            // made it, the knife still held.
            Assert.Equal(AuctionEventKind.NoBids, last[last.Count - 1].Kind);
            Assert.Equal(0, a.CurrentBid);
            Assert.Contains(k, p.Inventory);
            Assert.Equal(PlayerProfile.StartingMoney, p.Money);
            Assert.Equal(0, p.TotalEarned + p.KnivesSold + p.Reputation);
        }
    }

    /// <summary>
    /// Mud at 0.2 should make the rating cap the price even though the paper and tomato tests are
    /// marked as passed.
    /// </summary>
    [Fact]
    public void DirtyKnife_NeverSellsAboveBasePrice()
    {
        var k = Restored();
        k.MudRemaining = 0.2f;
        k.PassedTests.Add(SharpnessTestKind.Paper);
        k.PassedTests.Add(SharpnessTestKind.Tomato);
        var r = Rate(k);
        Assert.True(r.PriceCapped);

        int basePrice = k.Definition.BasePrice;
        // Fifty seeds, each starting at half the base price; integer division rounds down, so a
        // base price of 45 starts at 22 and every result must stay between 22 and 45.
        for (int seed = 0; seed < 50; seed++)
        {
            var a = new Auction(k, r, basePrice / 2, new Random(seed));
            a.LiveDemo(); // a sharp edge: every limit goes up
            Run(a);
            Assert.True(a.HasBids);
            // Every seed must draw bids, and the final bid may stay at the start price but never
            // pass BasePrice.
            Assert.InRange(a.CurrentBid, basePrice / 2, basePrice);
        }
        Assert.Equal(2, k.PassedTests.Count); // the demo records no test
    }

    /// <summary>
    /// SuggestedPrice is expected to come from the knife and its rating alone: start prices 5000
    /// and 0 and generator seeds k.Seed and 7 all give the same value.
    /// </summary>
    [Fact]
    public void SuggestedPrice_IgnoresStartPrice_AndRisesWithPassedTests()
    {
        var k = Restored();
        var r = Rate(k);
        int s = Suggested(k, r);

        Assert.Equal(s, new Auction(k, r, 5000, new Random(k.Seed)).SuggestedPrice);
        Assert.Equal(s, new Auction(k, r, 0, new Random(7)).SuggestedPrice);

        // The same rating r is passed again, so the rise must come from the knife's PassedTests
        // and not from a new rating.
        k.PassedTests.Add(SharpnessTestKind.Paper);
        Assert.True(Suggested(k, r) > s);
    }
}
