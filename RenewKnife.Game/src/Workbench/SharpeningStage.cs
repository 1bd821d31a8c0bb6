/*
 * Runs the knife-sharpening stage on the workbench, turning mouse input into a blade pose over the
 * active stone pad and into stroke samples for a SharpeningSession. Begin validates the context,
 * picks an owned stone, builds a session and resets the live feel state; End closes any open
 * stroke, silences audio and returns the knife to its rest pose. Each frame, Update reads the
 * wheel, buttons and pointer, eases pressure, hover and grip, derives speed, jerk and angle
 * wobble, then calls UpdatePose to place the blade and find which stretch of edge touches the pad.
 * While pressing with contact, it feeds one sample per frame to the session and drives paint,
 * grind marks, sparks, status lines, the sound loop and the hand visuals from the returned
 * feedback. Changing the stone or flipping the blade ends any open stroke first, so the session
 * never sees one stroke span two sides or stones.
 */
using System;
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// The sharpening stage: hold the edge against the active stone at the chosen
    /// angle and stroke to raise a burr, then finish on the strop.
    /// </summary>
    public sealed class SharpeningStage : MonoBehaviour, IWorkStage
    {
        /// <summary>
        /// Stroke speed that normalizes to 1; a grip moving at 0.44 units per second gives a
        /// normalized speed of 2.
        /// </summary>
        public const float IdealStrokeSpeed = 0.22f;
        /// <summary>
        /// Time constants for the exponential pressure ease: holding for 0.7 s in hold mode brings
        /// pressure from 0 to about 0.63, and releasing drops it to about 37% every 0.12 s.
        /// </summary>
        public const float PressureRampTau = 0.7f;
        public const float PressureReleaseTau = 0.12f;
        /// <summary>
        /// Height the blade floats above the pad when not pressing; contact only counts once hover
        /// falls below 0.0025.
        /// </summary>
        public const float HoverHeight = 0.012f;
        public const float StartAngleDeg = 12f;
        public const float MaxAngleDeg = 45f;
        public const float WheelStepDeg = 1f;
        public const float FineWheelStepDeg = 0.25f;
        /// <summary>
        /// Divisor that maps the per-second change of normalized speed into the 0..1 jerk value.
        /// </summary>
        public const float JerkScale = 20f;
        public const float FollowRate = 18f;
        public const float VibrationMax = 0.0012f;
        public const float FlipSeconds = 0.45f;
        public const float LoopVolume = 0.9f;
        /// <summary>
        /// Number of evenly spaced points (t step 0.025) tested along the edge to find where it
        /// lies over the pad.
        /// </summary>
        private const int ContactSamples = 41;

        private StageContext ctx;
        /// <summary>
        /// Static, so the aimed angle carries over from one Begin to the next; Begin resets it only
        /// when a different knife arrives.
        /// </summary>
        private static float angle = StartAngleDeg;
        private float effAngle = StartAngleDeg;
        private float hover = HoverHeight;
        private bool active;
        private StoneKind stone;
        private SharpeningSession session;
        private StonePad pad;
        private BladeSide side;
        /// <summary>
        /// Whether the edge leads the stroke; it keeps its last value while the blade is nearly
        /// still.
        /// </summary>
        private bool edgeLeading = true;

        // Live feel state
        public const float WobbleCalmDeg = 0.20f;
        public const float WobbleJerkDeg = 1.2f;
        public const float WobbleRushDeg = 0.7f;
        public const float WobblePressDeg = 0.5f;
        public const float CreepDegPerSec = 0.06f;
        public const float HoldDragFollowRate = 9f;
        public const float PressLeadFull = 0.05f;
        public const float PressResponse = 12f;
        /// <summary>
        /// In drag mode the grip speed is DragMaxSpeed * reach / (1 + DragPressureSlowdown *
        /// reach), so a full reach tops out at about 0.29 units per second.
        /// </summary>
        public const float DragMaxSpeed = 0.587f;
        public const float DragPressureSlowdown = 1.0f;
        private float wobble;        // current deg, added to the aimed angle
        private float noiseSeed;
        private float pressure;      // current 0..1
        private float holdTime;
        private bool pressing;
        private bool strokeActive;
        private bool contact;
        private Vector3 grip;        // point on the pad under the middle of the edge
        private Vector3 prevGrip;
        private float speedNorm;     // smoothed normalized stroke speed
        private float prevSpeedNorm;
        private float jerk;
        private bool towardHand;
        /// <summary>
        /// Position along the edge (0..1) at the middle of the contact window; lastEdgePos uses -1
        /// to mean no previous sample.
        /// </summary>
        private float edgePos = 0.5f;
        private float lastEdgePos = -1f;
        private float edgeT0;        // edge window over the pad
        private float edgeT1;
        private float quality = 1f;
        /// <summary>
        /// Per-segment burr captured just before each session sample, so FeedbackVisuals can tell
        /// which segments grew this frame.
        /// </summary>
        private readonly float[] burrBefore = new float[64];
        private StrokeFeedback lastFb;
        private string currentGroup;
        private bool flipping;
        private float flipT;
        private Quaternion flipFrom;
        private float lastRefresh;
        private string statusKey;
        private float statusUntil;
        private GameObject pressFingers;
        private Renderer[] fingerRenderers;

        #region IWorkStage

        public string TitleKey => "stage.sharpening.title";

        /// <summary>
        /// Setting the same stone is a no-op only once a session exists; otherwise the value is
        /// stored and, while active, SwitchStone rebuilds the session.
        /// </summary>
        public StoneKind Stone
        {
            get { return stone; }
            set
            {
                if (stone == value && session != null) return;
                stone = value;
                if (active) SwitchStone();
            }
        }

        public SharpeningSession Session => session;
        public float Pressure => pressure;
        public float AngleDeg => effAngle;
        /// <summary>The angle you're aiming for (before wobble).</summary>
        public float AimedAngleDeg => angle;
        public StrokeFeedback LastFeedback => lastFb;
        public bool CanFinish => active;
        /// <summary>
        /// Clamped to 0..MaxAngleDeg; the wobble is added on top later, giving effAngle.
        /// </summary>
        public void SetAngle(float deg)
        {
            angle = Mathf.Clamp(deg, 0f, MaxAngleDeg);
        }
        public event Action<CutOutcome> CutHappened;
        public BladeSide Side => side;
        public bool IsPressing => pressing;
        public bool HasContact => contact;
        public float EdgePosition => edgePos;
        public float SmoothedQuality => quality;
        public float BurrProgress => session == null ? 0f : session.BurrProgress;
        public float IdealPressure => session == null ? 0.5f : session.IdealPressure;
        public bool IsActive => active;
        public string HintKey => stone == StoneKind.Strop ? "bench.hint.strop" : "bench.hint.sharpening";
        /// <summary>Current status line (strop damaged, pressure too high…), or null.</summary>
        public string StatusKey => Time.time < statusUntil ? statusKey : null;

        /// <summary>
        /// Leaves the stage inactive if any required part of the context is null; Update and End
        /// then do nothing.
        /// </summary>
        public void Begin(StageContext context)
        {
            ctx = context;
            if (ctx == null || ctx.View == null || ctx.Bench == null || ctx.Knife == null || ctx.Profile == null)
            {
                active = false;
                return;
            }
            active = true;

            ctx.View.SetOpenForced(1f);

            var tools = ctx.Profile.Tools;
            // When the profile lists owned stones and the current one is not among them, the first
            // listed stone is used instead.
            if (tools != null && tools.AvailableStones != null && tools.AvailableStones.Count > 0)
            {
                bool has = false;
                for (int i = 0; i < tools.AvailableStones.Count; i++) if (tools.AvailableStones[i] == stone) has = true;
                if (!has) stone = tools.AvailableStones[0];
            }

            ctx.Bench.SyncDay(ctx.Profile.Day, tools);
            ctx.Bench.ShowTools(tools);
            // A new knife resets the static aimed angle to 12°, while the same knife keeps
            // whatever angle was last set.
            if (ctx.Knife != lastKnife) { lastKnife = ctx.Knife; angle = StartAngleDeg; }
            // The session must exist before side is read and before the pose and update code run,
            // since all of them use it.
            CreateSession();
            side = session.Side;
            pad = ctx.Bench.SetActiveStone(stone);
            if (pad != null) pad.ClearSlurry();

            ctx.Bench.FocusOn(BenchFocus.Stone);
            grip = prevGrip = pad != null ? pad.CenterWorld : ctx.Bench.StoneAnchor.position;
            pressure = 0f;
            holdTime = 0f;
            hover = HoverHeight;
            pressing = false;
            strokeActive = false;
            contact = false;
            speedNorm = prevSpeedNorm = jerk = 0f;
            lastEdgePos = -1f;
            flipping = false;
            quality = 1f;
            statusKey = null;
            lastFb = default;

            ctx.Bench.Hand.Visible = true;
            ctx.Bench.Hand.SetFollowSpeed(40f);
            EnsureFingers();
            // Snaps the blade onto the grip point at once, without flip or vibration easing.
            UpdatePose(0f, true);
        }

        [NonSerialized] private static KnifeState lastKnife;

        /// <summary>
        /// Ends an open stroke before clearing state so the session sees a matching EndStroke for
        /// every BeginStroke.
        /// </summary>
        public void End()
        {
            if (!active) return;
            if (strokeActive && session != null) session.EndStroke();
            strokeActive = false;
            pressing = false;
            if (currentGroup != null) GameAudio.SetLoop(currentGroup, 0f);
            currentGroup = null;
            active = false;

            if (ctx != null && ctx.Bench != null)
            {
                ctx.Bench.ClearActiveStone();
                ctx.Bench.FocusOn(BenchFocus.Overview);
                ctx.Bench.Hand.Visible = false;
                if (ctx.View != null)
                {
                    var pose = ctx.View.RestPose(ctx.Bench.KnifeRest);
                    ctx.View.SetPoseTarget(pose.position, pose.rotation, 5f);
                    ctx.View.Refresh();
                }
            }
            if (pressFingers != null) pressFingers.SetActive(false);
            StageCommon.RestoreCursor();
        }

        #endregion

        #region Sessions

        private void CreateSession()
        {
            // Binds the new session to the saved wear record of this stone kind, creating one if
            // none exists.
            var stoneState = FindStone(stone);
            session = new SharpeningSession(ctx.Knife, stoneState, ctx.Profile.Day, ctx.Profile.Tools,
                StageCommon.Rng(ctx));
        }

        private StoneState FindStone(StoneKind kind)
        {
            var list = ctx.Profile.Stones;
            if (list != null)
                for (int i = 0; i < list.Count; i++)
                    if (list[i] != null && list[i].Kind == kind) return list[i];
            // A missing stone gets a zero-wear record that is appended to the profile list, so
            // later lookups return the same object.
            var st = new StoneState { Kind = kind, Wear = 0f };
            if (list != null) list.Add(st);
            return st;
        }

        /// <summary>
        /// Ends the stroke and silences the old loop, then rebuilds the session; if the new session
        /// starts on the other side it is flipped so the blade keeps the side the player was
        /// working.
        /// </summary>
        private void SwitchStone()
        {
            if (strokeActive && session != null) session.EndStroke();
            strokeActive = false;
            if (currentGroup != null) GameAudio.SetLoop(currentGroup, 0f);
            BladeSide keep = side;
            CreateSession();
            if (session.Side != keep) session.Flip();
            side = session.Side;
            pad = ctx.Bench.SetActiveStone(stone);
            lastEdgePos = -1f;
        }

        #endregion

        #region Input

        public void Flip()
        {
            if (!active || session == null || flipping) return;
            // Closes the current stroke so it does not carry over onto the other face.
            if (strokeActive) { session.EndStroke(); strokeActive = false; }
            session.Flip();
            side = session.Side;
            flipping = true;
            flipT = 0f;
            // Start rotation for the flip slerp in UpdatePose.
            flipFrom = ctx.View.transform.rotation;
            lastEdgePos = -1f;   // don't read the flip as a swipe
        }

        /// <summary>
        /// Builds the two fingertip capsules once, parented to the bench; on every call it retints
        /// them for the leather glove or bare skin and shows them.
        /// </summary>
        private void EnsureFingers()
        {
            if (pressFingers == null)
            {
                pressFingers = new GameObject("PressFingers");
                pressFingers.transform.SetParent(ctx.Bench.transform, false);
                var skin = BenchMaterials.Lit(new Color(0.86f, 0.64f, 0.52f), null, 0.35f);
                var a = ProcMesh.Prim(PrimitiveType.Capsule, "Index", pressFingers.transform, skin,
                    new Vector3(-0.011f, 0.011f, 0f), Quaternion.Euler(0f, 0f, 75f), new Vector3(0.017f, 0.030f, 0.016f));
                var b = ProcMesh.Prim(PrimitiveType.Capsule, "Middle", pressFingers.transform, skin,
                    new Vector3(0.011f, 0.011f, 0.003f), Quaternion.Euler(0f, 0f, 80f), new Vector3(0.018f, 0.032f, 0.017f));
                fingerRenderers = new[] { a.GetComponent<Renderer>(), b.GetComponent<Renderer>() };
            }
            var c = (ctx.Profile.Tools != null && ctx.Profile.Tools.Has(ShopItemId.LeatherGlove))
                ? new Color(0.5f, 0.33f, 0.19f) : new Color(0.86f, 0.64f, 0.52f);
            for (int i = 0; i < fingerRenderers.Length; i++)
                if (fingerRenderers[i] != null && fingerRenderers[i].sharedMaterial.HasProperty("_BaseColor"))
                    fingerRenderers[i].sharedMaterial.SetColor("_BaseColor", c);
            pressFingers.SetActive(true);
        }

        #endregion

        #region Update

        /// <summary>
        /// Order matters: input and pressure first, then stroke start and end, grip motion, speed
        /// and jerk, wobble, pose and contact, the session sample, and finally view refresh, audio
        /// and hands.
        /// </summary>
        private void Update()
        {
            if (!active || ctx == null || ctx.View == null || session == null) return;
            float dt = Time.deltaTime;
            if (dt <= 0) return;
            var mouse = Mouse.current;
            bool overUi = StageCommon.PointerOverUI();
            StageCommon.UpdateCursor(overUi);

            if (!overUi)
            {
                float notches = StageCommon.ScrollNotches();
                if (notches != 0f)
                    angle = Mathf.Clamp(angle + notches * (StageCommon.ShiftHeld() ? FineWheelStepDeg : WheelStepDeg),
                        0f, MaxAngleDeg);
                if (mouse != null && mouse.rightButton.wasPressedThisFrame) Flip();
            }

            // Pressing is blocked over UI and during a flip, which also ends any stroke through
            // the branch below.
            bool wantPress = !overUi && mouse != null && mouse.leftButton.isPressed && !flipping;

            if (wantPress)
            {
                holdTime += dt;
                // In hold mode pressure climbs toward 1 while the button is held; in drag mode it
                // is set later from how far the mouse leads the grip.
                if (BenchOptions.Pressure == PressureMode.Hold)
                    pressure += (1f - pressure) * (1f - Mathf.Exp(-dt / PressureRampTau));
            }
            else
            {
                holdTime = 0f;
                pressure *= Mathf.Exp(-dt / PressureReleaseTau);
                if (pressure < 0.003f) pressure = 0f;
            }

            pressing = wantPress;

            // Hover eases down at rate 22 while pressing; from 0.012 it drops below the 0.0025
            // contact limit after about 0.07 s.
            hover = Mathf.Lerp(hover, pressing ? 0f : HoverHeight, 1f - Mathf.Exp(-dt * 22f));

            if (pressing && !strokeActive)
            {
                session.BeginStroke();
                strokeActive = true;
                lastEdgePos = -1f;
            }
            if (!pressing && strokeActive)
            {
                session.EndStroke();
                strokeActive = false;
            }

            // Without a pad, the contact plane sits 0.03 above the stone anchor.
            float padY = pad != null ? pad.TopWorldY : ctx.Bench.StoneAnchor.position.y + 0.030f;
            Vector3 mouseWorld;
            if (!overUi && StageCommon.RayToPlane(ctx.Bench.Camera, StageCommon.MousePosition(ctx),
                    new Plane(Vector3.up, new Vector3(0f, padY, 0f)), out mouseWorld))
            {
                Vector3 padCenter = pad != null ? pad.CenterWorld : ctx.Bench.StoneAnchor.position;
                float bladeLen = ctx.View.BladeLength;
                float halfZ = pad != null ? pad.HalfZ : 0.10f;
                // The target is clamped to the pad footprint widened by half the blade length
                // along x and 0.035 margins, so the grip cannot wander far off the stone.
                mouseWorld.x = Mathf.Clamp(mouseWorld.x, padCenter.x - bladeLen * 0.5f - 0.035f,
                                                        padCenter.x + bladeLen * 0.5f + 0.035f);
                mouseWorld.z = Mathf.Clamp(mouseWorld.z, padCenter.z - halfZ - 0.035f, padCenter.z + halfZ + 0.035f);
                mouseWorld.y = padY;
                // In hold mode the grip follows more slowly as pressure rises, easing from rate 18
                // at no pressure to 9 at full pressure.
                if (pressing && BenchOptions.Pressure == PressureMode.Hold)
                    grip = Vector3.Lerp(grip, mouseWorld, 1f - Mathf.Exp(-dt * Mathf.Lerp(FollowRate, HoldDragFollowRate, pressure)));
                else if (pressing)
                {
                    Vector3 d = mouseWorld - grip; d.y = 0f;
                    // Reach maps the mouse lead to 0..1 over 0.05 units; a lead of 0.025 gives
                    // reach 0.5, pressure easing toward 0.5 and a grip speed of 0.587*0.5/1.5 ≈
                    // 0.196.
                    float reach = Mathf.Clamp01(d.magnitude / PressLeadFull);
                    pressure = Mathf.Lerp(pressure, reach, 1f - Mathf.Exp(-dt * PressResponse));
                    float speed = DragMaxSpeed * reach / (1f + DragPressureSlowdown * reach);
                    grip = Vector3.MoveTowards(grip, mouseWorld, speed * dt);
                }
                else                                     // idle: carry the knife, no pressure
                    grip = Vector3.Lerp(grip, mouseWorld, 1f - Mathf.Exp(-dt * FollowRate));
            }

            // Velocity is taken from the grip, not the mouse, so speed and jerk reflect the
            // smoothed blade motion.
            Vector3 rawVel = (grip - prevGrip) / dt;
            rawVel.y = 0f;
            prevGrip = grip;
            float target = rawVel.magnitude / IdealStrokeSpeed;
            speedNorm = Mathf.Lerp(speedNorm, target, 1f - Mathf.Exp(-dt * 10f));
            // Jerk is the per-second change of normalized speed divided by 20 and clamped, so a
            // change of 20 per second or more saturates at 1.
            float rawJerk = Mathf.Clamp01(Mathf.Abs(speedNorm - prevSpeedNorm) / dt / JerkScale);
            jerk = Mathf.Lerp(jerk, rawJerk, 1f - Mathf.Exp(-dt * 8f));
            prevSpeedNorm = speedNorm;

            // The noise seed is chosen once and kept, so Perlin lookups stay continuous across
            // frames; the +1 keeps it away from zero, which is the unset marker.
            if (noiseSeed == 0f) noiseSeed = 1f + (float)StageCommon.Rng(ctx).NextDouble() * 500f;
            if (pressing && !flipping)
            {
                // Wobble amplitude in degrees grows with jerk, speed above 1.2 and pressure above
                // 0.75; for jerk 0, speed 1.5 and pressure 0.9 it is 0.2 + 0.21 + 0.3 = 0.71°.
                float amplitude = WobbleCalmDeg + WobbleJerkDeg * jerk
                                  + WobbleRushDeg * Mathf.Max(0f, speedNorm - 1.2f)
                                  + WobblePressDeg * Mathf.Max(0f, pressure - 0.75f) * 4f;
                float noise = (Mathf.PerlinNoise(noiseSeed, Time.time * 0.9f) - 0.5f) * 2f * 0.7f
                              + (Mathf.PerlinNoise(noiseSeed + 31f, Time.time * 3.3f) - 0.5f) * 2f * 0.3f;
                wobble = Mathf.Lerp(wobble, noise * amplitude, 1f - Mathf.Exp(-dt * 6f));
                // Slow noise lets the aimed angle drift by at most 0.06° per second while
                // pressing.
                float creep = (Mathf.PerlinNoise(noiseSeed + 77f, Time.time * 0.13f) - 0.5f) * 2f;
                angle = Mathf.Clamp(angle + creep * CreepDegPerSec * dt, 0f, MaxAngleDeg);
            }
            else
                wobble = Mathf.Lerp(wobble, 0f, 1f - Mathf.Exp(-dt * 5f));
            effAngle = Mathf.Clamp(angle + wobble, 0f, MaxAngleDeg);

            UpdatePose(dt, false, out Vector3 edgeDir);

            // A dead band of ±0.02 along the edge direction leaves edgeLeading unchanged during
            // near-sideways or still motion.
            float along = Vector3.Dot(rawVel, edgeDir);
            if (along > 0.02f) edgeLeading = true;
            else if (along < -0.02f) edgeLeading = false;

            if (pressing && contact && !flipping)
            {
                // With no previous sample the rate is 0; towardHand is set when the contact point
                // slides down the edge faster than 0.25 per second.
                float edgeRate = lastEdgePos >= 0f ? (edgePos - lastEdgePos) / dt : 0f;
                towardHand = edgeRate < -0.25f;
                lastEdgePos = edgePos;

                StrokeSample sample = default;
                sample.EdgePosition = edgePos;
                sample.AngleDeg = effAngle;
                sample.Pressure = pressure;
                sample.Speed = speedNorm;
                sample.Jerk = jerk;
                sample.EdgeLeading = edgeLeading;
                sample.TowardHand = towardHand;
                sample.DeltaTime = dt;

                var knife = ctx.Knife;
                // Edge indices map the contact window onto at most 64 segments; for 40 segments
                // and a window of 0.3 to 0.6 they run from 12 to 24.
                int n = knife.Edge != null ? Mathf.Min(knife.Edge.Length, 64) : 0;
                int s0 = Mathf.Clamp(Mathf.FloorToInt(edgeT0 * n), 0, Mathf.Max(0, n - 1));
                int s1 = Mathf.Clamp(Mathf.FloorToInt(edgeT1 * n), 0, Mathf.Max(0, n - 1));
                for (int s = s0; s <= s1 && s < n; s++)
                    burrBefore[s] = knife.Edge[s] != null ? Mathf.Max(knife.Edge[s].BurrLeft, knife.Edge[s].BurrRight) : 0f;

                var day = ctx.Profile.Day;
                // The glove flag is read before Sample and passed on when a cut is registered.
                bool gloved = day != null && day.GloveUsed;
                var fb = session.Sample(sample);
                lastFb = fb;
                quality = Mathf.Lerp(quality, Mathf.Clamp01(fb.Quality), 1f - Mathf.Exp(-dt * 8f));

                if (fb.Cut)
                {
                    var outcome = StageCommon.OutcomeAfterRegisteredCut(day, gloved);
                    StageCommon.ApplyCutConsequences(ctx, outcome);
                    if (CutHappened != null) CutHappened(outcome);
                }
                if (fb.StropDamaged)
                    SetStatus("bench.status.strop_damaged", 2.5f);
                else if (session.IdealPressure > 0f && pressure > session.IdealPressure + 0.3f
                         && stone != StoneKind.RiverStone && stone != StoneKind.Coarse240)
                    SetStatus("bench.status.pressure_high", 1.5f);
                FeedbackVisuals(fb, n, s0, s1);
            }
            else
            {
                if (!pressing) lastEdgePos = -1f;
                // Zeroing contact keeps vibration and visuals from using the last stroke's value
                // while off the stone.
                lastFb.Contact = 0f;
                towardHand = false;
            }

            // The burr-complete notice is shown only when no other status is still on screen.
            if (session.BurrProgress >= 0.98f && Time.time >= statusUntil)
                SetStatus("bench.status.burr_full", 3f);

            // Throttles view refreshes to at most about eight per second.
            const float MinRefresh = 0.12f;
            if (Time.time - lastRefresh > MinRefresh)
            {
                lastRefresh = Time.time;
                ctx.View.Refresh();
            }
            UpdateAudio(dt);
            UpdateHands(edgeDir);
        }

        private void SetStatus(string key, float seconds)
        {
            statusKey = key;
            statusUntil = Time.time + seconds;
        }

        private void UpdatePose(float dt, bool immediate) { UpdatePose(dt, immediate, out _); }

        /// <summary>
        /// Places the blade so the middle of its edge sits on the grip, tilted by effAngle, then
        /// finds which part of the edge lies over the pad and sets edgeT0, edgeT1, edgePos and
        /// contact.
        /// </summary>
        private void UpdatePose(float dt, bool immediate, out Vector3 edgeDir)
        {
            var view = ctx.View;
            Vector3 up = Vector3.up;
            Vector3 spineDir = Vector3.right;
            // Horizontal direction from spine to edge at mid-blade in the face orientation for the
            // current side; it falls back to forward if it is degenerate.
            Vector3 dir = view.OrientFace(side, -up, spineDir) * (view.EdgeLocal(0.5f) - view.SpineLocal(0.5f));
            dir.y = 0f;
            if (dir.sqrMagnitude < 1e-8f) dir = Vector3.forward;
            dir.Normalize();
            edgeDir = dir;

            float ang = effAngle * Mathf.Deg2Rad;
            // Blade face direction toward the stone: straight down at 0° and tilting toward the
            // spine side as the angle grows, e.g. sin and cos of 12° give about -0.21 along the
            // edge direction and -0.98 down.
            Vector3 toStone = -edgeDir * Mathf.Sin(ang) - up * Mathf.Cos(ang);
            Quaternion q = view.OrientFace(side, toStone, spineDir);

            float stoneTop = pad != null ? pad.TopWorldY : grip.y;
            Vector3 midLocal = view.EdgeLocal(0.5f);
            Vector3 pos = grip - q * midLocal;
            // Initial values 2 and -1 leave tMax below tMin when no sample lands on the pad, so
            // found becomes false and the old window is kept.
            float tMin = 2f, tMax = -1f;
            if (pad != null)
                for (int i = 0; i < ContactSamples; i++)
                {
                    float t = i / (float)(ContactSamples - 1);
                    Vector3 w = pos + q * view.EdgeLocal(t);
                    if (pad.Contains(w, 0f)) { if (t < tMin) tMin = t; if (t > tMax) tMax = t; }
                }
            bool found = tMax >= tMin;
            float bestT = found ? (tMin + tMax) * 0.5f : 0.5f;
            if (found) { edgeT0 = tMin; edgeT1 = tMax; edgePos = bestT; }

            Vector3 atBest = pos + q * view.EdgeLocal(bestT);
            // Lifts or lowers the blade so the center of the contact window rests exactly at the
            // pad top plus hover.
            pos.y += stoneTop + hover - atBest.y;

            contact = found && hover < 0.0025f && !flipping;
            if (contact && pressing)
            {
                // Vibration reaches 0.0012 only at zero quality, strong contact and full pressure;
                // a quality of 1 gives no shake.
                float vib = VibrationMax * (1f - quality) * Mathf.Clamp01(lastFb.Contact * 2f + 0.3f)
                            * Mathf.Lerp(0.4f, 1f, pressure);
                float tw = Time.time * 47f;
                pos += new Vector3(
                        Mathf.PerlinNoise(tw, 0.1f) - 0.5f,
                        (Mathf.PerlinNoise(0.7f, tw) - 0.5f) * 0.6f,
                        Mathf.PerlinNoise(tw, 3.3f) - 0.5f) * (2f * vib);
                q *= Quaternion.Euler((Mathf.PerlinNoise(tw * 0.8f, 7f) - 0.5f) * 300f * vib, 0f, 0f);
            }

            if (flipping)
            {
                flipT += dt / FlipSeconds;
                float u = Mathf.Clamp01(flipT);
                // Smoothstep easing of the flip, with the blade lifted up to 0.05 at the halfway
                // point.
                float s = u * u * (3f - 2f * u);
                q = Quaternion.Slerp(flipFrom, q, s);
                pos += up * Mathf.Sin(u * Mathf.PI) * 0.05f;
                if (u >= 1f) flipping = false;
            }

            view.SetPoseImmediate(pos, q);
        }

        /// <summary>
        /// Turns one feedback sample into slurry paint, grind marks and sparks over the current
        /// contact window; n, s0 and s1 must match the range snapshotted into burrBefore.
        /// </summary>
        private void FeedbackVisuals(StrokeFeedback fb, int n, int s0, int s1)
        {
            KnifeView view = ctx.View;
            float intensity = Mathf.Clamp01(fb.Contact);
            float dt = Time.deltaTime;

            if (pad != null && intensity > 0.001f)
            {
                // Paint builds faster on stones than on the strop, and the stroke radius widens
                // with pressure.
                float amount = intensity * dt * (stone == StoneKind.Strop ? 1.2f : 4f);
                float radius = 0.0035f + pressure * 0.003f;
                // Paint points scale with window length; a window of 0.5 gives 12 steps (13
                // points), and at least 2 steps are always used.
                int samples = Mathf.Max(2, Mathf.CeilToInt((edgeT1 - edgeT0) * 24f));
                for (int i = 0; i <= samples; i++)
                {
                    float t = Mathf.Lerp(edgeT0, edgeT1, i / (float)samples);
                    pad.Paint(view.EdgeWorld(t), radius, amount);
                }
            }

            float angleError = fb.AngleError;
            // Angle errors within ±1 give full score and coverage; an error of -2 drops the score
            // to 0.5, and +2 drops coverage to 0.5, each reaching 0 at a distance of 3.
            float score = angleError >= -1f ? 1f : Mathf.Clamp01(1f + (angleError + 1f) / 2f);
            float cov = angleError <= 1f ? 1f : Mathf.Clamp01(1f - (angleError - 1f) / 2f);
            view.AddGrindMarks(side, edgeT0, edgeT1, score, cov, Grit(stone), intensity * dt * 6f);

            EdgeSparkles sparks = BenchOptions.ShowSparks ? ctx.Bench.Sparkles : null;
            var knife = ctx.Knife;
            bool burrForming = false;
            for (int s = s0; s <= s1 && s < n; s++)
            {
                EdgeSegment seg = knife.Edge[s];
                if (seg == null) continue;
                float burr = Mathf.Max(seg.BurrLeft, seg.BurrRight);
                float u = (s + 0.5f) / n;
                // Growth above 0.0005 since the snapshot counts as forming burr and emits sparks
                // with a chance of 0.35 plus burr; an existing burr above 0.5 twinkles at about 6
                // * burr times per second.
                if (burr > burrBefore[s] + 0.0005f)
                {
                    burrForming = true;
                    if (sparks != null && UnityEngine.Random.value < 0.35f + burr)
                        sparks.Emit(view.EdgeWorld(u) + Vector3.up * 0.0015f, 1, 0.004f + burr * 0.004f);
                }
                else if (burr > 0.5f && sparks != null
                         && UnityEngine.Random.value < dt * 6f * burr)
                    sparks.Emit(view.EdgeWorld(u) + Vector3.up * 0.0015f, 1, 0.005f);
            }
            if (burrForming && session.BurrProgress < 0.98f && Time.time >= statusUntil)
                SetStatus("bench.status.burr", 2f);
        }

        /// <summary>
        /// Grit strength passed to the grind marks; stone kinds not listed use 0.7.
        /// </summary>
        private static float Grit(StoneKind k)
        {
            switch (k)
            {
                case StoneKind.RiverStone: return 0.85f;
                case StoneKind.Coarse240: return 1.00f;
                case StoneKind.Fine800: return 0.45f;
                case StoneKind.Strop: return 0f;
                default: return 0.7f;
            }
        }

        private static string LoopGroup(StoneKind k)
        {
            switch (k)
            {
                case StoneKind.Fine800: return "grind_fine";
                case StoneKind.Strop: return "strop";
                default: return "grind_coarse";
            }
        }

        /// <summary>
        /// Sets the loop every frame; volume is zero unless the blade is pressing with contact, so
        /// the loop fades out instead of being stopped.
        /// </summary>
        private void UpdateAudio(float dt)
        {
            string group = LoopGroup(stone);
            // A change of stone silences the previous loop group before the new one takes over.
            if (currentGroup != null && currentGroup != group) GameAudio.SetLoop(currentGroup, 0f);
            currentGroup = group;

            float volume = 0f;
            float pitch = 1f;
            if (contact && pressing)
            {
                // Load reaches 1 at pressure 0.85 with normalized speed 1, and speed is capped at
                // 1.4.
                float load = Mathf.Clamp01(pressure * Mathf.Min(speedNorm, 1.4f) / 0.85f);
                float wrongness = 1f - quality;
                float t = Time.time;
                float gritJitter = (Mathf.PerlinNoise(t * 13f, 0.3f) - 0.5f) * 2f;
                float burrPulse = (Mathf.PerlinNoise(t * 21f, 4.1f) - 0.5f) * 2f;
                volume = load * (1f - wrongness * 0.35f * (0.5f + 0.5f * burrPulse));
                volume *= LoopVolume;
                // Pitch rises with quality and speed, and a low quality adds a grit jitter of up
                // to ±0.09.
                pitch = Mathf.Lerp(0.82f, 1.04f, quality) + 0.06f * Mathf.Clamp01(speedNorm) + wrongness * 0.09f * gritJitter;
            }
            GameAudio.SetLoop(group, volume, pitch);
        }

        /// <summary>
        /// Keeps the mirrored hand gripping the handle every frame and shows the pressing
        /// fingertips only while pressing with contact.
        /// </summary>
        private void UpdateHands(Vector3 edgeDir)
        {
            KnifeView view = ctx.View;
            HandProxy hand = ctx.Bench.Hand;

            Vector3 center = view.transform.TransformPoint(view.HandleCenterLocal);
            // The hand approaches from the left, back and slightly up, tilted away from the edge
            // side.
            Vector3 left = (Vector3.left * 0.55f + Vector3.back * 0.65f + Vector3.up * 0.12f - edgeDir * 0.2f)
                .normalized;
            hand.Visible = true;
            hand.Mirrored = true;
            hand.SetHandPose(HandPose.GripHandle);
            Pose handPose = hand.GripPose(center, view.transform.TransformDirection(Vector3.right), left);
            hand.SetPose(handPose.position, handPose.rotation, immediate: true);

            if (pressFingers != null)
            {
                bool show = pressing && contact;
                if (pressFingers.activeSelf != show) pressFingers.SetActive(show);
                // The fingertips press the blade midway between edge and spine over the contact,
                // pointing toward the edge.
                if (show) pressFingers.transform.SetPositionAndRotation(
                    view.transform.TransformPoint(Vector3.Lerp(view.EdgeLocal(edgePos), view.SpineLocal(edgePos), 0.5f)),
                    Quaternion.LookRotation(Vector3.Cross(edgeDir, Vector3.up)));
            }
        }

        /// <summary>
        /// Silences the loop if the component is disabled mid-stage, since Update no longer runs to
        /// fade it.
        /// </summary>
        private void OnDisable()
        {
            if (active && currentGroup != null) GameAudio.SetLoop(currentGroup, 0f);
        }

        /// <summary>
        /// The fingertip object is parented to the bench, not to this component, so it is destroyed
        /// explicitly.
        /// </summary>
        private void OnDestroy()
        {
            if (pressFingers != null) Destroy(pressFingers);
        }

        #endregion
    }
}
