using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>
    /// A live auction of one knife. The six bidders each size up the knife once, say so, and then
    /// bid in steps up to their own limit or drop out. It ends with a sale to the last bidder left,
    /// or when its time runs out, or with no bids when nobody meets the starting price.
    /// </summary>
    public sealed class Auction
    {
        public const float AuctionSeconds = 25f;   // the countdown the screen shows
        public const float TestBonus = 0.1f;       // each passed test is a label worth +10 %
        public const float BidStepShare = 0.05f;   // a raise is about 5 % of the knife's value
        public const float LimitSpread = 0.1f;     // each bidder's limit varies ±10 %
        public const float DemoEffect = 0.1f;      // a live cut moves every limit by ±10 %
        public const float DullBelow = 30f;        // rating sharpness the chef calls dull
        public const float SharpFrom = 50f;        // ... and sharp (the basic tools cap it at 60)
        public const float CrookedBelow = 40f;     // symmetry the chef calls crooked (unsharpened is 50)
        public const float FineFrom = 80f;         // cleanliness/symmetry that count as spotless, even
        public const float MarkedFrom = 20f;       // rust traces or scratches (0..100) a bidder notices
        public const float WornFrom = 0.1f;        // material loss that changes the blade's shape
        public const float FragileAngle = 18f;     // the forester's thinnest edge
        public const float GoodWork = 75f;         // overall score that earns an extra reputation point

        public int SuggestedPrice { get; }
        public float Duration => AuctionSeconds;
        public float Elapsed { get; private set; }
        /// <summary>0 while nobody has bid; after a sale, the price.</summary>
        public int CurrentBid { get; private set; }
        public bool HasBids { get; private set; }
        public BidderKind HighBidder { get; private set; }
        public bool Finished { get; private set; }
        public bool LiveDemoUsed { get; private set; }

        sealed class Bidder
        {
            public BidderKind Kind;
            public float Limit;
            public string Line;
            public bool Out;
        }

        readonly KnifeState knife;
        readonly KnifeRating rating;
        readonly KnifeDefinition def;
        readonly System.Random rng;
        readonly int startingPrice;
        readonly int step;
        readonly List<Bidder> bidders = new List<Bidder>();
        /// <summary>The demo's remark waits here for the next Tick.</summary>
        readonly List<AuctionEvent> pending = new List<AuctionEvent>();
        int commented;
        float nextBeat = 0.5f;

        /// <summary>
        /// Reads the knife and its rating and rolls the bidders' limits and lines from rng; changes
        /// neither the knife nor the rating. The suggestion does not depend on the starting price.
        /// </summary>
        public Auction(KnifeState knife, KnifeRating rating, int startingPrice, System.Random rng)
        {
            this.knife = knife;
            this.rating = rating;
            this.rng = rng;
            this.startingPrice = startingPrice;
            def = knife.Definition;

            // The market value: base price times the rating's multiplier, plus each test label. A
            // dirty or rusty knife stays at its base price, labels or not.
            int tests = knife.PassedTests != null ? knife.PassedTests.Count : 0;
            float value = def.BasePrice * rating.QualityMultiplier * (1f + TestBonus * tests);
            if (rating.PriceCapped) value = Mathf.Min(value, def.BasePrice);
            SuggestedPrice = Mathf.RoundToInt(value);

            // Raises snap to 10, or to 50 from a value of 1000: value 600 raises by 30.
            int unit = value >= 1000f ? 50 : 10;
            step = Mathf.Max(unit, Mathf.RoundToInt(value * BidStepShare / unit) * unit);

            var repair = RepairModel.Inspect(knife);
            foreach (BidderKind kind in System.Enum.GetValues(typeof(BidderKind)))
            {
                string reaction = React(kind, repair, value, out float interest);
                var b = new Bidder { Kind = kind };
                b.Limit = Cap(value * interest * (1f + LimitSpread * (2f * (float)rng.NextDouble() - 1f)));
                b.Line = Line(reaction);
                // They speak in a random order.
                bidders.Insert(rng.Next(bidders.Count + 1), b);
            }
        }

        /// <summary>
        /// What the bidder thinks of the knife, as a reaction key, and how much of its value he
        /// would pay. The first fault that matters to him decides.
        /// </summary>
        string React(BidderKind kind, RepairStatus repair, float value, out float interest)
        {
            bool dirty = rating.PriceCapped;
            bool loose = repair.MaxLoose > RepairModel.TightLimit;
            bool damaged = repair.Unrepaired || repair.Snapped || repair.CrackCost > 0f;
            switch (kind)
            {
                case BidderKind.Chef: // cooks with it
                    if (dirty) { interest = 0.9f; return CoreKeys.AuctionChefDirty; }
                    if (repair.Unrepaired) { interest = 0.75f; return CoreKeys.AuctionChefUnrepaired; }
                    if (def.Category != KnifeCategory.Kitchen) { interest = 0.8f; return CoreKeys.AuctionChefNotKitchen; }
                    if (rating.Sharpness < DullBelow) { interest = 0.75f; return CoreKeys.AuctionChefDull; }
                    if (rating.Symmetry < CrookedBelow) { interest = 0.9f; return CoreKeys.AuctionChefSymmetry; }
                    if (rating.Sharpness >= SharpFrom) { interest = 1.2f; return CoreKeys.AuctionChefSharp; }
                    interest = 1.05f; return CoreKeys.AuctionChefKitchen;
                case BidderKind.Butcher: // works with it
                    if (knife.RustRemaining > Rating.DirtyRust) { interest = 0.8f; return CoreKeys.AuctionButcherRust; }
                    if (dirty) { interest = 0.9f; return CoreKeys.AuctionButcherDirty; }
                    if (loose) { interest = 0.8f; return CoreKeys.AuctionButcherLoose; }
                    if (rating.RustTraces >= MarkedFrom) { interest = 0.9f; return CoreKeys.AuctionButcherTraces; }
                    if (def.Category == KnifeCategory.Work) { interest = 1.2f; return CoreKeys.AuctionButcherWork; }
                    if (rating.Cleanliness >= FineFrom) { interest = 1f; return CoreKeys.AuctionButcherClean; }
                    interest = 0.9f; return CoreKeys.AuctionButcherMeh;
                case BidderKind.Reseller: // wants a margin, so he stays below the value
                    if (dirty) { interest = 0.85f; return CoreKeys.AuctionResellerDirty; }
                    if (damaged) { interest = 0.7f; return CoreKeys.AuctionResellerDamaged; }
                    if (startingPrice > value) { interest = 0.8f; return CoreKeys.AuctionResellerTooHigh; }
                    if (startingPrice <= 0.6f * value) { interest = 0.95f; return CoreKeys.AuctionResellerBargain; }
                    interest = 0.85f; return CoreKeys.AuctionResellerMeh;
                case BidderKind.Adamec: // collects, looks only
                    if (dirty) { interest = 0.8f; return CoreKeys.AuctionAdamecDirty; }
                    if (repair.MissingParts > 0) { interest = 0.6f; return CoreKeys.AuctionAdamecMissing; }
                    if (repair.Snapped) { interest = 0.65f; return CoreKeys.AuctionAdamecBrokenTip; }
                    if (repair.CrackCost > 0f) { interest = 0.75f; return CoreKeys.AuctionAdamecCracked; }
                    if (repair.Unrepaired) { interest = 0.75f; return CoreKeys.AuctionAdamecUnrepaired; }
                    if (repair.NonOriginalParts > 0) { interest = 0.85f; return CoreKeys.AuctionAdamecNotOriginal; }
                    if (knife.MaterialLoss >= WornFrom) { interest = 0.85f; return CoreKeys.AuctionAdamecWorn; }
                    if (rating.RustTraces >= MarkedFrom) { interest = 0.9f; return CoreKeys.AuctionAdamecTraces; }
                    if (rating.Scratches >= MarkedFrom) { interest = 0.9f; return CoreKeys.AuctionAdamecScratches; }
                    if (rating.Cleanliness >= FineFrom && rating.Symmetry >= FineFrom) { interest = 1.25f; return CoreKeys.AuctionAdamecBeauty; }
                    interest = 1f; return CoreKeys.AuctionAdamecMeh;
                case BidderKind.Svoboda: // collects folders and gadgets
                    if (dirty) { interest = 0.8f; return CoreKeys.AuctionSvobodaDirty; }
                    if (repair.MissingParts > 0) { interest = 0.6f; return CoreKeys.AuctionSvobodaMissing; }
                    if (repair.Snapped || repair.CrackCost > 0f || repair.Bend > RepairModel.StraightLimit) { interest = 0.7f; return CoreKeys.AuctionSvobodaDamaged; }
                    if (repair.Stiffness > RepairModel.StiffFreeLimit) { interest = 0.75f; return CoreKeys.AuctionSvobodaStiff; }
                    if (repair.NonOriginalParts > 0) { interest = 0.85f; return CoreKeys.AuctionSvobodaNotOriginal; }
                    if (!def.Folding) { interest = 0.6f; return CoreKeys.AuctionSvobodaPlain; }
                    if (def.Automatic) { interest = 1.4f; return CoreKeys.AuctionSvobodaAutomatic; }
                    if (rating.Cleanliness >= FineFrom && rating.Symmetry >= FineFrom) { interest = 1.15f; return CoreKeys.AuctionSvobodaStylish; }
                    interest = 1f; return CoreKeys.AuctionSvobodaPocket;
                default: // Danek, the forester
                    if (dirty) { interest = 0.9f; return CoreKeys.AuctionDanekDirty; }
                    if (loose || repair.CrackCost > 0f) { interest = 0.7f; return CoreKeys.AuctionDanekLoose; }
                    if (repair.Unrepaired) { interest = 0.75f; return CoreKeys.AuctionDanekUnrepaired; }
                    if (def.Folding || def.Category == KnifeCategory.Pocket) { interest = 0.6f; return CoreKeys.AuctionDanekToy; }
                    if (def.TargetAngleDeg <= FragileAngle || knife.AverageChipDepth() > 0.05f) { interest = 0.85f; return CoreKeys.AuctionDanekFragile; }
                    if (def.Outdoor) { interest = 1.3f; return CoreKeys.AuctionDanekDelight; }
                    interest = 0.95f; return CoreKeys.AuctionDanekMeh;
            }
        }

        /// <summary>A dirty or rusty knife is never bid above its base price.</summary>
        float Cap(float limit) => rating.PriceCapped ? Mathf.Min(limit, def.BasePrice) : limit;

        /// <summary>One of the reaction's wordings, picked at random.</summary>
        string Line(string reaction) => CoreKeys.LineKey(reaction, rng.Next(1, BidderLines.Count(reaction) + 1));

        /// <summary>
        /// Cuts a sheet of paper in front of the bidders, once, before the end. A sharp enough edge
        /// raises every limit, a dull one lowers them; the remark comes with the next Tick. No test
        /// is recorded on the knife.
        /// </summary>
        public void LiveDemo()
        {
            if (LiveDemoUsed || Finished) return;
            LiveDemoUsed = true;
            bool good = rating.Sharpness >= SharpnessTests.PaperPassAverage;
            for (int i = 0; i < bidders.Count; i++)
                bidders[i].Limit = Cap(bidders[i].Limit * (good ? 1f + DemoEffect : 1f - DemoEffect));
            pending.Add(new AuctionEvent { Kind = AuctionEventKind.Comment, TextKey = good ? CoreKeys.AuctionDemoGood : CoreKeys.AuctionDemoBad });
        }

        /// <summary>
        /// Advances the auction by dt seconds and returns what happened meanwhile (empty, never
        /// null). The call that ends it also returns its Sold or NoBids and the winner's remark.
        /// </summary>
        public List<AuctionEvent> Tick(float dt)
        {
            var events = new List<AuctionEvent>();
            if (Finished) return events;
            events.AddRange(pending);
            pending.Clear();
            Elapsed += Mathf.Max(0f, dt);
            while (!Finished && nextBeat <= Elapsed && nextBeat < Duration) Beat(events);
            if (!Finished && Elapsed >= Duration) Close(events);
            return events;
        }

        /// <summary>
        /// One moment of the auction: first each bidder's remark, then one bidder at a time either
        /// raises or drops out. The auction closes once nobody is left to outbid the leader.
        /// </summary>
        void Beat(List<AuctionEvent> events)
        {
            if (commented < bidders.Count)
            {
                var c = bidders[commented++];
                events.Add(new AuctionEvent { Kind = AuctionEventKind.Comment, Bidder = c.Kind, TextKey = c.Line });
                nextBeat += 0.6f + 0.4f * (float)rng.NextDouble();
                return;
            }
            nextBeat += 0.6f + 0.6f * (float)rng.NextDouble();

            var rivals = new List<Bidder>();
            for (int i = 0; i < bidders.Count; i++)
                if (!bidders[i].Out && !(HasBids && bidders[i].Kind == HighBidder)) rivals.Add(bidders[i]);
            if (rivals.Count == 0) { Close(events); return; }

            var b = rivals[rng.Next(rivals.Count)];
            int next = HasBids ? CurrentBid + step : Mathf.Max(1, startingPrice);
            if (b.Limit >= next)
            {
                CurrentBid = next;
                HighBidder = b.Kind;
                HasBids = true;
                events.Add(new AuctionEvent { Kind = AuctionEventKind.Bid, Bidder = b.Kind, Amount = next, TextKey = CoreKeys.AuctionBid(b.Kind) });
            }
            else
            {
                b.Out = true;
                events.Add(new AuctionEvent { Kind = AuctionEventKind.GiveUp, Bidder = b.Kind, TextKey = Line(CoreKeys.AuctionGiveUp(b.Kind)) });
            }
        }

        /// <summary>Sold to the leader at the current bid, with his remark; or no bids.</summary>
        void Close(List<AuctionEvent> events)
        {
            Finished = true;
            if (!HasBids)
            {
                events.Add(new AuctionEvent { Kind = AuctionEventKind.NoBids, TextKey = CoreKeys.AuctionNoBids });
                return;
            }
            events.Add(new AuctionEvent { Kind = AuctionEventKind.Sold, Bidder = HighBidder, Amount = CurrentBid, TextKey = CoreKeys.AuctionSold(HighBidder) });
            events.Add(new AuctionEvent { Kind = AuctionEventKind.WinnerRemark, Bidder = HighBidder, TextKey = Line(CoreKeys.AuctionWin(HighBidder)) });
        }

        /// <summary>
        /// After a sale the knife leaves the inventory, the price goes to the till and the sale
        /// counts for reputation: a point, two for fine work, none for a dirty knife. Without a sale
        /// nothing changes.
        /// </summary>
        public void ApplyResult(PlayerProfile profile)
        {
            if (!Finished || !HasBids) return;
            profile.Inventory.Remove(knife);
            profile.Money += CurrentBid;
            profile.KnivesSold++;
            profile.TotalEarned += CurrentBid;
            profile.Reputation += rating.PriceCapped ? 0 : (rating.Overall >= GoodWork ? 2 : 1);
        }
    }
}
