/*
 * Runs the paper sharpness test on the workbench. BuildScene hangs a procedural sheet from one
 * corner, split at a kerf line into a held part and a free strip, and places the knife above its
 * top edge. Each Update reads the hold input, constrains the grip against the sheet, and hands the
 * blade's depth to CutStep, which turns it into cut advance, deflection, tears, resistance, stroke
 * statistics and sound. Finish scores the stroke with ComputeSmoothness and SharpnessTests.Paper
 * and turns reported snags into tears. On a through cut it also detaches the strip so UpdateFall
 * can drop it. Disp, ComputeRows and BuildPiece read the shared cut state (cutDepth, tears, bow,
 * drag, crumple, curl, lean) to reshape both meshes. Result is published only after the Settling
 * timer runs out.
 */
using System;
using System.Collections.Generic;
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// The paper sharpness test: the knife is drawn down through a sheet of
    /// paper held at one corner. The cut bites, advances with the blade,
    /// tears where the edge is dull or chipped, and on a full cut the strip
    /// falls onto the bench. The stroke's smoothness feeds the test result.
    /// </summary>
    public sealed class PaperTestStage : MonoBehaviour, IWorkStage
    {
        // --- Sheet -----------------------------------------------------------
        public const float SheetW = 0.14f;                     // metres
        /// <summary>
        /// Cut depth is measured downward from the top edge over this height. CutProgress divides
        /// by it, so 0.05 of cut reads as 0.25.
        /// </summary>
        public const float SheetH = 0.2f;                      // metres
        /// <summary>
        /// Height of the sheet's top edge above the table top; BuildScene adds it to
        /// WorkbenchScene.TableTopY to get topY.
        /// </summary>
        public const float SheetTop = 0.3f;                    // metres
        /// <summary>
        /// Rotation about world up that turns Vector3.right into sheetRight, the sheet's width
        /// direction.
        /// </summary>
        public const float SheetYaw = 55f;                     // degrees
        /// <summary>
        /// The kerf runs at this fraction of the width: 0.14 × 0.62 puts it 0.0868 from the held
        /// corner and leaves a free strip 0.0532 wide.
        /// </summary>
        public const float KerfFrac = 0.62f;
        // Ready placement: the knife rests above the top edge of the sheet.
        public const float ReadyHeight = 0.045f;               // metres
        /// <summary>
        /// Edge parameter handed to GripForEdgePoint, so that this point of the edge sits
        /// ReadyHeight above the crossing line in the ready pose.
        /// </summary>
        public const float ReadyEdgeT = 0.12f;

        // Radius around the holding hand in which the blade cuts the hand.
        public const float HandCutRadius = 0.025f;             // metres

        // --- Cutting behaviour ----------------------------------------------
        // Deflection of the paper before the edge bites.
        public const float BiteDeflSharp = 0.0025f;
        /// <summary>
        /// The bite threshold lerps from this dull value to BiteDeflSharp by the sharpness factor,
        /// and a sideways slice lowers it by up to 30%. At sharpness 0 with a full slice it is
        /// 0.0075 × 0.7 = 0.00525.
        /// </summary>
        public const float BiteDeflDull = 0.0075f;             // metres

        // Deflection kept while the cut advances.
        public const float HoldDeflSharp = 0.0007f;
        /// <summary>
        /// This part of the blade's lead over the cut is not turned into advance. The value lerps
        /// between the dull and sharp settings, and slicing shrinks it by up to SliceRelief.
        /// </summary>
        public const float HoldDeflDull = 0.0055f;             // metres

        // Largest deflection of the paper ahead of the blade.
        public const float MaxDeflection = 0.014f;             // metres

        /// <summary>
        /// Per-second rate at which the cut closes on the blade; each frame closes 1 −
        /// exp(−dt·rate) of the remaining lead. At 60 fps, 30 closes about 39% per frame and 7
        /// about 11%.
        /// </summary>
        public const float CatchRateSharp = 30f;
        public const float CatchRateDull = 7f;
        /// <summary>
        /// Horizontal knife speed at which the slice boost saturates: rawBoost = |vx| / 0.08,
        /// clamped to 1, so 0.04 gives 0.5.
        /// </summary>
        public const float SliceRefSpeed = 0.08f;
        /// <summary>
        /// At full boost, SliceRelief cuts the hold deflection by 45% and SliceCatchBoost raises
        /// the catch rate by 80%.
        /// </summary>
        public const float SliceRelief = 0.45f;
        public const float SliceCatchBoost = 0.8f;

        // Distance along the cut between tears from a dull or chipped edge.
        public const float TearSpacing = 0.012f;               // metres

        // --- Resistance -----------------------------------------------------
        public const float SharpResistance = 0.08f;
        /// <summary>
        /// Resistance is 0.08 plus (1 − sharp) times this value. Before the bite the dull term is
        /// scaled by 0.6 and BiteResistance is added. A fully sharp edge gives 0.38 before the bite
        /// and 0.08 after; a fully dull one gives 0.83 in both cases.
        /// </summary>
        public const float DullResistance = 0.75f;
        public const float BiteResistance = 0.3f;

        // --- Usable part of the edge ----------------------------------------
        public const float EdgeTMin = 0.02f;
        /// <summary>
        /// Crossings at edge parameters outside (0.02, 0.98) do not count as inside, so the very
        /// tip and heel cannot start or carry a cut.
        /// </summary>
        public const float EdgeTMax = 0.98f;

        // Depth below the top edge that still counts as an entry.
        public const float EntryTolerance = 0.003f;            // metres

        // Height above the top edge at which the blade has left the sheet.
        public const float ExitHeight = 0.012f;                // metres

        // --- Kerf -----------------------------------------------------------
        public const float KerfHalfGap = 0.00022f;
        /// <summary>
        /// Every cut row opens by KerfHalfGap on each side of the cut line. WedgeOpen adds up to
        /// this much more per side along the blade height while the blade sits in the kerf.
        /// </summary>
        public const float WedgeOpen = 0.0009f;

        // --- Sheet shape ----------------------------------------------------
        public const float BaseBowZ = 0.003f;                  // metres
        /// <summary>
        /// Droop and curl grow with the square of the distance past the kerf. At the free edge the
        /// droop is the full 0.01 at the top row and half of that at the bottom.
        /// </summary>
        public const float FreeDroop = 0.01f;                  // metres
        public const float FreeCurl = 0.004f;                  // metres

        // Bow of the paper around the blade.
        public const float BowRx = 0.03f;                      // metres
        /// <summary>
        /// The bow envelope is a Gaussian centred on the kerf at cutDepth. It has horizontal radius
        /// BowRx and vertical radius BowRyBelow below the cut front or BowRyAbove above it.
        /// </summary>
        public const float BowRyBelow = 0.05f;                 // metres
        public const float BowRyAbove = 0.014f;                // metres
        /// <summary>
        /// Scales the out-of-plane push of the bow relative to its downward pull.
        /// </summary>
        public const float BowOutZ = 1.5f;

        // --- Crumpling ------------------------------------------------------
        public const float CrumpleAmp = 0.0035f;               // metres

        // Lean of the cut strip away from the held part.
        public const float FreeLeanMaxDeg = 7f;                // degrees
        /// <summary>
        /// Height above the cut front over which the strip's lean ramps in.
        /// </summary>
        public const float LeanZone = 0.03f;                   // metres

        // --- Falling strip --------------------------------------------------
        public const float FallGravity = 4.5f;
        /// <summary>
        /// Downward acceleration of the falling strip, applied each frame before the exponential
        /// drag.
        /// </summary>
        public const float FallDrag = 3.5f;
        /// <summary>
        /// Amplitude of the sideways flutter added to world x velocity as sin(9·t).
        /// </summary>
        public const float FallFlutter = 0.5f;
        /// <summary>
        /// Exponential decay rate per second of the strip's spin.
        /// </summary>
        public const float FallSpinDamp = 1.6f;
        /// <summary>
        /// Curl target, in radians of arc across the strip's width; curl moves toward it at
        /// FallCurlRate per second.
        /// </summary>
        public const float FallCurl = 2.2f;
        public const float FallCurlRate = 3.5f;

        // Seconds before the result is shown.
        public const float ResultHoldClean = 1.5f;
        /// <summary>
        /// Seconds spent in Settling before Result is published: 1.5 after a through cut and 1.1
        /// after a cut that stopped early.
        /// </summary>
        public const float ResultHoldTorn = 1.1f;

        /// <summary>
        /// Amount of cut advance, weighted by sharpness, between one-shot cut sounds; at sharpness
        /// 1 that is one sound per 0.05 of cut.
        /// </summary>
        public const float CutSoundStep = 0.05f;

        /// <summary>
        /// 101 rows put one row every 0.002 down the 0.2 sheet; ComputeRows and BuildPiece use the
        /// same spacing.
        /// </summary>
        private const int   Rows = 101;      // rows along the height
        private const int   ColsHeld = 13;   // columns of the held part
        private const int   ColsFree = 10;   // columns of the free strip
        /// <summary>
        /// Exponent of the column spacing. With 13 held columns, the last gap before the kerf is
        /// only about 0.4% of the span.
        /// </summary>
        private const float ColPow = 2.2f;   // column concentration towards
                                             // the cut.

        public static readonly Vector3 KnifeForearmDir =
            new Vector3(0.9f, -0.35f, -0.25f);

        /// <summary>
        /// Ready → Cutting on entry at the top edge, Cutting → Settling in Finish, Settling → Done
        /// when the result timer runs out. A shallow cut that is abandoned drops back to Ready, and
        /// ResetAttempt always returns to Ready.
        /// </summary>
        enum Phase { Ready, Cutting, Settling, Done }

        /// <summary>
        /// One tear along the cut. ComputeRows widens the kerf from it, and Disp crumples the paper
        /// around it.
        /// </summary>
        private sealed class Tear
        {
            /// <summary>
            /// Depth at which the tear's widening peaks. It ramps in from 0.3·Len above this depth
            /// and fades out by Len below it.
            /// </summary>
            public float H;
            /// <summary>
            /// Length of the tear down the cut, from 0.008 to 0.02 by severity.
            /// </summary>
            public float Len;
            /// <summary>
            /// Extra gap on the held side at the tear's peak, varied by 70–100% with noise.
            /// </summary>
            public float DepthL;
            /// <summary>
            /// Extra gap on the strip side at the tear's peak.
            /// </summary>
            public float DepthR;
            /// <summary>
            /// Amplitude of the sideways wobble of the cut line within the tear.
            /// </summary>
            public float Dev;
            /// <summary>
            /// Severity 0–1. It scales length, gap widths, wobble, crumple radius and amount.
            /// </summary>
            public float Sev;
            /// <summary>
            /// Edge parameter where the tear was made.
            /// </summary>
            public float T;
            /// <summary>
            /// Per-tear seed for the noise in gaps, wobble and crumple, so a tear keeps the same
            /// shape every rebuild.
            /// </summary>
            public int Seed;
        }

        /// <summary>
        /// Set by Begin. Once active is true, View, Bench and Knife are known to be non-null.
        /// </summary>
        private StageContext ctx;
        /// <summary>
        /// True only after Begin received a complete context. Update and End do nothing while it is
        /// false.
        /// </summary>
        private bool active;

        /// <summary>
        /// Current step of the test. IsCutting, the guidance in Update and the mesh choices all
        /// read it.
        /// </summary>
        private Phase phase;
        /// <summary>
        /// Shared grab-and-drag handler that owns the grip position, its velocity, its jerk and the
        /// held state.
        /// </summary>
        private readonly TestKnifeHold hold = new TestKnifeHold();

        /// <summary>
        /// Fixed knife orientation from BuildScene. The knife only translates in the knife plane.
        /// </summary>
        private Quaternion knifeRot;
        /// <summary>
        /// Grip position at which the edge point ReadyEdgeT sits ReadyHeight above the crossing
        /// line.
        /// </summary>
        private Vector3 readyGrip;
        /// <summary>
        /// Blade height at the crossing, floored at 0.006 in CutStep; ComputeRows sizes the wedge
        /// opening by it.
        /// </summary>
        private float bladeH = 0.02f;

        /// <summary>
        /// World x of the vertical line where the edge crossing is measured; the kerf top sits on
        /// it.
        /// </summary>
        private float crossX;
        /// <summary>
        /// World z of the knife plane; the grip's z is forced to it every frame.
        /// </summary>
        private float planeZ;
        /// <summary>
        /// World y of the sheet's top edge. Depths are topY minus the crossing height.
        /// </summary>
        private float topY;
        /// <summary>
        /// Plane facing −z at planeZ, handed to the hold's input for projecting the pointer.
        /// </summary>
        private Plane knifePlane;

        // Scene objects.
        private GameObject root;
        /// <summary>
        /// Sheet transform. Its local x runs along sheetRight, y is up, z is the sheet normal, and
        /// its origin is the held top corner.
        /// </summary>
        private Transform sheetT;
        /// <summary>
        /// Pivot at the bottom of the kerf. The strip hangs from it and falls with it once
        /// detached.
        /// </summary>
        private Transform freePivot;
        /// <summary>
        /// Strip object under the pivot; its vertices are converted to world space for the landing
        /// test.
        /// </summary>
        private Transform freeObjT;
        /// <summary>
        /// Base rotation of the sheet; sway is applied on top of it each frame.
        /// </summary>
        private Quaternion sheetBaseRot;
        /// <summary>
        /// Sheet origin, set back KerfS along sheetRight from the crossing point so that the kerf
        /// lies on the crossing line.
        /// </summary>
        private Vector3 heldCorner;
        /// <summary>
        /// World width direction of the sheet.
        /// </summary>
        private Vector3 sheetRight;
        /// <summary>
        /// World normal of the sheet. Fibres and the strip's spin are offset along it.
        /// </summary>
        private Vector3 sheetNormalW;

        // The hand holding the sheet, and the fibre particles.
        private HandProxy offHand;
        /// <summary>
        /// Particle system that throws fibres at tears; cleared on reset.
        /// </summary>
        private BitsFx fx;
        /// <summary>
        /// Unit box mesh scaled per fibre.
        /// </summary>
        private Mesh fibreMesh;
        /// <summary>
        /// Paper material shared by both sheet pieces and the fibres.
        /// </summary>
        private Material paperMat;

        // Cut state.
        private float cutDepth;        // metres
        /// <summary>
        /// Blade lead past the cut, clamped to 0..MaxDeflection. It is the target of the bow
        /// spring.
        /// </summary>
        private float deflect;
        /// <summary>
        /// Visible bow and its velocity, a damped spring following deflect.
        /// </summary>
        private float bowVis;
        private float bowVel;
        /// <summary>
        /// Sideways shift of the paper around the cut front, eased toward a target taken from the
        /// knife's x speed.
        /// </summary>
        private float dragShift;
        /// <summary>
        /// Crumple level 0–1 around the cut front. It rises while a chipped edge is below the top
        /// edge and decays otherwise.
        /// </summary>
        private float liveCrumple;
        /// <summary>
        /// Resistance computed by CutStep and fed to the hold on the next frame.
        /// </summary>
        private float resistance;

        /// <summary>
        /// Set once the lead exceeds the bite deflection. The cut only advances after this.
        /// </summary>
        private bool bitten;
        /// <summary>
        /// Tears in the order added. Each one shapes every row and vertex on each rebuild.
        /// </summary>
        private readonly List<Tear> tears = new List<Tear>();
        /// <summary>
        /// Whether the previous advancing step was on a chipped part. Entering a chipped run tears
        /// at once.
        /// </summary>
        private bool inDull;
        /// <summary>
        /// True only for a frame that was cutting with a usable crossing below the top edge.
        /// </summary>
        private bool prevInside;
        /// <summary>
        /// Whether the edge crossed the line in the previous frame.
        /// </summary>
        private bool prevCrossing;
        /// <summary>
        /// Previous crossing depth. −1 means no crossing, or a crossing above the top edge that was
        /// then lost.
        /// </summary>
        private float prevDepth;
        /// <summary>
        /// Advance accumulated on a chipped run since the last tear.
        /// </summary>
        private float dullRun;

        // Audio.
        private float advRate;
        /// <summary>
        /// Sharpness-weighted advance since the last one-shot cut sound.
        /// </summary>
        private float soundAcc;

        // Stroke statistics.
        private bool bladeInKerf;
        /// <summary>
        /// Per-2-mm samples of (cutDepth, edge parameter), used to place snag tears at the depth
        /// where that part of the edge cut.
        /// </summary>
        private readonly List<Vector2> contactLog = new List<Vector2>();
        /// <summary>
        /// Sums over the valid stat frames: positive feed speed, squared feed speed (negative
        /// speeds included) and hold jerk.
        /// </summary>
        private float speedSum, speedSqSum, jerkSum;
        /// <summary>
        /// Seconds with feed below 0.012, distance moved upward, and seconds released after the
        /// bite.
        /// </summary>
        private float pauseTime, upward, releasedTime;
        /// <summary>
        /// Blade depth at the previous stat frame; the feed rate is taken from the blade, not from
        /// the cut.
        /// </summary>
        private float prevDepthStat;
        /// <summary>
        /// Number of stat frames summed; ComputeSmoothness needs at least 3.
        /// </summary>
        private int speedN;
        /// <summary>
        /// False after any frame that was released or not bitten, so the next stat frame only
        /// records a baseline instead of a jump.
        /// </summary>
        private bool statValid;
        /// <summary>
        /// Random seed per attempt, used for kerf noise, live crumple and tear seeds.
        /// </summary>
        private int seed;

        // --- Result and falling strip -------------------------------------
        private TestResult pendingResult;
        /// <summary>
        /// Counts down in Settling; when it runs out, pendingResult becomes Result.
        /// </summary>
        private float resultTimer;
        /// <summary>
        /// True only after a through cut. It puts every row into free mode and stops the guidance
        /// and upward blocking.
        /// </summary>
        private bool complete;
        /// <summary>
        /// Depth the strip leans from; follows cutDepth while cutting and is set to SheetH on
        /// detach.
        /// </summary>
        private float leanFront;
        /// <summary>
        /// Curl of the falling strip in radians across its width.
        /// </summary>
        private float curl;
        /// <summary>
        /// Set by StartFall. The strip stops taking blade effects and is rebuilt until it settles.
        /// </summary>
        private bool detached;
        /// <summary>
        /// Set when the lowest sampled strip vertex reaches the landing height.
        /// </summary>
        private bool landed;
        /// <summary>
        /// Time since detach; drives the flutter phase.
        /// </summary>
        private float fallT;
        /// <summary>
        /// World velocity, and angular velocity in degrees per second applied as Euler angles each
        /// frame.
        /// </summary>
        private Vector3 fallVel, fallAng;
        /// <summary>
        /// Settle progress 0–1 over 0.35 seconds.
        /// </summary>
        private float settleT;
        /// <summary>
        /// Rotation at landing and the rotation that lays the strip's face vertical-normal.
        /// </summary>
        private Quaternion settleFrom, settleTo;

        // Sway of the held sheet.
        private float sway, swayVel;

        // HUD.
        private string statusKey;

        public string TitleKey { get { return "stage.paper.title"; } }

        /// <summary>
        /// True once a result exists, which only happens after Settling ends.
        /// </summary>
        public bool CanFinish { get { return active && Result != null; } }

        public event Action<CutOutcome> CutHappened;

        /// <summary>
        /// Stays null through Cutting and Settling; set in Update from pendingResult.
        /// </summary>
        public TestResult? Result { get; private set; }

        public bool IsCutting { get { return phase == Phase.Cutting; } }

        /// <summary>
        /// Clamped to 0–1, so the value stays at 1 after Finish snaps cutDepth to SheetH.
        /// </summary>
        public float CutProgress { get { return Mathf.Clamp01(cutDepth / SheetH); } }

        public bool IsHolding { get { return hold.Holding; } }

        public string HintKey { get { return "bench.hint.paper"; } }

        public string StatusKey { get { return statusKey; } }

        /// <summary>
        /// Grabbing is refused outside Ready and Cutting, while a release request always reaches
        /// the hold.
        /// </summary>
        public void DevGrab(bool holdKnife)
        {
            if (!active) { return; }
            if (holdKnife && phase != Phase.Ready && phase != Phase.Cutting)
            {
                return;
            }
            hold.DevGrab(holdKnife);
        }

        // --- Setup --------------------------------------------------------

        public void Begin(StageContext context)
        {
            // Stored before the check, so End can still reach the bench when Begin bailed out.
            ctx = context;
            // Profile may be null; only view, bench and knife are required.
            if (ctx == null || ctx.View == null || ctx.Bench == null ||
                ctx.Knife == null)
            {
                active = false;
                return;
            }
            active = true;
            ctx.View.SetOpenForced(1f, true);
            ctx.Bench.SyncDay(ctx.Profile != null ? ctx.Profile.Day : null,
                ctx.Profile != null ? ctx.Profile.Tools : null);
            // BuildScene has to run first, because ResetAttempt needs root, readyGrip and the
            // meshes and FrameCamera needs knifeRot and readyGrip.
            BuildScene();
            ResetAttempt();
            FrameCamera();
            HandProxy hand = ctx.Bench.Hand;
            // The knife hand follows at 30 and grips the handle.
            hand.SetFollowSpeed(30f);
            hand.SetHandPose(HandPose.GripHandle, true);
            TestKnifeHold.PlaceKnifeHand(hand, ctx.View, KnifeForearmDir);
        }

        /// <summary>
        /// Does nothing if Begin never activated the stage, so a second call is harmless.
        /// </summary>
        public void End()
        {
            if (!active) { return; }
            active = false;
            // Releases the knife before the scene goes, so the hold keeps no grip into the next
            // stage.
            hold.ForceRelease();
            GameAudio.SetLoop("paper_cut_loop", 0f);
            if (root != null) { UnityEngine.Object.Destroy(root); }
            root = null;
            // The holding hand is only hidden here; OnDestroy removes its object.
            if (offHand != null) { offHand.Visible = false; }
            if (ctx != null && ctx.Bench != null)
            {
                ctx.Bench.FocusOn(BenchFocus.Overview);
                ctx.Bench.Hand.Visible = false;
                if (ctx.View != null)
                {
                    // Sends the knife back to the bench's rest pose at speed 5 rather than
                    // snapping it.
                    Pose rest = ctx.View.RestPose(ctx.Bench.KnifeRest);
                    ctx.View.SetPoseTarget(rest.position, rest.rotation,
                        5f);
                }
            }
            StageCommon.RestoreCursor();
        }

        // --- Attempt reset ------------------------------------------------

        /// <summary>
        /// Back to ready: a fresh sheet, the strip reattached and the knife
        /// back at its ready grip.
        /// </summary>
        public void ResetAttempt()
        {
            // Clearing Result makes CanFinish false again until a new attempt settles.
            Result = null;
            phase = Phase.Ready;
            cutDepth = 0f;
            deflect = 0f;
            bowVis = 0f; bowVel = 0f;
            dragShift = 0f;
            liveCrumple = 0f;
            resistance = 0f;
            bitten = false;
            inDull = false;
            prevInside = false;
            prevCrossing = false;
            // −1 marks no previous crossing, so the first crossing frame cannot count as an entry
            // from the top.
            prevDepth = -1f;
            dullRun = 0f;
            advRate = 0f;
            soundAcc = 0f;
            bladeInKerf = false;
            tears.Clear();
            contactLog.Clear();
            speedSum = speedSqSum = jerkSum = 0f;
            pauseTime = upward = releasedTime = 0f;
            speedN = 0;
            statValid = false;
            complete = false;
            detached = false;
            landed = false;
            leanFront = 0f;
            curl = 0f;
            fallT = 0f;
            settleT = 0f;
            sway = 0f; swayVel = 0f;
            statusKey = "bench.status.grab_knife";
            // A new seed per attempt changes the kerf wiggle, crumple and tear noise.
            seed = UnityEngine.Random.Range(0, 10000);

            if (fx != null) { fx.Clear(); }
            if (freePivot != null && sheetT != null)
            {
                // The strip goes back under the sheet in local space, dropping whatever world pose
                // the fall left it in.
                freePivot.SetParent(sheetT, false);
                // Local placement is restored because StartFall moved the pivot to the root. -SheetH
                // offsets the strip's own (-KerfS, SheetH) placement, so strip
                // vertices use sheet coordinates.
                freePivot.localPosition = new Vector3(KerfS, -SheetH, 0f);
                freePivot.localRotation = Quaternion.identity;
            }

            // Skipped when BuildScene has not run; hold.Reset needs readyGrip.
            if (ctx != null && ctx.View != null && root != null)
            {
                hold.Reset(readyGrip);
                ctx.View.SetPoseImmediate(
                    TestKnifeHold.RootFor(ctx.View, knifeRot, readyGrip),
                    knifeRot);
            }
            GameAudio.SetLoop("paper_cut_loop", 0f);
            // Rebuilds both pieces so the fresh sheet shows no kerf gaps, tears or curl.
            RebuildMeshes(true, true);
        }

        /// <summary>
        /// 0.14 × 0.62 = 0.0868, the kerf's distance across from the held corner in sheet-local x.
        /// </summary>
        float KerfS { get { return SheetW * KerfFrac; } }

        /// <summary>
        /// Creates the whole test scene under a new root: sheet transform, two dynamic meshes,
        /// strip pivot, fibre effects, knife pose and holding hand.
        /// </summary>
        void BuildScene()
        {
            // Calling it again replaces the previous scene instead of stacking a second one.
            if (root != null) { UnityEngine.Object.Destroy(root); }
            Transform work = ctx.Bench.TestArea;
            root = new GameObject("PaperTest");
            root.transform.SetParent(ctx.Bench.transform, false);
            topY = WorkbenchScene.TableTopY + SheetTop;
            crossX = work.position.x;
            planeZ = work.position.z;
            // The plane faces −z and passes through planeZ, matching the z forced onto the grip.
            knifePlane = new Plane(Vector3.back,
                new Vector3(0f, 0f, planeZ));

            sheetRight = Quaternion.Euler(0f, SheetYaw, 0f) * Vector3.right;
            // The origin is placed so that the point KerfS along the width lands exactly on the
            // crossing line at the top edge.
            heldCorner = new Vector3(crossX, topY, planeZ) -
                sheetRight * KerfS;
            Vector3 sheetNormal = Vector3.Cross(sheetRight, Vector3.up);
            // LookRotation along the normal with world up makes the sheet's local x equal
            // sheetRight, so sheet-local coordinates are (across, up, out of plane).
            sheetBaseRot = Quaternion.LookRotation(sheetNormal, Vector3.up);
            sheetNormalW = sheetNormal;

            sheetT = ProcMesh.Empty("Sheet", root.transform,
                Vector3.zero, Quaternion.identity).transform;
            sheetT.SetPositionAndRotation(heldCorner, sheetBaseRot);

            paperMat = BenchMaterials.Lit(Color.white,
                ProcTex.Paper(), 0.18f, 0f);
            heldMesh = new Mesh { name = "PaperHeld" };
            // Marked dynamic because the vertices are rewritten on most frames while cutting.
            heldMesh.MarkDynamic();
            freeMesh = new Mesh { name = "PaperStrip" };
            freeMesh.MarkDynamic();

            // Builds fixed triangle lists once; later rebuilds only rewrite vertices and uv.
            InitMesh(heldMesh, ColsHeld, out heldV, out heldUv);
            InitMesh(freeMesh, ColsFree, out freeV, out freeUv);
            ProcMesh.Obj("Held", sheetT, heldMesh, paperMat, Vector3.zero);

            // The strip hangs from a pivot at the bottom of the kerf so it
            // can be detached and dropped as a whole.
            freePivot = ProcMesh.Empty("StripPivot", sheetT,
                new Vector3(KerfS, -SheetH, 0f), Quaternion.identity).transform;
            // The local offset (−KerfS, SheetH) cancels the pivot's placement, so strip vertices
            // computed by Disp in sheet coordinates land in the right place.
            var stripGo = ProcMesh.Obj("Strip", freePivot, freeMesh,
                paperMat, new Vector3(-KerfS, SheetH, 0f));
            freeObjT = stripGo.transform;

            fx = BitsFx.Create(root.transform, "PaperFibres");
            fibreMesh = ProcMesh.Box(Vector3.one);

            // The blade points along −z, and this rotation stays fixed for the whole test.
            knifeRot = TestKnifeHold.Rotation(ctx.View, Vector3.back, true);
            readyGrip = TestKnifeHold.GripForEdgePoint(ctx.View, knifeRot,
                ReadyEdgeT, new Vector3(crossX, topY + ReadyHeight, planeZ));

            // The holding hand is created once and reused across rebuilds.
            if (offHand == null)
            {
                offHand = HandProxy.Create(ctx.Bench.transform, true);
            }
            offHand.SetFollowSpeed(14f);
            offHand.SetHandPose(HandPose.Pinch, true);
            offHand.Visible = true;
            // −1 can never match a bandage count, so the next sync always applies bandages.
            lastBandages = -1;
            // Forced sync and immediate placement so the hand appears already pinching the corner.
            SyncOffHand(true);
            PlaceOffHand(true);
        }

        /// <summary>
        /// Fits the camera to the knife at ready, the sheet's full extent with a 0.02 margin, and
        /// room above the knife.
        /// </summary>
        void FrameCamera()
        {
            Bounds knife = TestKnifeHold.WorldBounds(ctx.View,
                TestKnifeHold.RootFor(ctx.View, knifeRot, readyGrip),
                knifeRot);
            Bounds paper = knife;
            paper.Encapsulate(new Vector3(crossX,
                topY - SheetH - 0.02f, planeZ));
            paper.Encapsulate(heldCorner + new Vector3(-0.02f, 0f, 0f));
            paper.Encapsulate(heldCorner + sheetRight * SheetW +
                Vector3.down * SheetH);
            paper.Encapsulate(knife.max + new Vector3(0.035f, 0.085f, 0f));
            TestKnifeHold.FocusFit(ctx.Bench, paper, 10f, 0.06f);
        }

        // --- Update -------------------------------------------------------

        void Update()
        {
            // root is null before BuildScene and after End, so nothing runs then.
            if (!active || ctx == null || ctx.View == null || root == null)
            {
                return;
            }
            float dt = Time.deltaTime;
            // Zero dt is skipped because the stat code and the loop sound divide by it.
            if (dt <= 0f) { return; }
            var view = ctx.View;
            var cam = ctx.Bench.Camera;

            bool freeKnife = phase != Phase.Ready;
            bool lowRail = phase == Phase.Ready || phase == Phase.Cutting;
            hold.UpdateInput(ctx, cam, knifePlane, view, knifeRot, freeKnife,
                lowRail, dt);

            float length = view.BladeLength;
            // Keeps the grip within 0.07 past either half-blade of the line, 0.03 below the sheet
            // bottom and 0.13 above the top edge.
            hold.ClampTarget(
                new Vector3(crossX - length * 0.5f - 0.07f,
                    topY - SheetH - 0.03f, planeZ),
                new Vector3(crossX + length * 0.5f + 0.07f,
                    topY + 0.13f, planeZ));
            // Resistance from the previous frame's CutStep slows this frame's integration.
            hold.Resistance = resistance;
            // Grip before integration; the guidance rolls x back to it.
            Vector3 before = hold.Grip;
            hold.Integrate(dt);
            Vector3 g = hold.Grip;
            g.z = planeZ;

            float ct; float cy;
            // ct is the edge parameter at the crossing, cy the crossing's world height; depthNow
            // is positive below the top edge.
            bool across = Cross(g, out ct, out cy);
            float depthNow = topY - cy;
            bool inside = across && ct > EdgeTMin && ct < EdgeTMax;

            // A blade that is in the sheet, or that would enter it from the
            // side, keeps its previous horizontal position.
            bool guided = false;
            // Example: a blade swept in sideways at 0.05 depth with no crossing last frame is
            // guided, so its x reverts and it cannot slip in through the side.
            bool inBand = depthNow > EntryTolerance && depthNow < SheetH;
            if (prevInside)
            {
                // While cutting, a crossing that slides off the usable edge range keeps x, so the
                // cut cannot be dragged off the tip.
                if (!inside) { guided = true; }
            }
            else if (across && inBand && !complete)
            {
                // An entry is accepted unguided only on the usable edge, with a crossing last
                // frame that was no deeper than the entry tolerance.
                if (!inside || !prevCrossing || prevDepth > EntryTolerance)
                {
                    guided = !prevCrossing || prevDepth < SheetH;
                }
            }
            if (guided)
            {
                g.x = before.x;
                // The crossing is recomputed at the restored x, because moving the grip changes
                // where the edge meets the line.
                across = Cross(g, out ct, out cy);
                depthNow = topY - cy;
                inside = across && ct > EdgeTMin && ct < EdgeTMax;
            }

            // The blade cannot come back up into the sheet from below.
            if (!complete && across && prevCrossing && prevDepth >= SheetH &&
                depthNow < SheetH)
            {
                // Example: last frame at 0.21, now 0.19; the grip is lowered by 0.01 and the depth
                // held at 0.2.
                g.y += depthNow - SheetH;
                depthNow = SheetH;
            }

            // A cut begins when the held blade enters at the top edge.
            if (phase == Phase.Ready && hold.Holding && inside &&
                depthNow >= 0f && prevCrossing && prevDepth < EntryTolerance)
            {
                // The entry test needs a held knife, a usable crossing, and a previous crossing
                // above the entry tolerance, so only a stroke from the top starts a cut.
                BeginCut();
            }

            // The blade cannot run further ahead of the cut than the paper
            // can deflect.
            if (phase == Phase.Cutting && across && depthNow >
                cutDepth + MaxDeflection)
            {
                // Example: cutDepth 0.05, blade reaching 0.07; the grip is raised to hold the
                // blade at 0.064.
                g.y += depthNow - (cutDepth + MaxDeflection);
                depthNow = cutDepth + MaxDeflection;
            }

            // The corrected grip is written back before the frame ends, so the pose and the next
            // frame both use the constrained position.
            hold.Constrain(g);
            hold.EndFrame(dt);
            Vector3 knifeRoot = TestKnifeHold.RootFor(view, knifeRot,
                hold.Grip);
            view.SetPoseImmediate(knifeRoot, knifeRot);

            // --- Cut ------------------------------------------------------
            if (phase == Phase.Cutting)
            {
                CutStep(across, ct, depthNow, dt);
            }
            else
            {
                resistance = 0f;
                deflect = 0f;
                liveCrumple = Mathf.MoveTowards(liveCrumple, 0f, dt * 3f);
                bladeInKerf = false;
                GameAudio.SetLoop("paper_cut_loop", 0f);
            }
            // Only a cutting frame can arm the guidance, so a Ready knife never gets its x held.
            prevInside = across && inside && depthNow > 0f &&
                         phase == Phase.Cutting;
            prevCrossing = across;
            // Without a crossing, a positive depth is kept and anything else becomes −1. CutStep
            // reads the previous frame's value because this runs after it.
            prevDepth = across ? depthNow : (prevDepth > 0f ? prevDepth : -1f);

            // Damped spring for the visible bow and the sheet's sway.
            float spring = deflect;
            float freq = 45f;
            float zeta = 0.35f;
            // Semi-implicit Euler at 45 rad/s with damping ratio 0.35 is underdamped, so the bow
            // overshoots and rings after the blade moves.
            bowVel += ((spring - bowVis) * freq * freq - bowVel * 2f * zeta * freq) * dt;
            bowVis += bowVel * dt;
            // The sway spring runs at 7 rad/s with a damping ratio of 0.12. The
            // sway is applied in degrees about the sheet's local z.
            swayVel += (-sway * 7f * 7f - swayVel * 2f *
                        0.12f * 7f) * dt;
            sway += swayVel * dt;
            sheetT.rotation = sheetBaseRot * Quaternion.Euler(0f, 0f, sway);

            if (phase == Phase.Settling || phase == Phase.Done)
            {
                UpdateFall(dt);
            }

            // --- Meshes ---------------------------------------------------
            bool bowMoving = Mathf.Abs(bowVis) > 1e-05f || Mathf.Abs(bowVel) > 0.0001f;
            // The held piece is rebuilt while cutting or while bow or crumple are still visible.
            bool needHeld = phase == Phase.Cutting || bowMoving || liveCrumple > 0.001f;
            // && binds before ||: the strip is also rebuilt after detaching until it has landed
            // and finished settling.
            bool needFree = needHeld || detached && (!landed || settleT < 1f);
            if (needHeld || needFree)
            {
                RebuildMeshes(needHeld, needFree);
            }

            if (phase == Phase.Settling)
            {
                // Result stays null until the timer runs out, even though the score is already
                // known.
                resultTimer -= dt;
                if (resultTimer <= 0f)
                {
                    Result = pendingResult;
                    phase = Phase.Done;
                }
            }

            TestKnifeHold.PlaceKnifeHand(ctx.Bench.Hand, view, KnifeForearmDir);
            SyncOffHand(false);
            PlaceOffHand(false);

            // Status stays null while holding; Finish sets the Settling and Done messages.
            if (phase == Phase.Ready) { statusKey = hold.Holding ? null : "bench.status.grab_knife"; }

            // --- Cutting the holding hand ---------------------------------
            Vector3 hand = HandTip; hand.z = planeZ;
            if (phase == Phase.Ready || phase == Phase.Cutting)
            {
                // Only checked in Ready and Cutting; the outcome is raised to listeners unless it
                // is None.
                if (hold.NearHandCut(ctx, view, hand, dt, HandCutRadius, true))
                {
                    CutOutcome outcome = StageCommon.RegisterCut(ctx);
                    if (outcome != CutOutcome.None && CutHappened != null)
                    {
                        CutHappened(outcome);
                    }
                }
            }
        }

        /// <summary>
        /// Finds where the edge meets the vertical line x = crossX for the knife rooted at this
        /// grip.
        /// </summary>
        bool Cross(Vector3 grip, out float t, out float y)
        {
            return TestKnifeHold.FindCrossing(ctx.View,
                TestKnifeHold.RootFor(ctx.View, knifeRot, grip),
                knifeRot, crossX, out t, out y);
        }

        /// <summary>
        /// Resets only cut and stat state; tears and the sheet shape carry over from a previous
        /// abandoned cut.
        /// </summary>
        void BeginCut()
        {
            phase = Phase.Cutting;
            cutDepth = 0f;
            bitten = false;
            inDull = false;
            dullRun = 0f;
            statValid = false;
            // The stroke is judged on this cut alone, not on a shallow one abandoned before it.
            speedSum = speedSqSum = jerkSum = 0f;
            pauseTime = upward = releasedTime = 0f;
            speedN = 0;
            contactLog.Clear();
            statusKey = null;
        }

        /// <summary>
        /// One frame of cutting: bite, advance of the cut, tears, resistance,
        /// stroke statistics, sound, and the end of the cut.
        /// Returns how far the cut advanced.
        /// </summary>
        float CutStep(bool crossing, float ct, float depthNow, float dt)
        {
            // A non-crossing frame returns 0. sharp only matters on the crossing path.
            float advance = 0f;
            float sharp = 1f;
            bool chipped = false;

            if (crossing)
            {
                // Height of the blade at the crossing point, floored at 0.006.
                bladeH = Mathf.Max(0.006f, ctx.View.HeightAt(ct));
                float tool = StageCommon.ToolCap(ctx);
                float eff = TestKnifeHold.EffectiveSharpness(ctx.Knife, ct,
                    tool);
                float chip = TestKnifeHold.ChipAt(ctx.Knife, ct);
                // Below the snag sharpness, or above the chip limit, the step counts as chipped
                // and tears.
                chipped = eff < SharpnessTests.PaperSnagBelow || chip > SharpnessTests.PaperChipSnag;
                // Example: chip 0.15 scales the factor by 1 − 0.5 × 0.6 = 0.7. Chipped steps are
                // then capped at 0.25.
                sharp = ProcTex.Smooth(28f, 48f, eff) *
                        (1f - Mathf.Clamp01(chip / 0.3f) * 0.6f);
                if (chipped) { sharp = Mathf.Min(sharp, 0.25f); }
                // A sideways slice lowers the bite and hold deflections and speeds up the catch
                // rate.
                float rawBoost = Mathf.Clamp01(Mathf.Abs(hold.Velocity.x) /
                    SliceRefSpeed);

                // Depth the blade is ahead of the cut.
                float gone = depthNow - cutDepth;
                if (!bitten)
                {
                    // Example: sharpness 1, no slice: the bite happens once the blade leads the
                    // cut by 0.0025.
                    float biteDefl = Mathf.Lerp(BiteDeflDull, BiteDeflSharp,
                        sharp) * (1f - 0.3f * rawBoost);
                    if (gone > biteDefl)
                    {
                        bitten = true;
                        GameAudio.PlayOneShot("paper_cut",
                            Mathf.Lerp(0.45f, 0.8f, sharp));
                        swayVel += 12f;
                    }
                }

                // Example at 60 fps: sharp 1, no slice, lead 0.005; (0.005 − 0.0007) × 0.393 ≈
                // 0.0017 of advance.
                if (bitten && gone > 0f)
                {
                    float holdDefl = Mathf.Lerp(HoldDeflDull, HoldDeflSharp,
                        sharp) * (1f - SliceRelief * rawBoost);
                    if (gone > holdDefl)
                    {
                        float catchRate = Mathf.Lerp(CatchRateDull, CatchRateSharp,
                            sharp) * (1f + SliceCatchBoost * rawBoost);
                        advance = (gone - holdDefl) *
                                  (1f - Mathf.Exp(-dt * catchRate));
                        // The cut never goes past the bottom edge.
                        advance = Mathf.Min(advance, SheetH - cutDepth);
                        cutDepth += advance;
                    }
                }

                deflect = Mathf.Clamp(depthNow - cutDepth, 0f, MaxDeflection);
                // True when the blade is at most 0.002 above the cut front, or below it;
                // ComputeRows then opens the wedge.
                bladeInKerf = depthNow > cutDepth - 0.002f && bitten;

                // A dull or chipped edge tears the paper at intervals.
                if (bitten && chipped && advance > 0f)
                {
                    dullRun += advance;
                    if (!inDull || dullRun >= TearSpacing)
                    {
                        AddTear(cutDepth, ct, eff, chip, true);
                        dullRun = 0f;
                    }
                    inDull = true;
                }
                else if (!chipped)
                {
                    inDull = false;
                    dullRun = 0f;
                }

                // Paper drag and resistance need at least 0.0003 of lead.
                bool belowEdge = gone > 0.0003f;
                resistance = belowEdge && hold.Holding
                    ? SharpResistance + (1f - sharp) *
                      DullResistance * (bitten ? 1f : 0.6f) +
                      (bitten ? 0f : BiteResistance)
                    : 0f;

                // Sideways drag of the paper with the blade.
                float targetDrag = belowEdge
                    ? Mathf.Clamp(hold.Velocity.x * (1f - sharp) * 0.06f,
                        -0.005f, 0.005f)
                    : 0f;
                dragShift = Mathf.Lerp(dragShift, targetDrag,
                    1f - Mathf.Exp(-dt * 8f));
                liveCrumple = Mathf.MoveTowards(liveCrumple,
                    chipped && belowEdge ? 1f : 0f, dt * 5f);

                // Record where along the edge each part of the cut was made.
                if (advance > 0f)
                {
                    // A sample is added per 0.002 of new cut depth, matching the row spacing.
                    if (contactLog.Count == 0 ||
                        cutDepth - contactLog[contactLog.Count - 1].x > 0.002f)
                    {
                        contactLog.Add(new Vector2(cutDepth, ct));
                    }
                }

                // Stroke statistics, only while the knife is held in the cut.
                if (hold.Holding && bitten)
                {
                    if (statValid)
                    {
                        float feedRate = (depthNow - prevDepthStat) / dt;
                        if (feedRate < 0f) { upward += -feedRate * dt; }
                        if (feedRate < 0.012f) { pauseTime += dt; }
                        speedSum += Mathf.Max(0f, feedRate);
                        speedSqSum += feedRate * feedRate;
                        jerkSum += hold.Jerk;
                        speedN++;
                    }
                    // The baseline is stored even on the first valid frame, which records nothing
                    // else.
                    prevDepthStat = depthNow;
                    statValid = true;
                }
                else
                {
                    statValid = false;
                    // Time let go after the bite counts at 30% weight in the pause penalty.
                    if (bitten && !hold.Holding) { releasedTime += dt; }
                }

                // Cutting sound follows the rate of advance.
                advRate = Mathf.Lerp(advRate, advance / dt,
                    1f - Mathf.Exp(-dt * 10f));
                // The loop level is full at 0.25 of advance per second. The third value rises from
                // 0.85 to 1.2 up to 0.35 per second and drops by up to 0.12 on a dull edge.
                float targetLoop = Mathf.Clamp01(advRate / 0.25f) *
                    Mathf.Lerp(0.35f, 0.9f, sharp);
                GameAudio.SetLoop("paper_cut_loop", targetLoop,
                    0.85f +
                    0.35f * Mathf.Clamp01(advRate / 0.35f) -
                    (1f - sharp) * 0.12f);

                // The one-shot fires and the accumulator restarts from zero, discarding any
                // overshoot.
                soundAcc += advance * sharp;
                if (soundAcc >= CutSoundStep)
                {
                    soundAcc = 0f;
                    GameAudio.PlayOneShot("paper_cut",
                        0.3f + 0.25f * sharp);
                }

                // End of the cut: through the bottom, or out at the top.
                if (cutDepth >= 0.1996f)
                {
                    cutDepth = SheetH;
                    Finish(true);
                }
                else if (depthNow < -ExitHeight)
                {
                    // Leaving over the top after more than 0.004 m of cut ends the test
                    // as a partial cut. A shallower attempt simply returns to Ready with nothing
                    // recorded.
                    if (bitten && cutDepth > 0.004f)
                    {
                        Finish(false);
                    }
                    else
                    {
                        // Back to Ready with tears, contact log and stats left as they are;
                        // BeginCut clears the log and stats on the next entry.
                        phase = Phase.Ready;
                        bitten = false;
                        cutDepth = 0f;
                        deflect = 0f;
                    }
                }
            }
            else
            {
                // The blade has left the sheet.
                resistance = 0f;
                deflect = 0f;
                bladeInKerf = false;
                GameAudio.SetLoop("paper_cut_loop", 0f);
                // A negative previous depth means the crossing was above the top edge or already
                // lost. A loss below the top keeps Cutting.
                if (prevDepth < 0f)
                {
                    if (bitten && cutDepth > 0.004f)
                    {
                        Finish(false);
                    }
                    else
                    {
                        phase = Phase.Ready;
                        bitten = false;
                        cutDepth = 0f;
                    }
                }
            }

            // The strip leans from the current cut front while cutting.
            leanFront = cutDepth;
            return advance;
        }

        /// <summary>
        /// Adds a tear at depth h. A live tear also plays a sound, shakes the
        /// sheet and throws fibres.
        /// </summary>
        void AddTear(float h, float t, float eff, float chip, bool live)
        {
            // Example: eff 20, chip 0.1 gives 0.35 + 0.375 = 0.725. Snag tears pass eff 0, which
            // clamps to 1, then 0.6 after the non-live factor.
            float sev = Mathf.Clamp01(0.35f + (32f - eff) / 32f +
                                       Mathf.Max(0f, chip - 0.3f) * 2f);
            if (!live) { sev *= 0.6f; }
            // The seed depends on the attempt seed and the tear's index, so rebuilds reproduce the
            // same shape.
            int tearSeed = seed + tears.Count * 37 + 11;
            var tear = new Tear
            {
                H = h,
                T = t,
                Sev = sev,
                Seed = tearSeed,
                Len = Mathf.Lerp(0.008f, 0.02f, sev),
                DepthL = Mathf.Lerp(0.0015f, 0.0055f, sev) *
                         (0.7f + 0.3f * Mathf.PerlinNoise(tearSeed * 0.31f, 0.5f)),
                DepthR = Mathf.Lerp(0.0012f, 0.0045f, sev) *
                         (0.7f + 0.3f *
                                Mathf.PerlinNoise(tearSeed * 0.17f, 2.5f)),
                Dev = Mathf.Lerp(0.0006f, 0.0018f, sev),
            };
            tears.Add(tear);

            // Snag tears added in Finish only change the shape; they make no sound, sway or
            // fibres.
            if (!live) { return; }
            GameAudio.PlayOneShot("paper_tear", Mathf.Lerp(0.45f,
                0.85f, sev));
            swayVel += 18f * sev;
            // Fibres start at the displaced kerf point, 0.002 off the sheet on the side opposite
            // its normal.
            Vector3 at = sheetT.TransformPoint(Disp(KerfS, h, false))
                                        - sheetNormalW * 0.002f;
            // 5 to 12 fibres, rising with severity.
            int n = 5 + Mathf.RoundToInt(7f * sev);
            for (int i = 0; i < n; i++)
            {
                Vector3 vel = new Vector3(UnityEngine.Random.Range(
                    -0.09f, 0.09f), UnityEngine.Random.Range(0.02f, 0.14f),
                    UnityEngine.Random.Range(-0.12f, 0.03f));
                Vector3 size = new Vector3(UnityEngine.Random.Range(0.0012f, 0.0028f),
                    UnityEngine.Random.Range(0.0004f, 0.0009f),
                    0.00025f);
                fx.Spawn(fibreMesh, paperMat,
                    at + UnityEngine.Random.insideUnitSphere * 0.002f,
                    vel, size, UnityEngine.Random.Range(0.9f, 1.5f),
                    1.6f, 4f, 0.78f, false);
            }
        }

        /// <summary>Ends the cut and evaluates the test.</summary>
        void Finish(bool throughAndThrough)
        {
            // Both end paths in CutStep call here; the guard makes a second call in the same
            // attempt do nothing.
            if (phase != Phase.Cutting) { return; }
            phase = Phase.Settling;
            complete = throughAndThrough;
            // The knife is released on finish, so stats and hold input stop affecting the result.
            hold.ForceRelease();

            resistance = 0f;
            deflect = 0f;
            GameAudio.SetLoop("paper_cut_loop", 0f);
            float smooth = ComputeSmoothness();
            if (!complete)
            {
                // Example: a partial cut to 0.1 keeps 0.5 × 0.6 = 30% of the smoothness.
                smooth *= Mathf.Clamp01(cutDepth / SheetH) * 0.6f;
            }

            var tools = ctx.Profile != null ? ctx.Profile.Tools : null;
            TestResult result = SharpnessTests.Paper(ctx.Knife, tools,
                smooth);

            pendingResult = result;
            // The pass or fail is recorded at once, before the result is shown.
            StageCommon.AddPassedTest(ctx.Knife,
                SharpnessTestKind.Paper, result.Passed);

            // Snags reported by the test become tears where the cut passed
            // that part of the edge, unless a tear is already close by.
            int before = tears.Count;
            if (result.SnagPositions != null && contactLog.Count > 0)
            {
                // Edge-parameter distance within which a logged sample can explain a snag.
                float width = 0.030833334f;
                for (int i = 0; i < result.SnagPositions.Length; i++)
                {
                    float sy = result.SnagPositions[i];
                    bool near = false;
                    float nearestH = -1f;
                    float bestDist = float.MaxValue;
                    for (int k = 0; k < contactLog.Count; k++)
                    {
                        // Snag positions are compared against edge parameters, and the matching
                        // depth comes from the closest sample.
                        float dy = Mathf.Abs(contactLog[k].y - sy);
                        // The tear goes at the depth cut by the nearest part of the edge within
                        // reach of the snag.
                        if (dy < width && dy < bestDist)
                        {
                            near = true;
                            bestDist = dy;
                            nearestH = contactLog[k].x;
                        }
                    }
                    if (!near) { continue; }
                    bool already = false;
                    for (int k = 0; k < tears.Count; k++)
                    {
                        // A tear within 0.01 of depth already covers the snag.
                        if (Mathf.Abs(tears[k].H - nearestH) < 0.01f)
                        {
                            already = true;
                        }
                    }
                    if (already) { continue; }
                    // Depth is floored at 0.004 so a snag tear never sits at the very top edge.
                    AddTear(Mathf.Max(0.004f, nearestH), sy, 0f, 0f, false);
                }
            }

            // Only a through cut detaches and drops the strip.
            if (complete)
            {
                StartFall();
                GameAudio.PlayOneShot("paper_cut", 0.65f);
            }
            else if (!result.Passed)
            {
                GameAudio.PlayOneShot("paper_tear", 0.7f);
            }
            // A through cut gives the sheet a stronger kick than a partial one.
            swayVel += complete ? 30f : 10f;
            if (result.Passed)
            {
                statusKey = "bench.status.paper_clean";
            }
            else if (before == 0 && smooth < SharpnessTests.PaperMinSmoothness)
            {
                statusKey = "bench.status.paper_jerky";
            }
            else
            {
                statusKey = "bench.status.paper_torn";
            }
            // The hold time depends on whether the cut went through, not on whether it passed.
            resultTimer = complete ? ResultHoldClean : ResultHoldTorn;
            // Rebuilt now so the snag tears and the free-mode kerf show at once.
            RebuildMeshes(true, true);
        }

        /// <summary>
        /// Stroke smoothness 0–1 from the spread of the feed speed, pauses
        /// and releases, upward movement and jerk.
        /// </summary>
        float ComputeSmoothness()
        {
            // Fewer than 3 stat frames score a flat 0.2.
            if (speedN < 3) { return 0.2f; }
            float meanSpeed = speedSum / speedN;
            float variance = Mathf.Max(0f, speedSqSum / speedN -
                                             meanSpeed * meanSpeed);
            // Example: mean 0.1 with spread 0.05 gives cv 0.5 and a penalty of 0.3 × 0.45 = 0.135.
            // A mean under 0.01 counts as cv 2.
            float cv = meanSpeed > 0.01f
                ? Mathf.Sqrt(variance) / meanSpeed : 2f;
            // The penalties can add up to 1.2, so the sum is clamped. A 0.3-second pause costs
            // 0.125, and 0.01 of upward movement costs 0.1.
            float quality = 1f
                - Mathf.Clamp01(cv * 0.6f) * 0.45f
                - Mathf.Clamp01((pauseTime + 0.3f * releasedTime) / 0.6f) * 0.25f
                - Mathf.Clamp01(upward / 0.02f) * 0.2f
                - Mathf.Clamp01(jerkSum / speedN) * 0.3f;
            return Mathf.Clamp01(quality);
        }

        // --- Falling strip ------------------------------------------------

        /// <summary>Detaches the cut strip and lets it fall.</summary>
        void StartFall()
        {
            // leanFront becomes SheetH, giving the strip its full lean as it leaves.
            detached = true;
            landed = false;
            fallT = 0f;
            settleT = 0f;
            leanFront = SheetH;

            // worldPositionStays keeps the strip where it hangs as it moves under the root.
            freePivot.SetParent(root.transform, true);

            fallVel = sheetRight * 0.1f + Vector3.up * 0.03f +
                      Vector3.back * 0.04f;
            // Spin in degrees per second: about −70 around the normal, ±35 around up at random,
            // and 20 around the width.
            fallAng = sheetNormalW * -70f +
                      Vector3.up * (UnityEngine.Random.value < 0.5f ? -35f : 35f) +
                      sheetRight * 20f;
        }

        void UpdateFall(float dt)
        {
            // Only runs after StartFall; a partial cut leaves the strip in place.
            if (!detached) { return; }
            if (!landed)
            {
                fallT += dt;
                fallVel += Vector3.down * FallGravity * dt;
                fallVel *= Mathf.Exp(-FallDrag * dt);
                fallVel.x += Mathf.Sin(fallT * 9f) * FallFlutter * dt;
                freePivot.position += fallVel * dt;
                // Pre-multiplying applies this frame's rotation in world axes.
                freePivot.rotation = Quaternion.Euler(fallAng * dt) *
                                     freePivot.rotation;
                fallAng *= Mathf.Exp(-FallSpinDamp * dt);

                // The strip curls while it falls.
                curl = Mathf.MoveTowards(curl, FallCurl,
                    dt * FallCurlRate);

                // On landing, settle flat on the bench.
                if (FreeMinWorldY() <= 0.7808f)
                {
                    landed = true;
                    settleFrom = freePivot.rotation;
                    Vector3 fwd = freeObjT.forward;
                    // The face normal is turned to whichever of up or down is nearer, so the strip
                    // lies flat without flipping.
                    settleTo = Quaternion.FromToRotation(fwd, fwd.y >= 0f ? Vector3.up : Vector3.down) * settleFrom;
                }
            }
            else if (settleT < 1f)
            {
                settleT = Mathf.Min(1f, settleT + dt / 0.35f);
                // The cubic 3u² − 2u³ eases the settle in and out.
                float u = settleT * settleT * (3f - 2f * settleT);
                freePivot.rotation = Quaternion.Slerp(settleFrom, settleTo, u);
                float miny = FreeMinWorldY();
                // Lifts the strip each settle frame so its lowest sample sits on the landing
                // height while it rotates.
                freePivot.position += Vector3.up * (0.7808f - miny);
            }
        }

        /// <summary>
        /// Lowest world y among six front-face vertices: the four corners and both ends of the
        /// middle row.
        /// </summary>
        float FreeMinWorldY()
        {
            // 10 is far above the landing height, so a missing mesh can never trigger a landing.
            if (freeV == null || freeObjT == null) { return 10f; }
            int last = Rows * ColsFree;
            float min = float.MaxValue;
            // Only front-face indices are sampled, since back vertices copy the same positions.
            int[] pick = { 0, ColsFree - 1, (Rows - 1) * ColsFree, last - 1,
                           (Rows / 2) * ColsFree,
                           (Rows / 2) * ColsFree + ColsFree - 1 };
            for (int i = 0; i < pick.Length; i++)
            {
                float w = freeObjT.TransformPoint(freeV[pick[i]]).y;
                if (w < min) { min = w; }
            }
            return min;
        }

        // --- Sheet shape --------------------------------------------------

        /// <summary>Displaced sheet position of point (s, h).</summary>
        Vector3 Disp(float s, float h, bool free)
        {
            // Input is s across the width from the held corner and h depth down from the top; the
            // output is a sheet-local position.
            float tx = s;
            float ty = -h;
            float tz = 0f;
            float k = KerfS;

            // Example: curl 2.2 over a 0.0532 strip gives curvature ≈ 41.4 and radius ≈ 0.024. The
            // free edge moves to about 0.0196 past the kerf and 0.038 back.
            if (free && curl > 0.0001f)
            {
                // The falling strip rolls up into an arc.
                float arc = SheetW - k;
                float kap = curl / arc;
                float ss = kap * (s - k);
                tx = k + Mathf.Sin(ss) / kap;
                tz -= (1f - Mathf.Cos(ss)) / kap;
            }
            // Slight bow of the whole sheet, growing towards the bottom.
            tz += BaseBowZ * Mathf.Sin(Mathf.PI * s / SheetW) *
                  (h / SheetH);

            // The free side of the sheet droops and curls.
            float far = Mathf.Max(0f, s - k) / (SheetW - k);
            ty -= FreeDroop * far * far * (1f - 0.5f * h / SheetH);
            tz -= FreeCurl * far * far;

            // Deflection, drag and crumpling around the blade.
            if (!detached || !free)
            {
                if (bowVis > 1e-05f || bowVis < -1e-05f)
                {
                    // At the kerf on the cut front the envelope is 1; 0.05 below the front it
                    // falls to e^−1 ≈ 0.37.
                    float x01 = (s - k) / BowRx;
                    float y01 = (h - cutDepth) /
                                (h > cutDepth ? BowRyBelow : BowRyAbove);
                    float env = Mathf.Exp(-(x01 * x01 + y01 * y01));
                    ty -= bowVis * env;
                    tz += bowVis * BowOutZ * env;
                }
                if (dragShift > 1e-06f || dragShift < -1e-06f)
                {
                    // Drag falls off over 0.035 across and 0.03 vertically, and reaches at most
                    // 0.57 of the shift.
                    float sx01 = (s - k) / 0.035f;
                    float sy01 = (h - cutDepth) / 0.03f;
                    tx += dragShift * 0.57f * Mathf.Exp(-(sx01 * sx01 +
                                                          sy01 * sy01));
                }
                if (liveCrumple > 0.001f)
                {
                    // Live crumple is centred on the current cut front at 70% of its level.
                    tz += Crumple(s, h, cutDepth, 0.016f,
                        liveCrumple * 0.7f, seed + 999);
                }
            }

            // Crumpling around each tear.
            for (int i = 0; i < tears.Count; i++)
            {
                Tear tr = tears[i];
                // The crumple is centred 30% of the tear length below its peak, with radius 0.014
                // growing to 0.028 with severity.
                tz += Crumple(s, h, tr.H + tr.Len * 0.3f,
                    0.014f + 0.014f * tr.Sev, tr.Sev, tr.Seed);
            }

            // The free side leans away around the front of the cut.
            if (free && leanFront > 0.002f)
            {
                // Example: a cut halfway down gives 7° × 0.5^1.3 ≈ 2.8° at most.
                float theta = FreeLeanMaxDeg * Mathf.Deg2Rad *
                              Mathf.Pow(leanFront / SheetH, 1.3f) *
                              ProcTex.Smooth(0f, LeanZone, leanFront - h);
                if (theta > 1e-05f)
                {
                    // Rotates about the kerf at the cut front, turning points right of the kerf
                    // downward. Points further right are also pushed back by 0.25·θ·rx.
                    float px = k;
                    float py = -leanFront;
                    float rx = tx - px;
                    float ry = ty - py;
                    float cos = Mathf.Cos(theta);
                    float sin = Mathf.Sin(theta);
                    tx = px + rx * cos + ry * sin;
                    ty = py - rx * sin + ry * cos;
                    tz -= theta * 0.25f * Mathf.Max(0f, rx);
                }
            }

            return new Vector3(tx, ty, tz);
        }

        /// <summary>Out-of-plane crumple bump around the kerf at depth atH.</summary>
        static float Crumple(float s, float h, float atH, float radius,
                             float amount, int sd)
        {
            // x and y are normalised distances from the kerf at depth atH. Outside the unit circle
            // the bump is zero.
            float x = (s - SheetW * KerfFrac) / radius;
            float y = (h - atH) / radius;
            float d2 = x * x + y * y;
            if (d2 >= 1f) { return 0f; }
            // The squared falloff (1 − d)² reaches zero smoothly at the rim.
            float env = 1f - Mathf.Sqrt(d2);
            env *= env;
            // The sine pattern spans ±0.6 and the Perlin term about ±0.4, so the texture is
            // roughly ±1 before scaling.
            float t = Mathf.Sin(s * 900f + sd) *
                          Mathf.Cos(h * 650f + sd * 1.7f) * 0.6f +
                      (Mathf.PerlinNoise(s * 400f + sd * 0.1f, h * 400f) -
                       0.5f) * 0.8f;
            return amount * CrumpleAmp * env * t;
        }

        // --- Meshes -------------------------------------------------------

        void ComputeRows()
        {
            // Fills pathS, gapL and gapR for all 101 rows. Both pieces then read the same kerf, so
            // their edges meet.
            float S = KerfS;
            float dd = SheetH / (Rows - 1);
            // After a through cut every row counts as cut, and ResetAttempt's Ready phase undoes
            // that.
            bool freeMode = detached || complete && phase != Phase.Ready;
            for (int i = 0; i < Rows; i++)
            {
                float h = i * dd;
                // The kerf line wanders by at most ±0.00025 with Perlin noise along the height.
                float cs = S + (Mathf.PerlinNoise(h * 45f, seed * 0.013f)
                                - 0.5f) * 0.0005f;
                float jl = 0f, jr = 0f;

                // Before a through cut, only rows down to cutDepth are opened, and only after the
                // bite.
                bool cut = freeMode ||
                           (bitten && h <= cutDepth + 1e-05f);
                if (cut)
                {
                    jl = jr = KerfHalfGap;
                    if (bladeInKerf && !freeMode)
                    {
                        // The blade wedges the kerf open around itself.
                        float uc = (cutDepth - h) / bladeH;
                        if (uc >= 0f && uc <= 1.15f)
                        {
                            float open = WedgeOpen *
                                         ProcTex.Smooth(0f, 0.35f, uc) *
                                         (1f - ProcTex.Smooth(0.95f, 1.15f,
                                                              uc));
                            jl += open;
                            jr += open;
                        }
                    }
                }

                for (int t = 0; t < tears.Count; t++)
                {
                    Tear tr = tears[t];
                    // Example: Len 0.01 at 0.005 below H gives p 0.5 and f 0.5; at 0.003 above H,
                    // p is −0.3 and f is 0.
                    float p = (h - tr.H) / tr.Len;
                    if (p <= -0.3f || p >= 1f) { continue; }
                    float f = p < 0f
                        ? 1f + p / 0.3f
                        : 1f - p;
                    f = Mathf.Clamp01(f);
                    // Noise keeps each side's widening between 50% and 100% of the tear depth.
                    float lv = 0.5f + 0.5f * Mathf.PerlinNoise(h * 900f, tr.Seed * 0.37f);
                    float rv = 0.5f + 0.5f * Mathf.PerlinNoise(h * 900f + 50f,
                        tr.Seed * 0.29f);
                    jl += tr.DepthL * f * lv;
                    jr += tr.DepthR * f * rv;
                    // The cut line wiggles sideways inside the tear by up to Dev.
                    cs += tr.Dev * f * Mathf.Sin(h * 600f + tr.Seed);
                }

                pathS[i] = cs;
                gapL[i] = jl;
                gapR[i] = jr;
            }
        }

        /// <summary>
        /// Builds the fixed index buffer for a Rows × cols grid, with a front half and a back half
        /// of vertices.
        /// </summary>
        static void InitMesh(Mesh mesh, int cols, out Vector3[] v,
                             out Vector2[] uv)
        {
            int half = Rows * cols;
            v = new Vector3[half * 2];
            uv = new Vector2[half * 2];
            // Each grid cell gets two front triangles and two back triangles, 12 indices in all.
            int[] ti = new int[(Rows - 1) * (cols - 1) * 12];
            int w = 0;
            for (int r = 0; r < Rows - 1; r++)
            {
                for (int c = 0; c < cols - 1; c++)
                {
                    int a = r * cols + c;
                    int b = a + 1;
                    int d = a + cols;
                    int e = d + 1;
                    ti[w++] = a;
                    ti[w++] = b;
                    ti[w++] = d;
                    ti[w++] = b;
                    ti[w++] = e;
                    ti[w++] = d;
                    // The back face uses reversed winding so it faces the other way.
                    ti[w++] = a + half;
                    ti[w++] = d + half;
                    ti[w++] = b + half;
                    ti[w++] = b + half;
                    ti[w++] = d + half;
                    ti[w++] = e + half;
                }
            }
            // Vertices are all zero here; BuildPiece fills them before the mesh is seen.
            mesh.vertices = v;
            mesh.uv = uv;
            mesh.triangles = ti;
        }

        void RebuildMeshes(bool held, bool free)
        {
            // Skipped before BuildScene creates the meshes.
            if (heldMesh == null) { return; }
            // Computed once per rebuild and shared by both pieces.
            ComputeRows();
            if (held) { BuildPiece(heldMesh, heldV, heldUv, ColsHeld, false); }
            if (free) { BuildPiece(freeMesh, freeV, freeUv, ColsFree, true); }
        }

        /// <summary>
        /// Builds one side of the sheet: the held part left of the kerf or
        /// the free strip right of it, both faces sharing the same vertices.
        /// </summary>
        void BuildPiece(Mesh mesh, Vector3[] v, Vector2[] uv, int cols,
                        bool free)
        {
            int half = Rows * cols;
            float dd = SheetH / (Rows - 1);
            for (int i = 0; i < Rows; i++)
            {
                float h = i * dd;
                float a, b;
                if (free)
                {
                    // The strip spans from the kerf plus its right gap to the free edge, capped at
                    // 0.1395 so at least 0.0005 of width remains.
                    a = Mathf.Min(0.1395f,
                                  pathS[i] + gapR[i]);
                    b = SheetW;
                }
                else
                {
                    a = 0f;
                    // The held piece spans from 0 to the kerf minus its left gap, never less than
                    // 0.0005 wide.
                    b = Mathf.Max(0.0005f, pathS[i] - gapL[i]);
                }
                for (int k = 0; k < cols; k++)
                {
                    // Columns are concentrated towards the kerf.
                    float u = (float)k / (cols - 1);
                    // Free columns cluster near their left bound (the kerf). Held columns cluster
                    // near their right bound, also the kerf.
                    float q = free
                        ? Mathf.Pow(u, ColPow)
                        : 1f - Mathf.Pow(1f - u, ColPow);
                    float s = Mathf.Lerp(a, b, q);
                    Vector3 d = Disp(s, h, free);
                    int idx = i * cols + k;
                    v[idx] = d;
                    // The back face copies the front positions; its reversed triangles give it
                    // opposite normals.
                    v[idx + half] = d;
                    // UVs come from the undisplaced (s, h), so the texture stays fixed to the
                    // paper while it bends.
                    Vector2 tex = new Vector2(s / SheetW,
                                               1f - h / SheetH);
                    uv[idx] = tex;
                    uv[idx + half] = tex;
                }
            }
            mesh.vertices = v;
            mesh.uv = uv;
            // Normals and bounds must follow the new vertices for lighting and culling.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        // --- Holding hand -------------------------------------------------

        Vector3 HandTip
        {
            // The pinch point sits 0.011 across and 0.009 down from the held corner. It falls back
            // to the corner before the sheet exists.
            get
            {
                if (sheetT == null) { return heldCorner; }
                return sheetT.TransformPoint(new Vector3(0.011f,
                    -0.009f, 0f));
            }
        }

        void PlaceOffHand(bool immediate)
        {
            if (offHand == null || sheetT == null) { return; }
            // The hand approaches against the sheet normal, with its up vector built from the
            // sheet's width and world up.
            Vector3 approach = -sheetT.forward;
            Vector3 up = -(-sheetT.right * 0.75f + Vector3.up * 0.55f)
                                        .normalized;
            Vector3 side = Vector3.Cross(up, approach);
            // A slight tremor of the holding hand.
            float wob = Mathf.Sin(Time.time * 1.1f) * 0.0006f;
            var p = offHand.PinchPose(HandTip + Vector3.up * wob,
                up, side);
            offHand.Visible = true;
            offHand.SetHandPose(HandPose.Pinch);
            offHand.SetPose(p.position, p.rotation, immediate);
        }

        /// <summary>
        /// Copies glove and bandages from the knife hand, and only on change unless forced.
        /// </summary>
        void SyncOffHand(bool force)
        {
            if (offHand == null || ctx == null || ctx.Bench == null ||
                ctx.Bench.Hand == null) { return; }
            var hand = ctx.Bench.Hand;
            if (force || hand.Gloved != lastGlove)
            {
                lastGlove = hand.Gloved;
                offHand.SetGlove(lastGlove);
            }
            if (force || hand.Bandages != lastBandages)
            {
                lastBandages = hand.Bandages;
                offHand.SetBandages(lastBandages);
            }
        }

        /// <summary>
        /// Silences the cut loop if the component is disabled mid-test.
        /// </summary>
        void OnDisable()
        {
            if (active) { GameAudio.SetLoop("paper_cut_loop", 0f); }
        }

        void OnDestroy()
        {
            // Removes the scene root if End was never called.
            if (root != null) { UnityEngine.Object.Destroy(root); }
            // The meshes and the material made by BuildScene are not freed with the objects
            // that use them. The stage is destroyed each time it ends.
            foreach (var made in new UnityEngine.Object[] { heldMesh, freeMesh, fibreMesh, paperMat })
            {
                if (made != null) { UnityEngine.Object.Destroy(made); }
            }
            if (offHand != null)
            {
                // The holding hand lives under the bench, not the root, so it is removed
                // separately.
                UnityEngine.Object.Destroy(offHand.gameObject);
            }
        }

        // --- Mesh data ----------------------------------------------------

        private Mesh heldMesh, freeMesh;
        /// <summary>
        /// Vertex and UV buffers reused on every rebuild, front half first and back half after.
        /// </summary>
        private Vector3[] heldV, freeV;
        private Vector2[] heldUv, freeUv;
        /// <summary>
        /// Last glove state applied to the holding hand.
        /// </summary>
        private bool lastGlove;
        /// <summary>
        /// −1 forces the first sync to apply bandages.
        /// </summary>
        private int lastBandages = -1;

        // Per row: the kerf position and the gap on each side of it.
        private readonly float[] pathS = new float[Rows];
        /// <summary>
        /// Extra gap on the held side of the kerf for each row, including wedge and tears.
        /// </summary>
        private readonly float[] gapL = new float[Rows];
        /// <summary>
        /// Extra gap on the strip side of the kerf for each row.
        /// </summary>
        private readonly float[] gapR = new float[Rows];
    }
}
