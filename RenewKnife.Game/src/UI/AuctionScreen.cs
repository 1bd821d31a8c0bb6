/*
 * Runs the sale of the current knife in three states. In Setup, a slider picks the start price; in
 * Running, Update advances the Auction each frame and appends its events to a capped feed; in
 * Done, the outcome, balance and whole feed are shown with exit buttons. Each change of state sets
 * m_State and then calls Rebuild, so the whole panel is rebuilt and every widget field is
 * reassigned by the Build pass for the new state. While running, RefreshRunning writes labels only
 * when their values change. After each feed update, LateUpdate keeps the feed scrolled to the
 * bottom for a few frames.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RenewKnife.Core;
using RenewKnife.Game;
using RenewKnife.Game.Audio;
using RenewKnife.Game.Flow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// Экран аукциона: сначала выбираем стартовую цену, потом смотрим торг в прямом эфире —
    /// реплики покупателей ленточкой, счётчик, текущую ставку и обходчиков.
    /// </summary>
    public sealed class AuctionScreen : UIScreen
    {
        /// <summary>
        /// Caps the feed: Update drops the oldest entry once the list passes 80, and FeedString
        /// also starts reading 80 entries from the end.
        /// </summary>
        const int FeedLines = 80;

        enum State { Setup, Running, Done }

        State m_State;
        Auction m_Auction;
        int m_Suggested;
        int m_StartPrice;
        bool m_Sold;
        int m_MoneyChange;

        TMP_Text m_PriceLabel;
        TMP_Text m_FeedText;
        ScrollRect m_FeedScroll;
        TMP_Text m_Bidders;
        TMP_Text m_CurrentBid;
        TMP_Text m_Countdown;
        ProgressBar m_TimeBar;
        Button m_DemoButton;

        /// <summary>
        /// An entry is either the live demo marker (Demo true, Event left at its default) or one
        /// auction event.
        /// </summary>
        struct FeedEntry { public bool Demo; public AuctionEvent Event; }

        readonly List<FeedEntry> m_Feed = new List<FeedEntry>();
        /// <summary>
        /// Bidder kinds that have dropped out, used by BiddersLine to strike their names; cleared
        /// on show, on start and on retry.
        /// </summary>
        readonly HashSet<BidderKind> m_GaveUp = new HashSet<BidderKind>();

        /// <summary>
        /// Last bid written to m_CurrentBid; int.MinValue makes the first refresh after a build
        /// always write the label, since no real bid equals it.
        /// </summary>
        int m_ShownBid = int.MinValue;

        // Прокрутка ленты вниз — повторяется ещё несколько кадров после обновления текста.
        ScrollRect m_ScrollTarget;
        int m_ScrollFrames;

        public override void OnShow()
        {
            // Every per-sale value is reset before base.OnShow, so a reopened screen starts in
            // Setup with an empty feed.
            m_State = State.Setup;
            m_Auction = null;
            m_Feed.Clear();
            m_GaveUp.Clear();
            m_Sold = false;
            m_MoneyChange = 0;
            // Suggested price is never below 10, and falls back to 100 when there is no Director.
            m_Suggested = Director != null ? Mathf.Max(10, Director.GetSuggestedPrice()) : 100;
            // Start price defaults to 90% of the suggestion: suggested 300 gives 270; suggested
            // 1200 gives 1080, which snaps to 1100 on the 50 grid.
            m_StartPrice = RoundPrice(m_Suggested * 0.9f);
            base.OnShow();
        }

        public override bool HandleEscape()
        {
            // ESC на экране аукциона не обрабатывается.
            return false;
        }

        /// <summary>
        /// Snaps to multiples of 50 from 1000 up and multiples of 10 below, never below one step:
        /// 3.0 rounds to 0 and is lifted to 10.
        /// </summary>
        static int RoundPrice(float v)
        {
            int step = v >= 1000f ? 50 : 10;
            return Mathf.Max(step, Mathf.RoundToInt(v / step) * step);
        }

        protected override void Build()
        {
            // Widget references are cleared first, because the refresh code null-checks them and
            // must not write into widgets from an earlier build.
            m_PriceLabel = null; m_FeedText = null; m_FeedScroll = null; m_Bidders = null;
            m_CurrentBid = null; m_Countdown = null; m_TimeBar = null; m_DemoButton = null;
            m_ShownBid = int.MinValue;

            var d = Director;
            // Without a director or current knife, nothing is built and all widget fields stay
            // null.
            if (d == null || d.CurrentKnife == null) return;
            var k = d.CurrentKnife;

            var panel = UIKit.Card(transform, "Auction", 32, 14f);
            // Pinned to the right edge at full height; offsets -860 and -24 give an 836-wide panel
            // with 24-unit margins.
            panel.anchorMin = new Vector2(1f, 0f);
            panel.anchorMax = new Vector2(1f, 1f);
            panel.pivot = new Vector2(1f, 0.5f);
            panel.offsetMin = new Vector2(-860, 24);
            panel.offsetMax = new Vector2(-24, -24);

            UIKit.Label(panel, Loc.Get("ui.auction.title"), 40f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            UIKit.Label(panel, KnifeName(k), 28f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);

            var r = d.LastRating;
            var quality = new StringBuilder();
            quality.Append(Loc.Format("ui.auction.quality", UIFormat.Score(r.Overall), UIFormat.Dec(r.QualityMultiplier, 2)));
            // Each passed test is appended as a bold bracketed badge after the quality line.
            if (k.PassedTests != null)
                for (int i = 0; i < k.PassedTests.Count; i++)
                    quality.Append("   <b>[").Append(TestLabel(k.PassedTests[i])).Append("]</b>");
            UIKit.Label(panel, quality.ToString(), 23f, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Normal);

            UIKit.Divider(panel, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);

            // The header above is shared by all states; only the lower section depends on m_State.
            switch (m_State)
            {
                case State.Setup: BuildSetup(panel, k); break;
                case State.Running: BuildRunning(panel); break;
                case State.Done: BuildDone(panel, k); break;
            }
        }

        void BuildSetup(RectTransform panel, KnifeState k)
        {
            UIKit.Label(panel, Loc.Format("ui.auction.suggested", UIFormat.Money(m_Suggested)), 26f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            if (k.PurchasePrice > 0)
                UIKit.Label(panel, Loc.Format("ui.auction.paid", UIFormat.Money(k.PurchasePrice)), 23f, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Normal);

            UIKit.Spacer(panel, 10f);
            m_PriceLabel = UIKit.Label(panel, "", 34f, UIKit.BrassDark, TextAlignmentOptions.TopLeft, FontStyles.Bold);

            // Slider range is 30% to 160% of the suggestion, in step units: suggested 300 gives
            // bounds 90 and 480, so the slider runs 9 to 48 and a value of 27 maps back to 270.
            float min = RoundPrice(m_Suggested * 0.3f);
            float max = RoundPrice(m_Suggested * 1.6f);
            int step = m_Suggested >= 1000 ? 50 : 10;

            var slider = UIKit.Slider(panel, min / step, max / step, m_StartPrice / (float)step,
                new UnityEngine.Events.UnityAction<float>(v =>
                {
                    m_StartPrice = Mathf.RoundToInt(v) * step;
                    UpdatePriceLabel();
                }), wholeNumbers: true);
            UIKit.Size(slider, height: 40f);
            // Fills the label with the current start price before the slider is ever moved.
            UpdatePriceLabel();

            UIKit.Label(panel, Loc.Get("ui.auction.note"), 23f, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Italic);

            UIKit.Size(UIKit.Rect("Flex", panel), height: 0f, flexGrow: 1f);
            var buttons = UIKit.Row(panel, 14f, TextAnchor.MiddleRight, justify: false, height: 70f);
            UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.auction.back"),
                () => Director.Go(GamePhase.Rating), ButtonStyle.Secondary, 26f), 260f, 66f);
            UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.auction.start"),
                StartAuction, ButtonStyle.Primary, 26f), 360f, 66f);
        }

        void UpdatePriceLabel()
        {
            if (m_PriceLabel != null) m_PriceLabel.text = Loc.Format("ui.auction.startprice", UIFormat.Money(m_StartPrice));
        }

        /// <summary>
        /// A failure in CreateAuction is logged and treated like a null result, leaving the screen
        /// in Setup unchanged.
        /// </summary>
        void StartAuction()
        {
            try
            {
                m_Auction = Director.CreateAuction(m_StartPrice);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                m_Auction = null;
            }

            if (m_Auction == null) return;

            GameAudio.PlayOneShot("gavel", 0.6f);
            m_GaveUp.Clear();
            m_State = State.Running;
            Rebuild();
        }

        void BuildRunning(RectTransform panel)
        {
            m_CurrentBid = UIKit.Label(panel, "", 38f, UIKit.BrassDark, TextAlignmentOptions.TopLeft, FontStyles.Bold);

            var timeRow = UIKit.Row(panel, 14f, TextAnchor.MiddleLeft, justify: false, height: 30f);
            m_TimeBar = new ProgressBar(timeRow, UIKit.Brass, false);
            UIKit.Size(m_TimeBar.Root, 600f, 14f);
            m_Countdown = UIKit.Label(timeRow, "", 23f, UIKit.Ink, TextAlignmentOptions.MidlineRight, FontStyles.Bold);
            UIKit.Size(m_Countdown, 150f, 30f);

            m_Bidders = UIKit.Label(panel, "", 22f, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Normal);

            // The scroll rect comes back through out into m_FeedScroll, which SetFeed needs for
            // auto-scrolling.
            m_FeedText = BuildFeed(panel, out m_FeedScroll);

            var buttons = UIKit.Row(panel, 14f, TextAnchor.MiddleRight, justify: false, height: 70f);
            m_DemoButton = UIKit.Button(buttons, Loc.Get("ui.auction.demo"), OnDemo, ButtonStyle.Primary, 26f);
            UIKit.Size(m_DemoButton, 420f, 66f);

            // Passing true fills the new feed and bidder labels right away from any entries
            // already collected.
            RefreshRunning(true);
        }

        void OnDemo()
        {
            // The demo can be used once per auction and never after it has finished.
            if (m_Auction == null || m_Auction.LiveDemoUsed || m_Auction.Finished) return;
            m_Auction.LiveDemo();
            GameAudio.PlayOneShot("paper_cut", 1f);
            // Only a marker is stored; FeedString renders it as the localized demo line. This path
            // does not trim the list, but FeedString still shows only the last 80 entries.
            m_Feed.Add(new FeedEntry { Demo = true });
            RefreshRunning(true);
        }

        void Update()
        {
            // Nothing advances while paused or outside Running, so auction time only moves on
            // unpaused frames.
            if (m_State != State.Running || m_Auction == null || Director == null || Director.Paused) return;

            bool changed = false;
            var events = m_Auction.Tick(Time.deltaTime);
            for (int i = 0; i < events.Count; i++)
            {
                var e = events[i];
                m_Feed.Add(new FeedEntry { Event = e });
                // Trims one entry per added event, keeping the list at no more than FeedLines.
                if (m_Feed.Count > FeedLines) m_Feed.RemoveAt(0);

                if (e.Kind == AuctionEventKind.GiveUp) m_GaveUp.Add(e.Bidder);

                changed = true;

                // Both ways an auction can close play the gavel.
                if (e.Kind == AuctionEventKind.Sold || e.Kind == AuctionEventKind.NoBids)
                    GameAudio.PlayOneShot("gavel", 1f);
            }

            // Finish switches to Done and rebuilds, so the Running widgets are not refreshed after
            // the end.
            if (m_Auction.Finished)
            {
                Finish();
                return;
            }

            RefreshRunning(changed);
        }

        void RefreshRunning(bool feedChanged)
        {
            var a = m_Auction;
            if (a == null) return;

            // The 0.01 floor avoids division by zero; with duration 20 and 5 elapsed, the bar
            // shows 0.75 and the countdown shows 15 seconds.
            float dur = Mathf.Max(0.01f, a.Duration);
            float left = Mathf.Max(0f, dur - a.Elapsed);
            if (m_TimeBar != null) m_TimeBar.Set(left / dur);
            if (m_Countdown != null)
            {
                string t = UIFormat.Seconds(left);
                if (m_Countdown.text != t) m_Countdown.text = t;
            }

            if (m_CurrentBid != null && a.CurrentBid != m_ShownBid)
            {
                m_ShownBid = a.CurrentBid;
                // A bid of zero or less means no one has bid yet, so the label shows the start
                // price as the waiting amount.
                m_CurrentBid.text = m_ShownBid > 0
                    ? Loc.Format("ui.auction.current", UIFormat.Money(m_ShownBid))
                    : Loc.Format("ui.auction.waiting", UIFormat.Money(m_StartPrice));
            }

            if (m_DemoButton != null)
            {
                bool canDemo = !a.LiveDemoUsed && !a.Finished;
                // Assigned only on change, so the button text is not reset every frame.
                if (m_DemoButton.interactable != canDemo)
                {
                    m_DemoButton.interactable = canDemo;
                    UIKit.SetButtonText(m_DemoButton, Loc.Get(canDemo ? "ui.auction.demo" : "ui.auction.demo.used"));
                }
            }

            // Feed and bidder strings are rebuilt in full, so this happens only on frames that
            // brought new entries.
            if (feedChanged)
            {
                if (m_FeedText != null) SetFeed(m_FeedText, m_FeedScroll, FeedString());
                if (m_Bidders != null) m_Bidders.text = BiddersLine();
            }
        }

        /// <summary>Лента реплик: прокрутка вниз — отложенно.</summary>
        TMP_Text BuildFeed(RectTransform panel, out ScrollRect scroll)
        {
            // Shared by Running and Done; the frame grows to fill the remaining height, with a
            // minimum of 200.
            var frame = UIKit.Panel(panel, "Feed", UIKit.ParchmentDark, false);
            UIKit.Size(frame, height: 200f, flexGrow: 1f);

            var content = UIKit.ScrollView(frame.rectTransform, out scroll);
            UIKit.Stretch((RectTransform)scroll.transform, 14f, 10f, 14f, 10f);

            var text = UIKit.Label(content, "", 23f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            // Overflow lets the text grow with the scroll content instead of being cut off at the
            // label bounds.
            text.overflowMode = TextOverflowModes.Overflow;
            return text;
        }

        void SetFeed(TMP_Text text, ScrollRect scroll, string s)
        {
            if (text == null) return;
            text.text = s;
            if (scroll == null) return;

            var c = scroll.content;
            // The layout is rebuilt immediately so the content height includes the new text before
            // scrolling; a normalized position of 0 is the bottom.
            if (c != null) LayoutRebuilder.ForceRebuildLayoutImmediate(c);
            scroll.verticalNormalizedPosition = 0f;
            m_ScrollTarget = scroll;
            // LateUpdate repeats the bottom scroll for three more frames, covering later layout
            // passes that could shift it.
            m_ScrollFrames = 3;
        }

        void LateUpdate()
        {
            if (m_ScrollFrames <= 0) return;
            m_ScrollFrames--;
            if (m_ScrollTarget != null) m_ScrollTarget.verticalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Lists every BidderKind in enum order, separated by dots. A bidder who gave up is struck
        /// through even if they lead; otherwise the current high bidder is shown in brass and bold
        /// once there are bids.
        /// </summary>
        string BiddersLine()
        {
            var sb = new StringBuilder();
            sb.Append(Loc.Get("ui.auction.bidders")).Append(' ');

            string lead = "#" + UIKit.Hex(UIKit.BrassDark);
            bool first = true;
            foreach (BidderKind kind in Enum.GetValues(typeof(BidderKind)))
            {
                if (!first) sb.Append("  ·  ");
                first = false;

                string name = BidderName(kind);
                if (m_GaveUp.Contains(kind))
                    sb.Append("<s>").Append(name).Append("</s>");
                else if (m_Auction != null && m_Auction.HasBids && m_Auction.HighBidder == kind)
                    sb.Append("<color=").Append(lead).Append("><b>").Append(name).Append("</b></color>");
                else
                    sb.Append(name);
            }

            return sb.ToString();
        }

        string FeedString()
        {
            var sb = new StringBuilder();
            int start = Mathf.Max(0, m_Feed.Count - FeedLines);

            string name = "#" + UIKit.Hex(UIKit.BrassDark);
            string muted = "#" + UIKit.Hex(UIKit.InkMuted);

            for (int i = start; i < m_Feed.Count; i++)
            {
                if (sb.Length > 0) sb.Append('\n');
                var f = m_Feed[i];

                // The demo marker has no bidder, so it is written as a plain italic line.
                if (f.Demo)
                {
                    sb.Append("<i>").Append(Loc.Get("ui.auction.demo.done")).Append("</i>");
                    continue;
                }

                var e = f.Event;
                string who = "<color=" + name + "><b>" + BidderName(e.Bidder) + "</b></color>";
                string text = string.IsNullOrEmpty(e.TextKey) ? "" : Loc.Get(e.TextKey);

                switch (e.Kind)
                {
                    case AuctionEventKind.Comment:
                        // Demo verdict comments are narration, shown in italics without a speaker
                        // name.
                        if (e.TextKey == "auction.demo.good" || e.TextKey == "auction.demo.bad")
                            sb.Append("<i>").Append(text).Append("</i>");
                        else
                            sb.Append(who).Append(": ").Append(text);
                        break;

                    case AuctionEventKind.GiveUp:
                        sb.Append(who).Append(" <color=").Append(muted).Append('>')
                          .Append(Loc.Get("ui.auction.giveup")).Append("</color>: <i>").Append(text).Append("</i>");
                        break;

                    case AuctionEventKind.WinnerRemark:
                        sb.Append(who).Append(": <b><i>").Append(text).Append("</i></b>");
                        break;

                    case AuctionEventKind.Bid:
                        sb.Append(who).Append(' ').Append(Loc.Format("ui.auction.bids", UIFormat.Money(e.Amount)));
                        break;

                    case AuctionEventKind.NoBids:
                        // An empty text key falls back to the generic no-bids line.
                        sb.Append("<b>").Append(text.Length > 0 ? text : Loc.Get("ui.auction.nobids")).Append("</b>");
                        break;

                    case AuctionEventKind.Sold:
                        sb.Append("<b>").Append(Loc.Format("ui.auction.soldto", BidderName(e.Bidder), UIFormat.Money(e.Amount))).Append("</b>");
                        break;
                }
            }

            return sb.ToString();
        }

        static string BidderName(BidderKind b) => Loc.Get(CoreKeys.BidderName(b));

        void Finish()
        {
            // CompleteAuction reports whether the knife sold and sets m_MoneyChange through out.
            m_Sold = Director.CompleteAuction(m_Auction, out m_MoneyChange);
            if (m_Sold) GameAudio.PlayOneShot("coin", 1f);

            m_State = State.Done;
            Rebuild();
        }

        void BuildDone(RectTransform panel, KnifeState k)
        {
            if (m_Sold)
            {
                // The sale price is the auction's final CurrentBid, or 0 without an auction.
                int price = m_Auction != null ? m_Auction.CurrentBid : 0;
                UIKit.Label(panel, Loc.Format("ui.auction.result.sold", UIFormat.Money(price)), 38f, UIKit.BrassDark, TextAlignmentOptions.TopLeft, FontStyles.Bold);

                if (k.PurchasePrice > 0)
                {
                    // Paid 200 and sold for 260 shows a profit of 60; sold for 150 shows a loss of
                    // 50, always as an absolute amount.
                    int profit = price - k.PurchasePrice;
                    UIKit.Label(panel, Loc.Format(profit >= 0 ? "ui.auction.profit" : "ui.auction.loss", UIFormat.Money(Mathf.Abs(profit))), 26f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Normal);
                }
            }
            else
            {
                UIKit.Label(panel, Loc.Get("ui.auction.result.unsold"), 34f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);
                UIKit.Label(panel, Loc.Get("ui.auction.result.unsold.tip"), 26f, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            }

            var profile = Profile;
            if (profile != null)
                UIKit.Label(panel, Loc.Format("ui.auction.balance", UIFormat.Money(profile.Money), profile.Reputation.ToString()), 26f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Normal);

            TMP_Text text = BuildFeed(panel, out var scroll);
            SetFeed(text, scroll, FeedString());

            bool over = profile != null && profile.Day != null && profile.Day.IsOver;

            var buttons = UIKit.Row(panel, 14f, TextAnchor.MiddleRight, justify: false, height: 70f);

            if (!m_Sold)
            {
                // Retry returns to Setup with a cleared feed; m_Suggested and the last chosen
                // m_StartPrice are kept, so the slider reopens where it was.
                UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.auction.again"), () =>
                {
                    m_State = State.Setup;
                    m_Auction = null;
                    m_Feed.Clear();
                    m_GaveUp.Clear();
                    Rebuild();
                }, ButtonStyle.Secondary, 23f), 230f, 66f);

                UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.auction.keep"),
                    () => Director.LeaveAuction(false), ButtonStyle.Secondary, 23f), 230f, 66f);
            }

            // When the day is over, only the end-day exit is offered after a sale; after a failed
            // sale it sits beside Retry and Keep, and both of those exits call
            // LeaveAuction(false).
            if (over)
            {
                UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.auction.endday"), () => Director.LeaveAuction(false), ButtonStyle.Primary, 23f), 300f, 66f);
            }
            else if (m_Sold)
            {
                // After a sale on an open day, true goes to the shop and false goes to the market.
                UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.auction.toshop"), () => Director.LeaveAuction(true), ButtonStyle.Secondary, 23f), 300f, 66f);
                UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.auction.tomarket"), () => Director.LeaveAuction(false), ButtonStyle.Primary, 23f), 300f, 66f);
            }
        }
    }
}
