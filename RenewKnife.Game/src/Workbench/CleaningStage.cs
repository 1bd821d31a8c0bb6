/*
 * Runs the knife-cleaning stage: each frame the mouse ray is tested against the knife view's blade
 * and handle, and the nearer hit decides which surface the current tool's brush works on. Begin
 * sets up the bench, picks a tool the player owns, resets tilt and stroke state and shows the tool
 * prop; End silences the scrub loop and eases the knife back to its rest pose. Update runs in a
 * fixed order: flip countdown, right-button tilt, knife pose (which also decides the visible
 * face), ray tests, cursor and hand placement, stroke measurement, blade or handle scrubbing,
 * status hint, edge-crossing cut roll, and finally storing this frame's hits. The prev* fields
 * carry a stroke from one frame to the next; Flip, tilting and OnDisable clear them so no stroke
 * is filled in across a pose change.
 */
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// The cleaning stage: the knife is held in view and the mouse drives a
    /// proxy tool that scrubs whichever face is showing, or the handle.
    /// RMB+drag tilts the knife; a short RMB click flips it. Cuts can still
    /// happen along the edge strip.
    /// </summary>
    public sealed class CleaningStage : MonoBehaviour, IWorkStage
    {
        /// <summary>
        /// While flipTimer is above zero, pressing is blocked, handle and blade hits are ignored,
        /// Flip refuses to start another flip and the pose eases at speed 9 instead of 7.
        /// </summary>
        public const float FlipSeconds = 0.45f;
        /// <summary>
        /// Pressure starts at 0.35 on the first pressed frame and rises 1.3 per second, so it
        /// reaches 0.675 after 0.25 s and 1 after 0.5 s of holding.
        /// </summary>
        public const float PressureBase = 0.35f;
        public const float PressureRampPerSec = 1.3f;
        /// <summary>
        /// Smoothed stroke speed at which moving01 reaches 1; it is world units per second on the
        /// blade and knife-local units per second on the handle.
        /// </summary>
        public const float MovingSpeed = 0.06f;
        /// <summary>
        /// Smoothed turn rate mapped to circ: 540 deg/s or more gives 1, 270 deg/s gives 0.5.
        /// </summary>
        public const float CircleTurnRate = 540f;
        /// <summary>
        /// bodyV below this counts as inside the edge strip where a fast crossing can cut.
        /// </summary>
        public const float EdgeBand = 0.1f;
        public const float EdgeCrossSpeed = 0.03f;
        /// <summary>
        /// Multiplies handle removal only; the blade uses RemovalBoost.
        /// </summary>
        public const float HandleRemovalBoost = 4f;

        public string TitleKey { get { return "stage.cleaning.title"; } }

        /// <summary>
        /// Begin replaces this with the first available tool when the profile lists tools and this
        /// one is not among them.
        /// </summary>
        [SerializeField]
        private CleaningTool tool = CleaningTool.SteelWool;

        public CleaningTool Tool
        {
            get { return tool; }
            // While the stage runs the prop is swapped right away; otherwise Begin shows it.
            set
            {
                tool = value;
                if (active)
                {
                    ShowProxy();
                }
            }
        }

        /// <summary>
        /// Rebuilt on every active Update frame that has a positive delta time.
        /// </summary>
        public string DebugState { get; private set; }

        /// <summary>True while the tool is removing dirt or moving over
        /// the knife.</summary>
        public bool IsScrubbing { get { return scrubbing; } }

        /// <summary>True while the stage is running.</summary>
        public bool IsActive { get { return active; } }
        public string HintKey { get { return "bench.hint.cleaning"; } }
        /// <summary>
        /// Null means no hint; Update rewrites it each frame while scrubbing, while the knife is
        /// clean or while the handle hint applies.
        /// </summary>
        public string StatusKey { get { return statusKey; } }

        /// <summary>True while the stage is running.</summary>
        public bool CanFinish {
            // No cleanliness threshold is checked; the stage can finish as soon as it is running.
            get
            {
                return active;
            }
        }

        /// <summary>
        /// Set by Begin; a context without View or Bench leaves the stage inactive.
        /// </summary>
        private StageContext ctx;
        public event System.Action<CutOutcome> CutHappened;
        private bool active;
        /// <summary>
        /// Recomputed by PoseKnife every frame from the left face normal, so Flip changes it only
        /// through the pose.
        /// </summary>
        private BladeSide face;
        private float flipTimer;
        private GameObject toolCursor;
        /// <summary>
        /// One prop per tool, all parented under toolCursor; only the current tool's prop is
        /// active.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<CleaningTool, GameObject> proxies = new System.Collections.Generic.Dictionary<CleaningTool, GameObject>();
        private Vector2 prevUv;
        private bool prevOnBlade;
        private Vector2 prevHuv;
        private Vector3 prevHPoint;
        private bool prevOnHandle;
        private Vector2 prevDir;             // Direction of recent travel.
        private float turnRate;              // Recent heading change, deg/s.
        private float circ;                  // 0 straight .. 1 tight circles.
        private float speed;                 // Stroke speed, smoothed.
        private float prevSpeed;
        private float jerk;                  // How sharply the speed changes.
        /// <summary>
        /// Starts at 0.5, halfway between across the blade (0) and along it (1).
        /// </summary>
        private float along = 0.5f;          // How much the stroke runs along the blade.
        private float holdTime;              // How long the button has been down.
        private float pressure;              // 0 (ghost touch) .. 1 (full press).
        /// <summary>
        /// Starting at -10 lets the first wash sound play at once, since Time.time minus -10
        /// already exceeds 2.5 s.
        /// </summary>
        private float lastWater = -10f;      // Throttles the wash sound.
        /// <summary>
        /// bodyV of the last frame; only trusted when prevVValid says that frame was over the blade
        /// body and not the handle.
        /// </summary>
        private float prevV;
        private bool prevVValid;
        // Knife tilt while cleaning (RMB drag).
        public float Pressure { get { return pressure; } }
        public const float TiltDegPerPixel = 0.35f;
        /// <summary>
        /// Only yaw is clamped; roll can grow without limit, so repeated flips keep adding 180
        /// degrees.
        /// </summary>
        public const float YawLimitDeg = 65f;
        // A short RMB click with no travel beyond the drag deadzone counts as a flip.
        public const float ClickSeconds = 0.25f;
        public const float ClickPixels = 6f;
        /// <summary>
        /// roll and yaw are the applied angles; the targets are where they ease to when not
        /// dragging.
        /// </summary>
        private float roll, yaw, rollTarget, yawTarget;
        private bool tilting;
        /// <summary>
        /// Time and pixel travel since the right button went down, used to tell a click from a
        /// drag.
        /// </summary>
        private float rmbTime, rmbTravel;
        /// <summary>
        /// Time of the last view.Refresh, used to throttle refreshes.
        /// </summary>
        private float lastRefresh;

        public const float PolishBoost = 1f;
        public const float RemovalBoost = 4f;
        public static readonly bool ShowHandWhileCleaning;

        /// <summary>World-space patch radius of a tool.</summary>
        static float Radius(CleaningTool t)
        {
            // Used both as brush radius and to size stroke subdivision steps (0.4 of the radius),
            // so steel wool at 0.020 stamps every 0.008 world units.
            switch (t)
            {
                case CleaningTool.WaterBrush: return 0.016f;
                case CleaningTool.SteelWool: return 0.020f;
                case CleaningTool.Sandpaper: return 0.016f;
                case CleaningTool.Rag: return 0.014f;
                case CleaningTool.Sand: return 0.012f;
                case CleaningTool.Spirit: return 0.018f;
                default: return 0.016f;
            }
        }

        /// <summary>
        /// Pitch offset of the scrub loop for each tool.
        /// </summary>
        static float ToolPitch(CleaningTool t)
        {
            // Added to the scrub loop's base pitch of 0.9 to 1.15.
            switch (t)
            {
                case CleaningTool.WaterBrush: return 0.05f;
                case CleaningTool.SteelWool: return -0.08f;
                case CleaningTool.Sandpaper: return 0f;
                case CleaningTool.Rag: return 0.12f;
                case CleaningTool.Sand: return 0.18f;
                case CleaningTool.Spirit: return -0.10f;
                default: return 0f;
            }
        }

        /// <summary>
        /// Must run before Update does anything; it also resets the per-attempt state so a new
        /// attempt never continues an old stroke.
        /// </summary>
        public void Begin(StageContext context)
        {
            ctx = context;
            if (ctx == null || ctx.View == null || ctx.Bench == null)
            {
                active = false;
                return;
            }
            active = true;
            var tools = ctx.Profile != null ? ctx.Profile.Tools : null;
            // If the profile lists no tools, or none at all, the current tool is kept as it is.
            if (tools != null && tools.AvailableCleaningTools != null
                && tools.AvailableCleaningTools.Count > 0)
            {
                bool known = false;
                for (int i = 0; i < tools.AvailableCleaningTools.Count; i++)
                {
                    if (tools.AvailableCleaningTools[i] == tool)
                    {
                        known = true;
                    }
                }
                if (!known)
                {
                    tool = tools.AvailableCleaningTools[0];
                }
            }
            // Syncs the bench to the profile's day and tools, shows the owned tools and sets the
            // overview focus before posing the knife.
            ctx.Bench.SyncDay(ctx.Profile != null ? ctx.Profile.Day : null, tools);
            ctx.Bench.ShowTools(tools);
            ctx.Bench.FocusOn(BenchFocus.Overview);
            ctx.View.SetOpen(1f, false);
            // Only a starting value; PoseKnife below recomputes it from the actual pose.
            face = BladeSide.Left;
            flipTimer = 0f;
            // Every attempt starts flat, showing face Left.
            roll = yaw = rollTarget = yawTarget = 0f;
            tilting = false;
            prevOnBlade = false;
            prevOnHandle = false;
            prevVValid = false;
            overHandle = false;
            speed = prevSpeed = jerk = 0f;
            statusKey = null;
            // Created once and reused across attempts; End only deactivates it and OnDestroy
            // destroys it.
            if (toolCursor == null)
            {
                toolCursor = new GameObject("CleaningToolCursor");
                toolCursor.transform.SetParent(ctx.Bench.transform, false);
            }
            toolCursor.SetActive(true);
            // Needs toolCursor, which is why it runs after the cursor is ensured.
            ShowProxy();
            {
                // The hand only shows when ShowHandWhileCleaning is set.
                ctx.Bench.Hand.Visible = ShowHandWhileCleaning;
                // Fast follow so the hand keeps up with the cursor.
                ctx.Bench.Hand.SetFollowSpeed(30f);
                // Sets the first pose target and the visible face before the first Update frame.
                PoseKnife(7f);
            }
            ctx.View.Refresh();
        }

        /// <summary>
        /// Returns at once when not running, so calling it twice is harmless.
        /// </summary>
        public void End()
        {
            if (!active)
            {
                return;
            }
            active = false;
            // The scrub loop would otherwise keep its last gain after the stage stops.
            GameAudio.SetLoop("scrub", 0f, 1f);
            if (toolCursor != null)
            {
                toolCursor.SetActive(false);
            }
            if (ctx != null && ctx.Bench != null)
            {
                ctx.Bench.Hand.Visible = false;
                if (ctx.View != null)
                {
                    // The knife eases back to the bench's rest spot at speed 6 rather than
                    // jumping.
                    var rest = ctx.View.RestPose(ctx.Bench.KnifeRest);
                    ctx.View.SetPoseTarget(rest.position, rest.rotation, 6f);
                    ctx.View.Refresh();
                }
            }
            StageCommon.RestoreCursor();
            scrubbing = false;
            overHandle = false;
        }

        /// <summary>
        /// Ignored while inactive or while a flip is still running.
        /// </summary>
        public void Flip()
        {
            if (!active || flipTimer > 0f)
            {
                return;
            }
            // Roll to the other face in one 180 degree hop. Targets only;
            // the knife eases there.
            rollTarget = Mathf.Round((rollTarget + 180f) / 180f) * 180f;
            yawTarget = 0f;
            // Starts the countdown that blocks scrubbing and further flips for 0.45 s.
            flipTimer = FlipSeconds;
            // A stroke only continues if it started on this face.
            prevOnBlade = false;
            prevOnHandle = false;
        }

        /// <summary>Current roll and yaw in degrees, for the HUD readout.</summary>
        public Vector2 TiltDeg { get { return new Vector2(roll, yaw); } }
        public bool IsTilting { get { return tilting; } }

        /// <summary>
        /// Sets targets only; roll is taken as given, yaw is clamped to plus or minus 65 degrees,
        /// and stroke continuity is cleared because the surface moves under the cursor.
        /// </summary>
        public void SetTilt(float rollDeg, float yawDeg)
        {
            rollTarget = rollDeg;
            yawTarget = Mathf.Clamp(yawDeg, -YawLimitDeg, YawLimitDeg);
            prevOnBlade = false;
            prevOnHandle = false;
        }

        /// <summary>
        /// RMB drag tilts the knife (roll and yaw); a short click without
        /// travel flips it instead.
        /// </summary>
        void UpdateTilt(Mouse m, bool overUI, float dt)
        {
            // Pointing over UI counts as not dragging, which ends a running tilt on the next
            // check.
            bool dragging = !overUI && m != null && m.rightButton.isPressed;
            // A press over UI does not start a tilt.
            if (m != null && m.rightButton.wasPressedThisFrame && !overUI)
            {
                tilting = true;
                rmbTime = 0f;
                rmbTravel = 0f;
            }
            if (tilting)
            {
                // Unscaled time so the click window does not depend on the time scale.
                rmbTime += Time.unscaledDeltaTime;
                var d = m != null ? m.delta.ReadValue() : Vector2.zero;
                rmbTravel += d.magnitude;
                // Travel up to 6 pixels is only accumulated; once past it, each frame's full delta
                // tilts the knife, but the movement made under the deadzone is not applied.
                if (rmbTravel > ClickPixels)
                {
                    // Reference frame 1080px tall, so the same hand movement
                    // tilts the same amount at any resolution.
                    float sens = TiltDegPerPixel * (1080f / Mathf.Max(360f, Screen.height));
                    rollTarget += d.y * sens;
                    yawTarget = Mathf.Clamp(yawTarget + d.x * sens, -YawLimitDeg, YawLimitDeg);
                    // Direct while dragging.
                    roll = rollTarget;
                    yaw = yawTarget;
                    prevOnBlade = false;
                    prevOnHandle = false;
                }
                // On release, a press of 0.25 s or less with 6 pixels or less of travel becomes a
                // flip; a longer or wider press just ends the tilt where it is.
                if (!dragging || m == null || !m.rightButton.isPressed)
                {
                    tilting = false;
                    if (rmbTime <= ClickSeconds && rmbTravel <= ClickPixels)
                    {
                        Flip();
                    }
                }
            }
            if (!tilting)
            {
                // The flip's easing target.
                roll = Mathf.MoveTowards(roll, rollTarget, 400f * dt);
                yaw = Mathf.MoveTowards(yaw, yawTarget, 400f * dt);
            }
        }

        /// <summary>
        /// speedK is the easing speed passed to SetPoseTarget; while tilting it is replaced by 30
        /// so the knife follows the drag closely.
        /// </summary>
        void PoseKnife(float speedK)
        {
            var cam = ctx.Bench.Camera;
            var view = ctx.View;
            var viewPose = ctx.Bench.ViewPose;
            // Start from a flat anchor pose, then apply yaw and roll around
            // the bounds centre as one rotation.
            var anchor = view.InspectPose(viewPose, cam.fieldOfView, cam.aspect, BladeSide.Left, 0.62f);
            var localBounds = view.LocalBounds;
            // Subtracting the rotated bounds centre from the pivot keeps the knife's centre fixed
            // while it rolls and yaws, so it turns in place.
            var anchorPivot = anchor.position + anchor.rotation * localBounds.center;
            var right = anchor.rotation * Vector3.right;
            var viewUp = viewPose.rotation * Vector3.up;
            // Roll turns about the anchor's right axis first, then yaw about the view's up axis.
            var rot = Quaternion.AngleAxis(yaw, viewUp) * Quaternion.AngleAxis(roll, right) * anchor.rotation;
            view.SetPoseTarget(anchorPivot - rot * localBounds.center, rot, tilting ? 30f : speedK);
            // Which face is showing right now, for which map the brush edits.
            var fwd = viewPose.rotation * Vector3.forward;
            var n1 = view.FaceNormalWorld(BladeSide.Left);
            // Whichever face points at the camera is the one scrubbed. Edge-on (dot of 0) counts
            // as face Left.
            face = Vector3.Dot(n1, -fwd) >= 0f ? BladeSide.Left : BladeSide.Right;
        }

        // One prop per tool, created on demand; only the current tool's
        // prop is active.
        void ShowProxy()
        {
            if (toolCursor == null)
            {
                return;
            }
            GameObject go;
            if (!proxies.TryGetValue(tool, out go) || go == null)
            {
                go = BenchProps.CleaningProxy(tool, toolCursor.transform);
                proxies[tool] = go;
            }
            foreach (var kv in proxies)
            {
                if (kv.Value != null)
                {
                    kv.Value.SetActive(kv.Key == tool);
                }
            }
        }

        /// <summary>
        /// The hint key the HUD reads through StatusKey.
        /// </summary>
        private string statusKey;
        /// <summary>
        /// Reset to false at the start of every scrubbing pass in Update and read by the scrub
        /// loop.
        /// </summary>
        private bool scrubbing;
        private bool overHandle;

        /// <summary>0..100: overall cleanliness score of the knife.</summary>
        public float Cleanliness
        {
            get
            {
                if (ctx == null || ctx.Knife == null)
                {
                    return 0f;
                }
                return CleaningModel.CleanlinessScore(ctx.Knife);
            }
        }

        /// <summary>0..100 handle cleanliness for the Done button readout.</summary>
        public float HandleCleanliness
        {
            get
            {
                var k = ctx != null ? ctx.Knife : null;
                if (k == null)
                {
                    return 0f;
                }
                // Grime costs up to 100 points and scratches up to 20: grime 0.25 and scratches
                // 0.5 give 75 minus 10, so 65.
                return Mathf.Clamp(
                    100f * (1f - Mathf.Clamp01(k.HandleGrimeRemaining))
                    - 20f * Mathf.Clamp01(k.HandleScratches),
                    0f, 100f);
            }
        }

        /// <summary>True while the cursor is over the handle (not the blade).</summary>
        public bool OverHandle { get { return active && overHandle; } }

        /// <summary>
        /// Cut risk multiplier for every tool except the rag.
        /// </summary>
        public const float NonRagCutFactor = 0.45f;

        public RenewKnife.Core.BladeSide VisibleFace { get { return face; } }

        /// <summary>
        /// Runs only while active with a full context; a zero delta time (paused) skips the whole
        /// frame, so the prev* values stay as they were.
        /// </summary>
        void Update()
        {
            if (!active || ctx == null || ctx.View == null || ctx.Bench == null)
            {
                return;
            }
            float dt = Time.deltaTime;
            if (dt <= 0f)
            {
                return;
            }
            var view = ctx.View;
            // Falls back to the view's knife state when the context carries no knife.
            var knife = ctx.Knife ?? view.State;
            var cam = ctx.Bench.Camera;
            var mouse = Mouse.current;
            bool overUI = StageCommon.PointerOverUI();
            StageCommon.UpdateCursor(overUI);
            // Counted down before tilt and pose so the pose speed and the pressing check see this
            // frame's value.
            if (flipTimer > 0f)
            {
                flipTimer -= dt;
            }
            UpdateTilt(mouse, overUI, dt);
            PoseKnife(flipTimer > 0f ? 9f : 7f);
            var mp = StageCommon.MousePosition(ctx);
            var ray = cam.ScreenPointToRay(new Vector3(mp.x, mp.y, 0f));
            // No scrubbing while over UI, while flipping or while tilting.
            bool pressing = !overUI && mouse != null && mouse.leftButton.isPressed
                && flipTimer <= 0f && !tilting;
            // holdTime feeds the pressure, so it rises while the button is down.
            if (pressing)
            {
                holdTime += dt;
            }
            else
            {
                holdTime = 0f;
            }
            // Zero whenever not pressing, so the brush and polish calls never see a stale
            // pressure.
            pressure = pressing ? Mathf.Clamp01(PressureBase + holdTime * PressureRampPerSec) : 0f;
            Vector2 uv;
            BladeSide sideHit;
            Vector3 point;
            // Which surface the cursor is over: the nearer hit wins.
            bool overBlade = view.TryGetBladeUV(ray, out uv, out sideHit, out point);
            float bladeDist = overBlade ? Vector3.Distance(ray.origin, point) : float.MaxValue;
            Vector2 huv = Vector2.zero;
            Vector3 hPoint = Vector3.zero;
            Vector3 hNormal = Vector3.up;
            // Handle hits are ignored during a flip.
            bool handleHit = flipTimer <= 0f && view.TryGetHandleUV(ray, out huv, out hPoint, out hNormal);
            float handleDist = handleHit ? Vector3.Distance(ray.origin, hPoint) : float.MaxValue;
            bool overHandleNearer = handleHit && handleDist < bladeDist;
            // Blade strokes only work on the face showing.
            bool bladeOk = overBlade && !overHandleNearer
                && sideHit == face && flipTimer <= 0f;
            overHandle = overHandleNearer && !overUI;
            DebugState = "overUI=" + overUI
                + " left=" + (mouse != null && mouse.leftButton.isPressed)
                + " flip=" + flipTimer.ToString("0.00")
                + " onBlade=" + bladeOk
                + " onHandle=" + overHandleNearer
                + " hitFace=" + sideHit
                + " face=" + face
                + " sp=" + mp
                + " frame=" + Time.frameCount;
            // Cursor shaped like the tool laid flat on the surface under it.
            float bodyU;
            float bodyV;
            Vector3 spineP;
            // Projection onto the blade body works even when the ray misses the face, and feeds
            // both the cursor fallback and the edge-crossing cut check.
            bool overBody = view.ProjectToBlade(ray, out bodyU, out bodyV, out spineP);
            var faceN = view.FaceNormalWorld(face);
            var surfN = overHandleNearer ? hNormal : faceN;
            // Cursor position priority: handle hit, then blade hit, then the projected spine
            // point, then 0.3 along the ray.
            var toolPos = overHandleNearer ? hPoint
                : bladeOk ? point
                : overBody ? spineP
                : ray.GetPoint(0.3f);
            // Lifted 0.004 off the surface while hovering and only 0.0008 while pressing on it, so
            // the pad looks pressed down.
            toolPos += surfN * ((pressing && (bladeOk || overHandleNearer)) ? 0.0008f : 0.004f);
            var worldUp = cam.transform.up;
            // The cursor's forward points into the surface with its up toward the camera's up.
            var look = Quaternion.LookRotation(-surfN, worldUp);
            toolCursor.transform.SetPositionAndRotation(toolPos, look);
            toolCursor.SetActive(!overUI && !tilting);
            // The hand pinches the tool from just behind and below the pad.
            var hm = ctx.Bench.Hand;
            hm.Mirrored = false;
            hm.SetHandPose(HandPose.Pinch);
            // Fixed offsets in the cursor's own space place the pinching hand just behind and
            // below the pad.
            Vector3 padHover = toolCursor.transform.TransformPoint(
                new Vector3(0.03f, -0.033f, -0.016f));
            Vector3 padAim = toolCursor.transform.TransformDirection(
                new Vector3(-0.5f, 0.84f, 0.1f));
            var handPose = hm.PinchPose(padHover, padAim, faceN);
            hm.Visible = ShowHandWhileCleaning && !overUI;
            hm.SetPose(handPose.position, handPose.rotation, false);
            // Motion magnitude and direction.
            float moveV = 0f;
            bool moving = false;
            Vector2 stepUV = Vector2.zero;
            // Motion is measured only when this frame and the last were on the same surface;
            // otherwise the step stays zero and speed decays.
            if (bladeOk && prevOnBlade)
            {
                // Both axes in world units, so a stroke measures the same in
                // either direction along the blade.
                float du = (uv.x - prevUv.x) * view.BladeLength;
                float dv = (uv.y - prevUv.y) * view.HeightAt(uv.x);
                stepUV = new Vector2(du, dv);
                moving = true;
            }
            else if (overHandleNearer && prevOnHandle)
            {
                // Handle travel in the knife's local space.
                Vector3 local = view.transform.InverseTransformVector(hPoint - prevHPoint);
                stepUV = new Vector2(local.x, local.y);
                moving = true;
            }
            if (moving)
            {
                moveV = stepUV.magnitude;
                // Exponential smoothing at rate 12: at 60 frames per second each frame moves about
                // 18 percent of the way to the new speed.
                speed = Mathf.Lerp(speed, moveV / dt, 1f - Mathf.Exp(-dt * 12f));
                // Steps under 0.0004 do not update direction, turn rate or along, so jitter does
                // not read as circling.
                if (moveV > 0.0004f)
                {
                    var dir = stepUV / moveV;
                    // prevDir is zero until the first real step, so no turn is measured from it.
                    if (prevDir.sqrMagnitude > 0.5f)
                    {
                        // Each frame's turn is clamped to 60 degrees so one sharp corner cannot
                        // max out circ.
                        float turn = Mathf.Clamp(Vector2.SignedAngle(prevDir, dir), -60f, 60f);
                        turnRate = Mathf.Lerp(turnRate, turn / dt, 1f - Mathf.Exp(-dt * 3f));
                    }
                    // The absolute x of the unit direction: 1 when stroking along the blade, 0
                    // when crossing it.
                    along = Mathf.Lerp(along, Mathf.Abs(dir.x), 1f - Mathf.Exp(-dt * 8f));
                    prevDir = dir;
                }
            }
            else
            {
                speed = Mathf.Lerp(speed, 0f, 1f - Mathf.Exp(-dt * 8f));
                turnRate = Mathf.Lerp(turnRate, 0f, 1f - Mathf.Exp(-dt * 3f));
            }
            circ = Mathf.Clamp01(Mathf.Abs(turnRate) / CircleTurnRate);
            // A speed change of 0.05 in 1/60 s gives an acceleration of 3, which maps to a raw
            // jerk of 1 before smoothing.
            float accel = Mathf.Abs(speed - prevSpeed) / dt;
            jerk = Mathf.Lerp(jerk, Mathf.Clamp01(accel / 3f), 1f - Mathf.Exp(-dt * 10f));
            prevSpeed = speed;
            scrubbing = false;
            // Blade scrubbing: circles work mud, strokes along the blade work rust.
            if (pressing && bladeOk && knife != null)
            {
                // Even a still press keeps 25 percent of the removal through motion.
                float moving01 = Mathf.Clamp01(speed / MovingSpeed);
                float motion = Mathf.Lerp(0.25f, 1f, moving01);
                float mudGain = Mathf.Lerp(0.45f, 1.3f, circ) * motion;
                // along is squared, so only strokes close to the blade's length get most of the
                // rust gain, and circling cuts it to 60 percent.
                float rustGain = Mathf.Lerp(0.35f, 1.25f, along * along) * Mathf.Lerp(1f, 0.6f, circ) * motion;
                float mudRate = CleaningModel.RemovalRate(tool, DamageKind.Mud, pressure);
                float rustRate = CleaningModel.RemovalRate(tool, DamageKind.SurfaceRust, pressure);
                float mudStep = mudRate * mudGain * RemovalBoost;
                float rustStep = rustRate * rustGain * RemovalBoost;
                // Blood follows the mud rate without RemovalBoost or the circle gain.
                float bloodStep = mudRate * 1.1f * motion;
                float radius = Radius(tool);
                int steps = 1;
                // Fast strokes are filled in: a 0.02 move with steel wool's 0.008 step gives
                // ceil(2.5) = 3 stamps, capped at 12.
                if (prevOnBlade && moveV > radius * 0.4f)
                {
                    steps = Mathf.Clamp(Mathf.CeilToInt(moveV / (radius * 0.4f)), 1, 12);
                }
                float removed = 0f;
                for (int i = 0; i < steps; i++)
                {
                    // Stamps run from just past the previous point up to the current one, each
                    // with an equal share of dt.
                    var at = steps == 1 ? uv : Vector2.Lerp(prevUv, uv, (float)(i + 1) / steps);
                    removed += view.ApplyBrush(face, at, radius, mudStep, rustStep, bloodStep, dt / steps);
                }
                scrubbing = removed > 0f || moving01 > 0.3f;
                // Polish only builds where the spot under the cursor is already nearly free of
                // rust and mud.
                if (moving01 > 0.3f && view.RustAt(face, uv) < 0.05f && view.MudAt(face, uv) < 0.05f)
                {
                    knife.ApplyPolish(CleaningModel.PolishRate(tool) * PolishBoost
                        * (0.25f + 0.75f * pressure) * moving01 * dt);
                }
                if (moving01 > 0.3f)
                {
                    float cross = CleaningModel.CrossScratchRate(tool, along);
                    if (cross > 0f)
                    {
                        knife.CrossScratches = Mathf.Clamp01(knife.CrossScratches + cross * dt * moving01);
                    }
                }
                // Hints to clear mud first when the spot is muddy and the tool removes rust much
                // faster than mud.
                if (view.MudAt(face, uv) > 0.6f && rustRate > mudRate * 1.5f)
                {
                    statusKey = "bench.status.mud_first";
                }
                else
                {
                    statusKey = null;
                }
                // The wash sound plays only on the frame the button goes down, and at most once
                // every 2.5 s.
                if (tool == CleaningTool.WaterBrush && mouse.leftButton.wasPressedThisFrame
                    && Time.time - lastWater > 2.5f)
                {
                    lastWater = Time.time;
                    GameAudio.PlayOneShot("water", 0.5f);
                }
            }
            string handleStatus = null;
            // Handle scrubbing.
            if (pressing && overHandleNearer && knife != null)
            {
                float moving01 = Mathf.Clamp01(speed / MovingSpeed);
                float motion = Mathf.Lerp(0.25f, 1f, moving01);
                // Circles and lengthwise strokes both help on the handle; whichever is stronger
                // sets the gain.
                float strokeGain = Mathf.Lerp(0.6f, 1.15f, Mathf.Max(circ, along));
                float rate = CleaningModel.HandleRemovalRate(tool, knife, pressure)
                    * motion * strokeGain * HandleRemovalBoost;
                float radius = Radius(tool);
                int steps = 1;
                // A jump across the handle seam is not a stroke to fill in.
                bool wrapped = Mathf.Abs(huv.y - prevHuv.y) > 0.5f;
                if (prevOnHandle && !wrapped && moveV > radius * 0.4f)
                {
                    steps = Mathf.Clamp(Mathf.CeilToInt(moveV / (radius * 0.4f)), 1, 12);
                }
                float removed = 0f;
                for (int i = 0; i < steps; i++)
                {
                    var at = steps == 1 ? huv : Vector2.Lerp(prevHuv, huv, (float)(i + 1) / steps);
                    removed += view.ApplyHandleBrush(at, radius, rate, dt / steps);
                }
                scrubbing = removed > 0f || moving01 > 0.3f;
                if (moving01 > 0.3f)
                {
                    // Only tools that scratch this handle material add scratches, both to the
                    // knife's total and to the view's scratch map.
                    float scratchRate = CleaningModel.HandleScratchRate(tool, knife.Definition.HandleMaterial);
                    if (scratchRate > 0f)
                    {
                        float added = scratchRate * (0.25f + 0.75f * pressure) * moving01 * dt;
                        knife.HandleScratches = Mathf.Clamp01(knife.HandleScratches + added);
                        view.AddHandleScratches(huv, radius, added);
                    }
                }
                // Hint priority: grease needing spirit, then grime near the pivot end (u at 0.88
                // or more), then a scratching tool.
                float grime = view.HandleGrimeAt(huv);
                if (grime > 0.3f && knife.HandleGrime == HandleGrimeKind.Grease
                    && tool != CleaningTool.Spirit)
                {
                    var owned = ctx.Profile != null ? ctx.Profile.Tools : null;
                    // The hint differs depending on whether the player already owns spirit.
                    handleStatus = owned != null && owned.Has(ShopItemId.Spirit)
                        ? "bench.status.handle_grease"
                        : "bench.status.handle_grease_shop";
                }
                else if (grime > 0.3f && view.PivotGrimeResists && huv.x >= 0.88f)
                {
                    handleStatus = "bench.status.pivot_grime";
                }
                else if (CleaningModel.HandleScratchRate(tool, knife.Definition.HandleMaterial) > 0f)
                {
                    handleStatus = "bench.status.handle_scratch";
                }
                if (tool == CleaningTool.WaterBrush && mouse.leftButton.wasPressedThisFrame
                    && Time.time - lastWater > 2.5f)
                {
                    lastWater = Time.time;
                    GameAudio.PlayOneShot("water", 0.5f);
                }
            }
            // Once the blade is clean this overrides the blade hint, telling whether handle grime
            // is left.
            if (knife != null && knife.MudRemaining < 0.005f && knife.RustRemaining < 0.005f
                && knife.BloodStain < 0.005f)
            {
                statusKey = knife.HandleGrimeRemaining > 0.02f
                    ? "bench.status.handle_left"
                    : "bench.status.clean_done";
            }
            // A handle hint, when present, wins over every other status this frame.
            if (handleStatus != null)
            {
                statusKey = handleStatus;
            }
            // Crossing the edge strip quickly while pressing can cut.
            if (pressing && overBody && knife != null && !overHandleNearer)
            {
                // A cut is rolled only while the frame's move runs from the blade (v above 0) into
                // the edge strip, within 0.03 past either end of the blade, toward the edge fast
                // enough. Example: height 0.03 and a drop in v of 0.02 over 1/60 s give 0.036,
                // which is over 0.03.
                if (bodyV < EdgeBand && prevV > 0f && bodyU > -0.03f && bodyU < 1.03f && prevVValid
                    && -(bodyV - prevV) * view.HeightAt(Mathf.Clamp01(bodyU)) / dt > EdgeCrossSpeed)
                {
                    // Sharpness is read at the blade position being crossed, limited by the
                    // current tool cap.
                    float edgeS = StageCommon.SharpnessAt(knife, bodyU, StageCommon.ToolCap(ctx));
                    // The rag carries the full risk. Every other tool is scaled by 0.45.
                    float risk = CutRisk.PerSecond(edgeS, jerk, false, true)
                        * (tool == CleaningTool.Rag ? 1f : NonRagCutFactor);
                    // RollCut turns the per-second risk into a chance for this frame; only a real
                    // outcome raises CutHappened.
                    if (StageCommon.RollCut(ctx, risk, dt))
                    {
                        var outcome = StageCommon.RegisterCut(ctx);
                        if (outcome != CutOutcome.None && CutHappened != null)
                        {
                            CutHappened(outcome);
                        }
                    }
                }
            }
            // Saved every frame, after all uses above, so the next frame compares against this
            // one.
            prevV = bodyV;
            // The cut check needs two consecutive frames over the blade body; a frame over the
            // handle breaks the chain.
            prevVValid = overBody && !overHandleNearer;
            prevUv = uv;
            prevOnBlade = bladeOk;
            prevHuv = huv;
            prevHPoint = hPoint;
            prevOnHandle = overHandleNearer;
            // The view is refreshed at most five times a second.
            if (Time.time - lastRefresh > 0.2f)
            {
                lastRefresh = Time.time;
                view.Refresh();
            }
            {
                // Scrub loop: louder with speed and pressure, pitch rising a
                // little with speed.
                float sweepGain = scrubbing ? Mathf.Clamp01(speed / 0.2f) * Mathf.Lerp(0.45f, 1f, pressure) * 0.85f : 0f;
                GameAudio.SetLoop("scrub", sweepGain,
                    0.9f + 0.25f * Mathf.Clamp01(speed / 0.3f)
                    + ToolPitch(tool));
            }
        }

        /// <summary>
        /// Stops the loop and stroke continuity but leaves active as it is, so the stage resumes if
        /// re-enabled.
        /// </summary>
        void OnDisable()
        {
            if (active)
            {
                GameAudio.SetLoop("scrub", 0f, 1f);
            }
            prevOnBlade = false;
            prevOnHandle = false;
            overHandle = false;
        }

        /// <summary>
        /// The cursor is parented to the bench, not to this object, so it has to be destroyed here.
        /// </summary>
        void OnDestroy()
        {
            if (toolCursor != null)
            {
                Destroy(toolCursor);
            }
        }
    }
}
