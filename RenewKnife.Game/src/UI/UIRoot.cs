/*
 * Builds the single overlay canvas and switches which screen it shows as the game director changes
 * phase. Three stretched layers are created in sibling order: screens, modals, then toasts, so
 * modals draw over screens and toasts over both. Director events drive the flow: a phase change
 * shows the matching screen and any guide toast, cuts and blocked repairs raise toasts, and a
 * language change queues a rebuild that runs in LateUpdate. Open modals form a stack in a list,
 * and Escape goes first to the top modal, then to the active screen, then to pause. Each
 * LateUpdate also sets cursor visibility and whether stage input is suspended.
 */
using System.Collections.Generic;
using System.Text;
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// Корень UI: показывает экран под текущую фазу директора, держит модальные окна,
    /// тосты и сам реагирует на смену языка и порезы. Один Canvas ScreenSpaceOverlay.
    /// </summary>
    public sealed class UIRoot : MonoBehaviour
    {
        public static UIRoot Instance { get; private set; }
        public GameDirector Director { get; private set; }
        public Canvas Canvas { get; private set; }

        private RectTransform m_ScreenLayer;
        private RectTransform m_ModalLayer;
        private RectTransform m_ToastLayer;

        private MainMenuScreen m_Main;
        private MarketScreen m_Market;
        private WorkHud m_Hud;
        private RatingScreen m_Rating;
        private AuctionScreen m_Auction;
        private ShopScreen m_Shop;
        private DaySummaryScreen m_Summary;
        private UIScreen m_Active;

        private PauseMenu m_Pause;
        private SettingsScreen m_Settings;
        private CreditsScreen m_Credits;
        private ConfirmDialog m_Confirm;
        private readonly List<UIScreen> m_Modals = new List<UIScreen>();

        private Image m_ToastPanel;
        private TMP_Text m_ToastText;
        private float m_ToastTime;
        private float m_ToastDuration;
        private bool m_ToastIsGuide;

        private bool m_RebuildQueued;
        private bool m_SuspendedByHud;

        public bool IsModalOpen { get { return m_Modals.Count > 0; } }

        public static UIRoot Create(GameDirector director)
        {
            GameObject go = new GameObject("UI");
            // Layer 5 is Unity's built-in UI layer.
            go.layer = 5;
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 10;
            CanvasScaler scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // With a 1920×1080 reference and a 0.5 match, width and height scaling are blended
            // logarithmically; at 3840×1080 the factors 2 and 1 give a scale of about 1.41.
            scaler.matchWidthOrHeight = 0.5f;
            scaler.referencePixelsPerUnit = 100f;
            go.AddComponent<GraphicRaycaster>();
            UIRoot root = go.AddComponent<UIRoot>();
            root.Setup(director, canvas);
            return root;
        }

        private void Setup(GameDirector director, Canvas canvas)
        {
            // A later UIRoot replaces the static instance, and OnDestroy clears it only if it
            // still points here.
            Instance = this;
            Director = director; Canvas = canvas;

            m_ScreenLayer = UIKit.Rect("Screens", transform);
            UIKit.Stretch(m_ScreenLayer);
            m_ModalLayer = UIKit.Rect("Modals", transform);
            UIKit.Stretch(m_ModalLayer);
            m_ToastLayer = UIKit.Rect("Toasts", transform);
            UIKit.Stretch(m_ToastLayer);

            // Each screen is initialised and left inactive; a phase change or OpenModal activates
            // it later.
            m_Main = MakeScreen<MainMenuScreen>(m_ScreenLayer);
            m_Market = MakeScreen<MarketScreen>(m_ScreenLayer);
            m_Hud = MakeScreen<WorkHud>(m_ScreenLayer);
            m_Rating = MakeScreen<RatingScreen>(m_ScreenLayer);
            m_Auction = MakeScreen<AuctionScreen>(m_ScreenLayer);
            m_Shop = MakeScreen<ShopScreen>(m_ScreenLayer);
            m_Summary = MakeScreen<DaySummaryScreen>(m_ScreenLayer);
            m_Pause = MakeScreen<PauseMenu>(m_ModalLayer);
            m_Settings = MakeScreen<SettingsScreen>(m_ModalLayer);
            m_Credits = MakeScreen<CreditsScreen>(m_ModalLayer);
            m_Confirm = MakeScreen<ConfirmDialog>(m_ModalLayer);

            BuildToast();

            // Subscriptions come after all screens exist, so the first phase event already finds
            // its screen.
            director.PhaseChanged += OnPhaseChanged;
            director.CutOccurred += OnCut;
            director.RepairBlocked += OnRepairBlocked;
            Loc.Changed += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            Loc.Changed -= OnLanguageChanged;
            if (Director != null)
            {
                Director.PhaseChanged -= OnPhaseChanged;
                Director.CutOccurred -= OnCut;
                Director.RepairBlocked -= OnRepairBlocked;
            }
            if (Instance == this) Instance = null;
        }

        private T MakeScreen<T>(RectTransform layer) where T : UIScreen
        {
            RectTransform rt = UIKit.Rect(typeof(T).Name, layer);
            UIKit.Stretch(rt);
            T screen = rt.gameObject.AddComponent<T>();
            screen.Init(this);
            rt.gameObject.SetActive(false);
            return screen;
        }

        // --- Phases ---

        private void OnPhaseChanged(GamePhase phase)
        {
            // If pause is open, a phase change closes every modal, and closing pause also unpauses
            // the director; other modals, such as settings opened from the main menu, stay open.
            if (m_Modals.Contains(m_Pause)) CloseAllModals();

            UIScreen next = ScreenFor(phase);
            // Phases that share a screen, such as Cleaning and Sharpening on the HUD, keep it
            // active, but OnShow still runs below, so it rebuilds for the new phase.
            if (m_Active != null && m_Active != next) { m_Active.OnHide(); m_Active.gameObject.SetActive(false); }
            m_Active = next;
            // Unmapped phases return null: the previous screen is hidden and nothing replaces it.
            if (next != null)
            {
                next.gameObject.SetActive(true);
                next.OnShow();
            }

            GuidePhase(phase);
        }

        /// <summary>Подсказки обучения: на рынке — пока инвентарь пуст, на аукционе — последняя, обучение завершается.</summary>
        private void GuidePhase(GamePhase phase)
        {
            // Only a guide toast left over from the previous phase is hidden; an ordinary toast
            // keeps running its timer.
            if (m_ToastIsGuide && m_ToastPanel != null) m_ToastPanel.gameObject.SetActive(false);
            m_ToastIsGuide = false;
            if (!Guide.Active || Director == null || Director.Profile == null) return;
            if (phase == GamePhase.Market)
            {
                // The market hint appears only while the inventory is null or empty.
                if (Director.Profile.Inventory == null || Director.Profile.Inventory.Count == 0)
                {
                    ShowToast(Loc.Get("ui.guide.market"), 9f);
                    m_ToastIsGuide = true;
                }
            }
            else if (phase == GamePhase.Auction)
            {
                // The auction hint is the last one, so the guide is finished here before it is
                // shown.
                Guide.Finish();
                ShowToast(Loc.Get("ui.guide.auction"), 8f);
                m_ToastIsGuide = true;
            }
        }

        private UIScreen ScreenFor(GamePhase phase)
        {
            switch (phase)
            {
                case GamePhase.MainMenu: return m_Main;
                case GamePhase.Market: return m_Market;
                case GamePhase.Cleaning: case GamePhase.Sharpening: case GamePhase.Testing: case GamePhase.Repair:
                    return m_Hud;
                case GamePhase.Rating: return m_Rating;
                case GamePhase.Auction: return m_Auction;
                case GamePhase.Shop: return m_Shop;
                case GamePhase.DaySummary: return m_Summary;
                default: return null;
            }
        }

        /// <summary>
        /// Only a flag is set, so several requests in one frame cause a single rebuild in
        /// LateUpdate.
        /// </summary>
        private void OnLanguageChanged() { m_RebuildQueued = true; }

        /// <summary>Экран попросил пересобраться на следующем кадре (например, после смены вкладки).</summary>
        public void RequestRebuild() { m_RebuildQueued = true; }

        public void RebuildAll()
        {
            m_RebuildQueued = false;
            // The active screen is rebuilt only while it is active, whereas every open modal is
            // rebuilt.
            if (m_Active != null && m_Active.gameObject.activeSelf) m_Active.Rebuild();
            for (int i = 0; i < m_Modals.Count; i++) m_Modals[i].Rebuild();
        }

        // --- Modals ---

        private void OpenModal(UIScreen modal)
        {
            if (modal == null) return;
            // Removing before adding moves an already open modal to the top of the stack instead
            // of listing it twice; SetAsLastSibling draws it above the other modals.
            m_Modals.Remove(modal);
            m_Modals.Add(modal);
            modal.gameObject.SetActive(true);
            modal.transform.SetAsLastSibling();
            modal.OnShow();
        }

        public void CloseModal(UIScreen modal)
        {
            // Modals that are not open are ignored, so closing twice neither calls OnHide again
            // nor unpauses again.
            if (modal == null || !m_Modals.Contains(modal)) return;
            m_Modals.Remove(modal);
            modal.OnHide();
            modal.gameObject.SetActive(false);
            // Every route that closes pause (Resume, Escape, CloseAllModals) unpauses the director
            // through this line.
            if (modal == m_Pause && Director != null) Director.SetPaused(false);
        }

        private void CloseAllModals()
        {
            // Walks backwards because CloseModal removes entries from the list being traversed.
            for (int i = m_Modals.Count - 1; i >= 0; i--) CloseModal(m_Modals[i]);
        }

        public void OpenPause()
        {
            // Pause never opens in the main menu or without a director.
            if (Director == null || Director.Phase == GamePhase.MainMenu) return;
            Director.SetPaused(true);
            OpenModal(m_Pause);
        }

        public void Resume() { CloseModal(m_Pause); }

        public void OpenSettings() { OpenModal(m_Settings); }

        public void OpenCredits() { OpenModal(m_Credits); }

        public void Confirm(string text, System.Action onYes)
        {
            // The text and callback are set before OpenModal, whose OnShow rebuilds the dialog.
            m_Confirm.Setup(text, onYes);
            OpenModal(m_Confirm);
        }

        // --- Input / toast / world signals ---

        private void HandleEscape()
        {
            if (m_Modals.Count > 0)
            {
                // The last list entry is the topmost modal; only it gets the key, and if it does
                // not consume Escape it is closed.
                UIScreen top = m_Modals[m_Modals.Count - 1];
                if (top.HandleEscape()) return;
                CloseModal(top);
                return;
            }
            if (m_Active != null && m_Active.HandleEscape()) return;
            // With no modal open and the screen not consuming Esc, Esc opens pause, except in
            // the main menu.
            if (Director != null && Director.Phase != GamePhase.MainMenu) OpenPause();
        }

        private void BuildToast()
        {
            m_ToastPanel = UIKit.Panel(m_ToastLayer, "Toast", UIKit.WoodDark, true);
            m_ToastPanel.raycastTarget = false;
            RectTransform rt = m_ToastPanel.rectTransform;
            // Anchored at bottom centre, 204 units up, 900×84; the height is recalculated per
            // message in ShowToast.
            UIKit.Place(rt, new Vector2(0.5f, 0f), new Vector2(0f, 204f), new Vector2(900f, 84f));
            m_ToastText = UIKit.Label(rt, "", 26f, UIKit.TextLight, TextAlignmentOptions.Center, FontStyles.Normal);
            UIKit.Stretch(m_ToastText.rectTransform, 24f, 8f, 24f, 8f);
            m_ToastPanel.gameObject.SetActive(false);
        }

        public void ShowToast(string text, float seconds = 3.5f, bool warning = false)
        {
            if (m_ToastPanel == null) return;
            m_ToastText.text = text;
            m_ToastText.color = warning ? UIKit.ToastWarn : UIKit.TextLight;
            // Durations are clamped to at least one second, so 0.2 becomes 1.
            m_ToastTime = 0f; m_ToastDuration = Mathf.Max(1f, seconds);
            m_ToastPanel.gameObject.SetActive(true);
            // A new toast restarts the timer and replaces any current text rather than queueing
            // behind it.
            m_ToastPanel.transform.SetAsLastSibling();
            SetToastAlpha(1f);
            // Длинная фраза уезжает в несколько строк — панель растёт с ней, а не режет буквы.
            float height = Mathf.Max(84f, m_ToastText.GetPreferredValues(text, 852f, 0f).y + 30f);
            m_ToastPanel.rectTransform.sizeDelta = new Vector2(900f, height);
        }

        private void SetToastAlpha(float a)
        {
            // Multiplies the wood colour's own alpha, so the panel's base translucency is kept
            // during the fade.
            Color c = UIKit.WoodDark; c.a *= a;
            m_ToastPanel.color = c;
            m_ToastText.alpha = a;
        }

        private void OnCut(CutOutcome outcome)
        {
            // Other outcomes produce no toast.
            switch (outcome)
            {
                case CutOutcome.ForgivenByGlove: ShowToast(Loc.Get("ui.cut.glove"), 4f); break;
                case CutOutcome.Bandaged: ShowToast(Loc.Get("ui.cut.bandaged"), 5f, true); break;
                case CutOutcome.DayOver: ShowToast(Loc.Get("ui.cut.dayover"), 5f, true); break;
            }
        }

        private void OnRepairBlocked(IReadOnlyList<string> blockers)
        {
            // A null or empty list shows nothing; otherwise each blocker key is localised onto its
            // own line of one warning toast.
            if (blockers == null || blockers.Count == 0) return;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < blockers.Count; i++)
            {
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(Loc.Get(blockers[i]));
            }
            ShowToast(sb.ToString(), 4.5f, true);
        }

        private void Update()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame) HandleEscape();

            if (m_ToastPanel != null && m_ToastPanel.gameObject.activeSelf)
            {
                // Unscaled time keeps the toast timing independent of Time.timeScale.
                m_ToastTime += Time.unscaledDeltaTime;
                const float fade = 0.5f;
                if (m_ToastTime >= m_ToastDuration) m_ToastPanel.gameObject.SetActive(false);
                else if (m_ToastTime > m_ToastDuration - fade) SetToastAlpha((m_ToastDuration - m_ToastTime) / fade);
            }
        }

        private void LateUpdate()
        {
            // Runs after every Update of the frame, so all rebuild requests made during it are
            // handled together.
            if (m_RebuildQueued) RebuildAll();   // во ВСЕХ фазах
            UpdateCursor();
        }

        /// <summary>
        /// Курсор: вне активной стадии, на паузе или при открытом модале — виден и свободен,
        /// ввод стадии глушится, пока открыт модал. Во время стадии курсор виден только над HUD;
        /// ввод стадии глушится над HUD, но уже зажатую кнопку мыши не прерывает —
        /// глушатся только свежие нажатия.
        /// </summary>
        private void UpdateCursor()
        {
            if (Director == null) return;
            // The free cursor is used when there is no current stage, the game is paused, or any
            // modal is open.
            bool screenCursor = Director.CurrentStage == null || Director.Paused ||
                m_Modals.Count > 0;
            if (screenCursor)
            {
                if (!Cursor.visible) Cursor.visible = true;
                if (Cursor.lockState == CursorLockMode.Locked) Cursor.lockState = CursorLockMode.None;
                // Глушить стадию пока открыт любой модал.
                Director.SetStageInputSuspended(m_Modals.Count > 0);
                return;
            }
            // Counts as over the HUD only while the HUD is the active screen.
            bool overHud = m_Active == m_Hud && m_Hud != null && m_Hud.PointerOverHud();
            Cursor.visible = overHud;
            Mouse mouse = Mouse.current;
            bool pressed = mouse != null &&
                (mouse.leftButton.isPressed || mouse.rightButton.isPressed);
            bool prev = m_SuspendedByHud;
            // Suspension starts only when the pointer is over the HUD with no button held, holds
            // while it stays there, and ends on leaving it. Example: a drag begun in the stage
            // with the left button down that moves onto the HUD gives prev false and pressed true,
            // so the stage keeps the drag until release.
            m_SuspendedByHud = overHud && (prev || !pressed);
            Director.SetStageInputSuspended(m_SuspendedByHud);
        }
    }

    /// <summary>Базовый экран: пересборка при показе, единый верхний бар, статус-строка.</summary>
    public abstract class UIScreen : MonoBehaviour
    {
        protected UIRoot Root { get; private set; }
        /// <summary>
        /// Before Init, or without a root, this falls back to the static GameDirector instance.
        /// </summary>
        protected GameDirector Director { get { return Root != null ? Root.Director : GameDirector.Instance; } }
        protected PlayerProfile Profile { get { return Director != null ? Director.Profile : null; } }
        public RectTransform RectT { get; private set; }

        protected abstract void Build();

        public void Init(UIRoot root)
        {
            Root = root;
            RectT = (RectTransform)transform;
        }

        public void Rebuild()
        {
            // Rebuild destroys every child and calls Build again, so a screen must not keep
            // references to its children across rebuilds.
            UIKit.ClearChildren(transform);
            Build();
        }

        /// <summary>
        /// True в том же кадре, в котором экран был показан (OnShow).
        /// </summary>
        protected bool JustShown { get { return Time.frameCount == m_ShownFrame; } }
        /// <summary>
        /// Starts at -1 so JustShown stays false until the first OnShow.
        /// </summary>
        private int m_ShownFrame = -1;

        /// <summary>
        /// Overrides should call the base so the frame stamp and rebuild still happen.
        /// </summary>
        public virtual void OnShow() { m_ShownFrame = Time.frameCount; Rebuild(); }

        public virtual void OnHide() { }

        /// <summary>Esc: true — экран поглотил его сам.</summary>
        public virtual bool HandleEscape() { return false; }

        protected TMP_Text BuildTopBar(string title)
        {
            RectTransform wood = UIKit.Panel(transform, "TopBar", UIKit.Wood, true).rectTransform;
            wood.anchorMin = new Vector2(0f, 1f); wood.anchorMax = new Vector2(1f, 1f);
            wood.pivot = new Vector2(0.5f, 1f);
            // The bar spans the top width minus 24 on each side, from 20 to 110 units below the
            // top edge, so it is 90 units tall.
            wood.offsetMin = new Vector2(24f, -110f); wood.offsetMax = new Vector2(-24f, -20f);
            UIKit.Stretch(UIKit.Label(wood, title, 40f, UIKit.BrassLight, TextAlignmentOptions.MidlineLeft, FontStyles.Bold).rectTransform,
                28f, 0f, 700f, 0f);
            TMP_Text status = UIKit.Label(wood, "", 26f, UIKit.TextLight, TextAlignmentOptions.MidlineRight, FontStyles.Normal);
            UIKit.Stretch(status.rectTransform, 600f, 0f, 28f, 0f);
            return status;
        }

        protected string StatusLine()
        {
            PlayerProfile p = Profile;
            if (p == null) return "";
            // Shows day 1 when the profile has no day state.
            int day = p.Day != null ? p.Day.DayNumber : 1;
            return Loc.Format("ui.status.line", day.ToString(), UIFormat.Money(p.Money), p.Reputation.ToString());
        }

        protected static string KnifeName(KnifeState k)
        {
            if (k == null) return "";
            KnifeDefinition d = k.Definition;
            // Without a definition, the raw id is used, or an empty string when that is null too.
            return d != null ? Loc.Get(d.NameKey) : (k.DefinitionId ?? "");
        }

        /// <summary>Описание клинка по id-производному ключу knife.{id}.desc (расширение); нет — пусто.</summary>
        protected static string KnifeDesc(KnifeState k)
        {
            if (k == null) return "";
            KnifeDefinition d = k.Definition;
            if (d == null) return "";
            string key = "knife." + d.Id + ".desc";
            string got = Loc.Get(key);
            // A lookup result equal to the key itself is taken as missing, and the description
            // line is left empty.
            return got == key ? "" : got;                    // отсутствует — скрыть поясняющую строку
        }

        /// <summary>
        /// Any kind other than Paper maps to the tomato strings.
        /// </summary>
        protected static string TestName(SharpnessTestKind kind) { return Loc.Get(kind == SharpnessTestKind.Paper ? "ui.test.paper" : "ui.test.tomato"); }
        protected static string TestLabel(SharpnessTestKind kind) { return Loc.Get(kind == SharpnessTestKind.Paper ? "ui.label.paper" : "ui.label.tomato"); }
    }
}
