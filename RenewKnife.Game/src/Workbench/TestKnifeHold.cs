using RenewKnife.Core;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RenewKnife.Game.Workbench
{
    /// <summary>How the hand holds the knife: a damped mouse grab.</summary>
    internal sealed class TestKnifeHold
    {
        /// <summary>Sampling resolution along the edge.</summary>
        public const int Samples = 41;

        /// <summary>Edge position where the hand holds the knife.</summary>
        public const float RefT = 0.5f;

        /// <summary>Grab reach around the blade, as a fraction of screen height.</summary>
        public const float GrabRadiusScreen = 0.085f;
        /// <summary>Seconds after a reset before a click can grab.</summary>
        public const float ArmDelay = 0.3f;
        /// <summary>
        /// Tilt applied to the hand's grip pose in PlaceKnifeHand.
        /// </summary>
        public const float KnifeHandLeanDeg = 55f;
        public const float DragGain = 1f;
        /// <summary>
        /// Undamped natural frequency of the grip spring, in rad/s.
        /// </summary>
        public const float SpringOmega = 16f;
        /// <summary>
        /// Damping ratio just under 1, so the grip settles with little overshoot.
        /// </summary>
        public const float SpringZeta = 0.95f;
        /// <summary>
        /// At full resistance the stiffness drops to 25% and omega halves (16 to 8).
        /// </summary>
        public const float ResistanceSoftening = 0.75f;
        /// <summary>
        /// One substep per 1/120 s.
        /// </summary>
        public const float MaxSubstep = 1f / 120f;
        /// <summary>
        /// Speed change per second that maps to Jerk = 1.
        /// </summary>
        public const float JerkAccelRef = 2.5f;

        /// <summary>True while the cursor is pressed on the knife.</summary>
        public bool Holding { get; private set; }

        /// <summary>Cursor within reach of the blade, whether or not it is pressed.</summary>
        public bool Hovering { get; private set; }

        /// <summary>Point where the hand holds the knife (world).</summary>
        public Vector3 Grip;
        /// <summary>What the hand is trying to put there: the drag, or the ready position.</summary>
        public Vector3 Target;
        /// <summary>Where the hand keeps the knife when nothing is grabbed.</summary>
        public Vector3 ReadyGrip;
        /// <summary>Grip velocity (world units per second).</summary>
        public Vector3 Velocity;
        /// <summary>Travel speed in world units per second, smoothed.</summary>
        public float Speed;

        /// <summary>Acceleration measured from the hand, 0..1 at or above
        /// <see cref="JerkAccelRef"/>.</summary>
        public float Jerk;

        /// <summary>How much the work resists the blade this frame, 0..1.</summary>
        public float Resistance;

        /// <summary>
        /// armTimer is restarted so a click made during the reset frame cannot grab at once.
        /// </summary>
        public void Reset(Vector3 ready)
        {
            ReadyGrip = ready;
            Grip = ready;
            Target = ready;
            prevGrip = ready;
            springVel = Vector3.zero;
            Velocity = Vector3.zero;
            Speed = 0f;
            prevSpeed = 0f;
            Jerk = 0f;
            Resistance = 0f;
            Holding = false;
            Hovering = false;
            JustGrabbed = false;
            JustReleased = false;
            refValid = false;
            hasPrev = false;
            armTimer = ArmDelay;
        }

        /// <summary>Knife orientation facing the camera, tip to the left or right, spine up.</summary>
        public static Quaternion Rotation(KnifeView view, Vector3 towardCamera, bool tipLeft)
        {
            var flat = towardCamera;
            flat.y = 0f;
            // Looking straight down leaves no horizontal direction, so Vector3.back is used.
            if (flat.sqrMagnitude < 1e-6f) flat = Vector3.back;
            flat.Normalize();
            var side = Vector3.Cross(Vector3.up, -flat);
            var tipDir = tipLeft ? -side : side;
            var rot = view.OrientFace(BladeSide.Left, flat, tipDir);
            // If the left face leaves the spine below the edge at t = 0.3, the right face is used
            // so the spine points up.
            if (Vector3.Dot(rot * (view.SpineLocal(0.3f) - view.EdgeLocal(0.3f)), Vector3.up) < 0f)
                rot = view.OrientFace(BladeSide.Right, flat, tipDir);
            return rot;
        }

        /// <summary>Grip position that puts edge position t on the given world point.</summary>
        public static Vector3 GripForEdgePoint(KnifeView view, Quaternion rot, float t, Vector3 worldPoint)
            => worldPoint + rot * (view.EdgeLocal(RefT) - view.EdgeLocal(t));

        /// <summary>Reads the mouse: hover and grab on the blade, release, and drag on the plane.
        /// While held the cursor is locked and a virtual cursor follows the mouse delta.</summary>
        public void UpdateInput(StageContext ctx, Camera cam, UnityEngine.Plane plane,
            KnifeView view, Quaternion rot, bool anchored, bool allowGrab, float dt)
        {
            // May go negative. Only <= 0 is tested.
            armTimer -= dt;
            JustGrabbed = false;
            JustReleased = false;
            var ms = Mouse.current;
            var over = StageCommon.PointerOverUI();
            var pos = StageCommon.MousePosition(ctx);

            var pressed = ms != null && ms.leftButton.isPressed;
            var clicked = ms != null && ms.leftButton.wasPressedThisFrame;

            Hovering = false;
            // Hover is evaluated only while not holding. While held, Hovering stays false.
            if (!Holding)
            {
                if (!over && allowGrab && cam != null)
                {
                    var hoverDist = ScreenDistanceToKnife(cam, view, rot, pos);
                    Hovering = hoverDist < GrabRadiusScreen * Screen.height;
                }

                // A dev hold bypasses hover, UI and the arm delay.
                var startGrab = devHold || (clicked && Hovering && armTimer <= 0f);
                if (startGrab)
                {
                    Holding = true;
                    JustGrabbed = true;
                    refValid = false;
                }
            }
            else if (!devHold && !pressed)
            {
                // Release needs the button up and no dev hold.
                Holding = false;
                JustReleased = true;
            }

            if (Holding)
            {
                if (JustGrabbed)
                {
                    // The grab starts from the real cursor. After that the locked cursor stays
                    // put, so motion comes from accumulated deltas.
                    virtualMouse = pos;
                }
                else if (ms != null)
                {
                    virtualMouse += ms.delta.ReadValue();
                }
                pos = virtualMouse + CutFeedback.TremorOffset(ctx != null && ctx.Profile != null ? ctx.Profile.Day : null);
                if (StageCommon.RayToPlane(cam, pos, plane, out var hit))
                {
                    // The first plane hit after a grab becomes the reference. The grip then
                    // follows cursor displacement instead of jumping under the cursor.
                    if (!refValid)
                    {
                        grabHit = hit;
                        grabGrip = Grip;
                        refValid = true;
                    }
                    Target = grabGrip + (hit - grabHit) * DragGain;
                }
            }
            else
            {
                // At rest the target is the ready grip, or stays put while anchored.
                Target = anchored ? Grip : ReadyGrip;
            }

            // The cursor is hidden exactly while held.
            if (Cursor.visible != !Holding) Cursor.visible = !Holding;
            // A dev hold never locks the cursor.
            var lockMode = Holding && !devHold ? CursorLockMode.Locked : CursorLockMode.None;
            if (Cursor.lockState != lockMode) Cursor.lockState = lockMode;
        }

        float armTimer;

        /// <summary>Keep the grip over the table. Target is clamped first and the grab
        /// reference shifted with it, so the cursor does not wind up while the hand
        /// waits against a guard.</summary>
        public void ClampTarget(Vector3 min, Vector3 max)
        {
            var clamped = new Vector3(
                Mathf.Clamp(Target.x, min.x, max.x),
                Mathf.Clamp(Target.y, min.y, max.y),
                Mathf.Clamp(Target.z, min.z, max.z));
            // The reference moves by the clamp amount. Push 0.02 past max.x and grabGrip shifts by
            // -0.02, so dragging back responds at once.
            if (Holding && refValid) grabGrip += clamped - Target;
            Target = clamped;
        }

        /// <summary>Retarget without recoiling the hand: the grab reference moves with the
        /// target, exactly as ClampTarget does.</summary>
        public void Rebase(Vector3 target)
        {
            if (Holding && refValid) grabGrip += target - Target;
            Target = target;
        }

        /// <summary>Spring-mass-damper pull of the grip toward Target; resistance softens the spring.
        /// Symplectic sub-steps keep it stable.</summary>
        public void Integrate(float dt)
        {
            // Taken before the substeps, so EndFrame's velocity also includes any later Constrain.
            // Integrate must run once per frame before EndFrame.
            prevGrip = Grip;
            // With the 0.75 constant this stays in 0.25..1. The 0.05 floor keeps omega above zero
            // if the constant is raised.
            var soften = Mathf.Clamp01(1f - ResistanceSoftening * Mathf.Clamp01(Resistance));
            var omega = SpringOmega * Mathf.Sqrt(Mathf.Max(0.05f, soften));
            var k = omega * omega;
            // Damping c = 2ζω gives the set damping ratio at any softened omega.
            var c = 2f * SpringZeta * omega;

            // dt = 0.033 gives 4 substeps of about 1/120 s. Above 0.1 s the cap of 12 makes the
            // substeps longer than MaxSubstep.
            int n = Mathf.Clamp(Mathf.CeilToInt(dt / MaxSubstep), 1, 12);
            float h = dt / n;
            for (int i = 0; i < n; i++)
            {
                // Velocity is updated before position (semi-implicit Euler), which is what keeps
                // the stiff spring stable.
                springVel += (k * (Target - Grip) - c * springVel) * h;
                Grip += springVel * h;
            }
        }

        /// <summary>Move the grip to a constrained position and drop the spring velocity that
        /// runs against the correction.</summary>
        public void Constrain(Vector3 newGrip)
        {
            var motion = newGrip - Grip;
            Grip = newGrip;
            var along = motion.magnitude;
            // Zero motion has no direction, so there is nothing to cancel.
            if (along < 1e-7f) return;
            var along01 = motion / along;
            var back = Vector3.Dot(springVel, along01);
            // Only velocity opposing the correction is removed. Components along it or across it
            // are kept.
            if (back >= 0f) return;
            springVel -= along01 * back;
        }

        /// <summary>Derive Velocity from the committed path and smooth Speed.
        /// Run once per frame at the end of the frame.</summary>
        public void EndFrame(float dt)
        {
            // A zero dt would divide by zero, so the frame is skipped.
            if (dt <= 0f) return;
            Velocity = hasPrev ? (Grip - prevGrip) / dt : Vector3.zero;
            hasPrev = true;

            // Exponential smoothing with a time constant of 1/12 s, independent of frame rate.
            Speed = Mathf.Lerp(Speed, Velocity.magnitude, 1f - Mathf.Exp(-dt * 12f));

            // Rate of change of the smoothed speed. A change of 0.05 over 1/60 s gives 3, which
            // clamps to 1.
            var accel = Mathf.Abs(Speed - prevSpeed) / dt;
            Jerk = Mathf.Lerp(Jerk, Mathf.Clamp01(accel / JerkAccelRef), 1f - Mathf.Exp(-dt * 8f));
            prevSpeed = Speed;
        }

        Vector2 virtualMouse;

        Vector3 springVel;
        Vector3 prevGrip;
        bool devHold;

        /// <summary>Dev-panel press/release: the same state change a cursor grab makes, without
        /// reading the mouse over the blade.</summary>
        public void DevGrab(bool hold)
        {
            devHold = hold;
            // Same state change as a cursor grab in UpdateInput.
            if (hold && !Holding)
            {
                Holding = true;
                JustGrabbed = true;
                refValid = false;
            }
            else if (!hold && Holding)
            {
                Holding = false;
                JustReleased = true;
            }
        }

        /// <summary>Drop the knife, also ending a dev-panel hold.</summary>
        public void ForceRelease()
        {
            devHold = false;
            // JustReleased fires only if something was actually held.
            if (Holding) JustReleased = true;
            Holding = false;
        }

        // Drag reference: where the blade was when the pull started.
        Vector3 grabGrip, grabHit;
        bool refValid;

        // Frame-to-frame state for the summary Speed.
        bool hasPrev;
        float prevSpeed;

        public bool JustGrabbed { get; private set; }
        public bool JustReleased { get; private set; }

        /// <summary>Screen distance from the cursor to the blade, sampled along the edge.
        /// Pixel distance makes the grab feel the same at any distance from the camera.</summary>
        public float ScreenDistanceToKnife(Camera cam, KnifeView view, Quaternion rot, Vector2 mouse)
        {
            var rootPos = RootPosition(view, rot);
            var best = float.MaxValue;
            Vector2 prevEdge = Vector2.zero, prevSpine = Vector2.zero;
            bool prevEdgeOk = false, prevSpineOk = false;
            // Nine samples along the edge and the spine, plus rungs across the blade. A segment is
            // skipped when either end is behind the camera.
            for (int i = 0; i <= 8; i++)
            {
                float t = i / 8f;
                bool edgeOk = Project(cam, rootPos + rot * view.EdgeLocal(t), out var edge);
                bool spineOk = Project(cam, rootPos + rot * view.SpineLocal(t), out var spine);
                if (edgeOk && prevEdgeOk) best = Mathf.Min(best, SegDist(mouse, prevEdge, edge));
                if (spineOk && prevSpineOk) best = Mathf.Min(best, SegDist(mouse, prevSpine, spine));
                if (edgeOk && spineOk) best = Mathf.Min(best, SegDist(mouse, edge, spine));
                prevEdge = edge;
                prevSpine = spine;
                prevEdgeOk = edgeOk;
                prevSpineOk = spineOk;
            }
            // The handle, out to its rear end, so grabbing works there too.
            var hc = view.HandleCenterLocal;
            // The rear end of the handle lies at the local bounds' minimum x, at handle height.
            var rear = new Vector3(view.LocalBounds.min.x, hc.y, hc.z);
            if (Project(cam, rootPos + rot * view.EdgeLocal(0f), out var a) &&
                Project(cam, rootPos + rot * hc, out var b) &&
                Project(cam, rootPos + rot * rear, out var c))
            {
                best = Mathf.Min(best, SegDist(mouse, a, b));
                best = Mathf.Min(best, SegDist(mouse, b, c));
            }
            // float.MaxValue when nothing projects, so the knife is never hovered.
            return best;
        }

        static bool Project(Camera cam, Vector3 world, out Vector2 screen)
        {
            var p = cam.WorldToScreenPoint(world);
            screen = new Vector2(p.x, p.y);
            // Points at or behind the camera plane project meaninglessly and are rejected.
            return p.z > 0.01f;
        }

        static float SegDist(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            var den = ab.sqrMagnitude;
            // A degenerate segment measures distance to its start point.
            var f = den > 1e-6f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / den) : 0f;
            return Vector2.Distance(p, a + ab * f);
        }

        /// <summary>Root position given the grip point and rotation.</summary>
        public Vector3 RootPosition(KnifeView view, Quaternion rot)
        {
            // Grip is the edge point at RefT, so the root sits at Grip minus the rotated offset.
            return Grip - rot * view.EdgeLocal(RefT);
        }

        /// <summary>Root position for an arbitrary grip point.</summary>
        public static Vector3 RootFor(KnifeView view, Quaternion rot, Vector3 grip)
        {
            return grip - rot * view.EdgeLocal(RefT);
        }

        /// <summary>Find where the edge crosses x = crossX, as edge position t and height y.</summary>
        public static bool FindCrossing(KnifeView view, Vector3 rootPos, Quaternion rot, float crossX,
            out float t, out float y)
        {
            t = 0f; y = 0f;
            float prev = 0f; bool have = false;
            for (var i = 0; i < Samples; i++)
            {
                // i / 40 over 41 samples spans t = 0..1. The 40 must follow Samples.
                var tt = i / 40f;
                var d = rootPos + rot * view.EdgeLocal(tt);
                // A sign change, or touching crossX, marks a crossing. The first one from t = 0
                // wins.
                if (have && (prev - crossX) * (d.x - crossX) <= 0f)
                {
                    var pt = (i - 1) / 40f;
                    var p = rootPos + rot * view.EdgeLocal(pt);
                    // An x-flat segment returns its start point.
                    var f = Mathf.Abs(d.x - p.x) > 1e-6f ? (crossX - p.x) / (d.x - p.x) : 0f;
                    t = Mathf.Lerp(pt, tt, f);
                    y = Mathf.Lerp(p.y, d.y, f);
                    return true;
                }
                prev = d.x; have = true;
            }
            return false;
        }

        /// <summary>Lowest edge height.</summary>
        public static float LowestEdgeY(KnifeView view, Vector3 rootPos, Quaternion rot)
        {
            // Only 17 samples, so a dip between samples can be missed.
            var lowest = float.MaxValue;
            for (var i = 0; i <= 16; i++)
            {
                var y = (rootPos + rot * view.EdgeLocal(i / 16f)).y;
                if (y < lowest) lowest = y;
            }
            return lowest;
        }

        /// <summary>World bounds of the knife at root + rotation, for preview fitting.</summary>
        public static Bounds WorldBounds(KnifeView view, Vector3 rootPos, Quaternion rot)
        {
            var box = view.LocalBounds;
            var b = new Bounds(rootPos + rot * box.center, Vector3.zero);
            for (var i = 0; i < 8; i++)
            {
                // Bits 0, 1 and 2 of i pick the corner signs. All 8 corners enclose the rotated
                // box.
                var c = box.center + Vector3.Scale(box.extents,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                b.Encapsulate(rootPos + rot * c);
            }
            return b;
        }

        /// <summary>Distance from a world point to the nearest sampled edge point, and its edge position.</summary>
        public static float NearestEdge(KnifeView view, Vector3 world, out float t)
        {
            var best = float.MaxValue;
            // Uses the view's current transform, not a supplied root. t stays 0.5 only if no
            // distance beats MaxValue.
            t = 0.5f;
            for (var i = 0; i < Samples; i++)
            {
                var tt = i / 40f;
                var d = (view.EdgeWorld(tt) - world).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    t = tt;
                }
            }
            return Mathf.Sqrt(best);
        }

        /// <summary>Rolls for a cut when the held, moving edge comes near the other hand.</summary>
        public bool NearHandCut(StageContext ctx, KnifeView view, Vector3 handTip, float dt, float radius, bool requireToward = false)
        {
            if (!Holding) return false;
            var dist = NearestEdge(view, handTip, out var t);
            if (dist > radius) return false;
            // A cut needs speed above 0.15 or Jerk of at least 0.3. A NaN speed also counts as
            // slow.
            if (!(Speed > 0.15f) && Jerk < 0.3f) return false;
            var toHand = handTip - view.EdgeWorld(t);
            // Toward means the blade is moving toward the hand.
            var toward = Vector3.Dot(Velocity, toHand) > 0f;
            if (requireToward && !toward) return false;
            // The distance factor is 1 within 30% of radius and falls to 0.3 at radius. ctx must
            // be non-null, since ctx.Knife is read unguarded.
            var perSecond = CutRisk.PerSecond(StageCommon.SharpnessAt(ctx.Knife, t, StageCommon.ToolCap(ctx)), Jerk, toward, true)
                * Mathf.Clamp01(1.3f - dist / radius);
            return StageCommon.RollCut(ctx, perSecond, dt);
        }

        /// <summary>Point the bench camera at a box from the given elevation, fitting it on screen.</summary>
        public static void FocusFit(WorkbenchScene bench, Bounds box, float elevationDeg, float margin)
        {
            var cam = bench.Camera;
            var fov = cam != null ? cam.fieldOfView : 52f;
            // Aspect is floored at 0.5 so very tall views still fit.
            var aspect = cam != null ? Mathf.Max(0.5f, cam.aspect) : 16f / 9f;
            var tanHalf = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
            var elev = elevationDeg * Mathf.Deg2Rad;
            // Box height as seen from the elevation, mixing its y and z sizes.
            var height = box.size.y * Mathf.Cos(elev) + box.size.z * Mathf.Sin(elev);
            var width = box.size.x;
            // The larger of the height and width fits, plus the margin, plus half the depth for
            // the near face. With fov 52 and height 0.1, the height term is about 0.102.
            var dist = Mathf.Max(height * 0.5f / tanHalf, width * 0.5f / (tanHalf * aspect)) * (1f + margin) + box.extents.z;
            // The fitted distance is always kept within 0.22..0.9.
            dist = Mathf.Clamp(dist, 0.22f, 0.9f);
            // The camera sits on the -z side, raised by the elevation.
            var dir = new Vector3(0f, Mathf.Sin(elev), -Mathf.Cos(elev));
            bench.FocusOn(box.center, box.center + dir * dist);
        }

        /// <summary>Pose the knife hand around the handle.</summary>
        public static void PlaceKnifeHand(HandProxy hand, KnifeView view, Vector3 forearmDir)
        {
            if (hand == null || view == null) return;
            hand.Mirrored = false;
            hand.Visible = true;
            hand.SetHandPose(HandPose.GripHandle);
            // Reads the view's current transform, so call after the knife has moved.
            var handle = view.transform.TransformPoint(view.HandleCenterLocal);
            var along = view.transform.TransformDirection(Vector3.right);
            var pose = hand.GripPose(handle, along, forearmDir, KnifeHandLeanDeg);
            hand.SetPose(pose.position, pose.rotation, true);
        }

        public static float EffectiveSharpness(KnifeState k, float t, float cap)
        {
            if (k == null || k.Edge == null || k.Edge.Length == 0) return 0f;
            // Same segment index mapping as SharpnessAt.
            var i = Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01(t) * k.Edge.Length), 0, k.Edge.Length - 1);
            if (k.Edge[i] == null) return 0f;
            // On exception, falls back to raw sharpness capped on the 0..100 scale, not 0..1 like
            // SharpnessAt.
            try { return k.SegmentEffectiveSharpness(i, cap); }
            catch (System.Exception) { return Mathf.Min(k.Edge[i].Sharpness, cap); }
        }

        public static float ChipAt(KnifeState k, float t)
        {
            if (k == null || k.Edge == null || k.Edge.Length == 0) return 0f;
            var i = Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01(t) * k.Edge.Length), 0, k.Edge.Length - 1);
            return k.Edge[i] == null ? 0f : k.Edge[i].ChipDepth;
        }
    }
}
