/*
 * Maps repair jobs to the shop tools they consume, and builds the settings panel and the tool shop
 * on top of that mapping. RepairUi compares each open job's tool against the player's owned tools.
 * ShopScreen turns that into "useful for" hints on its cards, and both screens format numbers,
 * money and percentages through UIFormat. SettingsScreen keeps its pending fullscreen flag and
 * resolution choice in fields. Those fields survive the rebuilds its own buttons request and are
 * only reread when the panel is shown again, so Build must run InitDisplayState before anything
 * reads the resolution list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using RenewKnife.Core;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// Shared view helpers so the bench and the shop speak the same vocabulary (what a tool's
    /// called, what a job needs, what's worth buying). Pure lookups, no Unity objects kept.
    /// </summary>
    public static class RepairUi
    {
        /// <summary>The job as a player reads it, localized and part name substituted where relevant.</summary>
        public static string TaskLabel(RepairTask t)
        {
            // A task without a label key falls back to its enum name, so an unlabelled job still
            // shows some text rather than an empty label.
            if (string.IsNullOrEmpty(t.LabelKey)) return t.Kind.ToString();
            // Only part jobs tied to a real part get the part name substituted into the label.
            if (t.Kind == RepairKind.ReplacePart && t.Part != KnifePartKind.None)
                return Loc.Format(t.LabelKey, Loc.Get(CoreKeys.PartName(t.Part)));
            // Every other labelled job, including a ReplacePart whose Part is None, is a plain
            // lookup of its key with nothing substituted.
            return Loc.Get(t.LabelKey);
        }

        /// <summary>Which tool a job needs, or null when regular hands do it.</summary>
        public static ShopItemId? ToolFor(RepairKind kind, KnifeState k)
        {
            // Only CleanHandle consults the knife; every other case depends on the kind alone.
            // ReplacePart and any unlisted kind fall to default and return null, which callers
            // treat as a job that can never be missing a tool.
            switch (kind)
            {
                case RepairKind.FreeMechanism: return ShopItemId.Oil;
                // The hammer serves two kinds, so callers that collect tools across jobs must
                // dedupe or the hammer would appear twice.
                case RepairKind.TightenRivets: return ShopItemId.Hammer;
                case RepairKind.StraightenTip: return ShopItemId.Hammer;
                case RepairKind.GlueCrack:     return ShopItemId.RivetKit;
                // Only grease needs a tool. Any other grime, or a null knife, is cleaned by
                // hand.
                case RepairKind.CleanHandle:   return k != null && k.HandleGrime == HandleGrimeKind.Grease ? ShopItemId.Spirit : (ShopItemId?)null;
                default:                    return null;
            }
        }

        public static bool Owns(PlayerProfile p, ShopItemId id)
        {
            // A null profile or null tool set counts as owning nothing, so every required tool
            // reads as missing instead of throwing.
            return p != null && p.Tools != null && p.Tools.Has(id);
        }

        public static string ShopName(ShopItemId id) { return Loc.Get(CoreKeys.ShopName(id)); }

        public static int ShopPrice(ShopItemId id)
        {
            // An id the shop doesn't know gives a price of 0 rather than an exception.
            var item = Shop.Get(id);
            return item == null ? 0 : item.Price;
        }

        /// <summary>Tools a known knife needs but the player doesn't own — the repair bench's nudge.</summary>
        public static List<ShopItemId> MissingTools(KnifeState k, PlayerProfile p)
        {
            // Entries keep the order in which the knife's tasks first need them.
            var missing = new List<ShopItemId>();
            // A null knife needs nothing, so the bench gets an empty list.
            if (k == null) return missing;
            var tasks = RepairModel.Tasks(k);
            for (int i = 0; i < tasks.Count; i++)
            {
                var t = tasks[i];
                // Finished jobs are skipped, so a tool needed only by done work is never nudged.
                // With the oil job done and a rivet job open and no hammer owned, the result is
                // [Hammer].
                if (t.Done) continue;
                ShopItemId? need = ToolFor(t.Kind, k);
                // The Contains check keeps each tool once. Open TightenRivets and StraightenTip
                // jobs with no hammer yield a single Hammer entry.
                if (need != null && !Owns(p, need.Value) && !missing.Contains(need.Value)) missing.Add(need.Value);
            }
            return missing;
        }

        /// <summary>
        /// Tools worth buying that come from knives already in the store. Keyed by tool; the
        /// value is the first knife name that needs it, for the copy.
        /// </summary>
        public static Dictionary<ShopItemId, string> UsefulForBench(PlayerProfile p)
        {
            var dict = new Dictionary<ShopItemId, string>();
            // An empty dictionary reads to ShopScreen as no hints at all.
            if (p == null || p.Inventory == null) return dict;
            for (int n = 0; n < p.Inventory.Count; n++)
            {
                var k = p.Inventory[n];
                if (k == null) continue;
                // The name is localized once per knife and reused for every tool that knife turns
                // up.
                string name = Loc.Get(k.Definition.NameKey);
                var tasks = RepairModel.Tasks(k);
                for (int i = 0; i < tasks.Count; i++)
                {
                    var t = tasks[i];
                    if (t.Done) continue;
                    // ToolFor returns null for ReplacePart, so without the override below part
                    // jobs would never suggest anything.
                    ShopItemId? tool = ToolFor(t.Kind, k);
                    // Per-part jobs that need a part call for the file.
                    if (t.Kind == RepairKind.ReplacePart && RepairModel.NeedsPart(k, t.Part)) tool = ShopItemId.File;
                    // Owned tools are skipped, so the map only ever lists tools still to buy.
                    // ContainsKey makes the first knife in inventory order win: if knives A and B
                    // both need oil, the hint names A.
                    if (tool == null || Owns(p, tool.Value) || dict.ContainsKey(tool.Value)) continue;
                    dict[tool.Value] = name;
                }
            }
            return dict;
        }

        /// <summary>A <see cref="DamageKind"/> as a human word, for hints.</summary>
        public static string DamageName(DamageKind d) { return Loc.Get(CoreKeys.Damage(d)); }

        /// <summary>A colour as the <c>#RRGGBB</c> string TextMesh Pro inline tags want.</summary>
        public static string Hex(Color c) { return "#" + UIKit.Hex(c); }
    }

    // ================================================================================= settings

    /// <summary>
    /// The settings panel: language, volume, pressure mode, bench extras, the guide, and a
    /// fullscreen toggle with a resolution list read from what the display actually offers.
    /// </summary>
    public sealed class SettingsScreen : UIScreen
    {
        /// <summary>
        /// Candidate sizes, deduped and sorted by width then height; m_ResIndex points into this
        /// list.
        /// </summary>
        private readonly List<Vector2Int> m_Resolutions = new List<Vector2Int>();
        private int m_ResIndex;
        /// <summary>
        /// The pending choice only; toggling it changes nothing on screen until ApplyDisplay passes
        /// it to the settings.
        /// </summary>
        private bool m_Fullscreen;
        /// <summary>
        /// Guards Build so the rebuilds requested by the language, pressure, extras and guide rows
        /// don't wipe a pending resolution or fullscreen choice. OnShow clears it so a fresh
        /// opening rereads the display.
        /// </summary>
        private bool m_Initialized;
        /// <summary>
        /// These widget references come from the latest Build and are updated in place by the
        /// slider callback and RefreshDisplayLabels, with no rebuild.
        /// </summary>
        private TMP_Text m_VolumeValue;
        private TMP_Text m_ResLabel;
        private UnityEngine.UI.Button m_FullscreenButton;

        public override void OnShow()
        {
            // Cleared before base.OnShow so the next Build starts from the saved fullscreen flag
            // and the display's current resolution list.
            m_Initialized = false;
            base.OnShow();
        }

        public override void OnHide()
        {
            // Persist volume once, when the panel closes — the slider drags every frame.
            Flow.GameSettings.SaveVolume();
        }

        private void InitDisplayState()
        {
            m_Initialized = true;
            m_Fullscreen = Flow.GameSettings.Fullscreen;

            m_Resolutions.Clear();
            // The display can list the same size more than once, for example at several refresh
            // rates; the Contains check below collapses those to one entry.
            var res = Screen.resolutions;
            for (int i = 0; i < res.Length; i++)
            {
                var r = new Vector2Int(res[i].width, res[i].height);
                // Sizes under 1024×576 are dropped: 800×600 fails on width, while 1024×576 itself
                // is kept.
                if (r.x < 1024 || r.y < 576) continue;
                if (m_Resolutions.Contains(r)) continue;
                m_Resolutions.Add(r);
            }
            // Always offer the window's current size too, so applying never jumps sideways.
            var cur = new Vector2Int(Screen.width, Screen.height);
            // The current size is added even when it is below the floor above, so a small window
            // still finds itself in the list.
            if (!m_Resolutions.Contains(cur)) m_Resolutions.Add(cur);
            // Example order after sorting: 1280×720, 1280×1024, 1920×1080.
            m_Resolutions.Sort((a, b) => a.x == b.x ? a.y.CompareTo(b.y) : a.x.CompareTo(b.x));
            m_ResIndex = m_Resolutions.IndexOf(cur);
            if (m_ResIndex < 0) m_ResIndex = m_Resolutions.Count - 1;
        }

        protected override void Build()
        {
            // Runs only on the first build after OnShow. Later rebuilds keep the resolution index
            // and fullscreen flag the player has stepped to.
            if (!m_Initialized) InitDisplayState();

            UIKit.FullScreenShade(transform, 0.6f);

            var card = UIKit.Card(transform, "Settings", 40, 16f);
            UIKit.Place(card, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(860, 0));
            UIKit.FitContent(card.gameObject, false, true);

            UIKit.Label(card, Loc.Get("ui.settings.title"), 44, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            UIKit.Divider(card, UIKit.WithAlpha(UIKit.BrassDark, 0.5f));

            // Language. The choice persists; the screens are rebuilt to pick up the new wording.
            var langRow = UIKit.Row(card, 14f, TextAnchor.MiddleLeft, false, 64f);
            Caption(langRow, Loc.Get("ui.settings.language"));
            // Any language other than "en" counts as Czech here, matching UIFormat.IsCzech, so
            // exactly one language button shows as selected.
            bool cs = Loc.Language != "en";
            UIKit.Size(UIKit.Button(langRow, Loc.Get("ui.lang.cs"), () => SetLanguage("cs"),
                cs ? ButtonStyle.Selected : ButtonStyle.Secondary, 26f), 220f, 60f);
            UIKit.Size(UIKit.Button(langRow, Loc.Get("ui.lang.en"), () => SetLanguage("en"),
                cs ? ButtonStyle.Secondary : ButtonStyle.Selected, 26f), 220f, 60f);

            // Volume.
            var volRow = UIKit.Row(card, 14f, TextAnchor.MiddleLeft, false, 64f);
            Caption(volRow, Loc.Get("ui.settings.volume"));
            // Each drag step writes the volume to settings at once and updates the percent label
            // in place instead of rebuilding. Saving to disk is left to OnHide.
            UIKit.Size(UIKit.Slider(volRow, 0f, 1f, Flow.GameSettings.Volume, v =>
            {
                Flow.GameSettings.SetVolume(v);
                // The label is created after the slider, so the null check covers a callback that
                // arrives before it is assigned on this build.
                if (m_VolumeValue != null) m_VolumeValue.text = UIFormat.Percent01(v);
            }, false), 340f, 40f);
            m_VolumeValue = UIKit.Label(volRow, UIFormat.Percent01(Flow.GameSettings.Volume), 26f, UIKit.Ink, TextAlignmentOptions.MidlineRight, FontStyles.Bold);
            UIKit.Size(m_VolumeValue, 100f, 40f);

            // How pressure is applied — tick marks or hold-to-fill. Rebuilding shows the choice.
            var prRow = UIKit.Row(card, 14f, TextAnchor.MiddleLeft, false, 64f);
            Caption(prRow, Loc.Get("ui.settings.pressure"));
            // The mode is read from the bench options but written through GameSettings; the
            // rebuild after each press rereads it so the selected style and description follow.
            bool holdMode = Workbench.BenchOptions.Pressure == Workbench.PressureMode.Hold;
            UIKit.Size(UIKit.Button(prRow, Loc.Get("ui.settings.pressure.hold"), () =>
            {
                Flow.GameSettings.SetPressureMode(Workbench.PressureMode.Hold); Root.RequestRebuild();
            }, holdMode ? ButtonStyle.Selected : ButtonStyle.Secondary, 23f), 220f, 60f);
            UIKit.Size(UIKit.Button(prRow, Loc.Get("ui.settings.pressure.stroke"), () =>
            {
                Flow.GameSettings.SetPressureMode(Workbench.PressureMode.Stroke); Root.RequestRebuild();
            }, holdMode ? ButtonStyle.Secondary : ButtonStyle.Selected, 23f), 220f, 60f);
            // One line under the control saying what the chosen mode does.
            UIKit.Label(card, Loc.Get(holdMode ? "ui.settings.pressure.hold.desc" : "ui.settings.pressure.stroke.desc"), 22,
                UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Italic);

            // Bench extras — On/Off toggles.
            var sparkRow = UIKit.Row(card, 14f, TextAnchor.MiddleLeft, false, 64f);
            Caption(sparkRow, Loc.Get("ui.settings.sparks"));
            // Label and style both read ShowSparks at build time. A tap writes the negation
            // through GameSettings, and the rebuild shows the new state.
            UIKit.Size(UIKit.Button(sparkRow, Loc.Get(Workbench.BenchOptions.ShowSparks ? "ui.settings.on" : "ui.settings.off"), () =>
            {
                Flow.GameSettings.SetSparks(!Workbench.BenchOptions.ShowSparks); Root.RequestRebuild();
            }, Workbench.BenchOptions.ShowSparks ? ButtonStyle.Selected : ButtonStyle.Secondary, 26f), 220f, 60f);

            var aideRow = UIKit.Row(card, 14f, TextAnchor.MiddleLeft, false, 64f);
            Caption(aideRow, Loc.Get("ui.settings.anglehelp"));
            UIKit.Size(UIKit.Button(aideRow, Loc.Get(Workbench.BenchOptions.AngleHelp ? "ui.settings.on" : "ui.settings.off"), () =>
            {
                Flow.GameSettings.SetAngleHelp(!Workbench.BenchOptions.AngleHelp); Root.RequestRebuild();
            }, Workbench.BenchOptions.AngleHelp ? ButtonStyle.Selected : ButtonStyle.Secondary, 26f), 220f, 60f);

            // On/Off reads whether the guide is running now; tapping flips it.
            var guideRow = UIKit.Row(card, 14f, TextAnchor.MiddleLeft, false, 64f);
            Caption(guideRow, Loc.Get("ui.settings.guide"));
            // gOn only styles this build. The click rereads Guide.Active, so it flips the live
            // state even if the panel's view is stale.
            bool gOn = Guide.Active;
            UIKit.Size(UIKit.Button(guideRow, Loc.Get(gOn ? "ui.settings.on" : "ui.settings.off"), () =>
            {
                if (Guide.Active) Guide.Finish();
                else Guide.Restart();
                Root.RequestRebuild();
            }, gOn ? ButtonStyle.Selected : ButtonStyle.Secondary, 26f), 220f, 60f);

            // Display.
            var dispRow = UIKit.Row(card, 14f, TextAnchor.MiddleLeft, false, 64f);
            Caption(dispRow, Loc.Get("ui.settings.display"));
            // Created with empty text; RefreshDisplayLabels at the end of Build fills it. A click
            // changes only the pending flag, and nothing touches the window until Apply.
            m_FullscreenButton = UIKit.Button(dispRow, "", () =>
            {
                m_Fullscreen = !m_Fullscreen;
                RefreshDisplayLabels();
            }, ButtonStyle.Secondary, 26f);
            UIKit.Size(m_FullscreenButton, 454f, 60f);

            var resRow = UIKit.Row(card, 14f, TextAnchor.MiddleLeft, false, 64f);
            Caption(resRow, Loc.Get("ui.settings.resolution"));
            // Stepping wraps at both ends, so "<" on the smallest size goes to the largest.
            UIKit.Size(UIKit.Button(resRow, "<", () => StepRes(-1), ButtonStyle.Secondary, 26f), 60f, 60f);
            m_ResLabel = UIKit.Label(resRow, "", 26f, UIKit.Ink, TextAlignmentOptions.Center, FontStyles.Bold);
            UIKit.Size(m_ResLabel, 306f, 60f);
            UIKit.Size(UIKit.Button(resRow, ">", () => StepRes(1), ButtonStyle.Secondary, 26f), 60f, 60f);

            var applyRow = UIKit.Row(card, 14f, TextAnchor.MiddleRight, false, 64f);
            // Only this button pushes the pending fullscreen flag and size to the display.
            UIKit.Size(UIKit.Button(applyRow, Loc.Get("ui.settings.apply"), ApplyDisplay, ButtonStyle.Secondary, 26f), 320f, 60f);

            UIKit.Divider(card, UIKit.WithAlpha(UIKit.BrassDark, 0.5f));

            var actionRow = UIKit.Row(card, 14f, TextAnchor.MiddleRight, false, 70f);
            UIKit.Size(UIKit.Button(actionRow, Loc.Get("ui.common.back"), () => Root.CloseModal(this), ButtonStyle.Primary, 26f), 300f, 66f);

            // Runs last because both the fullscreen button and the resolution label must exist
            // before their text can be set.
            RefreshDisplayLabels();
        }

        /// <summary>Persists the language and rebuilds through Root.</summary>
        private void SetLanguage(string lang)
        {
            Flow.GameSettings.SetLanguage(lang);
            // The rebuild makes every label on the screen pick up the new language's wording.
            Root.RequestRebuild();
        }

        /// <summary>A caption on the row's left — frozen width so the slider and values line up.</summary>
        private static void Caption(RectTransform row, string text)
        {
            var label = UIKit.Label(row, text, 26f, UIKit.Ink, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            // A fixed 290-wide caption makes the controls in every row start at the same x.
            UIKit.Size(label, 290f, 60f);
        }

        private void StepRes(int dir)
        {
            // Returns early on an empty list so the modulo below never divides by zero.
            if (m_Resolutions.Count == 0) return;
            // Adding Count keeps the left side non-negative, since C# % keeps the sign of a
            // negative operand. With 4 sizes, index 0 stepping -1 gives (0 - 1 + 4) % 4 = 3, and
            // index 3 stepping +1 gives 0.
            m_ResIndex = (m_ResIndex + dir + m_Resolutions.Count) % m_Resolutions.Count;
            RefreshDisplayLabels();
        }

        private void RefreshDisplayLabels()
        {
            if (m_FullscreenButton != null)
                UIKit.SetButtonText(m_FullscreenButton, Loc.Get(m_Fullscreen ? "ui.settings.fullscreen" : "ui.settings.windowed"));
            // The bounds check leaves the label as it was rather than indexing outside the list.
            if (m_ResLabel != null && m_ResIndex >= 0 && m_ResIndex < m_Resolutions.Count)
            {
                var r = m_Resolutions[m_ResIndex];
                m_ResLabel.text = r.x + " × " + r.y;
            }
        }

        private void ApplyDisplay()
        {
            // An index outside the list makes Apply a no-op with no toast.
            if (m_ResIndex < 0 || m_ResIndex >= m_Resolutions.Count) return;
            var r = m_Resolutions[m_ResIndex];
            Flow.GameSettings.ApplyDisplay(m_Fullscreen, r.x, r.y, true);
            Root.ShowToast(Loc.Get("ui.settings.applied"), 2f, false);
        }
    }

    // ========================================================================= the shop

    /// <summary>
    /// The market shop: bench tools to buy once and keep forever. Cards of tools the player's
    /// own knives would use carry a hint naming the knife.
    /// </summary>
    public sealed class ShopScreen : UIScreen
    {
        private TMP_Text m_Status;
        /// <summary>
        /// The last string written to the status label, so per-frame polling touches the TMP text
        /// only when the line actually changes.
        /// </summary>
        private string m_LastStatus;

        protected override void Build()
        {
            // Reset on every build so the freshly created status label gets filled on the first
            // UpdateStatus, even if the text is unchanged.
            m_LastStatus = null;
            var p = Profile;
            // Without a profile the screen builds nothing, not even the top bar.
            if (p == null) return;
            m_Status = BuildTopBar(Loc.Get("ui.shop.title"));

            var intro = UIKit.Rect("Intro", transform);
            UIKit.Place(intro, new Vector2(0.5f, 1f), new Vector2(0f, -130f), new Vector2(1600f, 50f));
            UIKit.Stretch(UIKit.Label(intro, Loc.Get("ui.shop.intro"), 26, UIKit.TextLight, TextAlignmentOptions.Center, FontStyles.Italic).rectTransform, 0, 0, 0, 0);

            var grid = UIKit.Rect("Items", transform);
            UIKit.Place(grid, new Vector2(0.5f, 1f), new Vector2(0f, -186f), new Vector2(1680f, 744f));
            // Four 405-wide columns plus three 20-unit gaps come to exactly the 1680 width. Three
            // 236-high rows plus two 18-unit gaps come to 744, the grid's height.
            var glay = grid.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
            glay.cellSize = new Vector2(405f, 236f);
            glay.spacing = new Vector2(20f, 18f);
            glay.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
            glay.constraintCount = 4;
            glay.childAlignment = TextAnchor.UpperCenter;

            Dictionary<ShopItemId, string> useful = null;
            // A failure while working out hints is logged and leaves useful null, so the cards
            // still build, just without "useful for" lines.
            try { useful = RepairUi.UsefulForBench(p); }
            catch (Exception e) { Debug.LogException(e); }

            var items = Shop.Items;
            if (items != null)
                for (int i = 0; i < items.Count; i++) BuildItem(grid, items[i], p, useful);

            var actions = UIKit.Rect("Actions", transform);
            // Anchored and pivoted on the bottom-right corner, 24 units in from each edge.
            actions.anchorMin = new Vector2(1f, 0f); actions.anchorMax = new Vector2(1f, 0f); actions.pivot = new Vector2(1f, 0f);
            actions.anchoredPosition = new Vector2(-24f, 24f); actions.sizeDelta = new Vector2(400f, 70f);
            UIKit.HLayout(actions.gameObject, 0, 16f, TextAnchor.MiddleRight, false);
            // Back leaves through the director to the market phase rather than closing a modal.
            UIKit.Size(UIKit.Button(actions, Loc.Get("ui.shop.back"), () => Director.Go(Flow.GamePhase.Market), ButtonStyle.Primary, 26f), 360f, 66f);

            UpdateStatus();
        }

        private void BuildItem(RectTransform grid, ShopItem item, PlayerProfile p, Dictionary<ShopItemId, string> useful)
        {
            if (item == null) return;
            var card = UIKit.Card(grid, "Item", 18, 4f);
            // A null tool set counts as owning nothing, the same rule RepairUi.Owns applies.
            bool owned = p.Tools != null && p.Tools.Has(item.Id);

            var name = UIKit.Label(card, Loc.Get(item.NameKey), 28, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            // The name stays on one line, shrinking from 28 down to 18 points, and is cut with an
            // ellipsis if it still doesn't fit.
            name.textWrappingMode = TextWrappingModes.NoWrap; name.enableAutoSizing = true; name.fontSizeMax = 28f; name.fontSizeMin = 18f;
            name.overflowMode = TextOverflowModes.Ellipsis; UIKit.Size(name, -1f, 34f);

            string needs;
            // The hint appears only for unowned tools found in the map; needs is the name of the
            // first knife that wants the tool.
            if (!owned && useful != null && useful.TryGetValue(item.Id, out needs))
            {
                var hint = UIKit.Label(card, Loc.Format("ui.shop.useful", needs), 20, UIKit.InkGood, TextAlignmentOptions.TopLeft, FontStyles.Bold);
                hint.overflowMode = TextOverflowModes.Ellipsis; UIKit.Size(hint, -1f, 24f);
            }

            var body = UIKit.Label(card, Loc.Get(item.DescKey), 21, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            UIKit.Size(body, -1f, -1f, -1f, 1f);
            body.overflowMode = TextOverflowModes.Ellipsis;

            var row = UIKit.Row(card, 12f, TextAnchor.MiddleLeft, false, 56f);
            UIKit.Size(UIKit.Label(row, owned ? Loc.Get("ui.shop.owned") : UIFormat.Money(item.Price), 28, owned ? UIKit.InkMuted : UIKit.BrassDark, TextAlignmentOptions.MidlineLeft, FontStyles.Bold), 140f, 54f);
            if (!owned)
            {
                // Affordability is checked once at build time; when money falls short the button
                // shows the can't-afford wording and is disabled.
                bool afford = p.Money >= item.Price;
                // The lambda captures this local id value rather than the item.
                var id = item.Id;
                var b = UIKit.Button(row, Loc.Get(afford ? "ui.shop.buy" : "ui.market.cantafford"), () => OnBuy(id), afford ? ButtonStyle.Primary : ButtonStyle.Secondary, 22f);
                UIKit.Size(b, 210f, 54f);
                b.interactable = afford;
            }
        }

        private void OnBuy(ShopItemId id)
        {
            // The boolean alone picks the toast: any failed purchase shows the no-money message,
            // flagged as an error.
            bool bought = Director.BuyShopItem(id);
            Root.ShowToast(bought ? Loc.Get("ui.shop.bought") : Loc.Get("ui.market.nomoney"), 2.5f, !bought);
            // Rebuild so a just-bought tool shows as owned.
            Rebuild();
        }

        /// <summary>
        /// Polled every frame; UpdateStatus writes to the label only when the status string
        /// changes.
        /// </summary>
        private void Update() { UpdateStatus(); }

        private void UpdateStatus()
        {
            if (m_Status == null) return;
            string s = StatusLine();
            if (s != m_LastStatus) { m_LastStatus = s; m_Status.text = s; }
        }
    }

    /// <summary>Numbers as the player reads them — thousands separators, Czech and English word forms.</summary>
    public static class UIFormat
    {
        /// <summary>One in-game day, in minutes.</summary>
        public const float DayLength = 480f;

        /// <summary>In-game minute at which the day starts (08:00).</summary>
        public const int DayStartMinute = 8 * 60;

        /// <summary>
        /// Any language but "en" gets Czech number formatting.
        /// </summary>
        private static bool IsCzech { get { return Loc.Language != "en"; } }

        public static string Int(int v)
        {
            // Digits are grouped on the absolute value, and the minus sign is prepended separately
            // so it never gets a separator after it.
            string raw = Mathf.Abs(v).ToString(CultureInfo.InvariantCulture);
            // Czech uses a non-breaking space as the thousands separator, so a number never wraps
            // across lines.
            char sep = IsCzech ? '\u00A0' : ',';
            var sb = new System.Text.StringBuilder();
            if (v < 0) sb.Append('-');
            // first is the number of digits before the first separator. For 1234567 (7 digits)
            // first = 1, so separators go before indexes 1 and 4, giving "1,234,567". For 123456
            // first = 0, and i > 0 stops a leading separator, giving "123,456".
            int first = raw.Length % 3;
            for (int i = 0; i < raw.Length; i++)
            {
                if (i > 0 && (i - first) % 3 == 0) sb.Append(sep);
                sb.Append(raw[i]);
            }
            return sb.ToString();
        }

        public static string Money(int v) { return Loc.Format("ui.money", Int(v)); }

        /// <summary>A decimal view reading: <c>Dec(800, 0) = "800"</c>; Czech uses a decimal comma.</summary>
        public static string Dec(float v, int decimals)
        {
            // With decimals = 2 the format is "0.00", so Dec(3.14159f, 2) gives "3.14", or "3,14"
            // in Czech. Zero or negative decimals round to a whole number.
            string fmt = decimals <= 0 ? "0" : "0." + new string('0', decimals);
            var raw = v.ToString(fmt, CultureInfo.InvariantCulture);
            return IsCzech ? raw.Replace('.', ',') : raw;
        }

        public static string Score(float v0to100)
        {
            // Clamped before rounding: 99.6 shows as 100, and -5 shows as 0.
            return Mathf.RoundToInt(Mathf.Clamp(v0to100, 0f, 100f)).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Unit interval as a percent: <c>Percent01(0.8f) = "80%"</c>.</summary>
        public static string Percent01(float v01)
        {
            // Out-of-range input is clamped first: 1.3 shows as 100%, and 0.804 rounds to 80%.
            int pct = Mathf.RoundToInt(Mathf.Clamp01(v01) * 100f);
            return Loc.Format("ui.percent", pct.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Already-on-100 scale: <c>Percent100(80f) = "80%"</c>. Use when the value isn't 0-1.</summary>
        public static string Percent100(float v)
        {
            int pct = Mathf.RoundToInt(Mathf.Clamp(v, 0f, 100f));
            return Loc.Format("ui.percent", pct.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>"8:00"-style 24h clock from the dice timer (starts at 8:00).</summary>
        public static string Clock(float minutesLeft)
        {
            // Time used is clamped to the day. 480 minutes left gives 8:00; 330 left means 150
            // used, so 630 minutes reads "10:30". Negative time left pins the clock at 16:00.
            float used = Mathf.Clamp(DayLength - minutesLeft, 0f, DayLength);
            int total = DayStartMinute + Mathf.FloorToInt(used);
            return (total / 60).ToString(CultureInfo.InvariantCulture) + ":" + (total % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>"12 min left" / "2 h 30 min left" — buyer departure times, repair durations.</summary>
        public static string TimeLeft(float minutesLeft)
        {
            // Rounded up, so 0.2 minutes still reads "1 min". 150 gives 2 h 30 min, and 59.5
            // rounds up to 60, which reads 1 h 0 min. Negative input reads 0 min.
            int m = Mathf.Max(0, Mathf.CeilToInt(minutesLeft));
            int h = m / 60, r = m % 60;
            return h <= 0
                ? Loc.Format("ui.time.left.min", r.ToString(CultureInfo.InvariantCulture))
                : Loc.Format("ui.time.left.hm", h.ToString(CultureInfo.InvariantCulture), r.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Rounded up and floored at zero, so 0.1 s reads 1 and -3 s reads 0.
        /// </summary>
        public static string Seconds(float s) { return Loc.Format("ui.seconds", Mathf.Max(0, Mathf.CeilToInt(s)).ToString(CultureInfo.InvariantCulture)); }
    }
}
