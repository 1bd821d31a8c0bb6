using System.Collections.Generic;
using RenewKnife.Core;
using TMPro;
using UnityEngine;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// The flea market: the day's offers as cards (name, level, first-glance condition, price,
    /// Buy), the knives waiting on the bench, the way to the tool shop and the end of the day.
    /// Buying a knife starts work on it at once.
    /// </summary>
    public sealed class MarketScreen : UIScreen
    {
        /// <summary>Knives listed by name on the bench panel; the rest are counted in one line.</summary>
        const int BenchRows = 3;

        protected override void Build()
        {
            var director = Director;
            var p = Profile;
            if (director == null || p == null) return;
            bool dayOver = p.Day != null && p.Day.IsOver;

            BuildTopBar(Loc.Get("ui.market.title")).text = StatusLine();

            var intro = UIKit.Label(transform, Loc.Get("ui.market.intro"), 26, UIKit.TextLight, TextAlignmentOptions.Center, FontStyles.Italic);
            UIKit.Place(intro.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -124f), new Vector2(1600f, 40f));
            // Once the clock has run out, or the stall is sold out, one more line says so.
            string notice = dayOver ? Loc.Get("ui.market.dayover") : (director.Offers.Count == 0 ? Loc.Get("ui.market.empty") : null);
            if (notice != null)
            {
                var line = UIKit.Label(transform, notice, 26, UIKit.BrassLight, TextAlignmentOptions.Center, FontStyles.Bold);
                UIKit.Place(line.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -164f), new Vector2(1600f, 40f));
            }

            var grid = UIKit.Rect("Offers", transform);
            UIKit.Place(grid, new Vector2(0.5f, 1f), new Vector2(0f, -214f), new Vector2(1680f, 440f));
            var glay = grid.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
            // Four 405-wide cards with 20 spacing fill the 1680 width, as in the shop.
            glay.cellSize = new Vector2(405f, 440f);
            glay.spacing = new Vector2(20f, 18f);
            glay.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
            glay.constraintCount = 4;
            glay.childAlignment = TextAnchor.UpperCenter;
            var offers = director.Offers;
            for (int i = 0; i < offers.Count; i++) BuildOffer(grid, offers[i], p, dayOver);

            BuildBench(p.Inventory);

            var actions = UIKit.Rect("Actions", transform);
            actions.anchorMin = new Vector2(1f, 0f); actions.anchorMax = new Vector2(1f, 0f); actions.pivot = new Vector2(1f, 0f);
            actions.anchoredPosition = new Vector2(-24f, 24f); actions.sizeDelta = new Vector2(760f, 70f);
            UIKit.HLayout(actions.gameObject, 0, 16f, TextAnchor.MiddleRight, false);
            UIKit.Size(UIKit.Button(actions, Loc.Get("ui.market.shop"), () => director.Go(Flow.GamePhase.Shop), ButtonStyle.Secondary, 26f), 340f, 66f);
            // Ending the day early costs the time left, so it is asked first. Once the clock has
            // run out there is nothing to lose, and closing the workshop goes straight to the
            // summary.
            if (dayOver)
                UIKit.Size(UIKit.Button(actions, Loc.Get("ui.market.closeday"), () => director.Go(Flow.GamePhase.DaySummary), ButtonStyle.Primary, 26f), 340f, 66f);
            else
                UIKit.Size(UIKit.Button(actions, Loc.Get("ui.market.endday"),
                    () => Root.Confirm(Loc.Get("ui.market.endday.confirm"), director.EndDayNow), ButtonStyle.Primary, 26f), 340f, 66f);
        }

        private void BuildOffer(RectTransform grid, MarketOffer o, PlayerProfile p, bool dayOver)
        {
            if (o == null || o.Knife == null) return;
            var card = UIKit.Card(grid, "Offer", 20, 6f);
            KnifeState k = o.Knife;

            var name = UIKit.Label(card, KnifeName(k), 28, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            // Long names shrink from 28 down to 18 before being cut off, as on the shop cards.
            name.textWrappingMode = TextWrappingModes.NoWrap; name.enableAutoSizing = true; name.fontSizeMax = 28f; name.fontSizeMin = 18f;
            name.overflowMode = TextOverflowModes.Ellipsis; UIKit.Size(name, -1f, 34f);
            if (k.Definition != null)
                UIKit.Label(card, Loc.Format("ui.market.level", k.Definition.Level.ToString()), 20, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Italic);
            string desc = KnifeDesc(k);
            if (desc.Length > 0) UIKit.Label(card, desc, 20, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Normal);

            UIKit.Divider(card, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);
            UIKit.Label(card, Loc.Get("ui.market.condition"), 21, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            string look = string.IsNullOrEmpty(o.HintKey) ? "" : Loc.Get(o.HintKey);
            if (!string.IsNullOrEmpty(o.PartHintKey)) look += (look.Length > 0 ? "\n" : "") + Loc.Get(o.PartHintKey);
            var body = UIKit.Label(card, look, 22, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            body.overflowMode = TextOverflowModes.Ellipsis;
            UIKit.Size(body, -1f, -1f, -1f, 1f);

            var row = UIKit.Row(card, 12f, TextAnchor.MiddleLeft, false, 56f);
            UIKit.Size(UIKit.Label(row, UIFormat.Money(o.Price), 30, UIKit.BrassDark, TextAlignmentOptions.MidlineLeft, FontStyles.Bold), 140f, 54f);
            // The button says why it can't be used: the market is closed, or the money is short.
            bool can = Director.CanBuy(o);
            string text = dayOver ? Loc.Get("ui.market.closed") : (p.Money < o.Price ? Loc.Get("ui.market.cantafford") : Loc.Get("ui.market.buy"));
            var b = UIKit.Button(row, text, () => OnBuy(o), can ? ButtonStyle.Primary : ButtonStyle.Secondary, 22f);
            UIKit.Size(b, 210f, 54f);
            b.interactable = can;
        }

        /// <summary>The knives already bought and not yet sold, each with Keep working.</summary>
        private void BuildBench(List<KnifeState> inventory)
        {
            if (inventory == null || inventory.Count == 0) return;
            var panel = UIKit.WoodPanel(transform, "Bench", 20, 8f);
            UIKit.Place(panel, new Vector2(0f, 0f), new Vector2(24f, 24f), new Vector2(880f, 0f));
            UIKit.FitContent(panel.gameObject, false, true);
            UIKit.Label(panel, Loc.Get("ui.market.bench"), 26f, UIKit.BrassLight, TextAlignmentOptions.TopLeft, FontStyles.Bold);

            int shown = Mathf.Min(inventory.Count, BenchRows);
            for (int i = 0; i < shown; i++)
            {
                KnifeState k = inventory[i];
                if (k == null) continue;
                var row = UIKit.Row(panel, 12f, TextAnchor.MiddleLeft, false, 56f);
                var name = UIKit.Label(row, KnifeName(k), 24f, UIKit.TextLight, TextAlignmentOptions.MidlineLeft, FontStyles.Normal);
                name.overflowMode = TextOverflowModes.Ellipsis;
                UIKit.Size(name, 560f, 54f);
                UIKit.Size(UIKit.Button(row, Loc.Get("ui.market.resume"), () => Director.StartWorkOn(k), ButtonStyle.Primary, 22f), 240f, 54f);
            }
            if (inventory.Count > shown)
                UIKit.Label(panel, Loc.Format("ui.market.more", (inventory.Count - shown).ToString()), 22f, UIKit.TextMuted, TextAlignmentOptions.TopLeft, FontStyles.Italic);
        }

        private void OnBuy(MarketOffer o)
        {
            // A purchase starts work on the knife, which leaves the market. A refused one says so
            // and redraws the cards.
            if (Director.BuyOffer(o)) return;
            Root.ShowToast(Loc.Get("ui.market.nomoney"), 2.5f, true);
            Rebuild();
        }
    }
}
