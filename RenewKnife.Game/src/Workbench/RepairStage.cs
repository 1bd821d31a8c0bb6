/*
 * Runs the interactive repair step of a knife workbench in Unity. Each frame it reads the mouse
 * and sends input to one handler for the selected repair kind: oiling and dragging a folding
 * mechanism, hammering rivets or a bent tip, gluing a handle crack, or seating a spare part taken
 * from a tray. Each handler turns a finished gesture into a RepairModel call that changes the
 * shared KnifeState, then refreshes or rebuilds the view. A hash of the task list is kept so that
 * TaskChanged fires only when the list really changes or a change is forced. Begin builds the
 * props and picks a starting task, End hands the knife back to the bench, and the Busy flag and
 * CancelGestures keep to one gesture at a time.
 */
using System;
using System.Collections.Generic;
using RenewKnife.Core;
using RenewKnife.Game.KnifeModel;
using RenewKnife.Game.Audio;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Random = System.Random;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// Nothing does any work until Begin receives a context with a View and a Bench. Until then
    /// "active" stays false, and every public entry point either returns early or only stores the
    /// selection.
    /// </summary>
    public sealed class RepairStage : MonoBehaviour, IWorkStage
    {
        /// <summary>
        /// Seconds for the charge meter to rise from 0 to 1. It then falls back to 0 over the same
        /// time, so one full up-and-down cycle takes 2.4 s.
        /// </summary>
        public const float HammerChargeSeconds = 1.2f;
        /// <summary>
        /// Pick radius in pixels is this fraction of the screen height, never less than 12 px. For
        /// example, a 1080 px screen gives 48.6 px.
        /// </summary>
        public const float AimScreenFraction = 0.045f;
        /// <summary>
        /// Holding on the pivot pours the first drop at once, because oilTimer starts at 0. Later
        /// drops come every 0.35 s, so one second of holding gives three drops, at about 0, 0.35
        /// and 0.70 s.
        /// </summary>
        public const float OilDropInterval = 0.35f;
        /// <summary>
        /// Amount of oil requested from RepairModel.ApplyOil for each drop.
        /// </summary>
        public const float OilPerDrop = 0.08f;
        /// <summary>
        /// Degrees of drag past the mechanism's open limit that give a force01 of 1. Dragging 17.5°
        /// past the limit gives 0.5.
        /// </summary>
        public const float StrainDegreesFull = 35f;
        /// <summary>
        /// Travel a swing needs before a change of drag direction commits it as a separate swing.
        /// </summary>
        public const float SwingMinDegrees = 3f;
        /// <summary>
        /// Exponential follow rate per second for a loose joint. In a 1/60 s frame the blade closes
        /// about 21% of the gap to the pointer; at FollowSeized it closes only about 4%.
        /// </summary>
        public const float FollowFree = 14f;
        public const float FollowSeized = 2.5f;
        /// <summary>
        /// Glue offered per second while the button is held over the crack. GlueStep receives
        /// GlueRate times the frame time.
        /// </summary>
        public const float GlueRate = 0.3f;
        /// <summary>
        /// The crack distance returned by CrackAlongAt must be below this before any glue is
        /// applied.
        /// </summary>
        public const float GlueAimMetres = 0.0045f;
        /// <summary>
        /// Positional seating is full within this distance of the seat and falls linearly to zero
        /// over SeatFalloffMetres more. So it is 1 at 0.8 mm and 0 at 10.8 mm.
        /// </summary>
        public const float SeatCloseMetres = 0.0008f;
        public const float SeatFalloffMetres = 0.01f;
        /// <summary>
        /// Releasing a held part farther than this from its seat puts it back instead of fitting
        /// it.
        /// </summary>
        public const float SeatFarMetres = 0.025f;
        /// <summary>
        /// Inside this radius the dragged part is pulled toward the seat, and it is drawn lower
        /// over the knife.
        /// </summary>
        public const float SeatMagnetMetres = 0.012f;
        /// <summary>
        /// Twist from the seat angle at which the rotational share of seating reaches zero.
        /// </summary>
        public const float PartAlignToleranceDeg = 30f;
        /// <summary>
        /// Each scroll notch turns the held part by this many degrees; with Shift held it turns by
        /// PartTurnFineDeg.
        /// </summary>
        public const float PartTurnStepDeg = 6f;
        public const float PartTurnFineDeg = 1.5f;
        /// <summary>
        /// How long a status message stays visible through StatusKey.
        /// </summary>
        public const float StatusSeconds = 5f;

        /// <summary>
        /// Time for the hammer to drop from its raised angle to the strike pose.
        /// </summary>
        const float StrikeAnimSeconds = 0.07f;

        StageContext ctx;
        /// <summary>
        /// Set only by Begin when the context is usable, and cleared by End.
        /// </summary>
        bool active;

        /// <summary>
        /// A null value means examining, where no repair tool reacts to clicks.
        /// </summary>
        RepairKind? activeKind;
        KnifePartKind activePart;
        BladeSide faceUp;
        /// <summary>
        /// Index of the rivet under the pointer, or -1 when no rivet is aimed at or the task is not
        /// rivet work.
        /// </summary>
        int activeRivet = -1;
        /// <summary>
        /// Pose last sent to the view by PlaceKnife. KnifeWorld and the tray layout read it, so it
        /// is the destination pose even while the view is still easing toward it.
        /// </summary>
        Pose knifePose;
        /// <summary>
        /// Shared meter in the range 0 to 1. It shows hammer charge or swing strain, and decays
        /// toward 0 at 3 per second when neither gesture runs.
        /// </summary>
        float force01;

        /// <summary>
        /// Last seating score worked out by DriveHeldPart, in the range 0 to 1.
        /// </summary>
        float partSeating;

        string statusKey;
        /// <summary>
        /// Starts far in the past so that StatusKey reports nothing before the first Status call.
        /// </summary>
        float statusTime = -100f;

        /// <summary>
        /// Hash of the task list at the last TaskChanged. lastSignatureCheck limits polling to
        /// every half second.
        /// </summary>
        int taskSignature;
        float lastSignatureCheck;

        /// <summary>
        /// Props are built per Begin. Everything except the two sight bars sits under "root", so
        /// destroying root removes it.
        /// </summary>
        GameObject root, board, tray, hammer, oilHolder, glueHolder, oilSheen, sightRef, sightTip;
        Transform benchBlock;
        Material sightRefMat, sightBadMat, sightGoodMat, oilMat;
        /// <summary>
        /// Oil drops in flight; UpdateDrops moves them and removes them when they land.
        /// </summary>
        readonly List<OilDrop> drops = new List<OilDrop>();
        /// <summary>
        /// T runs from 0 to 1 over 0.22 s as the drop falls from From to To.
        /// </summary>
        sealed class OilDrop { public GameObject Go; public Vector3 From, To; public float T; }

        readonly List<TrayItem> trayItems = new List<TrayItem>();
        /// <summary>
        /// CenterWorld is the part's geometric centre on the tray, and it is the point used when
        /// picking the part with the pointer.
        /// </summary>
        sealed class TrayItem { public KnifePartKind Kind; public GameObject Go; public Vector3 CenterWorld; }
        /// <summary>
        /// Hash of the parts' acquired and fitted flags at the last tray build. The tray is rebuilt
        /// only when this hash changes or a rebuild is forced.
        /// </summary>
        int traySignature = int.MinValue;

        bool charging;
        /// <summary>
        /// Seconds the button has been held in the current hammer charge.
        /// </summary>
        float chargeT;
        /// <summary>
        /// Time left in the strike animation. strikeFromDeg is the raised angle it starts from.
        /// </summary>
        float strikeAnim;
        float strikeFromDeg;
        /// <summary>
        /// World point the hammer head is posed over, set every frame by UpdateHammer.
        /// </summary>
        Vector3 hammerTarget;

        bool oiling;

        bool swinging;
        /// <summary>
        /// Countdown to the next oil drop while oiling.
        /// </summary>
        float oilTimer;
        /// <summary>
        /// Opening fraction the swing is driving, from 0 for closed up to the mechanism limit.
        /// </summary>
        float swingOpen;
        /// <summary>
        /// Difference between the blade angle and the pointer angle at grab time, so the blade does
        /// not jump to the pointer.
        /// </summary>
        float grabOffsetDeg;
        float lastMouseDeg;
        /// <summary>
        /// Unwrapped pointer angle, built up frame by frame so that crossing ±180° does not jump by
        /// 360°.
        /// </summary>
        float accMouseDeg;
        /// <summary>
        /// Degrees of blade travel and peak strain in the current swing. CompleteSwing hands both
        /// to the model and resets them.
        /// </summary>
        float swingTravelDeg;
        float swingPeak;
        /// <summary>
        /// Last movement direction of the blade: 1 for opening, -1 for closing, 0 before any
        /// movement.
        /// </summary>
        int swingDir;

        bool gluing;
        /// <summary>
        /// Set once the crack reaches the done level, so the "glued" status and the forced task
        /// event happen only once.
        /// </summary>
        bool glueDoneShown;

        bool holdingPart;
        KnifePartKind heldKind;
        /// <summary>
        /// True when the held part was lifted off the knife rather than taken from the tray.
        /// </summary>
        bool heldWasFitted;
        /// <summary>
        /// Twist of the held part about the vertical, kept in the range -180° to 180°. Zero lines
        /// it up with the seat.
        /// </summary>
        float heldAngle;
        /// <summary>
        /// Horizontal distance of the held part from its seat. It starts at 1 m so that a stale
        /// value never counts as near.
        /// </summary>
        float heldDist = 1f;
        GameObject heldGo;

        public string TitleKey { get { return "stage.repair.title"; } }
        public RepairKind? ActiveKind { get { return activeKind; } }
        public KnifePartKind ActivePart { get { return activePart; } }
        public float Force01 { get { return force01; } }
        /// <summary>
        /// Advised force ceiling for the active task, taken from RepairModel. It is 1 when no knife
        /// or task is set, or when the task has no ceiling.
        /// </summary>
        public float SafeForce01
        {
            get
            {
                KnifeState k = Knife;
                if (k == null || !activeKind.HasValue) return 1f;
                switch (activeKind.Value)
                {
                    case RepairKind.FreeMechanism:
                        return Mathf.Clamp01(RepairModel.SafeJointForce(k));
                    case RepairKind.TightenRivets:
                        return Mathf.Clamp01(RepairModel.SafeTapForce(k.Definition.HandleMaterial));
                    case RepairKind.StraightenTip:
                        return RepairModel.SnapForce;
                    default:
                        return 1f;
                }
            }
        }
        /// <summary>
        /// Reads as fully open when there is no view.
        /// </summary>
        public float Open01 { get { return ctx != null && ctx.View != null ? ctx.View.Open01 : 1f; } }
        public float TipBendDeg { get { return RepairModel.TipBendDegrees(Knife); } }
        /// <summary>
        /// Reports -1 outside rivet work, even if a stale rivet index is still stored.
        /// </summary>
        public int ActiveRivet { get { return activeKind == RepairKind.TightenRivets ? activeRivet : -1; } }
        /// <summary>
        /// Reports 0 whenever no part is held.
        /// </summary>
        public float PartSeating01 { get { return holdingPart ? partSeating : 0f; } }

        /// <summary>
        /// Returns the last status key for StatusSeconds after it was set, and null after that.
        /// </summary>
        public string StatusKey
        {
            get
            {
                return statusKey != null && Time.time - statusTime < StatusSeconds ? statusKey : null;
            }
        }

        /// <summary>
        /// Hint key for the active task. The mechanism hint depends on whether the knife is
        /// automatic, and the part hint says when the part is neither acquired nor fitted.
        /// </summary>
        public string HintKey
        {
            get
            {
                if (!activeKind.HasValue) return "bench.hint.repair.select";
                KnifeState k = Knife;
                switch (activeKind.Value)
                {
                    case RepairKind.CleanHandle: return "bench.hint.repair.cleanhandle";
                    case RepairKind.FreeMechanism: return k != null && k.Definition.Automatic ? "bench.hint.repair.mechanism_auto" : "bench.hint.repair.mechanism";
                    case RepairKind.TightenRivets: return "bench.hint.repair.rivets";
                    case RepairKind.GlueCrack: return "bench.hint.repair.crack";
                    case RepairKind.StraightenTip: return "bench.hint.repair.tip";
                    case RepairKind.ReplacePart:
                        PartState ps = k != null ? k.GetPart(activePart) : null;
                        return ps == null || (!ps.Acquired && !ps.Fitted) ? "bench.hint.repair.part_none" : "bench.hint.repair.part";
                    default: return "bench.hint.repair.select";
                }
            }
        }
        /// <summary>
        /// Finishing is allowed whenever the stage is running; there is no task-completion check.
        /// </summary>
        public bool CanFinish { get { return active; } }

        public event Action<CutOutcome> CutHappened;
        /// <summary>
        /// Raised only through RaiseTaskChanged, which logs any exception a handler throws instead
        /// of letting it reach the stage.
        /// </summary>
        public event Action TaskChanged;

        public bool IsActive { get { return active; } }
        public BladeSide FaceUp { get { return faceUp; } }
        public bool IsCharging { get { return charging; } }
        public bool IsSwinging { get { return swinging; } }
        public bool IsHoldingPart { get { return holdingPart; } }

        // ---------------------------------------------------------------
        // UI side
        // ---------------------------------------------------------------

        public void SelectTask(RepairKind kind, KnifePartKind part)
        {
            // Ends any gesture first. A swing in progress is committed to the model, and a held
            // part goes back to its seat or tray.
            CancelGestures();
            activeKind = kind;
            // Rivet work always addresses the Rivet part, whatever part was passed.
            activePart = kind == RepairKind.TightenRivets ? KnifePartKind.Rivet : part;
            // do not pop the discovery bark for a knife already mended before arrival
            glueDoneShown = Knife != null && Knife.CrackGlued >= RepairModel.CrackGlueDone;
            // Before Begin only the selection is stored; placement, framing and props wait for
            // Begin.
            if (!active) return;
            // The tip is hammered with the blade fully open, so a folding knife is jumped open
            // without smoothing.
            if (kind == RepairKind.StraightenTip && ctx.View != null && ctx.View.IsFolding)
                ctx.View.SetOpen(1f, smooth: false);
            // The bend's sign picks the face to hammer: positive puts the right face up, negative
            // the left. A bend of 0.001 or less keeps the current face.
            if (kind == RepairKind.StraightenTip && Knife != null && Mathf.Abs(Knife.TipBend) > 0.001f)
                faceUp = Knife.TipBend > 0f ? BladeSide.Right : BladeSide.Left;
            // PlaceKnife must come before Frame, because Frame reads the new knifePose through
            // KnifeWorld.
            PlaceKnife(immediate: false);
            Frame();
            UpdatePropVisibility();
        }

        /// <summary>
        /// Returns to examining, with no tool active and the camera framing the whole knife.
        /// </summary>
        public void ClearTask()
        {
            CancelGestures();
            activeKind = null;
            activePart = default(KnifePartKind);
            if (!active) return;
            PlaceKnife(immediate: false);
            Frame();
            UpdatePropVisibility();
        }

        /// <summary>
        /// Ignored during any gesture, because aim points, rivet heads and the strike face all
        /// depend on which side faces up.
        /// </summary>
        public void Flip()
        {
            if (!active || Busy) return;
            faceUp = faceUp == BladeSide.Right ? BladeSide.Left : BladeSide.Right;
            PlaceKnife(immediate: false);
            Frame();
        }

        // ---------------------------------------------------------------
        // Debug hooks
        // ---------------------------------------------------------------

        public string DevOil(float amount)
        {
            // Debug hooks drive the same paths as mouse input and return a short report. They
            // return "inactive" before Begin.
            if (!active) return "inactive";
            DoOil(amount);
            KnifeState k = Knife;
            // Without the oil tool, DoOil only sets the "need oil" status, and the oil level is
            // reported unchanged.
            return Report() + " oil=" + (k != null ? k.PivotOil.ToString("0.00") : "-");
        }

        /// <summary>
        /// Replays a swing without the mouse: it moves the opening by the given degrees, then
        /// commits the travel and strain as one swing.
        /// </summary>
        public string DevSwing(float degrees, float force01)
        {
            if (!active || ctx.View == null) return "inactive";
            CancelGestures();
            KnifeView view = ctx.View;
            KnifeState k = Knife;
            float range = view.SwingRangeDeg;
            float limit = view.MechanismOpenLimit;
            if (range > 0.01f)
            {
                float step = Mathf.Max(0f, degrees) / range;
                float open = view.Open01;
                // Opens if that stays within the limit, otherwise closes by the same step. For
                // example, with a 180° range, 36° gives a step of 0.2; from 0.9 with limit 1 that
                // would pass the limit, so the opening becomes 0.7.
                float next = open + step <= limit + 0.0001f ? open + step : Mathf.Max(0f, open - step);
                view.SetOpenForced(Mathf.Clamp(next, 0f, limit), false);
            }
            // These accumulators are what CompleteSwing reads and then clears.
            swingTravelDeg = Mathf.Max(0f, degrees);
            swingPeak = Mathf.Clamp01(force01);
            CompleteSwing();
            return Report() + " stiff=" + (k != null ? k.MechanismStiffness.ToString("0.000") : "-")
                   + " open=" + view.MechanismOpenLimit.ToString("0.00");
        }

        /// <summary>
        /// The bounds check only decides what is printed; StrikeRivet handles a bad index through
        /// the model's Invalid result.
        /// </summary>
        public string DevTapRivet(int rivet, float force01)
        {
            if (!active) return "inactive";
            CancelGestures();
            StrikeRivet(rivet, force01);
            KnifeState k = Knife;
            string loose = k != null && k.RivetLooseness != null && rivet >= 0 && rivet < k.RivetLooseness.Length
                ? k.RivetLooseness[rivet].ToString("0.000") : "-";
            return Report() + " loose=" + loose + " crack=" + (k != null ? k.ScaleCrack.ToString("0.00") : "-");
        }

        public string DevTapTip(float force01)
        {
            if (!active) return "inactive";
            CancelGestures();
            StrikeTip(force01);
            KnifeState k = Knife;
            return Report() + " bend=" + (k != null ? k.TipBend.ToString("0.000") : "-")
                   + " snapped=" + (k != null && k.TipSnapped).ToString();
        }

        /// <summary>
        /// Applies glue at the first unglued point along the crack, one spot after another. It
        /// stops when the amount is spent, when a step uses nothing (no kit or no room left), or
        /// after 64 steps.
        /// </summary>
        public string DevGlue(float amount)
        {
            if (!active || ctx.View == null) return "inactive";
            CancelGestures();
            float left = Mathf.Max(0f, amount);
            // The 1e-5 floor matches the smallest step GlueStep accepts, so the loop does not spin
            // on crumbs.
            for (int i = 0; i < 64 && left > 1e-5f; i++)
            {
                float along = ctx.View.FirstUngluedAlong();
                float used = GlueStep(along, left);
                if (used <= 0f) break;
                left -= used;
            }
            KnifeState k = Knife;
            return Report() + " glued=" + (k != null ? k.CrackGlued.ToString("0.00") : "-");
        }

        /// <summary>
        /// Fits the part at the given seating without a drag. The report shows the model's quality,
        /// or -1 when the part could not be fitted.
        /// </summary>
        public string DevFitPart(KnifePartKind part, float seating01)
        {
            if (!active) return "inactive";
            CancelGestures();
            float q = FitHeldPart(part, seating01);
            return Report() + " fit=" + q.ToString("0.00");
        }

        public string DevPressButton()
        {
            if (!active) return "inactive";
            PressSwitchButton();
            return Report() + " open=" + Open01.ToString("0.00");
        }

        /// <summary>
        /// Shows only a status set in the last half second, which in practice is the one the debug
        /// call just produced.
        /// </summary>
        string Report()
        {
            return statusKey != null && Time.time - statusTime < 0.5f ? statusKey : "-";
        }

        /// <summary>
        /// Prefers the context's own knife state and falls back to the view's state. It is null
        /// when there is no context.
        /// </summary>
        KnifeState Knife
        {
            get
            {
                if (ctx == null) return null;
                if (ctx.Knife != null) return ctx.Knife;
                return ctx.View != null ? ctx.View.State : null;
            }
        }

        ToolSet Tools { get { return ctx != null && ctx.Profile != null ? ctx.Profile.Tools : null; } }

        /// <summary>
        /// True while any gesture runs. New clicks, flips and tray pickups are refused until it
        /// ends.
        /// </summary>
        bool Busy { get { return charging || swinging || holdingPart || gluing || oiling; } }

        // ---------------------------------------------------------------
        // IWorkStage
        // ---------------------------------------------------------------

        public void Begin(StageContext context)
        {
            // The context is stored even when it is unusable, but then the stage stays inactive.
            ctx = context;
            if (ctx == null || ctx.View == null || ctx.Bench == null) { active = false; return; }
            active = true;
            ToolSet tools = Tools;
            // The bench is synced to the profile's current day and tools before any tool props are
            // shown.
            ctx.Bench.SyncDay(ctx.Profile != null ? ctx.Profile.Day : null, tools);
            ctx.Bench.ShowTools(tools);
            // The bench hand is hidden because the stage poses its own tool props at the pointer.
            ctx.Bench.Hand.Visible = false;

            // Each Begin starts with the right face up, no strain and no status message.
            faceUp = BladeSide.Right;
            force01 = 0f;
            statusKey = null;
            // Props must exist before PlaceKnife, which needs the board, and before RebuildTray,
            // which needs the tray.
            BuildProps();

            // Starts on the first unfinished task in RepairModel's order that is not handle
            // cleaning. If none is left, the stage starts in examining mode.
            activeKind = null;
            activePart = default(KnifePartKind);
            {
                KnifeState k0 = Knife;
                if (k0 != null)
                {
                    List<RepairTask> t0 = RepairModel.Tasks(k0);
                    for (int i = 0; i < t0.Count; i++)
                        if (!t0[i].Done && t0[i].Kind != RepairKind.CleanHandle)
                        {
                            activeKind = t0[i].Kind;
                            // Rivet tasks always target the Rivet part, as in SelectTask.
                            activePart = t0[i].Kind == RepairKind.TightenRivets ? KnifePartKind.Rivet : t0[i].Part;
                            break;
                        }
                    // A crack already glued before the stage began does not trigger the "glued"
                    // status again.
                    glueDoneShown = k0.CrackGlued >= RepairModel.CrackGlueDone;
                }
            }
            // Same fully-open requirement as in SelectTask when the starting task is the tip.
            if (activeKind == RepairKind.StraightenTip && ctx.View.IsFolding)
                ctx.View.SetOpen(1f, smooth: false);

            // Takes the baseline hash now so the first half-second poll does not fire TaskChanged
            // for a list that has not changed.
            taskSignature = TaskSignature();
            PlaceKnife(immediate: false);
            Frame();
            UpdatePropVisibility();
            // Forced build, because the hash from an earlier session may match while the tray
            // objects were destroyed.
            RebuildTray(force: true);
            ctx.View.Refresh();
        }

        public void End()
        {
            // Safe to call twice; the second call does nothing.
            if (!active) return;
            CancelGestures();
            active = false;
            // Silences the creak loop, which DriveSwing may have left playing.
            GameAudio.SetLoop("joint_creak", 0f, 1f);
            if (ctx != null && ctx.Bench != null)
            {
                ctx.Bench.SetToolInUse(ShopItemId.Oil, false);
                ctx.Bench.SetToolInUse(ShopItemId.Hammer, false);
                ctx.Bench.SetToolInUse(ShopItemId.RivetKit, false);
                ctx.Bench.FocusOn(BenchFocus.Overview);
                if (ctx.View != null)
                {
                    // Keeps the current opening but lets the view ease it from here on.
                    ctx.View.SetOpen(ctx.View.Open01, smooth: true);
                    // The knife eases back to the bench's rest spot at the same rate PlaceKnife
                    // uses.
                    Pose rest = ctx.View.RestPose(ctx.Bench.KnifeRest);
                    ctx.View.SetPoseTarget(rest.position, rest.rotation, 6f);
                    ctx.View.Refresh();
                }
            }
            // Props go last so that nothing above still needs them.
            DestroyProps();
            StageCommon.RestoreCursor();
        }

        /// <summary>
        /// Gestures are cancelled only when the stage is running, but the creak loop is silenced in
        /// every case.
        /// </summary>
        void OnDisable()
        {
            if (active) CancelGestures();
            GameAudio.SetLoop("joint_creak", 0f, 1f);
        }

        /// <summary>
        /// Covers the case where the object is destroyed without End being called.
        /// </summary>
        void OnDestroy() { DestroyProps(); }

        // ---------------------------------------------------------------
        // Props
        // ---------------------------------------------------------------

        void BuildProps()
        {
            // Clears any props left from an earlier Begin so that they do not pile up.
            DestroyProps();
            root = new GameObject("RepairProps");
            root.transform.SetParent(ctx.Bench.transform, false);
            // Without a test area marker, props are placed at the table-top height.
            Vector3 top = ctx.Bench.TestArea != null ? ctx.Bench.TestArea.position : new Vector3(0f, WorkbenchScene.TableTopY, -0.13f);

            board = BenchProps.RepairBoard(root.transform);
            board.transform.SetPositionAndRotation(top, Quaternion.identity);
            // Looked up by name; if the board has no such child, PlaceKnife skips sizing the
            // block.
            benchBlock = board.transform.Find("BenchBlock");

            tray = BenchProps.PartsTray(root.transform);
            // The tray sits about 21.5 cm to the left of the board, turned 8° about the vertical.
            tray.transform.SetPositionAndRotation(top + new Vector3(-0.215f, 0f, -0.02f),
                Quaternion.Euler(0f, 8f, 0f));

            hammer = BenchProps.Hammer(root.transform);
            // Tool props that follow the pointer cast no shadows.
            foreach (var rend in hammer.GetComponentsInChildren<Renderer>())
                rend.shadowCastingMode = ShadowCastingMode.Off;
            hammer.SetActive(false);

            // The can is shifted by minus its nozzle offset, so the holder's origin is the nozzle
            // tip. Placing the holder therefore places the nozzle, and drops start from there.
            oilHolder = ProcMesh.Empty("OilCanHolder", root.transform);
            Transform nozzle;
            GameObject oilCan = BenchProps.OilCan(oilHolder.transform, out nozzle);
            oilCan.transform.localPosition = -nozzle.localPosition;
            foreach (var r in oilCan.GetComponentsInChildren<Renderer>()) r.shadowCastingMode = ShadowCastingMode.Off;
            oilHolder.SetActive(false);

            glueHolder = ProcMesh.Empty("GlueHolder", root.transform);
            BenchProps.GlueTube(glueHolder.transform);
            glueHolder.SetActive(false);

            // Material shared by the sheen and every drop. It is destroyed in DestroyProps, not
            // with each drop.
            oilMat = BenchMaterials.Lit(new Color(0.3f, 0.22f, 0.06f), null, 0.95f, 0f);
            oilSheen = ProcMesh.Obj("OilSheen", root.transform, ProcMesh.Droplet(0.003f, 0.0006f, 5), oilMat, Vector3.zero, Quaternion.identity, false);
            oilSheen.SetActive(false);

            // Neutral, red and green emissive materials for the straightedge and the tip line.
            // UpdateSight switches the tip line between red and green.
            sightRefMat = BenchMaterials.Lit(new Color(0.85f, 0.86f, 0.88f), null, 0.5f, 0f);
            BenchMaterials.SetEmission(sightRefMat, new Color(0.35f, 0.36f, 0.38f));
            sightBadMat = BenchMaterials.Lit(new Color(0.85f, 0.18f, 0.12f), null, 0.4f, 0f);
            BenchMaterials.SetEmission(sightBadMat, new Color(0.7f, 0.1f, 0.05f));
            sightGoodMat = BenchMaterials.Lit(new Color(0.25f, 0.8f, 0.3f), null, 0.4f, 0f);
            BenchMaterials.SetEmission(sightGoodMat, new Color(0.1f, 0.55f, 0.15f));

            // The sight bars are children of the knife view, not of root, so they move with the
            // knife. DestroyProps destroys them separately.
            Transform handleParent = ctx.View.transform;
            sightRef = ProcMesh.Prim(PrimitiveType.Cube, "SightStraightedge", handleParent,
                sightRefMat, Vector3.zero, Quaternion.identity, Vector3.one * 0.001f);
            sightTip = ProcMesh.Prim(PrimitiveType.Cube, "SightTipLine", handleParent,
                sightBadMat, Vector3.zero, Quaternion.identity, Vector3.one * 0.001f);
            foreach (GameObject g in new[] { sightRef, sightTip })
            {
                Renderer r = g.GetComponent<Renderer>();
                if (r != null) r.shadowCastingMode = ShadowCastingMode.Off;
                g.SetActive(false);
            }
        }

        void DestroyProps()
        {
            // Drops, tray items and the held part are destroyed one by one before root, and their
            // references are cleared.
            for (int i = 0; i < drops.Count; i++)
                if (drops[i].Go != null) UnityEngine.Object.Destroy(drops[i].Go);
            drops.Clear();
            ClearTray();
            // A held part may be parented to nothing when root was missing, so it is destroyed on
            // its own.
            if (heldGo != null) UnityEngine.Object.Destroy(heldGo);
            heldGo = null;
            if (sightRef != null) UnityEngine.Object.Destroy(sightRef);
            if (sightTip != null) UnityEngine.Object.Destroy(sightTip);
            sightRef = sightTip = null;
            if (root != null) UnityEngine.Object.Destroy(root);
            root = null;
            board = tray = hammer = oilHolder = glueHolder = oilSheen = null;
            benchBlock = null;
            // These materials were created at runtime, so they are destroyed here.
            if (sightRefMat != null) UnityEngine.Object.Destroy(sightRefMat);
            if (sightBadMat != null) UnityEngine.Object.Destroy(sightBadMat);
            if (sightGoodMat != null) UnityEngine.Object.Destroy(sightGoodMat);
            if (oilMat != null) UnityEngine.Object.Destroy(oilMat);
            sightRefMat = sightBadMat = sightGoodMat = oilMat = null;
        }

        void UpdatePropVisibility()
        {
            // Each tool prop shows only when the active task uses it and the profile owns that
            // tool. The bench's own copy of the tool is marked in use to match.
            if (ctx == null || ctx.Bench == null) return;
            ToolSet tools = Tools;
            // The oil can is shown for mechanism work.
            bool brush = activeKind == RepairKind.FreeMechanism && tools != null && tools.Has(ShopItemId.Oil);
            bool hammerOn = (activeKind == RepairKind.TightenRivets || activeKind == RepairKind.StraightenTip) && tools != null && tools.Has(ShopItemId.Hammer);
            bool glue = activeKind == RepairKind.GlueCrack && tools != null && tools.Has(ShopItemId.RivetKit);
            if (oilHolder != null) oilHolder.SetActive(brush);
            if (hammer != null) hammer.SetActive(hammerOn);
            if (glueHolder != null) glueHolder.SetActive(glue);
            ctx.Bench.SetToolInUse(ShopItemId.Oil, brush);
            ctx.Bench.SetToolInUse(ShopItemId.Hammer, hammerOn);
            ctx.Bench.SetToolInUse(ShopItemId.RivetKit, glue);

            // The straightedge and tip line show only for tip straightening.
            bool alignTask = activeKind == RepairKind.StraightenTip;
            if (sightRef != null) sightRef.SetActive(alignTask);
            if (sightTip != null) sightTip.SetActive(alignTask);

            KnifeState k = Knife;
            // The tray shows whenever the knife has any part entries, even if none is waiting to
            // be fitted.
            bool hasParts = k != null && k.Parts != null && k.Parts.Count > 0;
            if (tray != null) tray.SetActive(hasParts);
        }

        // ---------------------------------------------------------------
        // Knife placement, framing
        // ---------------------------------------------------------------

        Vector3 KnifeWorld(Vector3 local) { return knifePose.position + knifePose.rotation * local; }

        /// <summary>
        /// Point 86% along the blade and halfway across, given in knife-local space. Without
        /// geometry it falls back to a point along the blade's x axis.
        /// </summary>
        Vector3 TipFocusLocal()
        {
            KnifeView v = ctx.View;
            KnifeModel.KnifeGeometry g = v.Geometry;
            // The no-geometry fallback assumes the blade runs along local +x.
            Vector3 blade = g != null ? g.PointAtUV(0.86f, 0.5f) : new Vector3(v.BladeLength * 0.86f, 0f, 0f);
            return v.BladeToKnifeLocal(blade);
        }

        /// <summary>
        /// Lays the knife flat with the chosen face up, then slides it horizontally until a focus
        /// point sits over an anchor. For the tip, the focus is the tip and the anchor is the
        /// anvil; otherwise, the focus is the bounds centre and the anchor is 2 cm left of the
        /// board.
        /// </summary>
        void PlaceKnife(bool immediate)
        {
            KnifeView v = ctx.View;
            if (v == null || board == null) return;
            Vector3 up = Vector3.up;
            Vector3 onBoard = board.transform.position + up * BenchProps.RepairBoardTop;
            // The lying pose is first computed at the board top, then moved.
            Pose pose = v.LyingPose(onBoard, up, Vector3.right, faceUp);
            bool tipTask = activeKind == RepairKind.StraightenTip;
            Vector3 focus;
            Vector3 anchor;
            if (tipTask)
            {
                focus = TipFocusLocal();
                anchor = board.transform.TransformPoint(BenchProps.RepairAnvilCenter);
            }
            else
            {
                focus = v.LocalBounds.center;
                anchor = board.transform.position + Vector3.right * -0.02f;
            }
            // The shift is horizontal only. For example, a focus at (0.05, 0.82, 0.01) and an
            // anchor at (0.00, 0.80, 0.00) move the knife by (-0.05, 0, -0.01), and the lying
            // height is kept.
            Vector3 before = pose.position + pose.rotation * focus;
            Vector3 delta = anchor - before;
            delta.y = 0f;
            pose.position += delta;
            knifePose = pose;
            if (immediate) v.SetPoseImmediate(pose.position, pose.rotation);
            else v.SetPoseTarget(pose.position, pose.rotation, 6f);

            // the anvil block the blade rests upon
            if (benchBlock != null)
            {
                // The block is sized in world height. Its base height is 1.6 mm, so a Y scale of 1
                // is treated as 1.6 mm tall.
                float surface = board.transform.position.y + 0.014f;
                float top = surface + 0.0016f;
                // For the tip, the block rises to just under the blade. For example, with surface
                // 0.800, a pose height of 0.8052 and a spine of 3 mm, the top is 0.8052 - 0.0009 =
                // 0.8043, so h is 4.3 mm and the Y scale is about 2.69.
                if (tipTask)
                {
                    KnifeModel.KnifeGeometry g = v.Geometry;
                    float spine = g != null ? g.SpineThickness * 0.3f : 0.0005f;
                    top = Mathf.Max(surface + 0.0016f, pose.position.y - spine);
                }
                // Never shorter than the base height of 1.6 mm.
                float h = Mathf.Max(0.0016f, top - surface);
                // The block's centre is set to half its height so that its bottom stays on the
                // surface.
                benchBlock.localScale = new Vector3(1f, h / 0.0016f, 1f);
                benchBlock.position = new Vector3(benchBlock.position.x, surface + h * 0.5f, benchBlock.position.z);
            }
        }

        /// <summary>
        /// Points the bench camera at the part of the knife the active task needs. The camera
        /// distance is chosen so that a width "need" fills about two thirds of the view.
        /// </summary>
        void Frame()
        {
            KnifeView v = ctx.View;
            Camera cam = ctx.Bench.Camera;
            if (v == null || cam == null) return;
            Bounds b = v.LocalBounds;
            // The default frames the whole knife from above and in front.
            Vector3 center = KnifeWorld(b.center);
            // "need" is the world width to fit in view. Each task case below sets its own centre
            // and width.
            float need = b.size.x * 1.05f;
            // The camera looks down from in front. The tip case uses a flatter angle so the bend
            // can be seen.
            Vector3 dir = new Vector3(0f, 0.8f, -0.6f);
            if (activeKind != null)
            {
                switch (activeKind.Value)
                {
                    case RepairKind.FreeMechanism:
                        center = KnifeWorld(b.center);
                        need = b.size.x * 0.95f;
                        break;
                    case RepairKind.CleanHandle:
                    case RepairKind.TightenRivets:
                    case RepairKind.GlueCrack:
                        center = KnifeWorld(v.HandleCenterLocal);
                        need = v.HandleLengthMetres * 1.45f + 0.03f;
                        break;
                    case RepairKind.StraightenTip:
                        center = KnifeWorld(TipFocusLocal());
                        need = Mathf.Max(0.09f, v.BladeLength * 0.6f);
                        dir = new Vector3(0f, 0.4f, -0.92f);
                        break;
                    case RepairKind.ReplacePart:
                        KnifeModel.KnifeGeometry g = v.Geometry;
                        KnifeModel.KnifePartGeometry pg = g != null ? g.FindPart(activePart, 0) : null;
                        Vector3 pc = KnifeWorld(pg != null ? pg.Center : v.HandleCenterLocal);
                        Vector3 seat = tray != null && tray.activeSelf ? tray.transform.position : pc;
                        center = (pc + seat) * 0.5f;
                        need = Vector3.Distance(pc, seat) + 0.26f;
                        break;
                }
            }
            // Half the visible width per metre of distance, with the aspect never below 0.5.
            float halfH = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * Mathf.Max(0.5f, cam.aspect);
            // For example, a 40° field of view at 16:9 gives halfH ≈ 0.647; a need of 0.2 m then
            // gives 0.31 / 1.294 ≈ 0.24 m. The result is clamped between 13 cm and 75 cm.
            float dist = Mathf.Clamp(need * 1.55f / (2f * halfH), 0.13f, 0.75f);
            ctx.Bench.FocusOn(center, center + dir.normalized * dist);
        }

        // ---------------------------------------------------------------
        // Per-frame
        // ---------------------------------------------------------------

        void Update()
        {
            // Does nothing until Begin has run with a full context.
            if (!active || ctx == null || ctx.View == null || ctx.Bench == null) return;
            float dt = Time.deltaTime;
            // A paused frame skips all input and movement.
            if (dt <= 0f) return;
            KnifeView view = ctx.View;
            Camera cam = ctx.Bench.Camera;
            Mouse mouse = Mouse.current;
            // Clicks over UI are ignored throughout, so pressing a button in the UI does not also
            // hit the knife.
            bool overUI = StageCommon.PointerOverUI();
            // show the cursor for every precision tool
            if (!Cursor.visible) Cursor.visible = true;
            // Mouse position comes from StageCommon and not straight from the device.
            Vector2 sp = StageCommon.MousePosition(ctx);
            Ray ray = cam.ScreenPointToRay(new Vector3(sp.x, sp.y, 0f));

            // lmbDown is true on the press frame and lmbHeld every frame while held. Handlers
            // start gestures on lmbDown and end them when lmbHeld goes false.
            bool lmbDown = !overUI && mouse != null && mouse.leftButton.wasPressedThisFrame;
            bool lmbHeld = !overUI && mouse != null && mouse.leftButton.isPressed;
            // Right-click flips the knife only when no gesture is running.
            if (!overUI && mouse != null && mouse.rightButton.wasPressedThisFrame && !Busy)
                Flip();
            // a tray part can be grabbed for any task, so picking one up for a seated repair
            // switches the examined repair to that part
            if (lmbDown && !Busy && TryPickTrayPart(cam, sp))
                lmbDown = false;

            // CleanHandle is only a placeholder here; the "examining" flag keeps it from counting
            // as a real task.
            RepairKind k = activeKind.HasValue ? activeKind.Value : RepairKind.CleanHandle;
            bool examining = !activeKind.HasValue;
            // Exactly one task handler runs per frame. Handle cleaning has no tool, so a click
            // there only repeats its hint.
            if (!examining && k == RepairKind.FreeMechanism)
                UpdateMechanism(view, cam, ray, sp, lmbDown, lmbHeld, dt);
            else if (!examining && (k == RepairKind.TightenRivets || k == RepairKind.StraightenTip))
                UpdateHammer(view, cam, ray, sp, lmbDown, lmbHeld, overUI, dt);
            else if (!examining && k == RepairKind.GlueCrack)
                UpdateGlue(view, cam, ray, lmbDown, lmbHeld, dt);
            else if (!examining && k == RepairKind.ReplacePart)
                UpdatePart(view, cam, ray, sp, lmbDown, lmbHeld, overUI);
            else if (lmbDown && !examining && k == RepairKind.CleanHandle)
                Status("bench.hint.repair.cleanhandle");

            // A swing sets force01 from strain and a charge sets it from time, so decay applies
            // only when neither is running.
            if (!charging && !swinging)
                force01 = Mathf.MoveTowards(force01, 0f, dt * 3f);
            // Silences the creak loop on every frame without a swing, so it stops as soon as the
            // drag ends.
            if (!swinging)
                GameAudio.SetLoop("joint_creak", 0f, 1f);
            UpdateDrops(dt);
            UpdateSight(view, cam);
            UpdateOilSheen(view);
            // Every half second the tray and the task hash are checked, so model changes made
            // outside this stage still update the tray and fire TaskChanged.
            if (Time.time - lastSignatureCheck > 0.5f)
            {
                lastSignatureCheck = Time.time;
                RebuildTray(force: false);
                RaiseTaskChanged(force: false);
            }
        }

        // ---------------------------------------------------------------
        // Geometry helpers
        // ---------------------------------------------------------------

        static float ScreenDist(Camera cam, Vector3 world, Vector2 sp)
        {
            // Screen-space distance from a world point to the pointer.
            Vector3 s = cam.WorldToScreenPoint(world);
            // A point behind the camera counts as infinitely far, so it can never be picked.
            if (s.z <= 0f) return float.MaxValue;
            return Vector2.Distance(new Vector2(s.x, s.y), sp);
        }

        /// <summary>
        /// Pick radius in pixels, based on screen height. Some callers scale it, such as 0.8 for
        /// the button and 2.2 for the tip.
        /// </summary>
        static float AimPx { get { return Mathf.Max(12f, Screen.height * AimScreenFraction); } }

        Vector3 FaceUpNormalWorld { get { return ctx.View.FaceNormalWorld(faceUp); } }

        // Intersect the plane through the knife, lifted along the face-up normal.
        bool RayToKnifePlane(Ray ray, float lift, out Vector3 hit)
        {
            // The plane's normal is the view's forward axis, and the plane is moved along the
            // face-up normal by "lift".
            KnifeView view = ctx.View;
            Plane plane = new Plane(view.transform.forward,
                view.transform.position + FaceUpNormalWorld * lift);
            // When the ray misses the plane, "hit" still holds a point 0.3 m along the ray, so
            // callers that ignore the result get a usable position.
            hit = ray.GetPoint(0.3f);
            float d;
            if (!plane.Raycast(ray, out d)) return false;
            hit = ray.GetPoint(d);
            return true;
        }

        // surface point above a world point on the face side, for pad quads
        Vector3 SurfaceAbove(Vector3 world)
        {
            // Casts down from 5 cm above the point onto the handle collider, searching up to 10
            // cm. Without a hit it returns a point 6 mm above.
            KnifeView view = ctx.View;
            Vector3 n = FaceUpNormalWorld;
            MeshCollider hc = view.HandleCollider;
            RaycastHit hit;
            // The cast starts outside the handle so that it finds the face-up surface rather than
            // the far side.
            if (hc != null && hc.Raycast(new Ray(world + n * 0.05f, -n), out hit, 0.1f))
                return hit.point;
            return world + n * 0.006f;
        }

        /// <summary>
        /// Turns a tool about the vertical so that its local +X axis points along the flattened
        /// direction.
        /// </summary>
        Quaternion ToolYaw(Vector3 xDirWorld)
        {
            Vector3 d = xDirWorld;
            // Height is dropped so tools only yaw. A near-vertical direction falls back to world
            // right.
            d.y = 0f;
            if (d.sqrMagnitude < 1e-6f) d = Vector3.right;
            d.Normalize();
            // A forward of d × up with up as the up axis leaves local right equal to d, which
            // gives the +X alignment.
            return Quaternion.LookRotation(Vector3.Cross(d, Vector3.up), Vector3.up);
        }

        // ---------------------------------------------------------------
        // Mechanism: oil + drag
        // ---------------------------------------------------------------

        void UpdateMechanism(KnifeView view, Camera cam, Ray ray, Vector2 sp, bool lmbDown, bool lmbHeld, float dt)
        {
            // Mechanism work happens on the knife's face. Clicks go to the release button first,
            // then to the pivot for oiling, and otherwise grab the blade to swing it.
            KnifeState k = Knife;
            if (k == null) return;
            KnifeModel.KnifeGeometry g = view.Geometry;
            Vector3 pivot = view.PivotWorld;
            // The pivot can only be aimed at on a folding knife.
            bool overPivot = g != null && g.Folding && ScreenDist(cam, pivot, sp) < AimPx;
            // The button uses a tighter radius, 0.8 of the usual one, and cannot be aimed at when
            // the button part is missing.
            bool overButton = g != null && g.HasButton && !k.IsPartMissing(KnifePartKind.Button)
                              && ScreenDist(cam, view.ButtonWorld, sp) < AimPx * 0.8f;
            ToolSet tools = Tools;

            // Presses are ignored during another gesture, so a second click cannot start oiling
            // mid-swing.
            if (lmbDown && !Busy)
            {
                if (overButton)
                    PressSwitchButton();
                else if (overPivot)
                {
                    // The timer starts at 0, so the first drop falls on this same frame.
                    if (tools != null && tools.Has(ShopItemId.Oil)) { oiling = true; oilTimer = 0f; }
                    else Status("repair.msg.needoil");
                }
                else TryGrabBlade(view, ray);
            }

            // Oiling lasts while the button is held, even if the pointer leaves the pivot; drops
            // land at the pivot regardless.
            if (oiling)
            {
                if (!lmbHeld) oiling = false;
                else
                {
                    oilTimer -= dt;
                    if (oilTimer <= 0f)
                    {
                        oilTimer = OilDropInterval;
                        DoOil(OilPerDrop);
                    }
                }
            }

            if (swinging)
            {
                if (!lmbHeld) EndSwing();
                else DriveSwing(view, ray, dt);
            }

            // brush pose
            if (oilHolder != null && oilHolder.activeSelf)
            {
                Vector3 tip;
                // The nozzle hovers 4 mm above the surface over the pivot.
                if (overPivot || oiling) tip = SurfaceAbove(pivot) + Vector3.up * 0.004f;
                else RayToKnifePlane(ray, 0.02f, out tip);
                // The tilt grows as the can gets ready to pour: -45° idle, -70° over the pivot,
                // -95° while pouring.
                float tilt = oiling ? -95f : (overPivot ? -70f : -45f);
                Quaternion rot = ToolYaw(-cam.transform.right) * Quaternion.Euler(0f, 0f, tilt);
                oilHolder.transform.SetPositionAndRotation(tip, rot);
            }
        }

        /// <summary>
        /// Starts a swing when the pointer is on or near the blade of a folding knife.
        /// </summary>
        void TryGrabBlade(KnifeView view, Ray ray)
        {
            // Fixed blades have nothing to swing.
            if (!view.IsFolding) return;
            float l, s;
            Vector3 onFace;
            if (!view.ProjectToBlade(ray, out l, out s, out onFace)) return;
            // "l" is the position along the blade and "s" the position across it, both as
            // fractions. The bounds let a grab land a little past the tip or off either edge.
            if (l < -0.05f || l > 1.08f || s < -0.6f || s > 1.6f)
                return;
            float mouseAngle = MouseAngleDeg(view, ray);
            swinging = true;
            // grab wherever on the blade: faces and edge all drive the same angle
            grabOffsetDeg = view.BladeAngleDeg - mouseAngle;
            lastMouseDeg = mouseAngle;
            accMouseDeg = mouseAngle;
            swingOpen = view.Open01;
            swingTravelDeg = 0f;
            swingPeak = 0f;
            swingDir = 0;
        }

        /// <summary>
        /// Pointer angle about the pivot in the view's local XY plane, in degrees, as from Atan2.
        /// </summary>
        float MouseAngleDeg(KnifeView view, Ray ray)
        {
            Vector3 hit;
            RayToKnifePlane(ray, 0f, out hit);
            Vector3 local = view.transform.InverseTransformPoint(hit);
            // Uses the view origin when there is no geometry.
            Vector3 pivot = view.Geometry != null ? view.Geometry.PivotPoint : Vector3.zero;
            return Mathf.Atan2(local.y - pivot.y, local.x - pivot.x) * Mathf.Rad2Deg;
        }

        void DriveSwing(KnifeView view, Ray ray, float dt)
        {
            KnifeState k = Knife;
            KnifeModel.KnifeGeometry g = view.Geometry;
            if (k == null || g == null) return;
            float mouse = MouseAngleDeg(view, ray);
            // DeltaAngle unwraps the angle. For example, going from 179° to -179° adds +2°, not
            // -358°.
            accMouseDeg += Mathf.DeltaAngle(lastMouseDeg, mouse);
            lastMouseDeg = mouse;
            float target = grabOffsetDeg + accMouseDeg;
            float fullRange = g.OpenAngleDeg - g.ClosedAngleDeg;
            if (Mathf.Abs(fullRange) < 1f) return;
            float rangeDeg = Mathf.Abs(fullRange);
            // Normalised opening the pointer asks for: 0 is the closed angle, 1 is the open angle.
            // "rangeDeg" holds the range's size in degrees, so "over" is in degrees: with limit 0.5, a
            // 180° range and intended 0.6, over is 18° and force01 is 18/35 ≈ 0.51.
            float intended = (target - g.ClosedAngleDeg) / fullRange; // 1 = fully open
            // Opening limit set by the mechanism's current state; pulling beyond it only builds
            // strain.
            float limit = view.MechanismOpenLimit;
            // Without rangeDeg the excess would be a fraction of the range, not degrees, and
            // force01 would no longer match StrainDegreesFull.
            float over = Mathf.Max(0f, intended - limit) * rangeDeg;
            force01 = Mathf.Clamp01(over / StrainDegreesFull);
            float targetOpen = Mathf.Clamp(intended, 0f, limit);
            // Oil cuts effective stiffness by up to 60%. For example, stiffness 0.8 with oil 0.5
            // gives 0.8 × 0.7 = 0.56, so the follow rate is 14 - 11.5 × 0.56 ≈ 7.6 per second.
            float stiff = Mathf.Clamp01(k.MechanismStiffness * (1f - 0.6f * Mathf.Clamp01(k.PivotOil)));
            float follow = Mathf.Lerp(FollowFree, FollowSeized, stiff);
            // Smoothing that does not depend on frame rate: each frame covers a 1 - e^(-dt·rate)
            // share of the gap.
            float next = Mathf.Lerp(swingOpen, targetOpen, 1f - Mathf.Exp(-dt * follow));
            float delta = (next - swingOpen) * rangeDeg;
            // Movement under 0.05° in a frame has no direction, so a still pointer never counts as
            // a reversal.
            int dir = delta > 0.05f ? 1 : (delta < -0.05f ? -1 : 0);
            // A reversal after at least 3° of travel commits the finished swing as one unit of
            // joint work.
            if (dir != 0 && swingDir != 0 && dir != swingDir && swingTravelDeg >= SwingMinDegrees)
            {
                CompleteSwing();   // changing direction ends this swing
                // CompleteSwing may change the limit, so this frame's step is clamped to the new
                // one.
                limit = view.MechanismOpenLimit;
                next = Mathf.Min(next, limit);
            }
            if (dir != 0) swingDir = dir;
            // After a commit, this frame's movement starts the new swing's travel.
            swingTravelDeg += Mathf.Abs(delta);
            swingPeak = Mathf.Max(swingPeak, force01);
            swingOpen = next;
            // Forced opening lets the stage set the angle directly, past whatever the view would
            // allow.
            view.SetOpenForced(swingOpen, true);
            // Creak loudness is full at 90° per second. It scales from 30% to 100% with stiffness
            // and halves with full oil; for example, 45°/s at stiffness 1 with no oil gives 0.5.
            float creakTarget = Mathf.Clamp01(Mathf.Abs(delta) / dt / 90f)
                                * (0.3f + 0.7f * Mathf.Clamp01(k.MechanismStiffness))
                                * (1f - 0.5f * Mathf.Clamp01(k.PivotOil));
            // Strain alone keeps the creak audible at 0.4 × force01, even when the blade is not
            // moving.
            if (force01 > 0.05f) creakTarget = Mathf.Max(creakTarget, 0.4f * force01);
            GameAudio.SetLoop("joint_creak", creakTarget, 0.9f + 0.3f * force01);
        }

        /// <summary>
        /// Ends a drag when the button is released.
        /// </summary>
        void EndSwing()
        {
            if (!swinging) return;
            swinging = false;
            // A swing counts only if it moved at least 0.5° or strained above 0.05, so a click
            // without a drag does no joint work.
            if (swingTravelDeg >= 0.5f || swingPeak > 0.05f) CompleteSwing();
            swingTravelDeg = 0f;
            swingPeak = 0f;
            swingDir = 0;
            GameAudio.SetLoop("joint_creak", 0f, 1f);
        }

        /// <summary>
        /// Hands one swing's travel and peak strain to RepairModel.WorkJoint and shows the result.
        /// </summary>
        void CompleteSwing()
        {
            KnifeState k = Knife;
            KnifeView view = ctx.View;
            if (k == null || view == null) return;
            float deg = swingTravelDeg;
            float peak = swingPeak;
            // The accumulators are cleared before the model call, so each degree of travel is
            // submitted once.
            swingTravelDeg = 0f;
            swingPeak = 0f;
            // The model receives the stage's random source, so outcomes follow StageCommon.Rng.
            JointWorkResult r = RepairModel.WorkJoint(k, deg, peak, StageCommon.Rng(ctx));
            if (r.MessageKey != null) Status(r.MessageKey);
            if (r.Forced)
            {
                ctx.Bench.AddCameraJolt(0.12f);
                GameAudio.PlayOneShot("joint_creak", 0.9f);
            }
            // A broken tip changes the blade mesh and the parts list, so the view and the tray are
            // rebuilt instead of just refreshed.
            if (r.TipBroken)
            {
                view.RebuildFromState();
                RebuildTray(true);
            }
            else view.Refresh();
            // Breaking the tip or chipping the edge forces TaskChanged even if the task hash is
            // unchanged.
            RaiseTaskChanged(force: r.TipBroken || r.EdgeChipped);
        }

        /// <summary>
        /// Only automatic knives have a working button; for other knives the call does nothing.
        /// </summary>
        void PressSwitchButton()
        {
            KnifeState k = Knife;
            KnifeView view = ctx.View;
            if (k == null || view == null) return;
            // No status is shown here because the button is only offered on knives with one.
            if (!k.Definition.Automatic) return;
            if (k.IsPartMissing(KnifePartKind.Button))
            {
                Status("repair.msg.needbutton");
                return;
            }
            view.PressButton();
            // RepairModel decides whether the mechanism is free enough to spring open; a stuck
            // mechanism only creaks.
            if (RepairModel.SnapsOpen(k))
            {
                // A knife already 98% open does not snap again, so there is no repeated sound or
                // message.
                if (view.Open01 < 0.98f)
                {
                    view.SnapOpen();
                    GameAudio.PlayOneShot("knife_snap");
                    Status("bench.repair.status.snap");
                }
            }
            else
            {
                GameAudio.PlayOneShot("joint_creak", 0.6f);
                Status("bench.repair.status.button_stuck");
            }
            RaiseTaskChanged(force: false);
        }

        /// <summary>
        /// Applies one portion of oil through RepairModel and shows a drop, a sound and a status.
        /// </summary>
        void DoOil(float amount)
        {
            KnifeState k = Knife;
            ToolSet tools = Tools;
            // The tool is checked here too, because DevOil reaches this method without going
            // through UpdateMechanism.
            if (tools == null || !tools.Has(ShopItemId.Oil))
            {
                Status("repair.msg.needoil");
                return;
            }
            // When the model refuses the oil, there is no drop, sound or status at all.
            if (!RepairModel.ApplyOil(k, tools, amount)) return;
            GameAudio.PlayOneShot("oil_drip", 0.7f);
            SpawnDrop();
            Status("bench.repair.status.oiled");
            RaiseTaskChanged(force: false);
        }

        /// <summary>
        /// A drop falls from the nozzle when the can is shown, otherwise from 3 cm above the
        /// pivot's surface point.
        /// </summary>
        void SpawnDrop()
        {
            if (root == null || ctx.View == null || oilMat == null) return;
            Vector3 anchor = SurfaceAbove(ctx.View.PivotWorld);
            Vector3 from = anchor + Vector3.up * 0.03f;
            // Because the holder's origin is the nozzle tip, the drop leaves the nozzle.
            if (oilHolder != null && oilHolder.activeSelf) from = oilHolder.transform.position;
            GameObject d = ProcMesh.Prim(PrimitiveType.Sphere, "OilDrop", root.transform, oilMat, from,
                Quaternion.identity, Vector3.one * 0.0022f);
            Renderer r = d.GetComponent<Renderer>();
            if (r != null) r.shadowCastingMode = ShadowCastingMode.Off;
            drops.Add(new OilDrop { Go = d, From = from, To = anchor, T = 0f });
        }

        /// <summary>
        /// Moves each drop and removes any that have landed or whose object is gone.
        /// </summary>
        void UpdateDrops(float dt)
        {
            // Walks backwards so that RemoveAt does not skip the next entry.
            for (int i = drops.Count - 1; i >= 0; i--)
            {
                OilDrop d = drops[i];
                // Each drop lands after 0.22 s, whatever the frame rate.
                d.T += dt / 0.22f;
                if (d.Go == null || d.T >= 1f)
                {
                    if (d.Go != null) UnityEngine.Object.Destroy(d.Go);
                    drops.RemoveAt(i);
                    continue;
                }
                // Squaring T makes the drop speed up as it falls.
                d.Go.transform.position = Vector3.Lerp(d.From, d.To, d.T * d.T);
            }
        }

        /// <summary>
        /// A thin oil film shows at the pivot and grows with the oil level.
        /// </summary>
        void UpdateOilSheen(KnifeView view)
        {
            if (oilSheen == null) return;
            KnifeState k = Knife;
            // The film shows only on folding knives with more than 0.01 oil.
            bool show = k != null && view.IsFolding && k.PivotOil > 0.01f;
            if (oilSheen.activeSelf != show) oilSheen.SetActive(show);
            if (!show) return;
            Vector3 n = FaceUpNormalWorld;
            Vector3 p = SurfaceAbove(view.PivotWorld);
            // The film is lifted 0.1 mm along the face normal so it does not flicker against the
            // surface.
            oilSheen.transform.SetPositionAndRotation(p + n * 0.0001f,
                Quaternion.FromToRotation(Vector3.up, n));
            // Horizontal size runs from 0.8 at low oil to 2.2 at full oil.
            float scale = 0.8f + 1.4f * Mathf.Clamp01(k.PivotOil);
            oilSheen.transform.localScale = new Vector3(scale, 1f, scale);
        }

        // ---------------------------------------------------------------
        // Hammer: rivets & tip
        // ---------------------------------------------------------------

        void UpdateHammer(KnifeView view, Camera cam, Ray ray, Vector2 sp, bool lmbDown, bool lmbHeld, bool overUI, float dt)
        {
            // Shared hammer handler for rivets and the tip. It finds a target, runs the charge,
            // strikes on release and poses the hammer every frame.
            if (Knife == null) return;
            bool tip = activeKind == RepairKind.StraightenTip;
            Vector3 target;
            bool valid;
            // The tip counts as aimed when the pointer is within 2.2 pick radii of the strike
            // point, or anywhere on the blade from 62% to 108% along its length.
            if (tip)
            {
                target = TipStrikePoint(view);
                float l, s;
                Vector3 p;
                valid = ScreenDist(cam, target, sp) < AimPx * 2.2f
                        || (view.ProjectToBlade(ray, out l, out s, out p) && l >= 0.62f && l <= 1.08f && s > -0.6f && s < 1.6f);
                activeRivet = -1;
            }
            else
            {
                // A rivet counts as aimed only within one pick radius of its head on the face that
                // is up.
                activeRivet = NearestRivet(view, cam, sp);
                valid = activeRivet >= 0;
                target = valid ? view.RivetHeadWorld(activeRivet, faceUp) : Vector3.zero;
            }
            // With no valid target the hammer follows the pointer 6 mm above the knife plane.
            if (!valid) RayToKnifePlane(ray, 0.006f, out target);

            ToolSet tools = Tools;
            bool hasHammer = tools != null && tools.Has(ShopItemId.Hammer);
            // Without a hammer, a press only sets the "need hammer" status.
            if (lmbDown && !Busy)
            {
                if (!hasHammer) Status("repair.msg.needhammer");
                else { charging = true; chargeT = 0f; }
            }
            if (charging)
            {
                // Moving onto UI cancels the charge without striking.
                if (overUI)
                {
                    charging = false;
                    force01 = 0f;
                }
                else if (lmbHeld)
                {
                    chargeT += dt;
                    // Triangle wave: at 0.6 s the force is 0.5, at 1.2 s it is 1, at 1.8 s it
                    // falls back to 0.5, and at 2.4 s it reaches 0. Holding too long therefore
                    // gives a weak strike.
                    float cycle = Mathf.Repeat(chargeT / HammerChargeSeconds, 2f);
                    force01 = Mathf.Clamp01(1f - Mathf.Abs(1f - cycle));
                }
                else
                {
                    // Release strikes with the charge at that moment. The raised angle, from 12°
                    // to 70°, matches the one shown while charging.
                    charging = false;
                    float f = force01;
                    // Set even on a miss, so the swing animation plays whether or not anything is
                    // hit.
                    strikeFromDeg = 12f + 58f * f;
                    strikeAnim = StrikeAnimSeconds;
                    // Releasing over nothing plays the animation and reports a miss or "no target"
                    // instead of changing the model.
                    if (tip && valid) StrikeTip(f);
                    else if (!tip && valid) StrikeRivet(activeRivet, f);
                    else Status(tip ? "bench.repair.status.miss" : "bench.repair.status.no_target");
                }
            }
            hammerTarget = target;
            PoseHammer(cam, dt);
        }

        /// <summary>
        /// Returns the rivet head closest to the pointer on screen within one pick radius, or -1.
        /// On a tie, the lower index wins.
        /// </summary>
        int NearestRivet(KnifeView view, Camera cam, Vector2 sp)
        {
            KnifeModel.KnifeGeometry g = view.Geometry;
            if (g == null) return -1;
            int best = -1;
            // Starting from the radius means only rivets inside it can win.
            float bestD = AimPx;
            for (int i = 0; i < g.RivetCount; i++)
            {
                float d = ScreenDist(cam, view.RivetHeadWorld(i, faceUp), sp);
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Hammer point 90% along the blade and 45% across, lifted 0.6 mm off the face that is up.
        /// </summary>
        Vector3 TipStrikePoint(KnifeView view)
        {
            KnifeModel.KnifeGeometry g = view.Geometry;
            // Same no-geometry fallback along local x as TipFocusLocal.
            Vector3 tip = g != null ? g.PointAtUV(0.9f, 0.45f) : new Vector3(view.BladeLength * 0.9f, 0f, 0f);
            tip = view.BladeToKnifeLocal(tip) + view.FaceNormalLocal(faceUp) * 0.0006f;
            return view.transform.TransformPoint(tip);
        }

        /// <summary>
        /// Poses the hammer so its head sits over hammerTarget, tilted by the current swing angle.
        /// </summary>
        void PoseHammer(Camera cam, float dt)
        {
            if (hammer == null || !hammer.activeSelf) return;
            float angle;
            // During a strike the raised angle falls linearly to 0 over StrikeAnimSeconds.
            if (strikeAnim > 0f)
            {
                strikeAnim -= dt;
                angle = Mathf.Max(0f, strikeFromDeg * Mathf.Clamp01(strikeAnim / StrikeAnimSeconds));
            }
            else angle = charging ? 12f + 58f * force01 : 8f;
            Vector3 camRight = cam.transform.right;
            Vector3 camFwd = cam.transform.forward;
            camFwd.y = 0f;
            // The handle points toward the camera's right and slightly toward the viewer.
            Vector3 toward = (camRight * 0.85f - camFwd.normalized * 0.5f);
            Quaternion yaw = ToolYaw(toward);
            // The head rests 2 mm above the target and touches down only during a strike.
            float settle = strikeAnim > 0f ? 0f : 0.002f;
            Vector3 handleLocal = new Vector3(-BenchProps.HammerReach, 0f, 0f);
            // The origin is placed HammerReach along the yawed +X from the target, so at zero tilt
            // the point at local -HammerReach on X lands on the target.
            Vector3 pos = hammerTarget + Vector3.up * settle - yaw * handleLocal;
            hammer.transform.SetPositionAndRotation(pos, yaw * Quaternion.Euler(0f, 0f, -angle));
        }

        /// <summary>
        /// Taps one rivet through RepairModel.TapRivet and gives sound, a camera jolt and a status
        /// in proportion to the force.
        /// </summary>
        void StrikeRivet(int rivet, float force)
        {
            KnifeState k = Knife;
            KnifeView view = ctx.View;
            if (k == null || view == null) return;
            RivetTapResult r = RepairModel.TapRivet(k, Tools, rivet, force, StageCommon.Rng(ctx));
            // A missing tool or a bad index changes nothing visible: no animation, sound or jolt.
            if (r.NoTool) { Status(r.MessageKey); return; }
            if (r.Invalid) { Status("bench.repair.status.no_target"); return; }
            // The hammer is snapped onto the struck rivet, which matters for DevTapRivet because
            // it has no pointer aim.
            if (view.Geometry != null && rivet >= 0 && rivet < view.Geometry.RivetCount)
                hammerTarget = view.RivetHeadWorld(rivet, faceUp);
            // Taking the larger angle keeps the charge's raised angle, and gives debug taps a
            // raised angle of their own.
            strikeFromDeg = Mathf.Max(strikeFromDeg, 12f + 58f * force);
            strikeAnim = StrikeAnimSeconds;
            GameAudio.PlayOneShot("hammer_tap", 0.4f + 0.6f * Mathf.Clamp01(force));
            // The jolt runs from 0.03 to 0.12 with force, plus 0.1 if the tap cracked something.
            ctx.Bench.AddCameraJolt(0.03f + 0.09f * Mathf.Clamp01(force) + (r.Cracked ? 0.1f : 0f));
            Status(r.MessageKey ?? "bench.repair.status.tapped");
            view.Refresh();
            RaiseTaskChanged(force: r.Cracked);
        }

        /// <summary>
        /// Taps the tip toward straight on the face that is up, through RepairModel.TapTip.
        /// </summary>
        void StrikeTip(float force)
        {
            KnifeState k = Knife;
            KnifeView view = ctx.View;
            if (k == null || view == null) return;
            // The snapped state is captured before the tap, so only a snap caused by this tap gets
            // the big jolt and the forced TaskChanged.
            bool wasSnapped = k.TipSnapped;
            TipTapResult r = RepairModel.TapTip(k, Tools, faceUp, force, StageCommon.Rng(ctx));
            if (r.NoTool) { Status(r.MessageKey); return; }
            hammerTarget = TipStrikePoint(view);
            strikeFromDeg = Mathf.Max(strikeFromDeg, 12f + 58f * force);
            strikeAnim = StrikeAnimSeconds;
            GameAudio.PlayOneShot("hammer_tap", 0.4f + 0.6f * Mathf.Clamp01(force));
            // A fresh snap adds 0.15 to the jolt.
            ctx.Bench.AddCameraJolt(0.03f + 0.09f * Mathf.Clamp01(force) + (r.Snapped && !wasSnapped ? 0.15f : 0f));
            // Tapping an already snapped tip with no model message reports "snapped" again.
            if (r.MessageKey != null) Status(r.MessageKey);
            else if (wasSnapped) Status("repair.msg.snapped");
            else Status("bench.repair.status.tip_tapped");
            // Bending changes the blade mesh, so the view is rebuilt, and the tray is forced
            // because a snap can change the parts.
            view.RebuildFromState();
            RebuildTray(force: true);
            // The tip moved, so the knife is slid back over the anvil.
            if (activeKind == RepairKind.StraightenTip) PlaceKnife(immediate: false);
            RaiseTaskChanged(force: r.Snapped && !wasSnapped);
        }

        // ---------------------------------------------------------------
        // Alignment straightedge
        // ---------------------------------------------------------------

        void UpdateSight(KnifeView view, Camera cam)
        {
            // Draws a straightedge past the tip and a tip line bent by the current bend, so the
            // error can be seen against the edge.
            if (sightRef == null || sightTip == null || !sightRef.activeSelf) return;
            KnifeModel.KnifeGeometry g = view.Geometry;
            KnifeState k = Knife;
            if (g == null || k == null) return;
            float length = Mathf.Max(0.02f, view.BladeLength);
            float u = 0.72f * length;
            Vector3 edgePt = g.EdgePoint(0.72f);
            Vector3 spinePt = g.SpinePoint(0.72f);
            // The straightedge goes on whichever side, spine or edge, faces the camera at 72%
            // along the blade.
            bool toSpine = view.transform.InverseTransformPoint(cam.transform.position).y > (edgePt.y + spinePt.y) * 0.5f;
            // The straightedge is set 4 mm beyond that side.
            float hy = toSpine
                ? Mathf.Max(edgePt.y, spinePt.y) + 0.004f
                : Mathf.Min(edgePt.y, spinePt.y) - 0.004f;
            // It runs from 72% of the blade length to 114%, in blade-local space before
            // BladeToKnifeLocal.
            Vector3 from = new Vector3(u, hy, 0f);
            Vector3 to = new Vector3(length * 1.14f, hy, 0f);
            PlaceBar(view, sightRef, from, to, 7e-4f);

            // The drawn bend is three times the real bend, so 2° shows as 6°.
            float bendExaggeration = 3f;
            float drawnBendDeg = RepairModel.TipBendDegrees(k) * bendExaggeration;
            // A snapped tip has nothing to bend, so the line is drawn straight.
            if (k.TipSnapped) drawnBendDeg = 0f;
            Vector3 dir = Quaternion.AngleAxis(-drawnBendDeg, Vector3.up) * Vector3.right;
            PlaceBar(view, sightTip, from, from + dir * (length * 0.42f), 9e-4f);
            Renderer r = sightTip.GetComponent<Renderer>();
            // The line turns green once RepairModel counts the tip as straight.
            if (r != null) r.sharedMaterial = RepairModel.IsTipStraight(k) ? sightGoodMat : sightBadMat;
        }

        /// <summary>
        /// Stretches a unit cube into a bar between two blade-space points, set in the view's local
        /// space.
        /// </summary>
        static void PlaceBar(KnifeView view, GameObject bar, Vector3 openA, Vector3 openB, float thick)
        {
            Vector3 a = view.BladeToKnifeLocal(openA);
            Vector3 b = view.BladeToKnifeLocal(openB);
            Vector3 d = b - a;
            // The 0.1 mm floor keeps the direction division defined when the two ends coincide.
            float len = Mathf.Max(0.0001f, d.magnitude);
            bar.transform.localPosition = (a + b) * 0.5f;
            bar.transform.localRotation = Quaternion.FromToRotation(Vector3.right, d / len);
            bar.transform.localScale = new Vector3(len, thick, thick);
        }

        // ---------------------------------------------------------------
        // Crack glue
        // ---------------------------------------------------------------

        void UpdateGlue(KnifeView view, Camera cam, Ray ray, bool lmbDown, bool lmbHeld, float dt)
        {
            // While the button is held near the crack, glue flows into the crack spot under the
            // pointer. The glue tube follows the handle surface.
            KnifeState k = Knife;
            if (k == null) return;
            ToolSet tools = Tools;
            Vector2 uv;
            Vector3 onFace, normal;
            // "uv" is the handle surface coordinate under the pointer; onFace and normal place the
            // tube tip.
            bool on = view.TryGetHandleUV(ray, out uv, out onFace, out normal);
            float dist = float.MaxValue;
            float crackAt = on ? view.CrackAlongAt(uv, out dist) : 0f;
            // crackAt is the fraction along the crack nearest the pointer; glue goes only there.
            bool closeEnough = on && dist < GlueAimMetres;

            if (lmbDown && !Busy)
            {
                if (tools == null || !tools.Has(ShopItemId.RivetKit))
                    Status("repair.msg.needkit");
                else
                    gluing = true;
            }
            // Gluing stays on while the button is held even when the pointer leaves the crack; it
            // just adds nothing until the pointer is near again.
            if (gluing)
            {
                // The frame's share is GlueRate × dt, limited inside GlueStep by the room left at
                // that spot.
                if (!lmbHeld) gluing = false;
                else if (closeEnough) GlueStep(crackAt, GlueRate * dt);
            }

            if (glueHolder != null && glueHolder.activeSelf)
            {
                Vector3 tip;
                // The tube tip sits 0.6 mm off the handle surface, or 1 cm above the knife plane
                // when the pointer is off the handle.
                if (on) tip = onFace + normal * 0.0006f;
                else RayToKnifePlane(ray, 0.01f, out tip);
                glueHolder.transform.SetPositionAndRotation(tip, ToolYaw(cam.transform.right));
            }
        }

        // returns glue used
        float GlueStep(float along01, float amount)
        {
            // Returns the glue actually used. Zero means nothing changed: no knife, no kit, no
            // room, or the model refused.
            KnifeState k = Knife;
            KnifeView view = ctx.View;
            if (k == null || view == null) return 0f;
            ToolSet tools = Tools;
            if (tools == null || !tools.Has(ShopItemId.RivetKit)) { Status("repair.msg.needkit"); return 0f; }
            // Glue at a spot is limited by the room the view reports there. For example, asking
            // 0.005 where 0.002 is left uses 0.002.
            float used = Mathf.Min(amount, view.CrackRoomAt(along01));
            if (used <= 1e-5f) return 0f;
            // The view is filled only after the model accepts the glue, so the picture follows the
            // state.
            if (!RepairModel.GlueCrack(k, tools, used)) return 0f;
            view.FillCrackGlue(along01, used);
            // The first time the glued total reaches the done level, the status is shown and
            // TaskChanged is forced.
            if (!glueDoneShown && k.CrackGlued >= RepairModel.CrackGlueDone)
            {
                glueDoneShown = true;
                Status("bench.repair.status.glued");
                RaiseTaskChanged(force: true);
            }
            return used;
        }

        // ---------------------------------------------------------------
        // Parts
        // ---------------------------------------------------------------

        void UpdatePart(KnifeView view, Camera cam, Ray ray, Vector2 sp, bool lmbDown, bool lmbHeld, bool overUI)
        {
            // Part replacement: lift a fitted part off the knife, drag it, twist it with the
            // wheel, and release it near its seat to refit it. Tray pickups are handled earlier in
            // Update.
            KnifeState k = Knife;
            if (k == null) return;
            if (lmbDown && !Busy)
            {
                PartState ps = k.GetPart(activePart);
                // A fitted, present part can be lifted when the pointer is within 1.2 pick radii
                // of its centre.
                if (ps != null && ps.Fitted && !ps.Missing
                    && ScreenDist(cam, view.PartCenterWorld(activePart, 0), sp) < AimPx * 1.2f)
                    StartHold(activePart, fromSeat: true);
                else if (ps != null && !ps.Acquired)
                    Status("bench.repair.status.no_part");
            }
            // Nothing more happens until a part is held.
            if (!holdingPart) return;
            // Moving onto UI puts the part back where it came from.
            if (overUI)
            {
                CancelHold();
                return;
            }
            DriveHeldPart(view, ray);
            if (!lmbHeld)
            {
                // only a part released where it is meant to sit goes in
                KnifePartKind kind = heldKind;
                // The seating from the last drive is kept before EndHoldVisual, because holding
                // state is cleared there.
                float seat = partSeating;
                // Within 25 mm the part is fitted at that seating, even if it is poor; farther
                // away the hold is cancelled.
                if (heldDist <= SeatFarMetres)
                {
                    EndHoldVisual();
                    FitHeldPart(kind, seat);
                }
                else CancelHold();
            }
        }

        /// <summary>
        /// Picks the nearest visible tray part within 1.3 pick radii and starts holding it. If it
        /// is not the part being examined, the task switches to replacing that part first.
        /// </summary>
        bool TryPickTrayPart(Camera cam, Vector2 sp)
        {
            if (trayItems.Count == 0 || tray == null || !tray.activeSelf) return false;
            TrayItem best = null;
            // The tray gets a slightly larger radius than the knife targets.
            float bestD = AimPx * 1.3f;
            for (int i = 0; i < trayItems.Count; i++)
            {
                if (trayItems[i].Go == null) continue;
                float d = ScreenDist(cam, trayItems[i].CenterWorld, sp);
                if (d < bestD) { bestD = d; best = trayItems[i]; }
            }
            if (best == null) return false;
            // SelectTask also calls CancelGestures, which is harmless here because Update only
            // calls this when no gesture runs.
            if (activeKind != RepairKind.ReplacePart || activePart != best.Kind) SelectTask(RepairKind.ReplacePart, best.Kind);
            StartHold(best.Kind, fromSeat: false);
            return true;
        }

        /// <summary>
        /// Creates a ghost of the part and hides the real one, whether it came from the seat or
        /// from the tray.
        /// </summary>
        void StartHold(KnifePartKind kind, bool fromSeat)
        {
            KnifeView view = ctx.View;
            KnifeState k = Knife;
            Mesh mesh = view.PartMesh(kind, 0);
            PartState state = k != null ? k.GetPart(kind) : null;
            // Without a mesh or a part state no hold starts, and holdingPart stays false.
            if (mesh == null || state == null) return;
            holdingPart = true;
            heldKind = kind;
            heldWasFitted = fromSeat;
            Random rng = StageCommon.Rng(ctx);
            // The starting twist goes to either side at random.
            float side = rng.NextDouble() < 0.5 ? -1f : 1f;
            // From the seat the twist grows with poor fit: quality 0.75 gives 5°. From the tray it
            // is 12° to 30° either side.
            heldAngle = fromSeat ? side * (1f - Mathf.Clamp01(state.FitQuality)) * 20f : side * (12f + (float)rng.NextDouble() * 18f);
            if (heldGo != null) UnityEngine.Object.Destroy(heldGo);
            heldGo = new GameObject("HeldPart_" + kind);
            heldGo.transform.SetParent(root != null ? root.transform : null, false);
            heldGo.AddComponent<MeshFilter>().sharedMesh = mesh;
            heldGo.AddComponent<MeshRenderer>().sharedMaterial = view.PartMaterialFor(kind, state.Original);
            // Only a part lifted from the knife hides its seated copy.
            if (fromSeat) view.SetPartHidden(kind, true);
            HideTrayItem(kind, true);
            GameAudio.PlayOneShot("part_click", 0.35f);
        }

        /// <summary>
        /// Moves the ghost to the pointer, applies a light pull toward the seat and any wheel
        /// twist, and works out the seating score.
        /// </summary>
        void DriveHeldPart(KnifeView view, Ray ray)
        {
            if (heldGo == null) return;
            KnifeModel.KnifeGeometry g = view.Geometry;
            KnifeModel.KnifePartGeometry pg = g != null ? g.FindPart(heldKind, 0) : null;
            if (pg == null) return;
            // where the part's centre line is in world space
            Vector3 seatCenter = view.PartCenterWorld(heldKind, 0);
            // the part follows the pointer on the horizontal plane through its seat
            Plane plane = new Plane(Vector3.up, seatCenter);
            // When the ray misses the plane, the part stays at its seat.
            float t;
            Vector3 hit = seatCenter;
            if (plane.Raycast(ray, out t)) hit = ray.GetPoint(t);
            Vector3 off = hit - seatCenter;
            off.y = 0f;
            // Distance is measured on the horizontal plane only.
            float d = off.magnitude;
            // soft magnet right at the socket
            if (d < SeatMagnetMetres) hit = Vector3.Lerp(hit, seatCenter, 0.5f * (1f - d / SeatMagnetMetres));
            // The distance is measured again after the pull, so the pull itself raises the
            // seating.
            Vector3 off2 = hit - seatCenter;
            off2.y = 0f;
            heldDist = off2.magnitude;
            // Any scroll input turns the part, in fine steps while Shift is held.
            float scroll = StageCommon.ScrollNotches();
            if (Mathf.Abs(scroll) > 0.01f)
                heldAngle += scroll * (StageCommon.ShiftHeld() ? PartTurnFineDeg : PartTurnStepDeg);
            // Wraps the twist into -180° to 180°, so that 190° reads as -170°.
            heldAngle = Mathf.Repeat(heldAngle + 180f, 360f) - 180f;
            // Seating multiplies position by a blend of rotation. For example, 5 mm off and 10°
            // twisted gives 0.58 × (0.35 + 0.65 × 0.667) ≈ 0.45. A twist alone costs at most 65%.
            float positional = 1f - Mathf.Clamp01((heldDist - SeatCloseMetres) / SeatFalloffMetres);
            float rotational = 1f - Mathf.Clamp01(Mathf.Abs(heldAngle) / PartAlignToleranceDeg);
            // Rotational misfit lowers the score but never cancels good positioning.
            partSeating = Mathf.Clamp01(positional * (0.35f + 0.65f * rotational));
            // the part keeps the knife's rotation, twisted about the vertical by the held angle
            Quaternion wantedWorld = Quaternion.AngleAxis(heldAngle, Vector3.up) * view.transform.rotation;
            // The part is drawn 0.5 mm above its seat when close and 6 mm above when farther, so
            // it seems to drop in.
            float lift = heldDist < SeatMagnetMetres ? 0.5e-3f : 6e-3f;
            Vector3 want = hit + Vector3.up * lift;
            // The mesh is offset so that the part's geometric centre, not its pivot, lands on the
            // target point.
            heldGo.transform.SetPositionAndRotation(want - wantedWorld * pg.Center, wantedWorld);
        }

        void EndHoldVisual()
        {
            // This detaches only the visual ghost. Model state changes elsewhere.
            holdingPart = false;
            // The ghost is removed here, but the seat and tray visibility are left to the caller.
            if (heldGo != null) UnityEngine.Object.Destroy(heldGo);
            heldGo = null;
        }

        /// <summary>
        /// Undoes a hold without touching the model: the seated copy and the tray item show again.
        /// </summary>
        void CancelHold()
        {
            if (!holdingPart) return;
            KnifePartKind kind = heldKind;
            EndHoldVisual();
            // Shows the seated copy again; for a part taken from the tray this does nothing
            // visible.
            if (ctx != null && ctx.View != null) ctx.View.SetPartHidden(kind, false);
            HideTrayItem(kind, false);
            partSeating = 0f;
        }

        /// <summary>
        /// Fits a part at a given seating through RepairModel.FitPart. It returns the quality, or a
        /// negative value when the part could not be fitted.
        /// </summary>
        float FitHeldPart(KnifePartKind kind, float seating)
        {
            KnifeState k = Knife;
            KnifeView view = ctx.View;
            if (k == null || view == null) return -1f;
            // The seat is shown again whatever the result, so a failed fit does not leave a hole
            // in the view.
            float q = RepairModel.FitPart(k, kind, seating);
            view.SetPartHidden(kind, false);
            // A failed fit puts the tray item back and skips the click sound and the forced event.
            if (q < 0f)
            {
                Status("bench.repair.status.no_part");
                HideTrayItem(kind, false);
                return q;
            }
            GameAudio.PlayOneShot("part_click", 0.9f);
            // Quality of 0.85 or more reads as good, 0.5 or more as OK, and anything lower as bad.
            Status(q >= 0.85f ? "bench.repair.status.part_good"
                   : q >= 0.5f ? "bench.repair.status.part_ok" : "bench.repair.status.part_bad");
            view.Refresh();
            // The tray is forced because the fitted part must leave it.
            RebuildTray(true);
            RaiseTaskChanged(force: true);
            return q;
        }

        void ClearTray()
        {
            for (int i = 0; i < trayItems.Count; i++)
                if (trayItems[i].Go != null) UnityEngine.Object.Destroy(trayItems[i].Go);
            trayItems.Clear();
        }

        /// <summary>
        /// Shows or hides every tray item of one part kind.
        /// </summary>
        void HideTrayItem(KnifePartKind kind, bool hidden)
        {
            for (int i = 0; i < trayItems.Count; i++)
                if (trayItems[i].Kind == kind && trayItems[i].Go != null)
                    trayItems[i].Go.SetActive(!hidden);
        }

        /// <summary>
        /// Rebuilds the tray objects for acquired spare parts that are still missing from the
        /// knife. It skips the work when the parts' flags are unchanged, unless forced.
        /// </summary>
        void RebuildTray(bool force)
        {
            KnifeState k = Knife;
            KnifeView view = ctx != null ? ctx.View : null;
            if (k == null || view == null || tray == null) return;
            // The hash covers each part's kind and its acquired and fitted flags, in list order.
            // It wraps under C#'s default unchecked arithmetic.
            int sig = 17;
            if (k.Parts != null)
                for (int i = 0; i < k.Parts.Count; i++)
                {
                    PartState ps = k.Parts[i];
                    if (ps != null) sig = sig * 31 + (int)ps.Kind * 4 + (ps.Acquired ? 1 : 0) + (ps.Fitted ? 2 : 0);
                }
            // An unforced rebuild with an unchanged hash keeps the current tray objects.
            if (!force && sig == traySignature) return;
            traySignature = sig;
            // A part held from the tray is cancelled because its tray item is about to be
            // recreated. A part lifted from the seat is kept.
            if (holdingPart && !heldWasFitted) CancelHold();
            ClearTray();
            UpdatePropVisibility();
            if (k.Parts == null) return;
            int slot = 0;
            for (int i = 0; i < k.Parts.Count; i++)
            {
                PartState ps = k.Parts[i];
                // Only parts that are acquired, not fitted and missing are laid out.
                if (ps == null || !ps.Acquired || ps.Fitted || !ps.Missing) continue;
                Mesh mesh = view.PartMesh(ps.Kind, 0);
                KnifeModel.KnifeGeometry g = view.Geometry;
                KnifeModel.KnifePartGeometry pg = g != null ? g.FindPart(ps.Kind, 0) : null;
                if (mesh == null || pg == null) continue;
                GameObject go = new GameObject("TrayPart_" + ps.Kind);
                go.transform.SetParent(root.transform, false);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterial = view.PartMaterialFor(ps.Kind, ps.Original);
                // Slots sit 3 cm apart from x = -2.5 cm, each turned 11° more than the last. Slot
                // 2, for example, sits at x = 3.5 cm with a yaw of 14°.
                Quaternion rot = Quaternion.AngleAxis(-8f + slot * 11f, Vector3.up) * knifePose.rotation;
                Bounds b = mesh.bounds;
                // The lift is at least the mesh's Z extent, so a part tipped onto its side still
                // rests on top of the tray.
                float liftY = Mathf.Abs(Vector3.Dot(rot * b.extents, Vector3.up));
                liftY = Mathf.Max(liftY, b.extents.z);
                // 5.5 mm is the tray's floor height in its local space.
                Vector3 center = tray.transform.TransformPoint(new Vector3(-0.025f + slot * 0.03f, 0.0055f, 0f))
                                 + Vector3.up * liftY;
                go.transform.SetPositionAndRotation(center - rot * pg.Center, rot);
                trayItems.Add(new TrayItem { Kind = ps.Kind, Go = go, CenterWorld = center });
                slot++;
            }
        }

        // ---------------------------------------------------------------
        // Gestures / signalling
        // ---------------------------------------------------------------

        void CancelGestures()
        {
            // Ends every gesture. A swing is committed through EndSwing, and the other gestures
            // are simply dropped.
            if (swinging) EndSwing();
            charging = false;
            oiling = false;
            gluing = false;
            if (holdingPart) CancelHold();
            force01 = 0f;
        }

        /// <summary>
        /// Each call replaces any earlier message and restarts its visible time.
        /// </summary>
        void Status(string key)
        {
            statusKey = key;
            statusTime = Time.time;
        }

        /// <summary>
        /// Hash of the task list, in order, built from each task's kind, part, done flag and
        /// blocking flag. It is 0 when there is no knife.
        /// </summary>
        int TaskSignature()
        {
            KnifeState k = Knife;
            if (k == null) return 0;
            List<RepairTask> tasks = RepairModel.Tasks(k);
            // Starting from the count makes an empty list and a one-task list hash differently.
            int sig = tasks.Count;
            for (int i = 0; i < tasks.Count; i++)
                sig = sig * 31 + (int)tasks[i].Kind * 7 + (int)tasks[i].Part * 3
                      + (tasks[i].Done ? 1 : 0) + (tasks[i].Blocking ? 2 : 0);
            return sig;
        }

        /// <summary>
        /// Fires TaskChanged when the task hash differs from the last one sent, or always when
        /// forced. It then stores the new hash.
        /// </summary>
        void RaiseTaskChanged(bool force)
        {
            int sig = TaskSignature();
            // A forced call still stores the hash, so the next poll does not fire again for the
            // same change.
            if (!force && sig == taskSignature) return;
            taskSignature = sig;
            // A handler that throws is logged, and the stage carries on with this frame.
            if (TaskChanged != null)
                try { TaskChanged(); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
