/*
 * Draws and drives the workbench HUD from the live GameDirector. Build clears every widget
 * reference and assembles a title bar, a knife card, a status panel, menu buttons and
 * phase-specific tools, actions or test cards. It records the phase and running test it was built
 * for. Each frame, Update compares that record with the director and rebuilds on any change while
 * a work phase is active; otherwise it refreshes in place and reads the 1..9, Space and Enter
 * keys. The text helpers build rich-text line lists from KnifeState, and clickable panels are
 * collected in m_Interactive for PointerOverHud.
 */
using System.Collections.Generic;
using System.Text;
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using RenewKnife.Game.Flow;
using RenewKnife.Game.Workbench;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// The phase-aware workbench HUD. Built from the live <see
    /// cref="GameDirector"/> at screen open, it surfaces the known damage
    /// (KnifeState.KnownDamage), the stage tool selection (1..9 quick
    /// keys), session feedback, practice hints and the active
    /// status (money/time, hands, glove). The screen rebuilds on a phase or
    /// test change; everything else is a cheap in-place refresh so the pressure
    /// gauge and burr bar keep animating.
    /// </summary>
    public sealed partial class WorkHud : UIScreen
    {
        /// <summary>
        /// Reports whether the mouse is over any registered clickable HUD panel. Passing a null
        /// camera to RectangleContainsScreenPoint treats the rects as screen-space overlay content.
        /// Without a mouse device it returns false.
        /// </summary>
        public bool PointerOverHud()
        {
            Mouse m = Mouse.current;
            if (m == null) return false;
            Vector2 p = m.position.ReadValue();
            for (int i = 0; i < m_Interactive.Count; i++)
            {
                RectTransform r = m_Interactive[i];
                // Unity's null check is also true for destroyed objects, so rects of hints that
                // were destroyed are skipped. Inactive panels are skipped too, so neither can
                // block input.
                if (r == null || !r.gameObject.activeInHierarchy) continue;
                if (RectTransformUtility.RectangleContainsScreenPoint(r, p, null)) return true;
            }

            return false;
        }

        /// <summary>
        /// Rects checked by PointerOverHud. Build clears the list, then the menu, tool bar, action
        /// panel, test panel and hints add themselves. RepairHud receives the same list in its
        /// constructor.
        /// </summary>
        private readonly List<RectTransform> m_Interactive = new List<RectTransform>();
        /// <summary>
        /// One icon per hand slot in the status row, created in BuildStatus and cleared to null at
        /// the start of each Build.
        /// </summary>
        private readonly HandIcon[] m_Hands = new HandIcon[3];
        /// <summary>
        /// Parallel to m_ToolValues: entry i is the button for key i+1 in the current phase.
        /// </summary>
        private readonly List<Button> m_ToolButtons = new List<Button>();
        /// <summary>
        /// Enum values cast to int, so one list serves both cleaning tools and stones. HandleKeys
        /// casts them back by phase, and HandleTipText searches it to find which key holds spirits.
        /// </summary>
        private readonly List<int> m_ToolValues = new List<int>();
        /// <summary>
        /// int.MinValue marks that no tool selection has been shown since the last Build.
        /// </summary>
        private int m_ShownToolValue = int.MinValue;
        /// <summary>
        /// -1 lies outside the clamped 0..1 pressure range, so the first UpdateSharpening after a
        /// Build always differs by more than 0.001 and places the ideal zone.
        /// </summary>
        private float m_ShownIdeal = -1f;

        /// <summary>
        /// Caps the tool and stone bars at keys 1..9. Tools beyond the ninth get no button.
        /// </summary>
        private const int MaxToolKeys = 9;

        /// <summary>
        /// Phase, test-running flag and test kind at the last Build. Update rebuilds when any of
        /// the three no longer matches the director.
        /// </summary>
        private GamePhase m_Mode;
        private bool m_BuiltTestRunning;
        private SharpnessTestKind? m_BuiltTest;
        private TMP_Text m_Damage;
        private TMP_Text m_StageInfo;
        private ProgressBar m_StageBar;
        private TMP_Text m_BurrLabel;
        private ProgressBar m_BurrBar;
        private TMP_Text m_HandleInfo;
        private ProgressBar m_HandleBar;
        private TMP_Text m_HandleTip;
        private RepairHud m_Repair;
        private string m_AutoHint;
        private TMP_Text m_Clock;
        private TMP_Text m_TimeLeft;
        private TMP_Text m_Money;
        private TMP_Text m_Glove;
        private ProgressBar m_Gauge;
        private RectTransform m_IdealZone;
        private Button m_Next;
        /// <summary>
        /// Set true whenever a Next button is created.
        /// </summary>
        private bool m_NextShownEnabled;
        private RectTransform m_Hint;
        /// <summary>
        /// Not reset by Build, so a hint left open across a rebuild is shown again if it still
        /// matches the current context.
        /// </summary>
        private string m_HintId;
        private RectTransform m_Guide;
        private TMP_Text m_GuideTitle;
        private TMP_Text m_GuideText;
        /// <summary>
        /// Key and index of the guide step currently on screen. Null and -1 force the next
        /// UpdateGuide to write the text.
        /// </summary>
        private string m_GuideKey;
        private int m_GuideIndex = -1;
        private float m_SlowTimer;
        /// <summary>
        /// Previous frame's strop-damage flag, so the toast fires only on the frame the flag turns
        /// on.
        /// </summary>
        private bool m_LastStropDamaged;
        private float m_StropToastCooldown;
        /// <summary>
        /// Last written status texts. Build resets them to null and -1 so the next refresh writes
        /// into the new labels.
        /// </summary>
        private string m_LastClock;
        private string m_LastTimeLeft;
        private string m_LastMoney;
        private int m_LastCuts = -1;

        /// <summary>Dismisses a task hint when leaving its phase, so it shows again on the next visit.</summary>
        public override void OnShow()
        {
            // Leaving the phase closes the hint with markSeen false, so Hints does not record it.
            if (Director != null && Director.Phase != m_Mode) CloseHint(false);
            base.OnShow();
        }

        public override void OnHide()
        {
            // RepairHud holds its own widgets and must be released whenever the screen goes away.
            DisposeRepair();
            base.OnHide();
        }

        private void OnDestroy()
        {
            // Covers destruction without a preceding OnHide.
            DisposeRepair();
        }

        private void DisposeRepair()
        {
            // Clearing the field makes a second call, such as OnHide followed by OnDestroy, a
            // no-op.
            if (m_Repair != null) m_Repair.Dispose();
            m_Repair = null;
        }

        /// <summary>
        /// Rebuild entry point. Optional widgets such as the gauge, burr bar, handle rows and Next
        /// button stay null unless this phase creates them, and the refresh and key code check for
        /// null before using them.
        /// </summary>
        protected override void Build()
        {
            // Every reference into the old layout is dropped first, so live refresh never writes
            // into widgets from a previous phase.
            DisposeRepair();
            m_HandleInfo = null;
            m_HandleBar = null;
            m_HandleTip = null;
            m_AutoHint = null;
            m_Interactive.Clear();
            m_ToolButtons.Clear();
            m_ToolValues.Clear();
            m_ShownToolValue = int.MinValue;
            m_ShownIdeal = -1f;
            m_Next = null;
            m_Gauge = null;
            m_IdealZone = null;
            m_StageBar = null;
            m_BurrBar = null;
            m_BurrLabel = null;
            m_Hint = null;
            m_Guide = null;
            m_GuideTitle = m_GuideText = null;
            m_GuideKey = null;
            m_GuideIndex = -1;
            m_LastClock = m_LastTimeLeft = m_LastMoney = null;
            m_LastCuts = -1;
            for (int i = 0; i < m_Hands.Length; i++) m_Hands[i] = null;

            GameDirector dir = Director;
            // Without a director, knife or profile, the screen stays empty with all fields
            // cleared. m_Mode keeps its old value in that case.
            if (dir == null || dir.CurrentKnife == null || Profile == null) return;
            // Snapshot taken before the Build helpers run, because they branch on m_Mode and the
            // test flags.
            m_Mode = dir.Phase;
            m_BuiltTestRunning = dir.TestRunning;
            m_BuiltTest = dir.RunningTest;

            BuildTitle();
            BuildKnifeCard(dir.CurrentKnife);
            BuildStatus();
            BuildMenuButtons();

            switch (m_Mode)
            {
                case GamePhase.Cleaning:
                    BuildCleaningTools();
                    // Cleaning has no Back button. The Next label names repair or sharpening
                    // depending on whether the knife needs a repair phase.
                    BuildActions(null, null, Loc.Get(dir.NeedsRepairPhase(dir.CurrentKnife) ? "ui.hud.next.repair" : "ui.hud.next.sharpen"));
                    break;
                case GamePhase.Repair:
                    // RepairHud builds its own panels and registers them in m_Interactive for the
                    // pointer test.
                    m_Repair = new RepairHud(transform, Root, dir, m_Interactive);
                    m_Repair.Build();
                    BuildActions(Loc.Get("ui.hud.back.clean"), dir.BackToCleaning, Loc.Get("ui.hud.next.sharpen"));
                    break;
                case GamePhase.Sharpening:
                    BuildStones();
                    BuildGauge();
                    // A second Back button to repair is offered only for knives that have a repair
                    // phase.
                    if (dir.NeedsRepairPhase(dir.CurrentKnife)) BuildActions(Loc.Get("ui.hud.back.clean"), dir.BackToCleaning, Loc.Get("ui.hud.next.test"), Loc.Get("ui.hud.back.repair"), dir.BackToRepair);
                    else BuildActions(Loc.Get("ui.hud.back.clean"), dir.BackToCleaning, Loc.Get("ui.hud.next.test"));
                    break;
                case GamePhase.Testing:
                    // A running test gets only Cancel. nextText is null, so m_Next stays null and
                    // Space and Enter do nothing.
                    if (m_BuiltTestRunning)
                    {
                        BuildActions(Loc.Get("ui.hud.test.cancel"), dir.CancelTest, null);
                        if (m_BuiltTest == SharpnessTestKind.Tomato)
                        {
                            BuildGauge();
                            // The tomato test reuses the pressure gauge, but its zone runs from
                            // the bottom up to TomatoMaxPressure: any pressure below the limit
                            // counts as acceptable. The x anchors of -0.35 and 1.35 make the zone
                            // wider than the bar.
                            m_IdealZone.anchorMin = new Vector2(-0.35f, 0f);
                            m_IdealZone.anchorMax = new Vector2(1.35f, SharpnessTests.TomatoMaxPressure);
                        }
                    }
                    else
                    {
                        // Between tests the HUD shows the test choice cards and their own
                        // navigation in place of the action panel.
                        BuildTestPanel();
                    }

                    break;
            }

            // Practice hints per phase; a hint still open for this phase is shown again.

            string hintId = CurrentHintId();
            // A remembered hint from another context is dropped. For example, an open "sharpening"
            // hint is forgotten after the strop is selected, because the id becomes "strop".
            if (m_HintId != null && m_HintId != hintId) m_HintId = null;
            // A hint left open is shown again even if already seen, since it was never dismissed.
            if (m_HintId != null) ShowHint(m_HintId);
            else if (hintId != null && !Hints.Seen(hintId) && !Guide.Covers(hintId)) ShowHint(hintId);
            BuildGuide();

            // Refresh once right away so the new labels show values on the first frame instead of
            // staying blank.
            m_SlowTimer = 0f;
            UpdateLive();
        }

        /// <summary>
        /// Maps the built phase and test to a hint id. OnHelp, Build and the guide logic use this
        /// id.
        /// </summary>
        private string CurrentHintId()
        {
            switch (m_Mode)
            {
                case GamePhase.Cleaning:
                    return "cleaning";
                case GamePhase.Repair:
                {
                    RepairStage stage = Director.Repair;
                    // A repair hint for a specific task appears only after the general "repair"
                    // hint has been seen. For an active kind named Rivet, the id would be
                    // "repair_rivet".
                    if (stage != null && stage.ActiveKind.HasValue && Hints.Seen("repair"))
                        return "repair_" + stage.ActiveKind.Value.ToString().ToLowerInvariant();
                    return "repair";
                }
                case GamePhase.Sharpening:
                    // Choosing the strop switches the sharpening hint to its own id.
                    return Director.SelectedStone == StoneKind.Strop ? "strop" : "sharpening";
                case GamePhase.Testing:
                    if (!m_BuiltTestRunning) return "testing";
                    // Any running test other than Tomato maps to "paper".
                    return m_BuiltTest == SharpnessTestKind.Tomato ? "tomato" : "paper";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The active stage's title key takes priority. Only an empty key falls back to the phase
        /// key, and the default branch covers Testing and any other phase.
        /// </summary>
        private void BuildTitle()
        {
            string titleKey = null;
            IWorkStage stage = Director.CurrentStage;
            if (stage != null) titleKey = stage.TitleKey;
            if (string.IsNullOrEmpty(titleKey))
            {
                switch (m_Mode)
                {
                    case GamePhase.Cleaning: titleKey = "ui.phase.cleaning"; break;
                    case GamePhase.Repair: titleKey = "ui.phase.repair"; break;
                    case GamePhase.Sharpening: titleKey = "ui.phase.sharpening"; break;
                    default: titleKey = "ui.phase.testing"; break;
                }
            }

            Image bar = UIKit.Panel(transform, "Title", UIKit.WithAlpha(UIKit.WoodDark, 0.85f), false);
            // The bar is decoration only, so it does not take pointer raycasts away from the
            // bench.
            bar.raycastTarget = false;
            UIKit.Place(bar.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -20f), new Vector2(560f, 56f));
            TMP_Text t = UIKit.Label(bar.rectTransform, Loc.Get(titleKey), 28f, UIKit.BrassLight);
            t.alignment = TextAlignmentOptions.Center;
            t.fontStyle = FontStyles.Bold;
            UIKit.Stretch(t.rectTransform, 12f, 0f, 12f, 0f);
        }

        /// <summary>
        /// The top-left knife card holds static facts from the definition and the live labels that
        /// refresh fills. The card holds different rows per phase.
        /// </summary>
        private void BuildKnifeCard(KnifeState k)
        {
            RectTransform card = UIKit.Card(transform, "KnifeCard", 20, 6f);
            card.anchorMin = new Vector2(0f, 1f);
            card.anchorMax = new Vector2(0f, 1f);
            card.pivot = new Vector2(0f, 1f);
            card.anchoredPosition = new Vector2(24f, -24f);
            card.sizeDelta = new Vector2(420f, 0f);
            // Width stays 420 and height follows the content, so optional rows grow the card
            // downward from the top-left pivot.
            UIKit.FitContent(card.gameObject, false, true);
            card.GetComponent<Image>().raycastTarget = false;

            TMP_Text name = UIKit.Label(card, KnifeName(k), 30f, UIKit.Ink);
            name.alignment = TextAlignmentOptions.TopLeft;
            name.fontStyle = FontStyles.Bold;
            KnifeDefinition def = k.Definition;
            // Angle, build, bevel and serration lines appear only when the knife has a definition.
            if (def != null)
            {
                TMP_Text facts = UIKit.Label(card, Loc.Format("ui.hud.angle", UIFormat.Dec(def.TargetAngleDeg, 0)), 22f, UIKit.InkMuted);
                facts.alignment = TextAlignmentOptions.TopLeft;
                TMP_Text build = UIKit.Label(card, Loc.Format("ui.hud.build", Loc.Get(CoreKeys.MechanismName(def.Mechanism)), Loc.Get(CoreKeys.HandleMaterialName(def.HandleMaterial))), 22f, UIKit.InkMuted);
                build.alignment = TextAlignmentOptions.TopLeft;
                if (def.SingleBevel)
                {
                    TMP_Text bevel = UIKit.Label(card, Loc.Get("ui.hud.singlebevel"), 22f, UIKit.InkMuted);
                    bevel.alignment = TextAlignmentOptions.TopLeft;
                    bevel.fontStyle = FontStyles.Italic;
                }

                if (def.Serrated)
                {
                    TMP_Text serr = UIKit.Label(card, Loc.Get("ui.hud.serrated"), 22f, UIKit.InkMuted);
                    serr.alignment = TextAlignmentOptions.TopLeft;
                    serr.fontStyle = FontStyles.Italic;
                }
            }

            UIKit.Divider(card, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);
            TMP_Text dmgH = UIKit.Label(card, Loc.Get("ui.hud.damage"), 22f, UIKit.InkMuted);
            dmgH.alignment = TextAlignmentOptions.TopLeft;
            dmgH.fontStyle = FontStyles.Bold;
            m_Damage = UIKit.Label(card, "", 23f, UIKit.Ink);
            m_Damage.alignment = TextAlignmentOptions.TopLeft;
            name.name = "Name";
            // Cleaning and sharpening get a stage label with a progress bar. The other phases get
            // only the label, after the else branch.
            if (m_Mode == GamePhase.Cleaning || m_Mode == GamePhase.Sharpening)
            {
                UIKit.Divider(card, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);
                m_StageInfo = UIKit.Label(card, "", 23f, UIKit.Ink);
                m_StageInfo.alignment = TextAlignmentOptions.TopLeft;
                m_StageBar = new ProgressBar(card, m_Mode == GamePhase.Cleaning ? UIKit.Good : UIKit.BrassDark);
                UIKit.Size(m_StageBar.Root, -1f, 12f);
                if (m_Mode == GamePhase.Sharpening)
                {
                    // In sharpening the stage bar is hidden and the burr bar shows progress
                    // instead.
                    m_StageBar.Root.gameObject.SetActive(false);
                    m_BurrLabel = UIKit.Label(card, "", 23f, UIKit.Ink);
                    m_BurrLabel.alignment = TextAlignmentOptions.TopLeft;
                    m_BurrBar = new ProgressBar(card, UIKit.Brass);
                    UIKit.Size(m_BurrBar.Root, -1f, 12f);

                    // Snag spots from the last test, as a strip along the edge.

                    TestResult? last = Director.LastTestResult;
                    // The edge strip is added only when the last test recorded at least one snag.
                    if (last.HasValue && last.Value.SnagPositions != null && last.Value.SnagPositions.Length > 0)
                    {
                        TMP_Text mapH = UIKit.Label(card, Loc.Get("ui.hud.edgemap.last"), 21f, UIKit.InkMuted);
                        mapH.alignment = TextAlignmentOptions.TopLeft;
                        mapH.fontStyle = FontStyles.Italic;
                        BuildEdgeMap(card, last.Value.SnagPositions, 14f);
                    }
                }
                else if (k.InitialHandleGrime > 0.02f || k.HandleGrimeRemaining > 0.02f)
                {
                    // The handle as its own cleaning task: info, bar and tip.

                    m_HandleInfo = UIKit.Label(card, "", 23f, UIKit.Ink);
                    m_HandleInfo.alignment = TextAlignmentOptions.TopLeft;
                    m_HandleBar = new ProgressBar(card, UIKit.Good);
                    UIKit.Size(m_HandleBar.Root, -1f, 12f);
                    m_HandleTip = UIKit.Label(card, "", 21f, UIKit.InkMuted);
                    m_HandleTip.alignment = TextAlignmentOptions.TopLeft;
                    m_HandleTip.fontStyle = FontStyles.Italic;
                }
            }
            else
            {
                UIKit.Divider(card, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);
                m_StageInfo = UIKit.Label(card, "", 23f, UIKit.Ink);
                m_StageInfo.alignment = TextAlignmentOptions.TopLeft;
            }
        }
        /// <summary>
        /// Top-right status panel. Clock, time left and money are created empty for refresh to
        /// fill, and children align to the right.
        /// </summary>
        private void BuildStatus()
        {
            RectTransform status = UIKit.WoodPanel(transform, "Status", 18, 4f);
            status.anchorMin = new Vector2(1f, 1f);
            status.anchorMax = new Vector2(1f, 1f);
            status.pivot = new Vector2(1f, 1f);
            status.anchoredPosition = new Vector2(-24f, -24f);
            status.sizeDelta = new Vector2(300f, 0f);
            UIKit.FitContent(status.gameObject, false, true);
            status.GetComponent<Image>().raycastTarget = false;
            VerticalLayoutGroup vlg = status.GetComponent<VerticalLayoutGroup>();
            if (vlg != null) vlg.childAlignment = TextAnchor.UpperRight;

            m_Clock = UIKit.Label(status, "", 40f, UIKit.BrassLight);
            m_Clock.alignment = TextAlignmentOptions.Right;
            m_Clock.fontStyle = FontStyles.Bold;
            m_TimeLeft = UIKit.Label(status, "", 22f, UIKit.TextMuted);
            m_TimeLeft.alignment = TextAlignmentOptions.Right;
            m_Money = UIKit.Label(status, "", 26f, UIKit.TextLight);
            m_Money.alignment = TextAlignmentOptions.Right;
            m_Money.fontStyle = FontStyles.Bold;

            RectTransform row = UIKit.Row(status, 8f, TextAnchor.MiddleRight, false, 46f);
            TMP_Text handsLbl = UIKit.Label(row, Loc.Get("ui.hud.hands"), 22f, UIKit.TextMuted);
            handsLbl.alignment = TextAlignmentOptions.MidlineRight;
            UIKit.Size(handsLbl, 120f, 40f);
            for (int i = 0; i < m_Hands.Length; i++) m_Hands[i] = new HandIcon(row);

            m_Glove = null;
            // The glove line exists only if the leather glove was bought. Otherwise m_Glove stays
            // null.
            if (Profile.Tools != null && Profile.Tools.Has(ShopItemId.LeatherGlove))
            {
                m_Glove = UIKit.Label(status, "", 22f, UIKit.TextMuted);
                m_Glove.alignment = TextAlignmentOptions.Right;
            }
        }

        /// <summary>
        /// Bottom-left menu and help buttons, registered so clicks on them do not count as bench
        /// input.
        /// </summary>
        private void BuildMenuButtons()
        {
            RectTransform panel = UIKit.Rect("Menu", transform);
            panel.anchorMin = Vector2.zero; panel.anchorMax = Vector2.zero; panel.pivot = Vector2.zero;
            panel.anchoredPosition = new Vector2(24f, 24f); panel.sizeDelta = new Vector2(330f, 60f);
            UIKit.HLayout(panel.gameObject, 0, 10f, TextAnchor.MiddleLeft);
            UIKit.Size(UIKit.Button(panel, Loc.Get("ui.hud.menu"), () => Root.OpenPause(), ButtonStyle.Ghost, 22f), 200f, 56f);
            UIKit.Size(UIKit.Button(panel, "?", OnHelp, ButtonStyle.Ghost, 26f), 56f, 56f);
            m_Interactive.Add(panel);
        }

        /// <summary>
        /// The ? button toggles the current context's hint. If that hint is open, it closes and is
        /// marked seen; otherwise it is shown, even if seen before.
        /// </summary>
        private void OnHelp()
        {
            string id = CurrentHintId();
            if (id == null) return;
            if (m_Hint != null && m_HintId == id) CloseHint(true);
            else ShowHint(id);
        }

        /// <summary>
        /// Builds one numbered button per available cleaning tool, up to nine. Returns without a
        /// bar when there are no tools.
        /// </summary>
        private void BuildCleaningTools()
        {
            IReadOnlyList<CleaningTool> tools = Profile.Tools != null ? Profile.Tools.AvailableCleaningTools : null;
            if (tools == null || tools.Count == 0) return;
            RectTransform bar = ToolBarPanel();
            int count = Mathf.Min(tools.Count, MaxToolKeys);
            // More than five buttons shrink to 190 wide. Seven tools, for example, take 7 × 190
            // plus spacing instead of 7 × 220.
            float width = count > 5 ? 190f : 220f;
            for (int i = 0; i < count; i++)
            {
                CleaningTool tool = tools[i];
                // The label starts with the key number, matching HandleKeys, where key n selects
                // m_ToolValues[n-1].
                string label = (i + 1)
                    + "  " + Loc.Get("ui.tool." + tool.ToString());
                // tool is a fresh local each iteration, so each lambda selects its own tool and
                // not the last one.
                Button b = UIKit.Button(bar, label, () => Director.SetCleaningTool(tool), ButtonStyle.Secondary, 23f);
                UIKit.Size(b, width, 64f);
                m_ToolButtons.Add(b);
                m_ToolValues.Add((int)tool);
            }
        }

        /// <summary>
        /// Same layout as the cleaning bar with a fixed 240 width. A stone's label gains a smaller
        /// wear line once wear reaches 0.05.
        /// </summary>
        private void BuildStones()
        {
            IReadOnlyList<StoneKind> stones = Profile.Tools != null ? Profile.Tools.AvailableStones : null;
            if (stones == null || stones.Count == 0) return;
            RectTransform bar = ToolBarPanel();
            int count = Mathf.Min(stones.Count, MaxToolKeys);
            for (int i = 0; i < count; i++)
            {
                StoneKind stone = stones[i];
                string label = (i + 1)
                    + "  " + Loc.Get("ui.stone." + stone.ToString());
                float wear = StoneWear(stone);
                if (wear >= 0.05f)
                    label += "\n<size=70%>" + Loc.Format("ui.hud.wear", UIFormat.Percent01(wear)) + "</size>";
                // Clicks and number keys both go through SelectStone, so the strop hint appears
                // either way.
                Button b = UIKit.Button(bar, label, () => SelectStone(stone), ButtonStyle.Secondary, 23f);
                UIKit.Size(b, 240f, 64f);
                m_ToolButtons.Add(b);
                m_ToolValues.Add((int)stone);
            }
        }

        /// <summary>
        /// Passes the choice to the director. The first time the strop is chosen, its hint opens.
        /// </summary>
        private void SelectStone(StoneKind stone)
        {
            Director.SetStone(stone);
            if (stone == StoneKind.Strop && !Hints.Seen("strop")) ShowHint("strop");
        }

        /// <summary>
        /// Returns the wear of the first stored stone of this kind, or 0 when the profile has no
        /// list or no such stone.
        /// </summary>
        private float StoneWear(StoneKind kind)
        {
            List<StoneState> stones = Profile.Stones;
            if (stones == null) return 0f;
            for (int i = 0; i < stones.Count; i++)
                if (stones[i] != null && stones[i].Kind == kind) return stones[i].Wear;
            return 0f;
        }

        /// <summary>
        /// Shared bottom-center bar for tools and stones. Width follows the buttons, height is
        /// fixed at 84, and it sits 106 above the bottom edge, above the action row.
        /// </summary>
        private RectTransform ToolBarPanel()
        {
            RectTransform bar = UIKit.Panel(transform, "Tools", UIKit.Wood, true).rectTransform;
            bar.anchorMin = new Vector2(0.5f, 0f); bar.anchorMax = new Vector2(0.5f, 0f); bar.pivot = new Vector2(0.5f, 0f);
            bar.anchoredPosition = new Vector2(0f, 106f); bar.sizeDelta = new Vector2(0f, 84f);
            UIKit.HLayout(bar.gameObject, 10, 10f, TextAnchor.MiddleCenter, false);
            UIKit.FitContent(bar.gameObject, true, false);
            m_Interactive.Add(bar);
            return bar;
        }

        /// <summary>
        /// Vertical pressure bar on the right edge. The ideal zone starts at 0.5..0.6 of the bar's
        /// height, and UpdateSharpening or the tomato setup moves it.
        /// </summary>
        private void BuildGauge()
        {
            Image panel = UIKit.Panel(transform, "Pressure", UIKit.WithAlpha(UIKit.Wood, 0.9f), true);
            panel.raycastTarget = false;
            RectTransform gauge = panel.rectTransform;
            UIKit.Place(gauge, new Vector2(1f, 0.5f), new Vector2(-24f, -40f), new Vector2(120f, 430f));
            TMP_Text cap = UIKit.Label(gauge, Loc.Get("ui.hud.pressure"), 22f, UIKit.TextLight);
            cap.alignment = TextAlignmentOptions.Center;
            cap.fontStyle = FontStyles.Bold;
            UIKit.Place(cap.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -10f), new Vector2(110f, 34f));

            m_Gauge = new ProgressBar(gauge, UIKit.Brass, true);
            UIKit.Place(m_Gauge.Root, new Vector2(0.5f, 0f), new Vector2(0f, 24f), new Vector2(40f, 340f));
            m_IdealZone = UIKit.Rect("Ideal", m_Gauge.Root);
            // x anchors outside 0..1 let the zone stick out by 35% of the bar width on each side,
            // so it stays visible around the fill.
            m_IdealZone.anchorMin = new Vector2(-0.35f, 0.5f);
            m_IdealZone.anchorMax = new Vector2(1.35f, 0.6f);
            m_IdealZone.offsetMin = Vector2.zero;
            m_IdealZone.offsetMax = Vector2.zero;
            Image zone = m_IdealZone.gameObject.AddComponent<Image>();
            zone.sprite = UIKit.Frame;
            zone.type = Image.Type.Sliced;
            zone.color = UIKit.Good;
            zone.raycastTarget = false;
        }

        /// <summary>
        /// Overload without a second Back button.
        /// </summary>
        private void BuildActions(string backText, UnityEngine.Events.UnityAction back, string nextText)
        {
            BuildActions(backText, back, nextText, null, null);
        }

        /// <summary>Builds a button panel with optional Back buttons and one main Next button.
        /// m_Next is the primary action, also driven by keys.</summary>
        private void BuildActions(string backText, UnityEngine.Events.UnityAction back, string nextText, string back2Text, UnityEngine.Events.UnityAction back2)
        {
            // Bottom-right panel. With right alignment the buttons line up in call order, so Next
            // ends up rightmost.
            RectTransform panel = UIKit.Rect("Actions", transform);
            panel.anchorMin = new Vector2(1f, 0f); panel.anchorMax = new Vector2(1f, 0f); panel.pivot = new Vector2(1f, 0f);
            panel.anchoredPosition = new Vector2(-24f, 24f); panel.sizeDelta = new Vector2(0f, 70f);
            UIKit.HLayout(panel.gameObject, 0, 12f, TextAnchor.MiddleRight);
            UIKit.FitContent(panel.gameObject, true, false);
            if (backText != null) UIKit.Size(UIKit.Button(panel, backText, back, ButtonStyle.Secondary, 23f), 250f, 66f);
            if (back2Text != null) UIKit.Size(UIKit.Button(panel, back2Text, back2, ButtonStyle.Secondary, 23f), 250f, 66f);
            if (nextText != null)
            {
                // m_Next is set only when a Next label is passed. Without one it stays null from
                // Build, and HandleKeys then ignores Space and Enter.
                m_Next = UIKit.Button(panel, nextText, OnNext, ButtonStyle.Primary, 23f);
                UIKit.Size(m_Next, 330f, 66f);
                m_NextShownEnabled = true;
            }
            m_Interactive.Add(panel);
        }

        /// <summary>The test cards, plus the result of the last test when there is one.</summary>
        private void BuildTestPanel()
        {
            // Fills the bottom card used between tests. The card numbers 1 and 2 match HandleKeys,
            // where digit 0 starts Paper and digit 1 starts Tomato.
            GameDirector dir = Director;
            KnifeState kk = dir.CurrentKnife;
            RectTransform panel = UIKit.Card(transform, "Tests", 28, 12f);
            UIKit.Place(panel, new Vector2(0.5f, 0f), new Vector2(0f, 40f), new Vector2(1040f, 0f));
            UIKit.FitContent(panel.gameObject, false, true);
            m_Interactive.Add(panel);

            TMP_Text heading = UIKit.Label(panel, Loc.Get("ui.test.title"), 34f, UIKit.Ink);
            heading.alignment = TextAlignmentOptions.TopLeft;
            heading.fontStyle = FontStyles.Bold;
            TMP_Text intro = UIKit.Label(panel, Loc.Get("ui.test.intro"), 23f, UIKit.InkMuted);
            intro.alignment = TextAlignmentOptions.TopLeft;

            RectTransform cards = UIKit.Row(panel, 18f, TextAnchor.UpperLeft, true, -1f);
            BuildTestChoice(cards, SharpnessTestKind.Paper, kk, 1);
            BuildTestChoice(cards, SharpnessTestKind.Tomato, kk, 2);

            TestResult? last = dir.LastTestResult;
            if (last.HasValue)
            {
                UIKit.Divider(panel, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);
                TestResult r = last.Value;
                string verdict = Loc.Format(r.Passed ? "ui.test.result.pass" : "ui.test.result.fail", TestName(dir.LastTestKind), UIFormat.Score(r.Score));
                StringBuilder body = new StringBuilder();
                body.Append("<b>").Append(verdict).Append("</b>");
                if (r.Passed)
                {
                    // A passed result names the label carried by the result, or the test's default
                    // label when the key is empty.
                    string earned = !string.IsNullOrEmpty(r.LabelKey) ? Loc.Get(r.LabelKey) : TestLabel(dir.LastTestKind);
                    body.Append('\n').Append(Loc.Format("ui.test.earned", earned));
                }
                else
                {
                    // A failed result lists the snag count only when there were any.
                    int snags = r.SnagPositions != null ? r.SnagPositions.Length : 0;
                    if (snags > 0) body.Append('\n').Append(Loc.Format("ui.test.snags", snags.ToString()));
                    // A jerky cut or too much pressure is named by the result's own reason; otherwise
                    // the advice for a dull edge.
                    bool misuse = r.LabelKey == CoreKeys.PaperJerky || r.LabelKey == CoreKeys.TomatoPressure;
                    // If the result's key is neither misuse key, the generic advice for the test
                    // kind is used instead.
                    body.Append('\n').Append(Loc.Get(misuse ? r.LabelKey : dir.LastTestKind == SharpnessTestKind.Tomato ? "ui.test.fail.tomato" : "ui.test.fail.paper"));
                }
                TMP_Text res = UIKit.Label(panel, body.ToString(), 24f, r.Passed ? UIKit.InkGood : UIKit.InkBad);
                res.alignment = TextAlignmentOptions.TopLeft;
                res.name = "Result";
                if (r.SnagPositions != null && r.SnagPositions.Length > 0)
                {
                    TMP_Text mapH = UIKit.Label(panel, Loc.Get("ui.test.edgemap"), 22f, UIKit.InkMuted);
                    mapH.alignment = TextAlignmentOptions.TopLeft;
                    BuildEdgeMap(panel, r.SnagPositions, 22f);
                }
            }

            RectTransform nav = UIKit.Row(panel, 14f, TextAnchor.MiddleRight, false, 66f);
            UIKit.Size(UIKit.Button(nav, Loc.Get("ui.hud.back.stone"), dir.BackToStone, ButtonStyle.Secondary, 23f), 280f, 62f);
            // This Next replaces the action panel's Next in this state, and OnNext handles both
            // the same way.
            m_Next = UIKit.Button(nav, Loc.Get("ui.hud.next.rating"), OnNext, ButtonStyle.Primary, 23f);
            UIKit.Size(m_Next, 330f, 62f);
            m_NextShownEnabled = true;
        }

        /// <summary>The edge as a strip of segments: green for good spots, red where the test found snags,
        /// in the heel-to-tip coordinates of KnifeState.SegmentT.</summary>
        private static void BuildEdgeMap(RectTransform parent, float[] snags, float height)
        {
            // Draws heel on the left, a strip with one colored cell per edge segment, and tip on
            // the right.
            RectTransform row = UIKit.Row(parent, 8f, TextAnchor.MiddleLeft, false, height + 4f);
            TMP_Text heel = UIKit.Label(row, Loc.Get("ui.edge.heel"), 20f, UIKit.InkMuted);
            heel.alignment = TextAlignmentOptions.MidlineRight;
            UIKit.Size(heel, 64f, height);

            RectTransform strip = UIKit.Rect("Edge", row);
            UIKit.HLayout(strip.gameObject, 0, 2f, TextAnchor.MiddleCenter, true);
            UIKit.Size(strip, -1f, height, 1f);

            int segments = KnifeState.SegmentCount;
            // The tolerance is half of 1/segments plus 0.001. With 10 segments it is 0.051, so a
            // snag at 0.43 turns red every segment whose SegmentT lies within 0.051 of 0.43.
            float tol = 0.5f / segments + 0.001f;
            for (int i = 0; i < segments; i++)
            {
                float t = KnifeState.SegmentT(i);
                bool bad = false;
                for (int s = 0; s < snags.Length; s++)
                    if (Mathf.Abs(snags[s] - t) <= tol) { bad = true; break; }
                Image seg = UIKit.Panel(strip, "Seg", bad ? UIKit.Bad : UIKit.Good, false);
                seg.raycastTarget = false;
                UIKit.Size(seg, -1f, height, 1f);
            }

            TMP_Text tip = UIKit.Label(row, Loc.Get("ui.edge.tip"), 20f, UIKit.InkMuted);
            tip.alignment = TextAlignmentOptions.MidlineLeft;
            UIKit.Size(tip, 64f, height);
        }

        /// <summary>
        /// One card per test. A passed test shows its earned label and offers a retry. A test the
        /// director will not allow shows the locked note and a disabled ghost button. An allowed,
        /// unpassed test shows no note.
        /// </summary>
        private void BuildTestChoice(RectTransform row, SharpnessTestKind kind, KnifeState k, int key)
        {
            Image card = UIKit.Panel(row, "Test", UIKit.ParchmentDark, false);
            UIKit.VLayout(card.gameObject, 18, 8f, TextAnchor.UpperLeft);
            UIKit.Size(card, -1f, 230f, 1f, -1f);
            RectTransform cardRT = card.rectTransform;

            TMP_Text title = UIKit.Label(cardRT, key + "  " + TestName(kind), 26f, UIKit.Ink);
            title.alignment = TextAlignmentOptions.TopLeft;
            title.fontStyle = FontStyles.Bold;
            TMP_Text desc = UIKit.Label(cardRT, Loc.Get(kind == SharpnessTestKind.Paper ? "ui.test.paper.desc" : "ui.test.tomato.desc"), 22f, UIKit.InkMuted);
            desc.alignment = TextAlignmentOptions.TopLeft;
            UIKit.Size(desc, -1f, -1f, -1f, 1f);

            bool passed = k.PassedTests != null && k.PassedTests.Contains(kind);
            bool eligible = Director.CanStartTest(kind);
            string verdict = passed
                ? Loc.Format("ui.test.passed", TestLabel(kind))
                : (eligible ? "" : Loc.Get("ui.test.locked"));
            // The empty string for an allowed, unpassed test means no verdict line is added.
            if (verdict.Length > 0)
            {
                TMP_Text v = UIKit.Label(cardRT, verdict, 22f, passed ? UIKit.InkGood : UIKit.InkMuted);
                v.alignment = TextAlignmentOptions.TopLeft;
                v.fontStyle = FontStyles.Italic;
            }

            Button b = UIKit.Button(cardRT, Loc.Get(passed ? "ui.test.again" : "ui.test.try"), () => TryStartTest(kind), eligible ? ButtonStyle.Secondary : ButtonStyle.Ghost, 23f);
            UIKit.Size(b, -1f, 56f);
            b.interactable = eligible;
        }

        /// <summary>
        /// If the director refuses, the player sees the locked toast. On success the screen
        /// rebuilds at once instead of waiting for Update to notice the running test.
        /// </summary>
        private void TryStartTest(SharpnessTestKind kind)
        {
            if (!Director.StartTest(kind))
            {
                Root.ShowToast(Loc.Get("ui.test.locked"), 3f);
                return;
            }

            Rebuild();
        }

        /// <summary>
        /// Shared by the Next button, Space and Enter. When the director refuses to finish the
        /// stage, a phase-specific toast explains why.
        /// </summary>
        private void OnNext()
        {
            GameDirector dir = Director;
            if (dir == null) return;
            if (!dir.FinishStage())
            {
                // No toast is shown in Testing, or in Repair when the knife cannot be sharpened
                // yet.
                if (m_Mode == GamePhase.Cleaning) Root.ShowToast(Loc.Get("ui.hud.notyet.clean"), 3f);
                else if (m_Mode == GamePhase.Sharpening) Root.ShowToast(Loc.Get("ui.hud.notyet.sharpen"), 3f);
                else if (m_Mode == GamePhase.Repair && dir.CanSharpenCurrent) Root.ShowToast(Loc.Get("ui.hud.notyet.repair"), 3f);
            }
        }

        /// <summary>
        /// Only one hint exists at a time. Paper and tomato hints sit in a narrow box at the bottom
        /// left, clear of the test; all others sit wide at the top center.
        /// </summary>
        private void ShowHint(string id)
        {
            if (m_Hint != null) { Destroy(m_Hint.gameObject); m_Hint = null; }
            m_HintId = id;
            RectTransform hint = UIKit.WoodPanel(transform, "Hint", 22, 12f);
            if (id == "paper" || id == "tomato")
                UIKit.Place(hint, new Vector2(0f, 0f), new Vector2(24f, 96f), new Vector2(440f, 0f));
            else
                UIKit.Place(hint, new Vector2(0.5f, 1f), new Vector2(0f, -96f), new Vector2(820f, 0f));
            UIKit.FitContent(hint.gameObject, false, true);
            TMP_Text text = UIKit.Label(hint, Loc.Get(Hints.TextKey(id)), 24f, UIKit.TextLight);
            text.alignment = TextAlignmentOptions.TopLeft;
            RectTransform row = UIKit.Row(hint, 10f, TextAnchor.MiddleRight, false, 52f);
            UIKit.Size(UIKit.Button(row, Loc.Get("ui.hint.ok"), () => CloseHint(true), ButtonStyle.Primary, 23f), 200f, 50f);
            m_Hint = hint;
            m_Interactive.Add(hint);
        }

        /// <summary>
        /// markSeen is true for player dismissals and false when the phase changes.
        /// </summary>
        private void CloseHint(bool markSeen)
        {
            if (markSeen && m_HintId != null) Hints.MarkSeen(m_HintId);
            if (m_Hint != null)
            {
                m_Interactive.Remove(m_Hint);
                // Destroy takes effect later in the frame, so the hint is hidden right away to
                // stop it showing or catching the pointer until then.
                m_Hint.gameObject.SetActive(false);
                Destroy(m_Hint.gameObject);
            }
            m_Hint = null;
            m_HintId = null;
        }

        /// <summary>
        /// Builds the guide box only while the guide is active. It starts hidden and UpdateGuide
        /// decides when to show it.
        /// </summary>
        private void BuildGuide()
        {
            if (!Guide.Active) return;
            RectTransform box = UIKit.WoodPanel(transform, "Guide", 18, 6f);
            UIKit.Place(box, new Vector2(0f, 0f), new Vector2(24f, 200f), new Vector2(400f, 0f));
            UIKit.FitContent(box.gameObject, false, true);
            Image bg = box.GetComponent<Image>();
            if (bg != null) bg.raycastTarget = false;
            m_GuideTitle = UIKit.Label(box, "", 22f, UIKit.BrassLight);
            m_GuideTitle.fontStyle = FontStyles.Bold;
            m_GuideTitle.alignment = TextAlignmentOptions.TopLeft;
            m_GuideText = UIKit.Label(box, "", 24f, UIKit.TextLight);
            m_GuideText.alignment = TextAlignmentOptions.TopLeft;
            m_Guide = box;
            box.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the guide's current step. It hides the box while a paper or tomato hint is open,
        /// since both use the lower left, or when the guide reports no step.
        /// </summary>
        private void UpdateGuide()
        {
            if (m_Guide == null) return;
            bool paperHint = m_Hint != null && (m_HintId == "paper" || m_HintId == "tomato");
            if (paperHint || !Guide.Current(Director, out Guide.Step step))
            {
                if (m_Guide.gameObject.activeSelf) m_Guide.gameObject.SetActive(false);
                return;
            }

            Guide.Current(Director, out step);
            if (!m_Guide.gameObject.activeSelf) m_Guide.gameObject.SetActive(true);
            // Text is rewritten only when the step changes, not every frame.
            if (step.Key == m_GuideKey && step.Index == m_GuideIndex) return;

            // A click plays only when the index rises while a step was already shown. Going from
            // step 1 to 2 clicks; the first step after a Build does not.
            bool advanced = m_GuideKey != null && step.Index > m_GuideIndex;
            m_GuideKey = step.Key;
            m_GuideIndex = step.Index;
            // Multi-step entries show "index of count" in the title. A single step shows the plain
            // title.
            SetText(m_GuideTitle, step.Count > 1 ? Loc.Format("ui.guide.title.step", step.Index.ToString(), step.Count.ToString()) : Loc.Get("ui.guide.title"));
            SetText(m_GuideText, Loc.Get(step.Key));
            if (advanced) GameAudio.PlayOneShot("ui_click", 1f);
        }

        /// <summary>
        /// Per-frame driver: rebuild on a phase or test change, otherwise refresh live values and
        /// read keys.
        /// </summary>
        private void Update()
        {
            GameDirector dir = Director;
            if (dir == null || Profile == null) return;
            if (dir.Phase != m_Mode || dir.TestRunning != m_BuiltTestRunning
                || dir.RunningTest != m_BuiltTest)
            {
                // Outside the work phases nothing is rebuilt, and live refresh and keys are
                // skipped until the snapshot matches again.
                if (GameDirector.IsWorkPhase(dir.Phase))
                {
                    // A phase change closes the hint without marking it seen, as OnShow does.
                    if (dir.Phase != m_Mode) CloseHint(false);
                    Rebuild();
                }
                return;
            }
            UpdateLive();
            HandleKeys();
        }

        /// <summary>
        /// Writes the sharpening stage text, burr progress, pressure gauge and strop warning. When
        /// no session exists, the side falls back to Left and the ideal pressure to 0.5.
        /// </summary>
        private void UpdateSharpening(SharpeningStage ss, KnifeState k)
        {
            SharpeningSession sess = ss.Session;
            BladeSide side = sess != null ? sess.Side : BladeSide.Left;
            string left = k.StrokesLeft.ToString();
            string right = k.StrokesRight.ToString();
            string activeHex = UIKit.Hex(UIKit.BrassDark);
            // The stroke count of the side being worked is drawn bold in the dark brass color.
            if (side == BladeSide.Left) left = "<color=#" + activeHex + "><b>" + left + "</b></color>";
            else right = "<color=#" + activeHex + "><b>" + right + "</b></color>";
            string facts = Loc.Format("ui.hud.strokes", left, right) + "\n"
                + Loc.Format("ui.hud.side", Loc.Get(side == BladeSide.Left ? "ui.side.left" : "ui.side.right"));
            if (BenchOptions.AngleHelp && sess != null)
            {
                // d is the angle error in degrees: within 2 is fine, 2 to 5 is mild, beyond 5 is
                // strong. At 23 degrees against a target of 20, d is 3, which picks steep1 in dark
                // brass.
                float d = ss.AngleDeg - sess.TargetAngleDeg;
                string keyA = d < -5f ? "ui.hud.anglehelp.flat2" : d < -2f ? "ui.hud.anglehelp.flat1"
                    : d > 5f ? "ui.hud.anglehelp.steep2" : d > 2f ? "ui.hud.anglehelp.steep1" : "ui.hud.anglehelp.ok";
                Color col = Mathf.Abs(d) <= 2f ? (Color)new Color32(0x3F, 0x7A, 0x2A, 255)
                    : Mathf.Abs(d) <= 5f ? UIKit.BrassDark : UIKit.Bad;
                facts += "\n<b><color=#" + UIKit.Hex(col) + ">" + Loc.Get(keyA) + "</color></b>";
            }

            SetText(m_StageInfo, facts);

            if (sess != null && m_BurrBar != null)
            {
                m_BurrBar.Set(sess.BurrProgress);
                SetText(m_BurrLabel, Loc.Format("ui.hud.burr", UIFormat.Percent01(sess.BurrProgress)));
            }
            if (m_Gauge != null)
            {
                // The fill is clamped to 0..1, since the stage may report pressure outside that
                // range.
                float p = Mathf.Clamp01(ss.Pressure);
                m_Gauge.Set(p);
                float ideal = sess != null ? sess.IdealPressure : 0.5f;
                if (Mathf.Abs(ideal - m_ShownIdeal) > 0.001f && m_IdealZone != null)
                {
                    m_ShownIdeal = ideal;
                    // The zone spans the ideal ±0.08, clamped to the bar. An ideal of 0.55 gives
                    // 0.47..0.63.
                    m_IdealZone.anchorMin = new Vector2(-0.35f, Mathf.Clamp01(ideal - 0.08f));
                    m_IdealZone.anchorMax = new Vector2(1.35f, Mathf.Clamp01(ideal + 0.08f));
                }
                // Below 0.02 counts as idle and shows brass. Within 0.08 of the ideal shows good.
                // More than 0.20 over shows bad. Anything else, including too light, shows brass.
                // With an ideal of 0.5, a pressure of 0.75 is bad and 0.3 is brass.
                Color fill = p < 0.02f ? UIKit.Brass : Mathf.Abs(p - ideal) <= 0.08f ? UIKit.Good : (p > ideal + 0.20f ? UIKit.Bad : UIKit.Brass);
                m_Gauge.Fill.color = fill;
            }

            // Toast when the strop gets damaged, with a cooldown.

            bool stropDamaged = ss.LastFeedback.StropDamaged;
            // The toast fires on the frame strop damage starts, and only when the cooldown has run
            // out. Each toast sets a six-second cooldown.
            if (stropDamaged && !m_LastStropDamaged && m_StropToastCooldown <= 0f)
            {
                m_StropToastCooldown = 6f;
                Root.ShowToast(Loc.Get("ui.hud.stropdamaged"), 3.5f, true);
            }

            m_LastStropDamaged = stropDamaged;
        }

        private static void SetText(TMP_Text t, string s)
        {
            // Unchanged text is not reassigned, so per-frame refreshes do not make TextMeshPro
            // rebuild the same string.
            if (t != null && t.text != s) t.text = s;
        }

        // ----------------------------------------------------------------------
        // Damage model (KnifeState.KnownDamage)
        // ----------------------------------------------------------------------

        private static float BladeCleanliness(KnifeState k)
        {
            // Returns a 0..100 score: 100 times the clean fraction for each dirt type, minus up to
            // 35 for cross scratches. Mud 0.2 with nothing else gives 80, and scratches of 0.5
            // then take away 17.5. Rust weighs 1.15, so rust near 0.87 alone drives the score to
            // 0.
            float mud = Mathf.Clamp01(k.MudRemaining);
            float rust = Mathf.Clamp01(k.RustRemaining * 1.15f);
            float blood = Mathf.Clamp01(k.BloodStain);
            float traces = Mathf.Clamp01(k.RustTraces);
            return Mathf.Clamp(
                100f * (1f - mud) * (1f - rust) * (1f - 0.7f * blood) * (1f - 0.6f * traces)
                - 35f * Mathf.Clamp01(k.CrossScratches), 0f, 100f);
        }

        // ----------------------------------------------------------------------
        // Handle tip and repair progress (RepairModel.Tasks)
        // ----------------------------------------------------------------------

        private string HandleTipText(KnifeState k, CleaningStage cs)
        {
            // Priority order: a warning for abrasive tools over a non-metal handle, then done
            // below 0.03 grime, then grease advice, then the general dirt tip.
            string plum = "#" + UIKit.Hex(UIKit.InkBad);
            KnifeDefinition def = k.Definition;
            CleaningTool tool = Director.SelectedCleaningTool;
            bool abrasiveTool = tool == CleaningTool.Sand || tool == CleaningTool.SteelWool || tool == CleaningTool.Sandpaper;
            if (cs != null && cs.OverHandle && abrasiveTool && def.HandleMaterial != HandleMaterial.Metal)
                return "<color=" + plum + ">" + Loc.Get("ui.hud.handle.abrasive") + "</color>";
            if (k.HandleGrimeRemaining <= 0.03f) return Loc.Get("ui.hud.handle.done");
            if (k.HandleGrime == HandleGrimeKind.Grease)
            {
                // Which number key the spirits sit on.

                int at = m_ToolValues.IndexOf((int)CleaningTool.Spirit);
                // Keys are 1-based, so spirits at list index 2 are reported as key 3.
                if (at >= 0) return Loc.Format("ui.hud.handle.spirit.use", (at + 1).ToString());
                // When spirits are not among the tools, the tip quotes their shop price.
                return Loc.Format("ui.hud.handle.spirit.missing", UIFormat.Money(RepairUi.ShopPrice(ShopItemId.Spirit)));
            }
            return Loc.Get("ui.hud.handle.dirt");
        }

        private static string RepairProgressText(KnifeState k)
        {
            // Counts finished repair tasks against the total, leaving handle cleaning out.
            List<RepairTask> tasks = RepairModel.Tasks(k);
            int total = 0;
            int done = 0;
            for (int i = 0; i < tasks.Count; i++)
            {
                // Handle cleaning is not counted. For example, three tasks with one handle task read as
                // "done/2".
                if (tasks[i].Kind == RepairKind.CleanHandle) continue;
                total++;
                if (tasks[i].Done) done++;
            }
            return Loc.Format("ui.hud.repairs.progress", done.ToString(), total.ToString());
        }

        private string DamageText(KnifeState k)
        {
            // Builds the damage list line by line. Finished items are crossed out in muted color,
            // and damage the player caused is drawn in a warm color.
            StringBuilder sb = new StringBuilder();
            string warm = "#" + UIKit.Hex(new Color32(0x8A, 0x33, 0x22, 255));
            string done = "#" + UIKit.Hex(UIKit.InkMuted);

            // Cleaning damage.

            bool cleanPhase = m_Mode == GamePhase.Cleaning;
            // recheck is true when the knife had no mud or less than 60% of it remains. With
            // initial mud 0.8 and 0.7 remaining, rust and edge lines stay hidden during cleaning.
            bool recheck = k.InitialMud <= 0.02f || k.MudRemaining < 0.6f;
            // Mud is listed whenever there was any, from the start.
            if (k.InitialMud > 0.02f) AppendDamage(sb, "ui.damage.mud", k.MudRemaining, done);
            if (k.InitialRust > 0.02f && (!cleanPhase || recheck)) AppendDamage(sb, "ui.damage.rust", k.RustRemaining, done);
            // Edge damage shows outside cleaning, or once the mud is mostly off.

            if (!cleanPhase || recheck)
            {

                // The deepest chip across all edge segments decides whether chips are listed.
                float worstChip = 0f;
                if (k.Edge != null)
                    for (int i = 0; i < k.Edge.Length; i++)
                        if (k.Edge[i] != null && k.Edge[i].ChipDepth > worstChip) worstChip = k.Edge[i].ChipDepth;
                if (worstChip > 0.08f) Line(sb, Loc.Get("ui.damage.chips"));
                // Without a tool set, the sharpness cap defaults to 60. The edge counts as dull
                // when its average, measured against the cap, is below 35.
                float capH = Profile.Tools != null ? Profile.Tools.SharpnessCap : 60f;
                if (k.Edge != null && k.Edge.Length > 0 && k.AverageSharpness(capH) < 35f) Line(sb, Loc.Get("ui.damage.dull"));
            }

            if (k.CrossScratches > 0.1f) Line(sb, "<color=" + warm + ">" + Loc.Get("ui.damage.scratches") + "</color>");
            if (k.BloodStain > 0.02f) Line(sb, "<color=" + warm + ">" + Loc.Get("ui.damage.blood") + "</color>");
            // Handle grime uses the same condition as the handle rows on the knife card.
            if (k.InitialHandleGrime > 0.02f || k.HandleGrimeRemaining > 0.02f) AppendDamage(sb, CoreKeys.Damage(DamageKind.HandleGrime), k.HandleGrimeRemaining, done);
            if (k.HandleScratches > 0.1f) Line(sb, "<color=" + warm + ">" + Loc.Get("ui.damage.handlescratches") + "</color>");
            if (k.Parts != null)
                for (int i = 0; i < k.Parts.Count; i++)
                {

                    PartState p = k.Parts[i];
                    if (p == null) continue;
                    string missing = Loc.Format("ui.damage.missingpart", Loc.Get(CoreKeys.PartName(p.Kind)));
                    // A part that is still missing is listed plainly. A part that was missing and
                    // has since been fitted is crossed off.
                    if (p.Missing) Line(sb, missing);
                    else if (p.WasMissing && p.Fitted) Line(sb, "<color=" + done + "><s>" + missing + "</s></color>");
                }

            // Structural damage under the same condition: open, or fixed and crossed off.

            if (!cleanPhase || recheck)
            {

                // KnownDamage is read once and reused for every structural check below.
                List<DamageKind> known = k.KnownDamage(true);
                KnifeDefinition def = k.Definition;
                // A stiff mechanism is crossed off only on folding knives that started stiffer
                // than the limit.
                Structural(sb, known, DamageKind.StiffMechanism, def.Folding && k.InitialMechanismStiffness > RepairModel.StiffFreeLimit, done);
                Structural(sb, known, DamageKind.LooseHandle, k.InitialRivetLooseness > RepairModel.TightLimit, done);
                if (known.Contains(DamageKind.CrackedScale))
                {
                    string crack = Loc.Get(CoreKeys.Damage(DamageKind.CrackedScale));
                    // A crack glued up to the done threshold keeps its line but gains the glued
                    // wording.
                    if (k.CrackGlued >= RepairModel.CrackGlueDone) crack = Loc.Format("ui.damage.glued", crack);
                    // A crack the player caused is shown in the warm color.
                    Line(sb, k.CrackFromPlayer ? "<color=" + warm + ">" + crack + "</color>" : crack);
                }
                // A bent tip that was snapped off is not crossed off here; the broken tip line
                // covers it.
                Structural(sb, known, DamageKind.BentTip, Mathf.Abs(k.InitialTipBend) > RepairModel.StraightLimit && !k.TipSnapped, done);
                if (known.Contains(DamageKind.BrokenTip)) Line(sb, "<color=" + warm + ">" + Loc.Get(CoreKeys.Damage(DamageKind.BrokenTip)) + "</color>");
            }

            // An empty list becomes a single "no damage" line.
            if (sb.Length == 0) sb.Append(Loc.Get("ui.damage.none"));
            return sb.ToString();
        }

        private static void Structural(StringBuilder sb, List<DamageKind> known, DamageKind kind, bool wasThere, string doneColor)
        {
            // Lists the damage as open while KnownDamage still holds it. If it was present at the
            // start and is now gone, it is crossed off. Otherwise nothing is written.
            string text = Loc.Get(CoreKeys.Damage(kind));
            if (known.Contains(kind)) Line(sb, text);
            else if (wasThere) Line(sb, "<color=" + doneColor + "><s>" + text + "</s></color>");
        }

        private static void AppendDamage(StringBuilder sb, string key, float remaining01, string doneColor)
        {
            // At 0.02 or less the item is crossed off. Above that, the line shows the name with
            // its remaining fraction formatted by Percent01, for example 0.35.
            if (remaining01 <= 0.02f)
            {
                Line(sb, "<color=" + doneColor + "><s>" + Loc.Get(key) + "</s></color>");
                return;
            }

            Line(sb, Loc.Format("ui.damage.remaining", Loc.Get(key), UIFormat.Percent01(remaining01)));
        }

        private static void Line(StringBuilder sb, string s)
        {
            // Every line starts with "- ", and lines after the first are separated by a newline.
            if (sb.Length > 0) sb.Append('\n');
            sb.Append("- ").Append(s);
        }

        private string PassedText(KnifeState k)
        {
            // Returns the "none" text when no tests have passed. Otherwise it gives a heading
            // followed by one dashed line per earned label.
            if (k.PassedTests == null || k.PassedTests.Count == 0) return Loc.Get("ui.test.none");
            StringBuilder sb = new StringBuilder();
            sb.Append(Loc.Get("ui.test.labels"));
            for (int i = 0; i < k.PassedTests.Count; i++)
                sb.Append('\n').Append("- ").Append(TestLabel(k.PassedTests[i]));
            return sb.ToString();
        }

        // ----------------------------------------------------------------------
        // Keys (1..9 per phase)
        // ----------------------------------------------------------------------

        private void HandleKeys()
        {
            // Keys are ignored on the frame the screen opens, behind modals and while paused, so a
            // key that opened the screen or belongs to a dialog does not act here.
            if (JustShown || Root.IsModalOpen || Director.Paused) return;
            Keyboard kb = Keyboard.current;
            if (kb == null) return;

            int digit = -1;
            // digit is the 0-based key index, from the top row or the numpad. If several digits
            // are pressed in one frame, only the lowest counts.
            if (kb.digit1Key.wasPressedThisFrame || kb.numpad1Key.wasPressedThisFrame) digit = 0;
            else if (kb.digit2Key.wasPressedThisFrame || kb.numpad2Key.wasPressedThisFrame) digit = 1;
            else if (kb.digit3Key.wasPressedThisFrame || kb.numpad3Key.wasPressedThisFrame) digit = 2;
            else if (kb.digit4Key.wasPressedThisFrame || kb.numpad4Key.wasPressedThisFrame) digit = 3;
            else if (kb.digit5Key.wasPressedThisFrame || kb.numpad5Key.wasPressedThisFrame) digit = 4;
            else if (kb.digit6Key.wasPressedThisFrame || kb.numpad6Key.wasPressedThisFrame) digit = 5;
            else if (kb.digit7Key.wasPressedThisFrame || kb.numpad7Key.wasPressedThisFrame) digit = 6;
            else if (kb.digit8Key.wasPressedThisFrame || kb.numpad8Key.wasPressedThisFrame) digit = 7;
            else if (kb.digit9Key.wasPressedThisFrame || kb.numpad9Key.wasPressedThisFrame) digit = 8;

            if (digit >= 0)
            {
                // In repair, digits go to RepairHud, which has its own list of tasks.
                if (m_Mode == GamePhase.Repair)
                {
                    if (m_Repair != null) m_Repair.HandleDigit(digit);
                }
                else if (m_Mode == GamePhase.Cleaning && digit < m_ToolValues.Count)
                    { GameAudio.PlayOneShot("ui_click", 1f); Director.SetCleaningTool((CleaningTool)m_ToolValues[digit]); }
                else if (m_Mode == GamePhase.Sharpening && digit < m_ToolValues.Count)
                    { GameAudio.PlayOneShot("ui_click", 1f); SelectStone((StoneKind)m_ToolValues[digit]); }
                else if (m_Mode == GamePhase.Testing && !m_BuiltTestRunning && digit < 2)
                    {
                        // Only keys 1 and 2 work on the test cards, and a test the director will
                        // not allow starts silently nothing, with no click sound.
                        SharpnessTestKind test = digit == 0 ? SharpnessTestKind.Paper : SharpnessTestKind.Tomato;
                        if (Director.CanStartTest(test)) { GameAudio.PlayOneShot("ui_click", 1f); TryStartTest(test); }
                    }
            }

            if (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame)
            {
                // Enter closes an open hint and marks it seen instead of advancing. Space and
                // numpad Enter still trigger Next while a hint is open.
                if (m_Hint != null && kb.enterKey.wasPressedThisFrame) CloseHint(true);
                else if (m_Next != null) { GameAudio.PlayOneShot("ui_click", 1f); OnNext(); }
            }
        }
    }
}
