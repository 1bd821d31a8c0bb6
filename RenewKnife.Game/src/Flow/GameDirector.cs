using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using RenewKnife.Game.Workbench;

namespace RenewKnife.Game.Flow
{
    /// <summary>
    /// Game flow singleton. Owns game phases, the working knife, all stages and transitions.
    /// </summary>
    public sealed class GameDirector : MonoBehaviour
    {
        public static GameDirector Instance { get; private set; }
        
        // Player data
        public PlayerProfile Profile { get; private set; }
        
        public GamePhase Phase { get; private set; }
        public event Action<GamePhase> PhaseChanged;
        public event Action<CutOutcome> CutOccurred;      // sound/FX hook
        public event Action TestFinished;                 // sound/FX hook

        // Scene references
        public WorkbenchScene Bench { get; private set; }

        public const float DayMinutes = 8f * 60f; // 08:00 - 16:00
        private const float TestResultLinger = 1.6f; // testing flow
        public const float ReplacementCraftQuality = 0.6f;

        // Current knife
        public KnifeState CurrentKnife { get; private set; }
        public KnifeView CurrentView { get; private set; }

        // Phase Flow
        private GameObject m_StagesRoot;
        private IWorkStage m_Stage;
        private MonoBehaviour m_StageBehaviour;   
        private SharpnessTestKind? m_RunningTest;
        private bool m_InputSuspended;
        private bool m_PendingDayEnd;           // DayOver -> day ends in Summary
        private bool m_EndedEarly;              // Day was ended early

        public IWorkStage CurrentStage => m_Stage;
        public CleaningStage Cleaning => m_Stage as CleaningStage;
        public SharpeningStage Sharpening => m_Stage as SharpeningStage;
        public RepairStage Repair => m_Stage as RepairStage;
        public event Action<IReadOnlyList<string>> RepairBlocked;
        public event Action RepairStateChanged;
        public bool TestRunning => m_RunningTest != null;
        public SharpnessTestKind? RunningTest => m_RunningTest;
        public TestResult? LastTestResult { get; private set; }
        public SharpnessTestKind LastTestKind { get; private set; }
        public KnifeRating LastRating { get; private set; }
        public bool HasRating { get; private set; }
        
        public Texture2D AfterSnapshot { get; private set; }
        public Texture2D BeforeSnapshot =>
            CurrentKnife != null && m_Before.TryGetValue(CurrentKnife, out var t) ? t : null;
        private readonly Dictionary<KnifeState, Texture2D> m_Before = new Dictionary<KnifeState, Texture2D>();


        // Flea market offers
        private List<MarketOffer> m_Offers;
        public IReadOnlyList<MarketOffer> Offers => m_Offers ?? s_NoOffers;
        private static readonly List<MarketOffer> s_NoOffers = new List<MarketOffer>();
        private static readonly List<string> s_NoStrings = new List<string>();

        // Current tool selections
        public CleaningTool SelectedCleaningTool { get; private set; }
        public StoneKind SelectedStone { get; private set; }

        // Daily totals
        public int SoldToday { get; private set; }
        public int EarnedToday { get; private set; }
        public int SpentToday { get; private set; }
        public DayEndReason LastDayEndReason { get; private set; }

        // Pause / Save
        /// <summary>The game menu is showing and timeScale is 0.</summary>
        public bool Paused { get; private set; }

        private float m_TestLinger = -1f;             // > 0 result linger time / -1 waiting for a result
        private int m_OffersDay = int.MinValue;       // day of offers
        private System.Random m_Rng = new System.Random(Environment.TickCount);
        private float m_LastTimeOfDay = -1f;

        public string SavePath => Path.Combine(Application.persistentDataPath, "save.json");

        public bool HasSave
        {
            // An I/O or permission error counts as no save.
            get { try { return File.Exists(SavePath); } catch (Exception) { return false; } }
        }

        private void Awake() => Instance = this;

        /// <summary>Binds the workbench scene and starts at the main menu.</summary>
        public void Init(WorkbenchScene bench)
        {
            Instance = this;
            Bench = bench;
            if (m_StagesRoot == null)
            {
                m_StagesRoot = new GameObject("Stages");
            }
            Phase = GamePhase.MainMenu;
        }

        private void OnDestroy()
        {
            // timeScale is global and pausing sets it to 0, so it is restored here so it does not
            // outlive this object.
            Time.timeScale = 1f;
            if (Instance == this) Instance = null;
        }

        private void OnApplicationQuit() => Save();

        private static readonly string[] s_WorkLoops = { "grind_coarse", "grind_fine", "strop", "scrub", "water" };

        private void Update()
        {
            if (Profile == null || Profile.Day == null) return;
            
            if (Paused) return;
            
            PresentKnife();
            
            var day = Profile.Day;
            bool working = IsWorkPhase(Phase);

            // Only work phases and the auction use up the clock. Market, shop, rating and menus
            // are free.
            if (working || Phase == GamePhase.Auction)
                day.Tick(Time.deltaTime);    // work and the auction take time

            // keep the lighting (day >> dusk) in sync with the day’s clock
            float t = Mathf.Clamp01(1f - day.MinutesLeft / DayMinutes);
            // Lighting updates only when the day fraction moves by more than 0.0005, which is
            // about 0.24 of the 480 minutes.
            if (Bench != null && Mathf.Abs(t - m_LastTimeOfDay) > 0.0005f)
            {
                m_LastTimeOfDay = t;
                Bench.SetTimeOfDay(t);
            }

            if (m_RunningTest.HasValue && m_Stage != null)
                UpdateTest();

            if (working)
            {
                // Running out of time ends the day only from a work phase. During the auction it
                // is handled in LeaveAuction.
                if (m_PendingDayEnd || day.IsOver)
                {
                    m_PendingDayEnd = false;
                    Go(GamePhase.DaySummary);
                }
            }
        }

        /// <summary>
        /// Cleaning / repair / Sharpening / Testing — the phases that count as work
        /// </summary>
        public static bool IsWorkPhase(GamePhase p)
            => p == GamePhase.Cleaning || p == GamePhase.Repair
               || p == GamePhase.Sharpening || p == GamePhase.Testing;

        /// <summary> Phase transition
        /// </summary>
        public void Go(GamePhase phase)
        {
            if (Profile == null) phase = GamePhase.MainMenu;

            // Work, rating and auction need a knife in the inventory
            if (IsWorkPhase(phase) || phase == GamePhase.Rating || phase == GamePhase.Auction)
            {
                // A knife sold at auction is no longer in the inventory, so any later request for
                // work, rating or auction falls back to the market.
                if (CurrentKnife == null || !InInventory(CurrentKnife))
                {
                    CurrentKnife = null;
                    phase = GamePhase.Market;        // -> Fleamarket
                }
            }

            // When day is already finished, go to Summary
            if (IsWorkPhase(phase) && Profile.Day != null && Profile.Day.IsOver)
                phase = GamePhase.DaySummary;

            // Don’t reopen the repair step once its work is done
            if (phase == GamePhase.Repair && !NeedsRepairPhase(CurrentKnife))
                phase = GamePhase.Sharpening;

            // Sharpening and testing need a knife that can be sharpened; otherwise stay in Repair.
            if ((phase == GamePhase.Sharpening || phase == GamePhase.Testing)
                && CurrentKnife != null && !CanSharpenKnife(CurrentKnife))
            {
                NotifyRepairBlocked();
                // Already inside a running repair stage, return without restarting it. This also
                // skips StopStage, the save and PhaseChanged, so the blocker event is the only
                // feedback.
                if (Phase == GamePhase.Repair && m_Stage is RepairStage)
                    return;
                phase = GamePhase.Repair;
            }

            StopStage();
            // Every transition drops a pending broken-knife day end. It only takes effect if
            // Update sees it while a work phase is still current.
            m_PendingDayEnd = false;
            Phase = phase;
            
            // Cleaning and sharpening set their own camera focus. Every other phase returns to the
            // overview.
            if (Bench != null && phase != GamePhase.Cleaning && phase != GamePhase.Sharpening)
                Bench.FocusOn(BenchFocus.Overview);

            switch (phase)
            {
                case GamePhase.MainMenu:
                    DestroyView();
                    CurrentKnife = null;
                    if (Bench != null) Bench.SetTimeOfDay(0.3f);
                    // Setting -1 forces the next Update to push the lighting again after the
                    // menu's fixed 0.3 setting.
                    m_LastTimeOfDay = -1f;
                    break;

                case GamePhase.Market:
                    DestroyView();
                    CurrentKnife = null;
                    EnsureOffers();
                    break;

                case GamePhase.Cleaning:
                    EnsureView();
                    EnsureBeforeSnapshot();
                    var clean = StartStage<CleaningStage>();
                    SelectedCleaningTool = ValidCleaningTool(SelectedCleaningTool);
                    if (clean != null) clean.Tool = SelectedCleaningTool;
                    break;

                case GamePhase.Repair:
                    HasRating = false;
                    EnsureView();
                    EnsureBeforeSnapshot();
                    StartStage<RepairStage>();
                    break;

                case GamePhase.Sharpening:
                    HasRating = false;
                    EnsureView();
                    EnsureBeforeSnapshot();
                    var sh = StartStage<SharpeningStage>();
                    SelectedStone = ValidStone(SelectedStone);
                    if (sh != null) sh.Stone = SelectedStone;
                    break;

                case GamePhase.Testing:
                    EnsureView();
                    PlaceAtRest();
                    ShowOpen(false);
                    LastTestResult = null;
                    break;

                case GamePhase.Rating:
                    EnsureView();
                    EvaluateRating();
                    ShowOpen(true);
                    // The previous after-snapshot is destroyed before a new one replaces it, so
                    // repeated ratings do not accumulate textures.
                    if (AfterSnapshot != null) Destroy(AfterSnapshot);
                    AfterSnapshot = Capture();
                    break;

                case GamePhase.Auction:
                    EnsureView();
                    PlaceAtRest();
                    ShowOpen(false);
                    if (!HasRating) EvaluateRating();
                    break;

                case GamePhase.Shop:
                    DestroyView();
                    CurrentKnife = null;
                    break;

                case GamePhase.DaySummary:
                    DestroyView();
                    CurrentKnife = null;
                    // Summary reason : Cuts > Early > TimeUp
                    LastDayEndReason =
                        Profile.Day != null && Profile.Day.Cuts >= 3 ? DayEndReason.Cuts :
                        m_EndedEarly ? DayEndReason.Early : DayEndReason.TimeUp;
                    break;
            }
            Save();                       // auto save on transition
            PhaseChanged?.Invoke(phase);
        }

        /// <summary>New game</summary>
        public void NewGame()
        {
            StartWithProfile(PlayerProfile.NewGame());
            Go(GamePhase.Market);
        }

        /// <summary>Load the save and continue. If no save, return false</summary>
        public bool ContinueGame()
        {
            if (!HasSave) return false;
            PlayerProfile loaded = null;
            try
            {
                loaded = SaveSystem.FromJson(File.ReadAllText(SavePath, Encoding.UTF8));
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Save could not be loaded: " + ex.Message);
                loaded = null;
            }
            if (loaded == null) return false;
            StartWithProfile(loaded);
            // A save made after the clock ran out resumes at the day summary rather than the
            // market.
            Go(loaded.Day != null && loaded.Day.IsOver ? GamePhase.DaySummary : GamePhase.Market);
            return true;
        }

        private void StartWithProfile(PlayerProfile p)
        {
            SetPaused(false);
            StopStage();
            DestroyView();
            // Snapshots are Unity objects. Clearing the dictionary alone would not free them, so
            // each is destroyed first.
            foreach (var t in m_Before.Values)
                if (t != null) Destroy(t);
            m_Before.Clear();
            
            if (AfterSnapshot != null) Destroy(AfterSnapshot);
            AfterSnapshot = null;
            Profile = p;            
            // The profile's language is always overwritten with the current UI language, so a
            // loaded save does not change it.
            Profile.Language = Loc.Language;
            if (Profile.Inventory == null) Profile.Inventory = new List<KnifeState>();
            CurrentKnife = null;
            HasRating = false;
            LastTestResult = null;
            m_Offers = null;
            m_OffersDay = int.MinValue;
            m_EndedEarly = false;
            SoldToday = 0; EarnedToday = 0; SpentToday = 0;
            // Each run gets a freshly seeded generator for offers, stages and auctions.
            m_Rng = new System.Random(Environment.TickCount);
            m_LastTimeOfDay = -1f;
            SelectedCleaningTool = ValidCleaningTool(CleaningTool.WaterBrush);
            SelectedStone = ValidStone(StoneKind.Coarse240);
            
            if (Bench != null && Profile.Tools != null)
                Bench.ShowTools(Profile.Tools);
        }
        
        /// <summary>
        /// Leave the current run to the main menu
        /// </summary>
        public void ReturnToMainMenu()
        {
            SetPaused(false);
            Go(GamePhase.MainMenu);
        }

        /// <summary>
        /// market choices today
        /// </summary>
        private void EnsureOffers()
        {
            if (Profile == null || Profile.Day == null) return;
            // Offers are generated once per day number. NextDay and StartWithProfile clear them to
            // force a new batch.
            if (m_Offers != null && m_OffersDay == Profile.Day.DayNumber) return;

            List<MarketOffer> offers = null;
            try
            {
                offers = FleaMarket.GenerateOffers(Profile, m_Rng);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            // A generator failure still records the day, so the market stays empty rather than
            // retrying until the next day.
            m_Offers = offers ?? new List<MarketOffer>();
            m_OffersDay = Profile.Day.DayNumber;
        }

        public bool CanBuy(MarketOffer o)
            => Profile != null && o != null && o.Knife != null
               && Profile.Money >= o.Price
               && Profile.Day != null && !Profile.Day.IsOver;

        /// <summary>
        /// Purchase from the market, which adds the offered knife and starts the Cleaning stage
        /// </summary>
        public bool BuyOffer(MarketOffer o)
        {
            if (!CanBuy(o)) return false;
            Profile.Money -= o.Price;
            SpentToday += o.Price;
            o.Knife.PurchasePrice = o.Price;
            Profile.Inventory.Add(o.Knife);
            // The bought offer is removed so it cannot be bought twice.
            if (m_Offers != null) m_Offers.Remove(o);
            GameAudio.PlayOneShot("coin");
            // Start working on the bought knife right away
            StartWorkOn(o.Knife);  
            return true;
        }

        /// <summary>
        /// Opens the cleaning stage for a knife from the inventory
        /// </summary>
        public void StartWorkOn(KnifeState knife)
        {
            if (Profile == null || knife == null || !InInventory(knife)) return;
            // A different knife invalidates the previous rating and test result. Reopening the
            // same knife keeps them.
            if (CurrentKnife != knife)
            {
                HasRating = false;
                LastTestResult = null;
            }
            CurrentKnife = knife;
            Go(GamePhase.Cleaning);
        }

        private bool InInventory(KnifeState k)
            => Profile != null && Profile.Inventory != null && Profile.Inventory.Contains(k);

        /// <summary>
        /// Advance to the next stage for this knife/phase
        /// </summary>
        public bool FinishStage()
        {
            switch (Phase)
            {
                case GamePhase.Cleaning:
                    if (m_Stage != null && !m_Stage.CanFinish) return false;
                    // A knife with no repair tasks skips straight to sharpening.
                    Go(NeedsRepairPhase(CurrentKnife) ? GamePhase.Repair : GamePhase.Sharpening);
                    return true;
                case GamePhase.Repair:
                    if (m_Stage != null && !m_Stage.CanFinish) return false;
                    if (!CanSharpenKnife(CurrentKnife))
                    {
                        NotifyRepairBlocked();
                        return false;
                    }
                    Go(GamePhase.Sharpening);
                    return true;
                case GamePhase.Sharpening:
                    if (m_Stage != null && !m_Stage.CanFinish) return false;
                    Go(GamePhase.Testing);
                    return true;
                case GamePhase.Testing:
                    // Testing can be finished without running any test, but never while one is
                    // running.
                    if (TestRunning) return false;
                    Go(GamePhase.Rating);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Whether the "Next stage" button can be pressed in this phase
        /// </summary>
        public bool CanFinishStage
        {
            get
            {
                // This mirrors the conditions FinishStage checks, so the button is never enabled
                // for a press that would be refused.
                if (Phase == GamePhase.Testing) return !TestRunning;      
                if (Phase == GamePhase.Repair) 
                    return (m_Stage == null || m_Stage.CanFinish) && CanSharpenKnife(CurrentKnife);
                if (Phase != GamePhase.Cleaning && Phase != GamePhase.Sharpening) return false;
                return m_Stage == null || m_Stage.CanFinish;  
            }
        }

        /// <summary>
        /// "Back to cleaning"
        /// </summary>
        public void BackToCleaning()
        {
            if (CurrentKnife != null) Go(GamePhase.Cleaning);
        }

        /// <summary>
        /// "Back to stone"
        /// </summary>
        public void BackToStone()
        {
            if (CurrentKnife != null) Go(GamePhase.Sharpening);
        }

        public void BackToRepair()
        {
            if (CurrentKnife != null && NeedsRepairPhase(CurrentKnife))
                Go(GamePhase.Repair);
        }

        public bool NeedsRepairPhase(KnifeState k)
        {
            if (k == null) return false;
            List<RepairTask> tasks;
            // If the task list cannot be built, the knife is treated as needing no repair and goes
            // straight to sharpening.
            try { tasks = RepairModel.Tasks(k); }
            catch (Exception ex) { Debug.LogException(ex); return false; }
            return tasks.Count > 0;
        }

        public IReadOnlyList<string> SharpenBlockers
        {
            get
            {
                if (CurrentKnife == null) return s_NoStrings;
                try { return RepairModel.SharpenBlockers(CurrentKnife); }
                catch (Exception ex) { Debug.LogException(ex); return s_NoStrings; }
            }
        }

        /// <summary>Knife can go to sharpening</summary>
        public bool CanSharpenCurrent => CurrentKnife == null || CanSharpenKnife(CurrentKnife);

        /// <summary>Whether the given knife can go to sharpening</summary>
        private static bool CanSharpenKnife(KnifeState k)
        {
            if (k == null) return true;
            // If the check throws, the knife counts as sharpenable, so a failing repair model
            // never traps the player in Repair.
            try { return RepairModel.CanSharpen(k); }
            catch (Exception ex) { Debug.LogException(ex); return true; }
        }

        private void NotifyRepairBlocked()
        {
            var blockers = SharpenBlockers;
            if (blockers == null || blockers.Count == 0) return;
            RepairBlocked?.Invoke(blockers);
        }

        private void RaiseRepairStateChanged() => RepairStateChanged?.Invoke();

        /// <summary>Selects a repair task in the running repair stage</summary>
        public void SelectRepairTask(RepairKind kind, KnifePartKind part)
        {
            var r = Repair;
            if (r == null) return;
            try { r.SelectTask(kind, part); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        /// <summary>Buys an original part</summary>
        public bool BuyOriginalPart(KnifePartKind part)
        {
            if (Profile == null || CurrentKnife == null) return false;
            int before = Profile.Money;
            bool ok = false;
            try { ok = RepairModel.BuyOriginalPart(Profile, CurrentKnife, part); }
            catch (Exception ex) { Debug.LogException(ex); }
            return AfterPartAcquired(ok, before, part);
        }

        /// <summary>
        /// Makes a replacement part (costs material money)
        /// </summary>
        public bool MakeReplacementPart(KnifePartKind part)
        {
            if (Profile == null || CurrentKnife == null) return false;
            int before = Profile.Money;
            bool ok = false;
            try
            {
                ok = RepairModel.MakeReplacementPart(Profile, CurrentKnife, part, ReplacementCraftQuality);
            }
            catch (Exception ex) { Debug.LogException(ex); }
            return AfterPartAcquired(ok, before, part);
        }

        private bool AfterPartAcquired(bool ok, int moneyBefore, KnifePartKind part)
        {
            if (!ok) return false;
            // The repair model deducts the cost itself, so the spend is read back from the money
            // delta. For example, 250 before and 180 after gives 70. A zero or negative delta is
            // not counted as spending.
            int spent = moneyBefore - Profile.Money;
            if (spent > 0) SpentToday += spent;
            GameAudio.PlayOneShot("coin");

            Save();

            if (Phase == GamePhase.Repair)
                SelectRepairTask(RepairKind.ReplacePart, part);

            RaiseRepairStateChanged();
            return true;
        }

        /// <summary>Selects the cleaning tool and applies it to the running cleaning stage.</summary>
        public void SetCleaningTool(CleaningTool tool)
        {
            SelectedCleaningTool = tool;
            var c = Cleaning;
            if (c != null) c.Tool = tool;
        }

        /// <summary>
        /// Selects the stone and applies it to the running sharpening stage.
        /// </summary>
        public void SetStone(StoneKind stone)
        {
            SelectedStone = stone;
            var s = Sharpening;
            if (s != null) s.Stone = stone;
        }

        private CleaningTool ValidCleaningTool(CleaningTool wanted)
        {
            if (Profile == null || Profile.Tools == null) return wanted;
            var list = Profile.Tools.AvailableCleaningTools;
            if (list == null || list.Count == 0) return wanted;
            for (int i = 0; i < list.Count; i++)
                if (list[i] == wanted) return wanted;
            // If the wanted tool is not owned, the first owned one is used. A missing or empty
            // list keeps the wanted value unchanged.
            return list[0];
        }

        private StoneKind ValidStone(StoneKind wanted)
        {
            if (Profile == null || Profile.Tools == null) return wanted;
            var list = Profile.Tools.AvailableStones;
            if (list == null || list.Count == 0) return wanted;
            for (int i = 0; i < list.Count; i++)
                if (list[i] == wanted) return wanted;
            return list[0];
        }
        
        /// <summary>
        /// Stops the old stage and starts a new one for the current knife and view.
        /// </summary>
        private T StartStage<T>() where T : MonoBehaviour, IWorkStage
        {
            StopStage();
            // No stage is created without a view. If view creation failed, callers get null, and
            // StartTest then reports failure.
            if (CurrentKnife == null || CurrentView == null) return null;
            if (m_StagesRoot == null) m_StagesRoot = new GameObject("Stages");
            // Stages are components on the shared Stages object. StopStage above guarantees that
            // only one exists at a time.
            var stage = m_StagesRoot.AddComponent<T>();
            m_Stage = stage;
            m_StageBehaviour = stage;
            stage.CutHappened += OnStageCut;
            var ctx = new StageContext
            {
                Profile = Profile, Knife = CurrentKnife, View = CurrentView,
                Bench = Bench, Rng = m_Rng,
            };
            // An exception in Begin is logged, but the stage stays current so StopStage can still
            // end and destroy it.
            try { stage.Begin(ctx); }
            catch (Exception ex) { Debug.LogException(ex); }
            // A stage started while paused or with input suspended starts disabled.
            UpdateStageEnabled();
            return stage;
        }

        private void StopStage()
        {
            m_RunningTest = null;
            m_TestLinger = -1f;
            if (m_Stage == null) return;
            var current = m_Stage;
            var behaviour = m_StageBehaviour;
            // The fields are cleared before End runs, so anything End triggers sees no current
            // stage.
            m_Stage = null;
            m_StageBehaviour = null;
            current.CutHappened -= OnStageCut;
            try { current.End(); }
            catch (Exception ex) { Debug.LogException(ex); }
            if (behaviour != null) Destroy(behaviour);
            StopWorkLoops();
        }

        /// <summary>
        /// Plays the cut feedback; a DayOver outcome ends the day
        /// </summary>
        private void OnStageCut(CutOutcome outcome)
        {
            if (outcome == CutOutcome.None) return;
            try { CutFeedback.Play(Bench, outcome); } catch (Exception ex) { Debug.LogException(ex); }
            CutOccurred?.Invoke(outcome);
            // A DayOver outcome is not acted on here. Update moves to the summary on its next frame
            // while a work phase is current.
            if (outcome == CutOutcome.DayOver) m_PendingDayEnd = true;
        }

        /// <summary>
        /// Whether this kind of test can be started now
        /// </summary>
        public bool CanStartTest(SharpnessTestKind kind)
        {
            if (Phase != GamePhase.Testing || TestRunning || Profile == null) return false;
            try { return SharpnessTests.IsUnlocked(kind, Profile); }
            catch (Exception ex) { Debug.LogException(ex); return false; }
        }

        /// <summary>
        /// Starts a sharpness test; only one test runs at a time
        /// </summary>
        public bool StartTest(SharpnessTestKind kind)
        {
            if (!CanStartTest(kind)) return false;
            LastTestResult = null;
            // Every kind other than Paper runs the tomato stage.
            IWorkStage stage = kind == SharpnessTestKind.Paper
                ? (IWorkStage)StartStage<PaperTestStage>()
                : StartStage<TomatoTestStage>();
            if (stage == null) return false;
            m_RunningTest = kind;
            m_TestLinger = -1f;
            return true;
        }

        /// <summary>
        /// Ends the running test early and puts the knife back
        /// </summary>
        public void CancelTest()
        {
            if (!TestRunning) return;
            StopStage();
            PlaceAtRest();
            ShowOpen(false);
            TestFinished?.Invoke();
        }

        /// <summary>
        /// Checks the test stage for a result each frame, then lingers before finishing the test
        /// </summary>
        private void UpdateTest()
        {
            // m_TestLinger below zero means still waiting for the stage's result. Once a result
            // arrives, it holds for TestResultLinger seconds before the stage is torn down.
            if (m_TestLinger < 0f)
            {
                TestResult? result = null;
                if (m_Stage is PaperTestStage paper) result = paper.Result;
                if (m_Stage is TomatoTestStage tomato) result = tomato.Result;
                if (result == null) return;

                var kind = m_RunningTest.Value;
                LastTestResult = result;
                LastTestKind = kind;
                // A new test result can change the rating, so any earlier rating is discarded and
                // re-evaluated on entering Rating or Auction.
                HasRating = false;                      // rating has to be evaluated again
                if (result.Value.Passed && CurrentKnife != null)
                {
                    if (CurrentKnife.PassedTests == null) CurrentKnife.PassedTests = new List<SharpnessTestKind>();
                    // Each kind of passed test is recorded once, however often it is repeated.
                    if (!CurrentKnife.PassedTests.Contains(kind)) CurrentKnife.PassedTests.Add(kind);
                }
                m_TestLinger = TestResultLinger;
                return;
            }
            // Unscaled time is used, but Update returns early while paused, so the linger does not
            // run down behind the pause menu.
            m_TestLinger -= Time.unscaledDeltaTime;
            if (m_TestLinger > 0f) return;
            StopStage();
            PlaceAtRest();
            ShowOpen(false);
            TestFinished?.Invoke();
        }

        /// <summary>
        /// Rates the current knife with the player's current tools
        /// </summary>
        private void EvaluateRating()
        {
            if (CurrentKnife == null || Profile == null) return;
            try
            {
                LastRating = Rating.Evaluate(CurrentKnife, Profile.Tools);
                HasRating = true;
            }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        /// <summary>
        /// Suggested starting price for the auction.
        /// </summary>
        public int GetSuggestedPrice()
        {
            if (CurrentKnife == null) return 0;
            if (!HasRating) EvaluateRating();
            try
            {
                // The probe auction uses a starting price of 1 and its own Random seeded from the
                // knife. The suggestion is then repeatable per knife and does not advance m_Rng,
                // which real auctions use.
                var probe = new Auction(CurrentKnife, LastRating, 1, new System.Random(CurrentKnife.Seed));
                if (probe.SuggestedPrice > 0) return probe.SuggestedPrice;
            }
            catch (Exception ex) { Debug.LogException(ex); }
            // Fallback when no suggestion is available
            var def = CurrentKnife.Definition;
            int basePrice = def != null ? def.BasePrice : 100;
            // Fallback price is the base price times the quality multiplier, with the multiplier
            // floored at 0.3 and the price floored at 10. For example, base 100 with multiplier
            // 0.2 gives 100 * 0.3 = 30.
            return Mathf.Max(10, Mathf.RoundToInt(basePrice * Mathf.Max(0.3f, LastRating.QualityMultiplier)));
        }

        /// <summary>Creates an auction (see Auction) for the current knife and rating</summary>
        public Auction CreateAuction(int startingPrice)
        {
            if (CurrentKnife == null) return null;
            if (!HasRating) EvaluateRating();
            // A negative starting price is clamped to 0.
            return new Auction(CurrentKnife, LastRating, Mathf.Max(0, startingPrice), m_Rng);
        }

        /// <summary>
        /// Applies the auction result to money and inventory.
        /// Returns whether the knife was sold.
        /// </summary>
        public bool CompleteAuction(Auction auction, out int moneyChange)
        {
            moneyChange = 0;
            if (auction == null || Profile == null) return false;
            var knife = CurrentKnife;
            int before = Profile.Money;
            try { auction.ApplyResult(Profile); }
            catch (Exception ex) { Debug.LogException(ex); }
            moneyChange = Profile.Money - before;
            // ApplyResult owns removing the knife, so a sale is detected by the knife no longer
            // being in the inventory rather than by the money change.
            bool sold = knife != null && !InInventory(knife);
            if (sold)
            {
                SoldToday++;
                // Only gains count as earnings.
                if (moneyChange > 0) EarnedToday += moneyChange;
                // Your knife is sold so you don't need a before snapshot
                if (m_Before.TryGetValue(knife, out var t))
                {
                    m_Before.Remove(knife);
                    if (t != null) Destroy(t);
                }
            }
            Save();                       // save right away, as on every change
            return sold;
        }
        
        /// <summary>Leave the auction. toShop = go to the Shop, otherwise market</summary>
        public void LeaveAuction(bool toShop)
        {
            // The auction uses up time, so the day may have ended while it was open.
            if (Profile != null && Profile.Day != null && Profile.Day.IsOver)
            {
                Go(GamePhase.DaySummary);
                return;
            }
            Go(toShop ? GamePhase.Shop : GamePhase.Market);
        }

        /// <summary>
        /// Shop purchase. Deducts money, shows the tools on the bench and saves
        /// </summary>
        public bool BuyShopItem(ShopItemId id)
        {
            if (Profile == null) return false;
            int before = Profile.Money;
            bool ok = false;
            try { ok = Shop.TryBuy(Profile, id); }
            catch (Exception ex) { Debug.LogException(ex); }
            if (!ok) return false;
            int spent = before - Profile.Money;
            if (spent > 0) SpentToday += spent;
            GameAudio.PlayOneShot("coin");
            if (Bench != null && Profile.Tools != null) Bench.ShowTools(Profile.Tools);
            Save();
            return true;
        }

        /// <summary>
        /// End the day early: go to the Summary right away and record the early end.
        /// </summary>
        public void EndDayNow()
        {
            if (Profile == null || Profile.Day == null) return;
            m_EndedEarly = true;
            // With no minutes left, the day counts as over, so later work requests also go to the
            // summary.
            Profile.Day.MinutesLeft = 0f;          // generate a day-end state
            Go(GamePhase.DaySummary);
        }

        /// <summary>
        /// Advance from the day end to the next day: reset the daily records and time
        /// and move to the flea market.
        /// </summary>
        public void NextDay()
        {
            if (Profile == null || Profile.Day == null) return;
            var d = Profile.Day;
            d.DayNumber++;
            d.MinutesLeft = DayMinutes;
            d.Cuts = 0; d.GloveUsed = false; d.TremorSecondsLeft = 0f;
            SoldToday = 0; EarnedToday = 0; SpentToday = 0;
            m_EndedEarly = false;
            m_Offers = null;
            Go(GamePhase.Market);
        }
        
        /// <summary>
        /// Pause / unpause.
        /// </summary>
        public void SetPaused(bool paused)
        {
            if (Paused == paused) return;
            Paused = paused;
            // Pausing stops scaled time, which freezes the day clock too.
            Time.timeScale = paused ? 0f : 1f;

            UpdateStageEnabled(); // stop the stage while paused

            // Loops are only silenced on pause. Nothing here restores them on resume.
            if (paused) StopWorkLoops(); 
        }

        /// <summary>
        /// Suspends stage input, e.g. while a tutorial drives the tools.
        /// </summary>
        public void SetStageInputSuspended(bool suspended)
        {
            if (m_InputSuspended == suspended) return;
            m_InputSuspended = suspended;
            UpdateStageEnabled();
        }

        /// <summary>
        /// Enables the current stage script only when neither paused nor input-suspended.
        /// </summary>
        private void UpdateStageEnabled()
        {
            if (m_StageBehaviour == null) return;
            bool shouldEnable = !Paused && !m_InputSuspended;
            if (m_StageBehaviour.enabled != shouldEnable) m_StageBehaviour.enabled = shouldEnable;
        }

        /// <summary>
        /// Stops the work sound loops by setting their volume to 0.
        /// </summary>
        private static void StopWorkLoops()
        {
            for (int i = 0; i < s_WorkLoops.Length; i++)
            {
                try { GameAudio.SetLoop(s_WorkLoops[i], 0f); } catch (Exception) { }
            }
        }
        
        // View management

        private void EnsureView()
        {
            if (CurrentKnife == null) return;
            // The view is reused only while it still shows this knife state. Otherwise it is
            // rebuilt.
            if (CurrentView != null && CurrentView.State == CurrentKnife) return;
            DestroyView();
            try
            {
                CurrentView = KnifeView.Create(CurrentKnife);
                PlaceAtRest();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                CurrentView = null;
            }
        }
        
        /// <summary>
        /// Destroys the current knife model
        /// </summary>
        private void DestroyView()
        {
            if (CurrentView != null) Destroy(CurrentView.gameObject);
            CurrentView = null;
        }

        /// <summary>
        /// Each frame positions the knife in view during the auction and between tests.
        /// </summary>
        private void PresentKnife()
        {
            // Presentation runs only during the auction and during testing while no test is
            // running. Otherwise the stages own the knife's pose.
            if (Phase != GamePhase.Auction && !(Phase == GamePhase.Testing && !TestRunning)) return;
            if (CurrentView == null || Bench == null || Bench.Camera == null) return;
            var cam = Bench.Camera;
            Pose basePose = Bench.ViewPose;
            Pose inspectPose = CurrentView.InspectPose(basePose, cam.fieldOfView, cam.aspect, BladeSide.Left, 0.34f);
            // Offset within the camera's view at the knife's depth.
            float depth = Vector3.Dot(inspectPose.position - basePose.position, basePose.rotation * Vector3.forward);
            float halfV = depth * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfH = halfV * cam.aspect;
            Vector3 offset = Phase == GamePhase.Auction
                ? basePose.rotation * new Vector3(-0.30f * halfH, 0.05f * halfV, 0f)   // left
                : basePose.rotation * new Vector3(0.05f * halfH, 0.42f * halfV, 0f);   // up
            CurrentView.SetPoseTarget(inspectPose.position + offset, inspectPose.rotation, 6f);
        }

        
        /// <summary>Place knife back to original location.</summary>
        private void PlaceAtRest()
        {
            if (CurrentView == null || Bench == null || Bench.KnifeRest == null) return;
            CurrentView.transform.SetPositionAndRotation(Bench.KnifeRest.position, Bench.KnifeRest.rotation);
        }

        /// <summary>Shows how far the knife is open; immediate skips the animation.</summary>
        private void ShowOpen(bool immediate)
        {
            if (CurrentView == null || CurrentKnife == null) return;
            try { CurrentView.SetOpen(RepairModel.Open01(CurrentKnife), !immediate); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        private void EnsureBeforeSnapshot()
        {
            if (CurrentKnife == null) return;
            // One before-snapshot is kept per knife, taken the first time it enters cleaning,
            // repair or sharpening, and reused on later visits.
            if (m_Before.ContainsKey(CurrentKnife)) return;                                
            var t = Capture();
            if (t != null) m_Before[CurrentKnife] = t;
        }
  
        /// <summary>
        /// Captures a snapshot of the current knife at rest.
        /// </summary>
        private Texture2D Capture()
        {
            if (CurrentView == null || Bench == null || Bench.Camera == null) return null;
            // Snapshots are always taken from the rest pose, so before and after images share the
            // same framing.
            PlaceAtRest();
            try { CurrentView.Refresh(); return CurrentView.CaptureSnapshot(Bench.Camera, 1100, 502); }
            catch (Exception ex) { Debug.LogException(ex); return null; }
        }

        /// <summary>
        /// Saves to persistentDataPath via a temporary file that then replaces the save. Errors are logged and ignored.
        /// </summary>
        public void Save()
        {
            if (Profile == null) return;
            try
            {
                Profile.Language = Loc.Language;
                string json = SaveSystem.ToJson(Profile);
                string path = SavePath;
                string tmp = path + ".tmp";
                // Writing to a temporary file first means a failed write never truncates the
                // existing save. File.Move throws if the target exists, so the old save is deleted
                // before the move. A failure between the delete and the move leaves only the .tmp
                // file, and HasSave then reports false. UTF8Encoding(false) writes no byte-order
                // mark.
                File.WriteAllText(tmp, json, new UTF8Encoding(false));
                if (File.Exists(path)) File.Delete(path);
                File.Move(tmp, path);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Save failed: " + ex.Message);
            }
        }
    }
}
