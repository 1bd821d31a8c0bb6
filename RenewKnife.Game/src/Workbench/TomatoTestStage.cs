using System;
using RenewKnife.Core;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// The tomato test. A ripe tomato sits on a cutting board and the knife is drawn
    /// through it. A sharp blade breaks the skin and cuts down until the fruit parts
    /// into two halves. A dull or chipped blade only presses: the fruit dents, bruises
    /// and finally squashes into a puddle of juice and seeds.
    ///
    /// The body is a lobed ellipsoid with a recessed top. Its vertices are squashed
    /// and dented every frame from the current pressure, squash and cut depth.
    public sealed class TomatoTestStage : MonoBehaviour, IWorkStage
    {
        public const float Radius = 0.034f;       // equatorial radius of the fruit
        public const float YSquash = 0.88f;       // vertical axis ratio (how it sits)
        public const float ReadyHeight = 0.040f;  // edge height above the fruit at the ready pose
        public const float ReadyEdgeT = 0.45f;    // point along the edge held over the fruit
        public const float KnifeWeightPressure = 0.08f; // pressure from the knife's own weight
        public const float PushFull = 0.060f;        // push depth that reads as full pressure
        public const float PushRelaxRate = 2.5f;     // how fast the flesh gives way under a push
        public const float DimpleMax = 0.006f;       // deepest dent at full pressure
        public const float SkinPressK = 3f;          // skin load per unit of pressure per second
        public const float SkinSlideK = 50f;         // skin load from the slicing motion
        public const float SlideCutK = 0.5f;         // cut depth per metre of slicing
        public const float PressCutK = 0.03f;        // cut depth per unit of pressure per second
        public const float SquashStart = 0.30f;      // pressure above which the fruit squashes
        public const float SquashRate = 1.5f;        // squash gained per second per unit of excess pressure
        public const float DullBruise = 0.40f;       // bruising from a dull blade's sliding
        public const float SharpRef = 70f;           // sharpness that bites fully
        public const float DullRef = 20f;            // sharpness that does not bite at all
        public const float DullResistance = 0.6f;    // drag felt from a blade that doesn't bite
        public const float KerfOpen = 0.0012f;       // how wide a cut gapes
        public const float HandCutRadius = 0.030f;

        // How long the result is shown before it is reported.
        public const float ResultHoldClean = 1.4f;
        public const float ResultHoldSquash = 1.4f;

        const float Cap = Radius * YSquash;          // vertical half-axis of the body
        /// <summary>
        /// The rim has CutLon + 1 points plus the centre, 19 of the 20 face slots.
        /// </summary>
        const int CutLon = 17;                       // segments along the cut face's rim

        /// Pressure figures of the last finished attempt.
        public static string LastPressureReport { get; private set; }

        enum Phase { Ready, Cutting, Settling, Done }

        public string TitleKey { get { return "stage.tomato.title"; } }

        public event Action<CutOutcome> CutHappened;
        public TestResult? Result { get; private set; }

        // ---- Read-outs for UI and tests ----------------------------------------------------

        /// Current pressure, 0..1.
        public float Pressure { get { return pressureNow; } }

        /// Cut depth as a fraction of the fruit's height.
        public float CutProgress { get { return height0 > 0f ? Mathf.Clamp01(cutDepth / height0) : 0f; } }

        /// Squash amount; 1 = squashed.
        public float Squash { get { return squash; } }
        public bool IsCutting { get { return phase == Phase.Cutting; } }
        public bool IsHolding { get { return hold.Holding; } }
        public string HintKey { get { return "bench.hint.tomato"; } }
        /// Status text key shown on screen.
        public string StatusKey { get { return statusKey; } }

        const int Lat = 16, Lon = 32;

        StageContext ctx;
        bool active;
        Phase phase;

        // Knife rotation and ready grip, fixed for the stage.
        Quaternion knifeRot;
        Vector3 readyGrip;

        // Plane the grip moves in, through the fruit's centre, facing the viewer.
        Plane knifePlane;

        // World geometry: centre of the body, board top, body height.
        Vector3 center;
        float boardTop;
        float height0;

        GameObject root, body, cutFace, backHalf, frontHalf, juice;
        Transform topT;
        Mesh bodyMesh, faceMesh, boardMesh;
        Vector3[] baseV, defV;
        Vector3[] faceV = new Vector3[20];
        Vector2[] faceUv = new Vector2[20];
        Material skinMat, fleshMat, juiceMat, seedMat, boardMat, leafMat;
        Mesh dropMesh;
        BitsFx fx;

        // The other hand, steadying the fruit.
        HandProxy offHand;
        bool lastGlove;
        int lastBandages = -1;

        readonly TestKnifeHold hold = new TestKnifeHold();
        float cutDepth;     // depth of the cut below the top
        float squash;       // 0 firm; 1 = squashed
        float pressureNow;
        float pressureIntegral, pressureTime;   // averaged over the actual cutting
        float peakPressure;
        float skinStress;   // load on the intact skin; 1 breaks it
        float dimple;
        float dimpleVel;
        float split;        // 0..1 gap between the separated halves
        float resistance;
        bool skinIntact;
        bool contact;
        float splitT, juiceT;
        float resultTimer;
        bool squashed;
        TestResult pendingResult;
        Vector3 frontFrom, frontTo;
        Quaternion frontRotTo;
        string statusKey;

        bool prevCrossing;
        float prevEdgeY, prevSurface;

        // ---- Stage lifecycle ---------------------------------------------------------------

        /// Grabs or releases the knife without input, for development captures.
        public void DevGrab(bool holdKnife)
        {
            if (!active) return;
            // Grabbing is allowed only while ready or cutting. Releasing is allowed at any time.
            if (holdKnife && phase != Phase.Ready && phase != Phase.Cutting) return;
            hold.DevGrab(holdKnife);
        }

        public bool CanFinish { get { return active && Result.HasValue; } }

        public void Begin(StageContext context)
        {
            ctx = context;
            // Missing context leaves the stage inactive. Update and End then do nothing.
            if (ctx == null || ctx.View == null || ctx.Bench == null || ctx.Knife == null) { active = false; return; }
            active = true;
            ctx.View.SetOpenForced(1f, true);
            ctx.Bench.SyncDay(ctx.Profile != null ? ctx.Profile.Day : null, ctx.Profile != null ? ctx.Profile.Tools : null);
            BuildScene();
            // Runs after BuildScene because it needs the root, meshes and ready grip.
            ResetAttempt();
            FrameCamera();

            var hand = ctx.Bench.Hand;
            hand.SetFollowSpeed(30f);
            hand.SetHandPose(HandPose.GripHandle, true);
            TestKnifeHold.PlaceKnifeHand(hand, ctx.View, KnifeForearmDir);
        }

        // Shared forearm direction, pointing down-and-into-the-bench so it terminates
        // at the bench-edge pivot rather than sticking out into the room.
        public static readonly Vector3 KnifeForearmDir = new Vector3(0.92f, -0.30f, -0.20f);

        public void End()
        {
            // End can be called more than once.
            if (!active) return;
            active = false;
            hold.ForceRelease();
            // The off hand is parented to the bench, not root, so it outlives this and is hidden
            // and reused by BuildScene. The halves and the juice take their meshes with them.
            DestroyWithMesh(backHalf);
            DestroyWithMesh(frontHalf);
            DestroyWithMesh(juice);
            if (root != null) Destroy(root);
            root = null;
            if (offHand != null) offHand.Visible = false;
            if (ctx != null && ctx.Bench != null)
            {
                ctx.Bench.FocusOn(BenchFocus.Overview);
                ctx.Bench.Hand.Visible = false;
                if (ctx.View != null)
                {
                    var rest = ctx.View.RestPose(ctx.Bench.KnifeRest);
                    ctx.View.SetPoseTarget(rest.position, rest.rotation, 5f);
                }
            }
            StageCommon.RestoreCursor();
        }

        // -----------------------------------------------------------------------------------

        public void ResetAttempt()
        {
            Result = null;
            phase = Phase.Ready;
            cutDepth = 0f; squash = 0f; pressureNow = 0f;
            pressureIntegral = 0f; pressureTime = 0f; peakPressure = 0f;
            skinStress = 0f; dimple = 0f; dimpleVel = 0f; split = 0f;
            resistance = 0f; skinIntact = true; contact = false; squashed = false;
            splitT = 0f; juiceT = 0f; resultTimer = 0f;
            statusKey = "bench.status.grab_knife";

            // Without a scene only the numbers are reset.
            if (root == null) return;
            DestroyWithMesh(backHalf);
            DestroyWithMesh(frontHalf);
            DestroyWithMesh(juice);
            backHalf = frontHalf = juice = null;
            if (fx != null) fx.Clear();
            body.SetActive(true);
            cutFace.SetActive(false);
            Deform();

            if (ctx != null && ctx.View != null)
            {
                hold.Reset(readyGrip);
                ctx.View.SetPoseImmediate(TestKnifeHold.RootFor(ctx.View, knifeRot, readyGrip), knifeRot);
            }
        }

        // ---- Scene -------------------------------------------------------------------------

        void BuildScene()
        {
            if (root != null) Destroy(root);
            var area = ctx.Bench.TestArea;
            root = new GameObject("TomatoTest");
            root.transform.SetParent(ctx.Bench.transform, false);

            boardMat = BenchMaterials.Lit(new Color(1f, 0.95f, 0.88f), ProcTex.WoodAlbedo(), 0.3f, 0f);
            BenchMaterials.SetNormalMap(boardMat, ProcTex.WoodNormal(), 0.4f);
            ProcMesh.Obj("Board", root.transform,
                boardMesh = ProcMesh.Box(new Vector3(0.25f, 0.014f, 0.17f), false, ProcTex.WoodUvPerMetre * 1.5f, new Vector2(0.3f, 0.2f)),
                boardMat, area.position + Vector3.up * 0.007f, Quaternion.Euler(0f, 4f, 0f), true);

            boardTop = 0.794f;
            // Worked example: 2 × 0.034 × 0.88 ≈ 0.0598 m.
            height0 = Cap * 2f;
            // The centre sits one half-height above the board, so the body's bottom touches it.
            center = new Vector3(area.position.x, boardTop + Cap, area.position.z);
            // The grip moves in the plane z = center.z, the plane the cut runs in.
            knifePlane = new Plane(Vector3.back, new Vector3(0f, 0f, center.z));

            skinMat = BenchMaterials.Lit(new Color(0.8f, 0.1f, 0.06f), null, 0.82f, 0f);
            fleshMat = BenchMaterials.Lit(Color.white, ProcTex.TomatoFlesh(), 0.7f, 0f);
            juiceMat = BenchMaterials.Lit(new Color(0.62f, 0.08f, 0.05f), null, 0.92f, 0f);
            seedMat = BenchMaterials.Lit(new Color(0.92f, 0.82f, 0.5f), null, 0.6f, 0f);
            leafMat = BenchMaterials.Lit(new Color(0.22f, 0.42f, 0.16f), null, 0.4f, 0f);

            BuildBodyMesh();
            body = ProcMesh.Obj("Tomato", root.transform, bodyMesh, skinMat, center);
            topT = ProcMesh.Empty("Top", body.transform, new Vector3(0f, Cap, 0f), Quaternion.identity).transform;
            for (int i = 0; i < 5; i++)
            {
                var rot = Quaternion.Euler(0f, i * 72f + 20f, 0f);
                ProcMesh.Prim(PrimitiveType.Sphere, "Sepal", topT, leafMat, rot * new Vector3(0f, -0.0012f, 0.007f),
                    rot * Quaternion.Euler(-12f, 0f, 0f), new Vector3(0.005f, 0.0018f, 0.016f));
            }
            ProcMesh.Prim(PrimitiveType.Cylinder, "Stalk", topT, leafMat, new Vector3(0f, 0.002f, 0f),
                Quaternion.Euler(8f, 0f, 0f), new Vector3(0.003f, 0.004f, 0.003f));

            faceMesh = new Mesh();
            faceMesh.name = "TomatoCutFace";
            faceMesh.MarkDynamic();
            cutFace = ProcMesh.Obj("CutFace", root.transform, faceMesh, fleshMat, center, Quaternion.identity, false);
            cutFace.SetActive(false);

            fx = BitsFx.Create(root.transform, "TomatoBits");
            dropMesh = HandMeshes.Sphere(0.5f, 6, 10);

            knifeRot = TestKnifeHold.Rotation(ctx.View, Vector3.back, true);
            readyGrip = TestKnifeHold.GripForEdgePoint(ctx.View, knifeRot, ReadyEdgeT,
                new Vector3(center.x, boardTop + height0 + ReadyHeight, center.z));

            if (offHand == null) offHand = HandProxy.Create(ctx.Bench.transform, true);
            offHand.SetFollowSpeed(14f);
            offHand.SetHandPose(HandPose.Claw, true);
            offHand.Visible = true;
            lastBandages = -1;
            SyncOffHand(true);
            PlaceOffHand(true);
        }

        void FrameCamera()
        {
            var knifeBounds = TestKnifeHold.WorldBounds(ctx.View, TestKnifeHold.RootFor(ctx.View, knifeRot, readyGrip), knifeRot);
            var bounds = knifeBounds;
            bounds.Encapsulate(new Vector3(center.x - 0.07f, boardTop, center.z - 0.05f));
            bounds.Encapsulate(new Vector3(center.x + 0.07f, boardTop, center.z + 0.05f));
            bounds.Encapsulate(knifeBounds.max + new Vector3(0.035f, 0.035f, 0f));
            TestKnifeHold.FocusFit(ctx.Bench, bounds, 32f, 0.08f);
        }

        // Lobed ellipsoid with a shallow recess around the stalk.
        void BuildBodyMesh()
        {
            // One extra column duplicates the seam, so the U coordinate can run 0..1 without
            // wrapping.
            int ring = Lon + 1;
            baseV = new Vector3[(Lat + 1) * ring];
            defV = new Vector3[baseV.Length];
            var uv = new Vector2[baseV.Length];
            for (int la = 0; la <= Lat; la++)
            {
                float phi = -Mathf.PI * 0.5f + Mathf.PI * la / Lat;
                for (int lo = 0; lo < ring; lo++)
                {
                    // The half-segment offset keeps every vertex apart from the poles off the z =
                    // 0 plane, so each one falls clearly on one side of the cut.
                    float th = (lo + 0.5f) / Lon * Mathf.PI * 2f;
                    float c = Mathf.Cos(phi);
                    // Five lobes of ±3.5% at the equator, fading to nothing at the poles.
                    float lobe = 1f + 0.035f * Mathf.Cos(th * 5f) * c;
                    float y = Cap * Mathf.Sin(phi);
                    // The recess is a Gaussian in cos(phi). It is deepest at the top pole (0.07 ×
                    // Radius) and falls to 1/e at cos(phi) 0.28.
                    if (phi > 0f) y -= Radius * 0.07f * Mathf.Exp(-(c / 0.28f) * (c / 0.28f));
                    baseV[la * ring + lo] = new Vector3(Radius * lobe * c * Mathf.Cos(th), y, Radius * lobe * c * Mathf.Sin(th));
                    uv[la * ring + lo] = new Vector2(lo / (float)Lon, la / (float)Lat);
                }
            }

            var tris = new int[Lat * Lon * 6];
            int n = 0;
            for (int la = 0; la < Lat; la++)
            {
                for (int lo = 0; lo < Lon; lo++)
                {
                    int v0 = la * ring + lo;
                    int v1 = v0 + 1;
                    int v2 = v0 + ring;
                    int v3 = v2 + 1;
                    tris[n++] = v0; tris[n++] = v2; tris[n++] = v1;
                    tris[n++] = v2; tris[n++] = v3; tris[n++] = v1;
                }
            }

            bodyMesh = new Mesh();
            bodyMesh.name = "TomatoBody";
            bodyMesh.MarkDynamic();
            bodyMesh.vertices = baseV;
            bodyMesh.uv = uv;
            bodyMesh.triangles = tris;
            bodyMesh.RecalculateNormals();
            bodyMesh.RecalculateBounds();
        }

        // Vertical and horizontal scale of the body from squash and pressure.
        float SquashY { get { return Mathf.Clamp(1f - 0.3f * squash - 0.06f * pressureNow, 0.42f, 1f); } }
        /// <summary>
        /// Worked example: squash 1 at pressure 1 gives 1.19; squash 1.9 at zero pressure gives
        /// about 1.30.
        /// </summary>
        float SquashXZ { get { return 1f + 0.16f * squash + 0.03f * pressureNow; } }

        // ---- Deformation -------------------------------------------------------------------

        // World height of the uncut material under the blade right now.
        float SurfaceY { get { return center.y + TopLocal - cutDepth; } }

        float BottomLocal { get { return -Cap; } }
        /// <summary>
        /// The bottom stays fixed and only the top scales down, so the body flattens onto the board
        /// instead of sinking into it.
        /// </summary>
        float TopLocal { get { return BottomLocal + (Cap * 0.93f - BottomLocal) * SquashY; } }

        void Deform()
        {
            if (bodyMesh == null) return;
            float sh = SquashY, sx = SquashXZ, bottomLocal = BottomLocal;
            float cap = Cap;
            float top = TopLocal - cutDepth;      // highest point of the uncut material
            float kerf = skinIntact ? 0f : KerfOpen * (1f + squash);

            for (int i = 0; i < baseV.Length; i++)
            {
                var v = baseV[i];
                // Which side of the cut plane the vertex lies on. Dent, kerf and split all push
                // away from it.
                float sign = v.z >= 0f ? 1f : -1f;
                float az = v.y / cap;                       // -1 bottom .. +1 top
                // The sideways bulge is strongest at the equator and weakest at the poles. With sx
                // 1.16 the factor is 1.20 at the equator and 1.12 at the poles.
                float radial = 1f + (sx - 1f) * (1.25f - 0.5f * Mathf.Abs(az));
                // Height scales about the bottom, so the base stays on the board.
                var p = new Vector3(v.x * radial, bottomLocal + (v.y - bottomLocal) * sh, v.z * radial);

                // Dent under the blade: a Gaussian across the cut line on the upper half,
                // pushing the flesh down and out to both sides.
                if (dimple > 1e-5f && v.y > 0f)
                {
                    float g = Mathf.Exp(-(v.z / 0.009f) * (v.z / 0.009f));
                    float topW = Mathf.Clamp01(az);
                    topW *= topW;
                    p.y -= dimple * g * topW;
                    p.z += sign * dimple * 0.4f * g * topW;
                }

                // The kerf opens above the current cut depth.
                if (kerf > 0f && p.y > top)
                {
                    float w = Mathf.Exp(-(v.z / 0.007f) * (v.z / 0.007f));
                    p.z += sign * kerf * w;
                }

                // Halves pulled apart, sagging a little so the gap is seen.
                if (split > 0f && v.y > -0.3f * cap)
                {
                    float w = Mathf.Exp(-(v.z / 0.011f) * (v.z / 0.011f));
                    p.z += sign * split * 0.007f * w;
                    p.y -= split * 0.004f * w;
                }

                defV[i] = p;
            }
            bodyMesh.vertices = defV;
            bodyMesh.RecalculateNormals();
            bodyMesh.RecalculateBounds();
            if (topT != null) topT.localPosition = new Vector3(0f, TopLocal + 0.0035f * sh - dimple * 0.7f, 0f);

            UpdateCutFace(kerf);
        }

        // Cross-section of the flesh inside the kerf, from the current cut depth up to
        // the top of the body.
        void UpdateCutFace(float kerf)
        {
            // The face appears only once the skin is broken and the cut is deeper than 2 mm.
            bool show = !skinIntact && cutDepth > 0.002f && body.activeSelf;
            if (cutFace.activeSelf != show) cutFace.SetActive(show);
            if (!show) return;

            float bottomLocal = BottomLocal, topLocal = TopLocal;
            float mid = (topLocal + bottomLocal) * 0.5f, half = (topLocal - bottomLocal) * 0.5f;
            float rx = Radius * SquashXZ * 0.97f;
            // Keeps the cut line strictly inside the body so the arcsine below stays finite.
            float y = Mathf.Clamp(topLocal - cutDepth, bottomLocal + 0.001f, topLocal - 0.0005f);
            float asin = Mathf.Asin(Mathf.Clamp((y - mid) / half, -0.999f, 0.999f));
            float pinch = kerf * 0.85f + 0.0002f;       // the two skin edges hang in
            float halfWidth = rx * Mathf.Cos(asin);

            faceV[0] = new Vector3(0f, y, pinch);
            int a = 1;
            for (int i = 0; i <= CutLon; i++)
            {
                // The rim runs from the left end of the cut line over the top to the right end.
                // The two ends are then set exactly on the cut line.
                float th = Mathf.Lerp(Mathf.PI - asin, asin, i / (float)CutLon);
                faceV[a++] = new Vector3(rx * Mathf.Cos(th), mid + half * Mathf.Sin(th), pinch);
            }
            faceV[1] = new Vector3(-halfWidth, y, pinch);
            faceV[CutLon + 1] = new Vector3(halfWidth, y, pinch);

            for (int i = 0; i < faceV.Length; i++)
                faceUv[i] = new Vector2(faceV[i].x / (Radius * 2f) + 0.5f, faceV[i].y / height0 + 0.5f);

            var tris = new int[CutLon * 3];
            // A fan of 17 triangles around vertex 0, the centre of the cut line.
            for (int i = 0; i < CutLon; i++) { tris[i * 3] = 0; tris[i * 3 + 1] = i + 1; tris[i * 3 + 2] = i + 2; }

            // Cleared first so the old triangles never index the new vertex array mid-update.
            faceMesh.Clear();
            faceMesh.vertices = faceV;
            faceMesh.uv = faceUv;
            faceMesh.triangles = tris;
            faceMesh.RecalculateNormals();
            faceMesh.RecalculateBounds();
        }

        // ---- Frame loop --------------------------------------------------------------------

        void Update()
        {
            if (!active || ctx == null || ctx.View == null || root == null) return;
            float dt = Time.deltaTime;
            if (dt <= 0f) return;

            var view = ctx.View;
            var cam = ctx.Bench.Camera;
            bool anchored = phase != Phase.Ready;
            bool grabOpen = phase == Phase.Ready || phase == Phase.Cutting;
            hold.UpdateInput(ctx, cam, knifePlane, view, knifeRot, anchored, grabOpen, dt);
            // A released knife over the fruit is drawn 3 mm down, so it rests on it under its own
            // weight.
            if (!hold.Holding && anchored && body.activeSelf)
                hold.Target = hold.Grip + Vector3.down * 0.003f;

            // Keep the target within reach of the work: past the fruit on either side,
            // a little below the board and not far above the fruit.
            float blade = view.BladeLength;
            // Worked example of the bounds: x reaches half a blade plus 60 mm either side of the
            // centre; y runs from 30 mm below the board to 140 mm above the top of the fruit.
            hold.ClampTarget(
                new Vector3(center.x - blade * 0.5f - 0.06f, boardTop - 0.030f, center.z),
                new Vector3(center.x + blade * 0.5f + 0.06f, boardTop + height0 + 0.14f, center.z));
            hold.Resistance = resistance;
            Vector3 pre = hold.Grip;
            hold.Integrate(dt);

            var g = hold.Grip;
            g.z = center.z;
            bool crossing = Cross(g, out float t, out float edgeY);
            // The last 4% at each end of the edge does not count as over the fruit.
            bool inXRange = crossing && t > 0.04f && t < 0.96f;
            float surface = SurfaceY;

            // The blade may only enter the fruit from above while cutting over it;
            // otherwise a move that would bury the edge sideways is undone.
            bool bodyPresent = body.activeSelf;
            if (bodyPresent && crossing && edgeY < surface - 0.001f && edgeY > boardTop)
            {
                bool armed = phase == Phase.Cutting && inXRange;
                bool cleared = prevCrossing && prevEdgeY >= prevSurface - 0.0015f;
                // An edge that is already inside the fruit is accepted only while cutting over it,
                // or when it came down from above the surface last frame while over the fruit.
                // Otherwise the horizontal move is undone and the crossing is measured again, so
                // the blade cannot slide into the flesh from the side.
                if (!armed && (!cleared || !inXRange))
                {
                    g.x = pre.x;
                    crossing = Cross(g, out t, out edgeY);
                    inXRange = crossing && t > 0.04f && t < 0.96f;
                }
            }

            // Pressure: how far the commanded grip goes past the surface.
            float demand = Cross(new Vector3(hold.Target.x, hold.Target.y, center.z), out _, out float tEdge)
                ? tEdge : edgeY;
            // Contact allows 0.5 mm of clearance above the surface.
            contact = bodyPresent && crossing && inXRange && edgeY <= surface + 5e-4f;
            // The attempt starts only when a held blade touches the fruit.
            if (contact && phase == Phase.Ready && hold.Holding)
            {
                phase = Phase.Cutting;
                statusKey = null;
            }

            if (contact && (phase == Phase.Cutting || phase == Phase.Settling))
            {
                float push = hold.Holding ? Mathf.Max(0f, surface - demand) : 0f;
                // Worked example: a push of 0.03 m gives 0.08 + 0.03 / 0.06 = 0.58. Any push of
                // 0.055 m or more clamps to full pressure.
                float raw = Mathf.Clamp01(KnifeWeightPressure + push / PushFull);
                // Frame-rate independent smoothing at 20 per second. At 60 fps each frame closes
                // about 28% of the gap.
                pressureNow = Mathf.Lerp(pressureNow, raw, 1f - Mathf.Exp(-dt * 20f));
                // The flesh gives way: the target relaxes back towards the surface.
                if (hold.Holding && push > 0f)
                {
                    // A held push fades: about 4% of the push per frame at 60 fps. Keeping
                    // pressure up means pushing further down.
                    float relax = push * (1f - Mathf.Exp(-dt * PushRelaxRate));
                    hold.Rebase(hold.Target + Vector3.up * relax);
                }
            }
            else
            {
                pressureNow = Mathf.Lerp(pressureNow, 0f, 1f - Mathf.Exp(-dt * 12f));
            }
            // The dent grows with the square root of pressure. At 0.25 pressure it is 0.006 × 0.5
            // = 3 mm. Once the skin is broken it is scaled down by 0.3.
            float dimpleTarget = contact ? DimpleMax * Mathf.Sqrt(pressureNow) * (skinIntact ? 1f : 0.3f) : 0f;
            const float dimpleHz = 40f;
            // Damped spring toward the target dent: natural rate 40, damping ratio 0.5, stepped
            // with explicit Euler.
            dimpleVel += ((dimpleTarget - dimple) * dimpleHz * dimpleHz
                - dimpleVel * 2f * 0.5f * dimpleHz) * dt;
            dimple = Mathf.Max(0f, dimple + dimpleVel * dt);
            // The edge does not bury itself past the dented surface.
            if (bodyPresent && crossing && inXRange && edgeY < surface - dimple)
                g.y += (surface - dimple) - edgeY;

            // Nor dip into the board.
            float lowest = TestKnifeHold.LowestEdgeY(view, TestKnifeHold.RootFor(view, knifeRot, g), knifeRot);
            float floor = boardTop + 0.0004f;
            if (lowest < floor) g.y += floor - lowest;

            hold.Constrain(g);
            hold.EndFrame(dt);
            var knifeRoot = TestKnifeHold.RootFor(view, knifeRot, hold.Grip);
            view.SetPoseImmediate(knifeRoot, knifeRot);

            // ---- Cutting ----
            if (phase == Phase.Cutting) CutStep(t, dt);
            else resistance = 0f;

            // ---- Deformation follows the surface ----
            prevCrossing = crossing;
            // prevEdgeY is taken from the final, constrained grip, so the next frame's "cleared"
            // test uses where the edge really ended up. This overwrites t, which CutStep has
            // already used.
            Cross(hold.Grip, out t, out prevEdgeY);
            prevSurface = SurfaceY;
            if (body.activeSelf) Deform();
            AnimateSplit(dt);
            AnimateSquash(dt);

            if (phase == Phase.Settling)
            {
                resultTimer -= dt;
                // Result becomes visible only here, so CanFinish stays false during the hold.
                if (resultTimer <= 0f) { Result = pendingResult; phase = Phase.Done; }
            }

            TestKnifeHold.PlaceKnifeHand(ctx.Bench.Hand, view, KnifeForearmDir);
            SyncOffHand(false);
            PlaceOffHand(false);

            if (phase == Phase.Ready) statusKey = hold.Holding ? null : "bench.status.grab_knife";
            if (phase == Phase.Ready || phase == Phase.Cutting)
            {
                if (hold.NearHandCut(ctx, view, HandTip, dt, HandCutRadius, true))
                {
                    var outcome = StageCommon.RegisterCut(ctx);
                    if (outcome != CutOutcome.None && CutHappened != null) CutHappened(outcome);
                }
            }
        }

        // Where the edge crosses the fruit's vertical centre line for a given grip.
        bool Cross(Vector3 grip, out float t, out float edgeY)
        {
            return TestKnifeHold.FindCrossing(ctx.View, TestKnifeHold.RootFor(ctx.View, knifeRot, grip), knifeRot, center.x, out t, out edgeY);
        }

        // ---- Cutting -----------------------------------------------------------------------

        void CutStep(float ct, float dt)
        {
            if (!contact) { resistance = 0f; return; }

            float sharpness = TestKnifeHold.EffectiveSharpness(ctx.Knife, ct, StageCommon.ToolCap(ctx));
            float chip = TestKnifeHold.ChipAt(ctx.Knife, ct);
            // Bite is linear between the dull and sharp references. Sharpness 45 gives (45 − 20) /
            // 50 = 0.5. A chip of 0.5 then scales it by 0.6, giving 0.3.
            float bite = Mathf.Clamp01((sharpness - DullRef) / (SharpRef - DullRef));
            bite *= 1f - Mathf.Clamp01(chip) * 0.8f;

            bool dull = sharpness < SharpnessTests.TomatoSnagBelow || chip > SharpnessTests.TomatoChipSnag;
            float speed = hold.Holding ? Mathf.Abs(hold.Velocity.x) : 0f;
            // Worked example: bite 0.5 gives sliceNeed 0.35. A bite of 0 never loads the skin, so
            // the skin never breaks.
            float sliceNeed = bite * Mathf.Sqrt(bite);

            if (skinIntact)
            {
                // Worked example: pressure 0.5 at 0.1 m/s gives 0.5 × 3 + 0.1 × 50 = 6.5 per
                // second. At full bite the skin breaks in about 0.15 s.
                skinStress += dt * (pressureNow * SkinPressK + speed * SkinSlideK) * sliceNeed;
                if (dull) squash += speed * DullBruise * dt;
                if (skinStress >= 1f)
                {
                    skinIntact = false;
                    // A kick to the dent spring, so the surface visibly springs when the skin
                    // gives.
                    dimpleVel += 0.4f;
                }
            }
            else
            {
                float motion = speed * SlideCutK + pressureNow * PressCutK;
                // Worked example: 0.1 m/s at pressure 0.5 gives 0.05 + 0.015 = 0.065 m/s, times
                // bite.
                cutDepth += motion * bite * dt;
            }

            // Worked example: pressure 0.8 gives 0.5 × 1.5 = 0.75 per second at zero bite. At full
            // bite it is 0.225 per second, so a full bite still squashes under sustained pressure.
            if (pressureNow > SquashStart) squash += (pressureNow - SquashStart) * SquashRate * (1f - 0.7f * bite) * dt;
            pressureIntegral += pressureNow * dt;
            pressureTime += dt;
            if (pressureNow > peakPressure) peakPressure = pressureNow;
            resistance = hold.Holding ? 0.1f + (1f - bite) * DullResistance : 0f;

            if (squash > 0.65f && UnityEngine.Random.value < dt * 6f * squash) Drip(1);

            // The height shrinks as the fruit squashes, because TopLocal follows SquashY. The
            // squash check comes first, so reaching both on one frame counts as squashed.
            float h = TopLocal - BottomLocal;
            if (squash >= 1f) { Finish(true); return; }
            if (cutDepth >= h * 0.96f) Finish(false);
        }

        void Finish(bool squashedNow)
        {
            // Only the first finishing call in a cutting phase counts.
            if (phase != Phase.Cutting) return;
            phase = Phase.Settling;
            hold.ForceRelease(); resistance = 0f;

            float avg = pressureTime > 0f ? pressureIntegral / pressureTime : 0f;
            // Worked example: avg 0.30 and peak 0.60 give 0.8 × 0.30 + 0.2 × 0.60 = 0.36. With no
            // cutting time the average is 0.
            float used = Mathf.Clamp01(0.8f * avg + 0.2f * peakPressure);
            // The report holds the measured figures, written before the squash floor below raises
            // `used`.
            LastPressureReport = "avg=" + avg.ToString("0.00") + " peak=" + peakPressure.ToString("0.00")
                + " used=" + used.ToString("0.00") + " squashed=" + squashedNow.ToString();
            // A crushed fruit always reports at least 0.9 pressure to the grading.
            if (squashedNow) used = Mathf.Max(used, 0.9f);

            var result = SharpnessTests.Tomato(ctx.Knife, ctx.Profile != null ? ctx.Profile.Tools : null, used);
            pendingResult = result;
            // The pass or fail is stored right away. Result itself is only set after the settling
            // hold.
            StageCommon.AddPassedTest(ctx.Knife, SharpnessTestKind.Tomato, result.Passed);

            if (!squashedNow && result.Passed)
            {
                Audio.GameAudio.PlayOneShot("tomato", 0.9f);
                Split();
                resultTimer = ResultHoldClean;
            }
            else
            {
                // Failed: the fruit squashes. The squash sound plays when it was crushed
                // or badly bruised.
                Audio.GameAudio.PlayOneShot((squashedNow || squash > 0.4f) ? "tomato_squash" : "tomato", 0.9f);
                StartSquash();
                resultTimer = ResultHoldSquash;
            }
        }

        // ---- Finish visuals ------------------------------------------------------------------

        void Split()
        {
            body.SetActive(false);
            cutFace.SetActive(false);

            var mats = new[] { skinMat, fleshMat };
            backHalf = ProcMesh.Obj("TomatoBack", root.transform, ProcMesh.TomatoHalf(Radius, YSquash, false), skinMat, center);
            backHalf.GetComponent<MeshRenderer>().sharedMaterials = mats;
            frontHalf = ProcMesh.Obj("TomatoFront", root.transform, ProcMesh.TomatoHalf(Radius, YSquash, true), skinMat, center);
            frontHalf.GetComponent<MeshRenderer>().sharedMaterials = mats;

            // Lift the front half, tip it over and lay it down beside the back half.
            frontFrom = center;
            frontTo = new Vector3(center.x, boardTop + Radius, center.z - Radius - 0.012f);
            frontRotTo = Quaternion.Euler(-88f, 0f, 0f);
            splitT = 0f;

            juice = ProcMesh.Obj("Juice", root.transform, ProcMesh.Blob(0.012f, 0.50f, 7, 24), juiceMat, new Vector3(center.x, boardTop + 0.0004f, center.z - 0.004f), Quaternion.identity, false);
            juice.transform.localScale = new Vector3(0.2f, 1f, 0.2f);
            juiceT = 0f;
            statusKey = "bench.status.tomato_cut";
        }

        // Front half tips over onto its cut face, the back half leans back, and a small
        // pool of juice spreads.
        void AnimateSplit(float dt)
        {
            if (frontHalf == null) return;
            if (splitT < 1f)
            {
                splitT = Mathf.Min(1f, splitT + dt / 0.6f);
                // Smoothstep, so the motion starts and ends at rest.
                float e = splitT * splitT * (3f - 2f * splitT);
                var p = Vector3.Lerp(frontFrom, frontTo, e) + Vector3.up * Mathf.Sin(e * Mathf.PI) * 0.006f;
                frontHalf.transform.SetPositionAndRotation(p, Quaternion.Slerp(Quaternion.identity, frontRotTo, e));
                if (backHalf != null)
                {
                    backHalf.transform.SetPositionAndRotation(center + new Vector3(0f, 0f, 0.006f * e), Quaternion.Euler(18f * e, 0f, 0f));
                    // Rest on the board, never below it.
                    float fb = backHalf.GetComponent<Renderer>().bounds.min.y;
                    // Corrects the back half's height every frame so its lowest point lies on the
                    // board top.
                    backHalf.transform.position += Vector3.up * (boardTop - fb);
                }
            }
            if (juice != null && juiceT < 1f)
            {
                juiceT = Mathf.Min(1f, juiceT + dt / 0.9f);
                float k = Mathf.Lerp(0.2f, 1f, Mathf.Sqrt(juiceT));
                juice.transform.localScale = new Vector3(k, 1f, k);
            }
        }

        void StartSquash()
        {
            squashed = true;
            juiceT = 0f;
            juice = ProcMesh.Obj("Juice", root.transform, ProcMesh.Blob(0.055f, 0.6f, 3, 32), juiceMat, new Vector3(center.x, boardTop + 0.0004f, center.z), Quaternion.identity, false);
            juice.transform.localScale = new Vector3(0.15f, 1f, 0.15f);
            for (int i = 0; i < 7; i++)
            {
                var s = UnityEngine.Random.insideUnitCircle * 0.035f;
                ProcMesh.Prim(PrimitiveType.Sphere, "Seed", juice.transform, seedMat, new Vector3(s.x, 0.0008f, s.y), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), new Vector3(0.0035f, 0.0012f, 0.0025f));
            }
            Drip(8);
            statusKey = "bench.status.tomato_squashed";
        }

        void AnimateSquash(float dt)
        {
            if (!squashed) return;
            if (juiceT < 1f)
            {
                juiceT = Mathf.Min(1f, juiceT + dt / 1.1f);
                float e = Mathf.Sqrt(juiceT);
                // Squash never drops here and reaches 1.9 when juiceT reaches 1.
                squash = Mathf.Max(squash, Mathf.Lerp(squash, 1.9f, e));
                split = Mathf.Max(split, e);
                float k = Mathf.Lerp(0.15f, 1f, e);
                juice.transform.localScale = new Vector3(k, 1f, k);
                if (UnityEngine.Random.value < dt * 10f * (1f - juiceT)) Drip(1);
            }
        }

        void Drip(int count)
        {
            if (fx == null) return;
            // TopLocal is a local height, so drops start between 0.1 and 0.8 of it above the
            // centre.
            var hullY = TopLocal;
            for (int i = 0; i < count; i++)
            {
                float side = UnityEngine.Random.value < 0.5f ? -1f : 1f;
                var r = center + new Vector3(UnityEngine.Random.Range(-Radius, Radius) * 0.8f, hullY * UnityEngine.Random.Range(0.1f, 0.8f), side * 0.004f);
                var v = new Vector3(UnityEngine.Random.Range(-0.12f, 0.12f), UnityEngine.Random.Range(0.02f, 0.18f), side * UnityEngine.Random.Range(0.05f, 0.2f));
                float k = UnityEngine.Random.Range(0.0018f, 0.0035f);
                fx.Spawn(dropMesh, juiceMat, r, v, new Vector3(k, k, k), drag: 30f, gravity: 9.8f, life: 1.5f, stick: true, floorY: boardTop + 0.0003f);
            }
        }

        // ---- Off hand steadies the fruit ----------------------------------------------------

        // Where the off hand's fingertips rest: on the front of the fruit, above centre.
        Vector3 HandTip
        {
            get
            {
                var dir = new Vector3(-0.35f, 0.62f, 0.72f).normalized;
                // The grip widens with the fruit only after it has squashed.
                float kx = squashed ? SquashXZ : 1f;
                return center + new Vector3(dir.x * Radius * kx, BottomLocal + (dir.y * Cap - BottomLocal) * SquashY,
                    dir.z * Radius * kx + 0.002f);
            }
        }

        // The fruit changes shape during the stage, so the claw is re-placed every frame.
        void PlaceOffHand(bool immediate)
        {
            if (offHand == null) return;
            var outward = new Vector3(0.45f, -0.35f, -0.82f).normalized;
            var along = Vector3.ProjectOnPlane(Vector3.up, outward).normalized;
            var pose = offHand.FingertipPose(HandPose.Claw, HandTip, outward, along);
            offHand.Visible = true;
            offHand.SetHandPose(HandPose.Claw);
            offHand.SetPose(pose.position, pose.rotation, immediate);
        }

        void SyncOffHand(bool force)
        {
            if (offHand == null || ctx == null || ctx.Bench == null || ctx.Bench.Hand == null) return;
            var hand = ctx.Bench.Hand;
            // Glove and bandages are copied only when they change, or when forced.
            if (force || hand.Gloved != lastGlove) { lastGlove = hand.Gloved; offHand.SetGlove(lastGlove); }
            if (force || hand.Bandages != lastBandages) { lastBandages = hand.Bandages; offHand.SetBandages(lastBandages); }
        }

        void OnDestroy()
        {
            if (root != null) Destroy(root);
            // The meshes and materials made by BuildScene are not freed with the objects that use
            // them. The stage is destroyed each time it ends.
            foreach (var made in new UnityEngine.Object[] { bodyMesh, faceMesh, boardMesh, dropMesh,
                         skinMat, fleshMat, juiceMat, seedMat, boardMat, leafMat })
                if (made != null) Destroy(made);
            // The off hand is not under root, so it is destroyed separately.
            if (offHand != null) Destroy(offHand.gameObject);
        }

        // A half or the juice is made with a mesh of its own, which Destroy alone leaves behind.
        static void DestroyWithMesh(GameObject go)
        {
            if (go == null) return;
            Destroy(go.GetComponent<MeshFilter>().sharedMesh);
            Destroy(go);
        }
    }
}
