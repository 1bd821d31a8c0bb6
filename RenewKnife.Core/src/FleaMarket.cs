using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>
    /// Used-knife stock, generated for the day: three or four offers that vary in knife, dulling
    /// and price, at least one of them within the player's money. Knives carry purchase traces
    /// that lower the asking price.
    /// </summary>
    public static class FleaMarket
    {
        /// <summary>Largest discount for a knife fully covered in purchase traces.</summary>
        public const float PurchaseTraceDiscount = 0.35f; // up to -35% on a knife traced full

        /// <summary>Buy-price factor by how badly dulled the knife is.</summary>
        public static float SeverityPriceFactor(Severity s) =>
            s == Severity.Light ? 0.85f : s == Severity.Medium ? 0.60f : 0.35f;

        /// <summary>Base asking price for a knife of that definition at that dulling (before a seller's discount).</summary>
        public static int BasePurchasePrice(KnifeDefinition def, Severity s) =>
            Mathf.Max(5, RoundTo5(def.BasePrice * SeverityPriceFactor(s)));

        /// <summary>Chance that an offer is a level-2 knife, rising with reputation.</summary>
        public static float Level2Chance(int reputation) =>
            reputation <= 0 ? 0f : (reputation < 10 ? 0.08f : (reputation < 25 ? 0.25f : 0.45f));

        /// <summary>Three or four offers for the day, at least one affordable.</summary>
        public static List<MarketOffer> GenerateOffers(PlayerProfile p, System.Random rng)
        {
            // A null rng falls back to an unseeded generator, so the day's offers can't be
            // reproduced.
            if (rng == null) rng = new System.Random();
            int rep = p != null ? p.Reputation : 0;
            int money = p != null ? p.Money : PlayerProfile.StartingMoney;

            // Reputation 5 or more always gives four offers; below that, four come up with a 35%
            // chance.
            int count = 3;
            if (rep >= 5 || rng.NextDouble() < 0.35) count = 4;

            var all = KnifeCatalog.All;
            var level1Base = KnifeCatalog.OfLevel(1);
            var level2Base = KnifeCatalog.OfLevel(2);
            // Offers draw from copies of the catalog lists without replacement, so a knife repeats
            // within a day only after its pool has run dry and been refilled.
            var level1 = new List<KnifeDefinition>(level1Base);
            var level2 = new List<KnifeDefinition>(level2Base);
            float l2P = Level2Chance(rep);

            var offers = new List<MarketOffer>();
            for (int i = 0; i < count; i++)
            {
                // At reputation 0 the chance is zero and no number is drawn here. Level 2 is only
                // picked while its copy still holds knives, so only the level 1 pool is ever
                // refilled.
                bool pick2 = l2P > 0f && level2.Count > 0 && rng.NextDouble() < l2P;
                var pool = pick2 ? level2 : level1;
                if (pool.Count == 0) pool.AddRange(pick2 ? level2Base : level1Base);
                int idx = rng.Next(pool.Count);
                var def = pool[idx];
                pool.RemoveAt(idx);
                // Each offer rolls its severity and then its own knife seed, so one seeded rng
                // reproduces the whole day.
                offers.Add(MakeOffer(def, RollSeverity(rng), rng));
            }

            bool affordable = false;
            // Checks the rolled prices, which already include the variance and the trace discount.
            for (int i = 0; i < offers.Count; i++)
                if (offers[i].Price <= money) affordable = true;
            if (!affordable)
            {
                // the cheapest knife, heavily dulled, priced down to what the player has
                var cheapest = all[0];
                // Cheapest by base price. On a tie the earlier catalog entry is kept.
                for (int i = 1; i < all.Count; i++)
                    if (all[i].BasePrice < cheapest.BasePrice) cheapest = all[i];
                var fallback = MakeOffer(cheapest, Severity.Heavy, rng);
                // The price is capped at the player's money, so the fallback is always affordable.
                // With 20 in hand, a rolled 45 becomes 20; with no money it becomes 0.
                fallback.Price = Mathf.Clamp(fallback.Price, 0, Mathf.Max(0, money));
                // Keeps the knife's recorded purchase price matching the reduced offer.
                fallback.Knife.PurchasePrice = fallback.Price;
                // The fallback replaces the first offer, so the count stays three or four.
                offers[0] = fallback;
            }
            return offers;
        }

        public static MarketOffer MakeOffer(KnifeDefinition def, Severity sev, System.Random rng)
        {
            var knife = KnifeFactory.Create(def, sev, rng.Next());
            // ±10% variance; purchase traces lower the price
            float vary = 0.9f + 0.2f * (float)rng.NextDouble();
            var offer = new MarketOffer
            {
                Knife = knife,
                Price = Mathf.Max(5, RoundTo5(def.BasePrice * SeverityPriceFactor(sev) * vary
                                              * (1f - PurchaseTraceDiscount * Mathf.Clamp01(knife.RustTraces)))),
                HintKey = HintKeyFor(knife),
                PartHintKey = HasMissingPart(knife) ? "market.hint.missingpart" : null,
            };
            knife.PurchasePrice = offer.Price;
            return offer;
        }

        static bool HasMissingPart(KnifeState k)
        {
            if (k == null || k.Parts == null) return false;
            for (int i = 0; i < k.Parts.Count; i++) if (k.Parts[i] != null && k.Parts[i].Missing) return true;
            return false;
        }

        /// <summary>Moves the knife to the player's inventory; false if they can't afford it or
        /// already have it.</summary>
        public static bool Buy(PlayerProfile p, MarketOffer offer)
        {
            if (p == null || offer == null || offer.Knife == null) return false;
            // A failed purchase leaves money and inventory untouched. So does an offer already
            // bought, which is not paid for twice.
            if (p.Money < offer.Price || (p.Inventory != null && p.Inventory.Contains(offer.Knife))) return false;
            p.Money -= offer.Price;
            p.TotalSpent += offer.Price;
            offer.Knife.PurchasePrice = offer.Price;
            if (p.Inventory == null) p.Inventory = new List<KnifeState>();
            p.Inventory.Add(offer.Knife);
            return true;
        }

        static Severity RollSeverity(System.Random rng)
        {
            // 30% Light, 40% Medium, 30% Heavy.
            double r = rng.NextDouble();
            if (r < 0.30) return Severity.Light;
            if (r < 0.70) return Severity.Medium;
            return Severity.Heavy;
        }

        /// <summary>Hint key for the offer, from the knife's worst starting problem: edge damage,
        /// rust or mud.</summary>
        public static string HintKeyFor(KnifeState k)
        {
            float mud = k.InitialMud, rust = k.InitialRust;
            // Chip depth is doubled so it weighs against the coverage values. Ties go to edge
            // first, then rust ahead of mud.
            float edgeDamage = k.AverageChipDepth() * 2f;
            string symptom = edgeDamage >= mud && edgeDamage >= rust ? "edge" : rust >= mud ? "rust" : "mud";

            return CoreKeys.MarketHint(k.Severity, symptom);
        }

        /// <summary>
        /// Mathf.RoundToInt rounds halves to even, so 12.5 gives 10 and 17.5 gives 20.
        /// </summary>
        internal static int RoundTo5(float v) => Mathf.RoundToInt(v / 5f) * 5;
    }
}
