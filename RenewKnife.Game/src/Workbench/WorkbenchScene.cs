/*
 * Builds a whole workbench scene at runtime (room, window, table, lamp, props, tools, camera,
 * post-processing volume and reflection probe) and exposes its anchors and controls to other game
 * code. Create sets the static Current and runs Build, whose steps depend on each other's results
 * in a fixed order. Callers then drive it through ShowTools, SetToolInUse, SetActiveStone and
 * ClearActiveStone, SetTimeOfDay, FocusOn, AddCameraJolt, SyncDay and the blood-drop methods.
 * LateUpdate eases the camera toward the focus targets, applies a decaying shake and keeps the
 * glove prop in step with the hand. Tool visibility comes from three pieces of shared state: the
 * last ToolSet given to ShowTools, the in-use set, and the active stone pad, whose prop is kept
 * visible whatever is owned.
 */
using System;
using System.Collections.Generic;
using RenewKnife.Core;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// The workbench itself plus its stage lighting: room, window, table, lamp, props and tools,
    /// with a camera that eases toward the current focus point.
    /// </summary>
    public sealed class WorkbenchScene : MonoBehaviour
    {
        /// <summary>
        /// World height of the tabletop surface. Planks are centred half their 0.035 thickness
        /// below it, and tools, props and blood drops are placed at or just above it.
        /// </summary>
        public const float TableTopY = 0.78f;

        private Camera cam;
        private Transform knifeRest;
        private Transform stoneAnchor;
        private Transform testArea;
        private HandProxy hand;
        private EdgeSparkles sparkles;

        /// <summary>
        /// Create sets this, and OnDestroy clears it only while it still points to the instance
        /// being destroyed. An older scene's destruction therefore never unsets a newer one.
        /// </summary>
        public static WorkbenchScene Current { get; private set; }
        public Camera Camera => cam;
        public Transform KnifeRest => knifeRest;
        public Transform StoneAnchor => stoneAnchor;
        public Transform TestArea => testArea;
        public HandProxy Hand => hand;
        public EdgeSparkles Sparkles => sparkles;
        public StonePad ActiveStone => activePad;
        public Light Sun => sun;
        public Light Lamp => lamp;
        public float TimeOfDay => timeOfDay;

        // The pose the camera is heading toward.
        public Pose ViewPose => new(camPosTarget, Quaternion.LookRotation(camLookTarget - camPosTarget, Vector3.up));

        // Camera interpolates toward these targets each frame in LateUpdate.
        private Vector3 camPos, camLook;
        /// <summary>
        /// FocusOn writes only these targets. camPos and camLook chase them in LateUpdate, so
        /// ViewPose reports where the camera is heading, not where it is now.
        /// </summary>
        private Vector3 camPosTarget, camLookTarget;
        /// <summary>
        /// Shake strength in 0..1. AddCameraJolt raises it by taking the max, and ApplyCamera
        /// decays it each frame.
        /// </summary>
        private float jolt;
        /// <summary>
        /// Offsets the noise time, so each scene instance shakes in its own pattern. It is picked
        /// once in Build.
        /// </summary>
        private float joltSeed;

        // Lights the clock drives.
        private Light sun, lamp;
        /// <summary>
        /// Kept so SetTimeOfDay can recolour the window's emission as the clock moves.
        /// </summary>
        private Material windowMat;
        private ReflectionProbe probe;
        /// <summary>
        /// Starts at -1 so the first SetTimeOfDay call always differs by more than 0.04 and renders
        /// the probe, even at t = 0.
        /// </summary>
        private float lastProbeT = -1f;
        /// <summary>
        /// Initial clock value that Build passes to SetTimeOfDay.
        /// </summary>
        private float timeOfDay = 0.3f;

        // Tool props and the stone pads they carry.
        private GameObject riverStoneGo, doubleStoneGo, stropGo, steelWoolGo, sandpaperGo, gloveGo, ragGo, bowlGo, sandGo;
        private GameObject oilCanGo, hammerGo, spiritGo, rivetKitGo, filesGo;
        /// <summary>
        /// Filled through the out parameters of the BenchProps builders. The fine and coarse pads
        /// both belong to the double-stone prop.
        /// </summary>
        private StonePad riverPad, finePad, coarsePad, stropPad;
        /// <summary>
        /// Pad currently on the holder. SetToolVisible forces its prop visible, and LateUpdate
        /// touches it every frame.
        /// </summary>
        private StonePad activePad;
        /// <summary>
        /// Last ToolSet passed to ShowTools, re-applied by SetToolInUse and ClearActiveStone. Null
        /// is treated as owning nothing.
        /// </summary>
        private ToolSet shownTools;
        /// <summary>
        /// Owned tool-zone items currently used elsewhere, which ShowOwned hides from the bench.
        /// </summary>
        private readonly HashSet<ShopItemId> toolsInUse = new();

        // Rest pose of each placed tool, remembered at build time.
        private readonly Dictionary<Transform, Pose> restPoses = new();

        /// <summary>
        /// Current is assigned before Build runs, so it already refers to this scene while the
        /// parts are being created.
        /// </summary>
        public static WorkbenchScene Create()
        {
            var go = new GameObject("Workbench");
            var scene = go.AddComponent<WorkbenchScene>();
            Current = scene;
            scene.Build();
            return scene;
        }

        private void OnDestroy()
        {
            if (Current == this) Current = null;
        }

        private void Build()
        {
            // Seed for the shake noise. It comes from Unity's global random state, so it varies
            // between runs.
            joltSeed = UnityEngine.Random.Range(0f, 100f);

            BuildCamera();
            BuildLights();
            BuildRoom();
            BuildWindow();
            BuildTable();
            BuildLamp();
            // BuildTools must run before the ShowTools call below, because ShowTools toggles the
            // prop objects it creates.
            BuildProps();
            BuildTools();

            // The hand is created before ShowTools so the glove setting there reaches it. It is
            // created after the tools, so ShowTools never sees it as null during Build.
            hand = HandProxy.Create(transform);
            sparkles = EdgeSparkles.Create(transform);
            // Material shared by every blood drop SpawnBloodDrop creates. It must exist before any
            // drop is spawned.
            bloodMat = BenchMaterials.Lit(new Color(0.38f, 0.02f, 0.03f), null, 0.85f);
            BuildPost();
            // The probe is built before SetTimeOfDay so that call can render it straight away.
            BuildProbe();

            // Applies the initial lighting. ShowTools(null) then hides every purchasable tool, and
            // FocusOn sets the overview targets.
            SetTimeOfDay(timeOfDay);
            ShowTools(null);
            FocusOn(BenchFocus.Overview);
            // Snapping the current pose to the targets makes the first frame start at the overview
            // instead of easing in from the origin. ApplyCamera(0) leaves any jolt undecayed.
            camPos = camPosTarget;
            camLook = camLookTarget;
            ApplyCamera(0f);
        }

        private void BuildCamera()
        {
            var camGo = new GameObject("BenchCamera");
            camGo.transform.SetParent(transform, false);
            // Tagged so Camera.main finds this camera.
            camGo.tag = "MainCamera";
            cam = camGo.AddComponent<Camera>();
            cam.fieldOfView = 52f;
            cam.nearClipPlane = 0.02f;
            cam.farClipPlane = 25f;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0.10f, 0.08f, 0.07f);
            // URP per-camera settings. If the component is unavailable, post-processing and SMAA
            // setup is skipped and the camera still works.
            var uacd = cam.GetUniversalAdditionalCameraData();
            if (uacd != null)
            {
                uacd.renderPostProcessing = true;
                uacd.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                uacd.antialiasingQuality = AntialiasingQuality.High;
            }
            // Adds a listener only when the scene has none, so there is never a second one.
            if (FindAnyObjectByType<AudioListener>() == null) camGo.AddComponent<AudioListener>();
            // Shadowless directional fill parented to the camera. It turns with the view and
            // lightens whatever the camera faces.
            var fillGo = new GameObject("ViewFill");
            fillGo.transform.SetParent(camGo.transform, false);
            fillGo.transform.localRotation = Quaternion.Euler(-12f, 14f, 0f);
            var fill = fillGo.AddComponent<Light>();
            fill.type = LightType.Directional;
            fill.shadows = LightShadows.None;
            fill.color = new Color(1.0f, 0.95f, 0.86f);
            fill.intensity = 0.32f;
        }

        private void BuildLights()
        {
            var s = new GameObject("Sun");
            s.transform.SetParent(transform, false);
            sun = s.AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.shadows = LightShadows.Soft;
            sun.shadowStrength = 0.85f;
            sun.intensity = 1.2f;
            // Registers the sun for RenderSettings, the light Unity treats as the scene's sun.
            RenderSettings.sun = sun;

            // Trilight ambient uses the sky, equator and ground colours that SetTimeOfDay
            // rescales.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.fog = false;
        }

        private void BuildPost()
        {
            var go = new GameObject("PostVolume");
            go.transform.SetParent(transform, false);
            var vol = go.AddComponent<Volume>();
            vol.isGlobal = true;
            vol.priority = 1f;
            // The profile is created in memory and assigned as sharedProfile, with no asset behind
            // it.
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            var tm = profile.Add<Tonemapping>(true);
            tm.mode.Override(TonemappingMode.Neutral);
            var bloom = profile.Add<Bloom>(true);
            bloom.intensity.Override(0.30f);
            // A threshold above 1 means only HDR-bright pixels bloom, such as the bulb emission
            // scaled by 4 or the window emission, which peaks at 1.8.
            bloom.threshold.Override(1.05f);
            bloom.scatter.Override(0.6f);
            var vig = profile.Add<Vignette>(true);
            vig.intensity.Override(0.22f);
            vig.smoothness.Override(0.45f);
            var wb = profile.Add<WhiteBalance>(true);
            wb.temperature.Override(6f);
            wb.tint.Override(0f);
            vol.sharedProfile = profile;
        }

        private void BuildProbe()
        {
            var go = new GameObject("ReflectionProbe");
            go.transform.SetParent(transform, false);
            go.transform.position = new Vector3(0f, 1.08f, 0.05f);
            probe = go.AddComponent<ReflectionProbe>();
            probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
            // ViaScripting means the probe updates only when SetTimeOfDay calls RenderProbe.
            probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
            probe.timeSlicingMode = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.NoTimeSlicing;
            probe.size = new Vector3(3.2f, 2.6f, 2.4f);
            probe.resolution = 128;
            probe.boxProjection = false;
            probe.importance = 1;
        }

        private void BuildRoom()
        {
            var floorMat = BenchMaterials.Lit(new Color(0.42f, 0.33f, 0.27f), ProcTex.WoodAlbedo(), 0.25f);
            BenchMaterials.SetNormalMap(floorMat, ProcTex.WoodNormal(), 0.5f);
            var floorG = ProcMesh.Obj("Floor", transform,
                ProcMesh.Box(new Vector3(4f, 0.02f, 3.5f), false, 0.7f), floorMat, new Vector3(0, -0.01f, -0.6f));

            var plaster = BenchMaterials.Lit(Color.white, ProcTex.Plaster(), 0.12f);
            // room back wall, with gap for the window
            WallPiece(plaster, -1.6f, -0.72f, 0f, 2.4f, 0.55f, 0.1f, 1.2f);
            WallPiece(plaster, -0.08f, 1.6f, 0f, 2.4f, 0.55f, 0.1f, 1.2f);
            WallPiece(plaster, -0.72f, -0.08f, 0, 0.88f, 0.55f, 0.1f, 1.2f);
            WallPiece(plaster, -0.72f, -0.08f, 1.45f, 2.4f, 0.55f, 0.1f, 1.2f);

            // skirting along back wall
            var skirt = BenchProps.DarkWood();
            ProcMesh.Obj("Skirting", transform,
                ProcMesh.Box(new Vector3(3.2f, 0.10f, 0.02f), false, ProcTex.WoodUvPerMetre), skirt, new Vector3(0, 0.05f, 0.49f));

            // small shelf with jars
            var shelf = BenchProps.Wood();
            ProcMesh.Obj("Shelf", transform,
                ProcMesh.Box(new Vector3(0.62f, 0.022f, 0.15f), false, ProcTex.WoodUvPerMetre, new Vector2(0.2f, 0.4f)), shelf, new Vector3(0.62f, 1.02f, 0.425f));
            ProcMesh.Obj("BracketL", transform, ProcMesh.Box(new Vector3(0.02f, 0.08f, 0.12f)), skirt, new Vector3(0.38f, 0.97f, 0.44f));
            ProcMesh.Obj("BracketR", transform, ProcMesh.Box(new Vector3(0.02f, 0.08f, 0.12f)), skirt, new Vector3(0.86f, 0.97f, 0.44f));
            Place(BenchProps.Jar(transform, new Color(0.55f, 0.62f, 0.55f), 0.11f), new Vector3(0.40f, 1.031f, 0.43f), 0f);
            Place(BenchProps.Jar(transform, new Color(0.62f, 0.52f, 0.38f), 0.08f), new Vector3(0.50f, 1.031f, 0.44f), 0f);
            Place(BenchProps.OilBottle(transform), new Vector3(0.62f, 1.031f, 0.43f), 0f);
            Place(BenchProps.Jar(transform, new Color(0.50f, 0.55f, 0.62f), 0.10f), new Vector3(0.78f, 1.031f, 0.42f), 0f);
        }

        /// <summary>
        /// Turns extents into a box centred on their midpoints. The UV offset x0 * uvPerMetre, y0 *
        /// uvPerMetre lines the plaster texture up across neighbouring pieces as one surface.
        /// </summary>
        private void WallPiece(Material m, float x0, float x1, float y0, float y1, float zc, float th, float uvPerMetre)
        {
            var s = new Vector3(x1 - x0, y1 - y0, th);
            ProcMesh.Obj("Wall", transform, ProcMesh.Box(s, false, uvPerMetre, new Vector2(x0 * uvPerMetre, y0 * uvPerMetre)), m, new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, zc));
        }

        private void BuildWindow()
        {
            // Pale painted frame set inside the wall opening.
            var frame = BenchMaterials.Lit(new Color(0.88f, 0.84f, 0.76f), ProcTex.WoodAlbedo(), 0.4f);
            // gx and gy are the centre of the wall opening, and vw and vh are its size. Every
            // frame member is placed relative to them.
            float gx = -0.40f, gy = 1.165f, vw = 0.64f, vh = 0.57f;
            // Jambs are inset by half their 0.035 width so their outer faces meet the opening
            // edges. JambL's centre is -0.40 - 0.32 + 0.0175 = -0.7025.
            ProcMesh.Obj("JambL", transform, ProcMesh.Box(new Vector3(0.035f, vh, 0.07f)), frame, new Vector3(gx - vw / 2 + 0.035f / 2, gy, 0.535f));
            ProcMesh.Obj("JambR", transform, ProcMesh.Box(new Vector3(0.035f, vh, 0.07f)), frame, new Vector3(gx + vw / 2 - 0.035f / 2, gy, 0.535f));
            ProcMesh.Obj("Head", transform, ProcMesh.Box(new Vector3(vw, 0.035f, 0.07f)), frame, new Vector3(gx, gy + vh / 2 - 0.035f / 2, 0.535f));
            ProcMesh.Obj("Sill", transform, ProcMesh.Box(new Vector3(vw + 0.08f, 0.025f, 0.15f)), frame, new Vector3(gx, gy - vh / 2 + 0.025f / 2, 0.505f));
            ProcMesh.Obj("MullionV", transform, ProcMesh.Box(new Vector3(0.024f, vh, 0.035f)), frame, new Vector3(gx, gy, 0.565f));
            ProcMesh.Obj("MullionH", transform, ProcMesh.Box(new Vector3(vw, 0.024f, 0.035f)), frame, new Vector3(gx, gy + 0.03f, 0.565f));
            // The base colour is kept dark so the view's brightness comes mainly from the emission
            // that SetTimeOfDay drives.
            windowMat = BenchMaterials.Lit(new Color(0.15f, 0.15f, 0.15f), ProcTex.Sky(), 0.95f);
            // Daylight out the window: its strength follows the same clock as the sun.
            // The texture stays so the tint colours the light.
            BenchMaterials.SetEmission(windowMat, Color.white, ProcTex.Sky());
            // The view pane sits behind the frame at z 0.585, inside the 0.1-thick wall centred at
            // 0.55.
            var winGo = ProcMesh.Obj("WindowView", transform, ProcMesh.Box(new Vector3(vw, vh, 0.004f), true, 1f), windowMat, new Vector3(gx, gy, 0.585f), Quaternion.identity, false);
            // Not receiving shadows keeps the emissive sky from being darkened by the frame's or
            // the sun's shadows.
            winGo.GetComponent<MeshRenderer>().receiveShadows = false;

            // y 0.905 is the sill top: 1.165 - 0.285 + 0.0125 + 0.0125.
            Place(BenchProps.PlantPot(transform), new Vector3(-0.22f, 0.905f, 0.5f), 0f);
        }

        private void BuildTable()
        {
            var g = new GameObject("Table").transform;
            g.SetParent(transform, false);
            var wood = BenchProps.Wood();
            var dark = BenchProps.DarkWood();

            // visible tabletop: staggered planks over a dark seam board
            float td = ProcTex.WoodUvPerMetre;
            // The fixed seed makes the plank jitter come out the same on every run.
            var rnd = new System.Random(12);
            float pz = -0.28f;
            // Five planks 0.157 deep are stepped every 0.16 from z -0.28, leaving 3 mm gaps. The
            // planks span about -0.3585 to 0.4385.
            for (int s = 0; s < 5; s++)
            {
                // Height jitter of up to plus or minus 0.6 mm, so the planks do not read as one
                // flat slab.
                float lift = ((float)rnd.NextDouble() - 0.5f) * 0.0012f;
                var uvOff = new Vector2((float)rnd.NextDouble() * 0.3f, (float)rnd.NextDouble() * 0.75f);
                var plankMat = wood;
                // Odd planks get their own lighter material, so neighbouring boards alternate in
                // tone. A new material is made for each odd plank.
                if (s % 2 == 1)
                {
                    plankMat = BenchMaterials.Lit(new Color(0.93f, 0.90f, 0.86f), ProcTex.WoodAlbedo(), 0.3f);
                    BenchMaterials.SetNormalMap(plankMat, ProcTex.WoodNormal(), 0.6f);
                }
                ProcMesh.Obj("Plank" + s, g,
                    ProcMesh.Box(new Vector3(1.50f, 0.035f, 0.157f), false, td, uvOff), plankMat,
                    new Vector3(0f, TableTopY - 0.035f / 2 + lift, pz),
                    Quaternion.Euler(0f, ((float)rnd.NextDouble() - 0.5f) * 0.3f, 0f), true);
                pz += 0.16f;
            }
            // The seam board spans TableTopY - 0.016 to -0.006, inside the plank thickness, so it
            // shows only through the gaps between planks.
            var seamMat = BenchMaterials.Lit(new Color(0.12f, 0.08f, 0.05f), null, 0.1f);
            ProcMesh.Obj("SeamBoard", g,
                ProcMesh.Box(new Vector3(1.49f, 0.01f, 0.79f)), seamMat, new Vector3(0f, TableTopY - 0.011f, 0.04f));

            // legs + aprons
            float legH = TableTopY - 0.035f / 2;
            // Legs stand at x ±0.68, with the front at z -0.30 and the back at 0.38. Each is
            // centred at legH / 2, so its foot rests at y = 0 and its top meets the plank
            // undersides.
            float lx = 0.68f, lz = 0.30f;
            float[] legXs = { -lx, lx };
            float[] legZs = { -lz, 0.38f };
            for (int ix = 0; ix < 2; ix++)
            {
                for (int iz = 0; iz < 2; iz++)
                {
                    ProcMesh.Obj("Leg", g, ProcMesh.Box(new Vector3(0.07f, legH, 0.07f), false, td, new Vector2(ix * 0.3f, iz * 0.4f)), dark,
                        new Vector3(legXs[ix], legH * 0.5f, legZs[iz]));
                }
            }
            // The aprons sit just under the top, 0.08 tall and centred 0.04 below legH, at the
            // front and back leg lines.
            ProcMesh.Obj("ApronFront", g, ProcMesh.Box(new Vector3(1.36f, 0.08f, 0.025f), false, td, new Vector2(0.1f, 0.2f)), dark, new Vector3(0, legH - 0.04f, -0.32f));
            ProcMesh.Obj("ApronBack", g, ProcMesh.Box(new Vector3(1.36f, 0.08f, 0.025f), false, td, new Vector2(0.3f, 0.6f)), dark, new Vector3(0, legH - 0.04f, 0.40f));
            // cross-stretcher
            ProcMesh.Obj("Stretcher", g, ProcMesh.Box(new Vector3(1.36f, 0.05f, 0.03f), false, td, new Vector2(0.5f, 0.1f)), dark, new Vector3(0, 0.15f, 0.04f));


            // felt work mat + knife cradle
            var felt = BenchMaterials.Lit(Color.white,
                ProcTex.Grain("felt", new Color(0.12f, 0.24f, 0.19f), new Color(0.18f, 0.32f, 0.25f), 12f, 0.5f, 2), 0.05f);
            // The felt is raised half its 3 mm thickness to lie on the top, and it shares the
            // knife rest's x and z.
            ProcMesh.Obj("FeltMat", transform, ProcMesh.Box(new Vector3(0.42f, 0.003f, 0.14f), false, 3f), felt,
                new Vector3(0.30f, TableTopY + 0.0015f, -0.13f));
            // The knife rest sits on the felt's upper face.
            knifeRest = ProcMesh.Empty("KnifeRest", transform, new Vector3(0.30f, TableTopY + 0.003f, -0.13f)).transform;

            // holder plank the active stone sits on
            ProcMesh.Obj("StoneHolder", transform, ProcMesh.Box(new Vector3(0.10f, 0.012f, 0.24f), false, td, new Vector2(0.6f, 0.2f)), dark,
                new Vector3(0f, TableTopY + 0.006f, 0.05f));

            // stops at both ends of the holder
            var stopMat = BenchMaterials.Lit(new Color(0.08f, 0.08f, 0.08f), null, 0.2f);
            // The stops at z 0.165 and -0.065 sit just inside the holder, which spans -0.07 to
            // 0.17 around its centre of 0.05.
            ProcMesh.Obj("HolderStopN", transform, ProcMesh.Box(new Vector3(0.08f, 0.006f, 0.01f)), stopMat, new Vector3(0f, TableTopY + 0.015f, 0.165f));
            ProcMesh.Obj("HolderStopS", transform, ProcMesh.Box(new Vector3(0.08f, 0.006f, 0.01f)), stopMat, new Vector3(0f, TableTopY + 0.015f, -0.065f));

            // The anchor height equals the holder's top face (centre +0.006 plus half its 0.012
            // thickness). SetActiveStone puts stones here.
            stoneAnchor = ProcMesh.Empty("StoneAnchor", transform, new Vector3(0f, TableTopY + 0.012f, 0.05f)).transform;
            // The point that the Paper and Tomato focus presets and FocusOn measure from.
            testArea = ProcMesh.Empty("TestArea", transform, new Vector3(0f, TableTopY, -0.13f)).transform;
        }

        private void BuildLamp()
        {
            var g = new GameObject("DeskLamp").transform;
            g.SetParent(transform, false);
            var dark = BenchMaterials.Lit(new Color(0.16f, 0.30f, 0.25f), null, 0.6f, 0.3f);
            var brass = BenchMaterials.Lit(new Color(0.75f, 0.58f, 0.32f), null, 0.65f, 1f);

            var baseP = new Vector3(0.52f, TableTopY, 0.30f);
            var prof = new[] { new Vector2(0.0001f, 0f), new Vector2(0.066f, 0f), new Vector2(0.066f, 0.008f),
                               new Vector2(0.05f, 0.02f), new Vector2(0.012f, 0.026f), new Vector2(0.0001f, 0.026f) };
            ProcMesh.Obj("Base", g, ProcMesh.Lathe(prof, 32), dark, baseP);

            // The arm starts 0.026 above the base, at the base profile's top height.
            var armStart = baseP + new Vector3(0, 0.026f, 0);
            var knuckle = new Vector3(0.47f, 1.0f, 0.27f);
            var shoulder = new Vector3(0.27f, 1.03f, 0.10f);
            // Two straight segments (base to knuckle, knuckle to shoulder) with dark spheres
            // hiding the joins.
            Arm(g, armStart, knuckle, brass);
            Arm(g, knuckle, shoulder, brass);
            ProcMesh.Prim(PrimitiveType.Sphere, "Joint", g, dark, knuckle, Quaternion.identity, Vector3.one * 0.022f);
            ProcMesh.Prim(PrimitiveType.Sphere, "JointBase", g, dark, armStart, Quaternion.identity, Vector3.one * 0.022f);

            // the shade angles from the shoulder down to the work area
            var downDir = (new Vector3(0.02f, TableTopY, 0f) - shoulder).normalized;
            // The head is turned so its local down points from the shoulder toward a spot on the
            // tabletop near the bench centre. The shade is lathed in that frame.
            var headRot = Quaternion.FromToRotation(Vector3.down, downDir);
            var head = ProcMesh.Empty("Head", g, shoulder, headRot);
            var shadeP = new[] { new Vector2(0.0001f, 0.050f), new Vector2(0.028f, 0.030f), new Vector2(0.052f, 0.002f), new Vector2(0.056f, 0f),
                                 new Vector2(0.032f, 0.032f), new Vector2(0.018f, 0.055f), new Vector2(0.0001f, 0.056f) };
            ProcMesh.Obj("Shade", head.transform, ProcMesh.Lathe(shadeP, 36), dark, Vector3.zero);

            var bulbMat = BenchMaterials.Lit(new Color(1, 0.95f, 0.85f), null, 0.5f);
            BenchMaterials.SetEmission(bulbMat, new Color(1f, 0.82f, 0.6f) * 4f);
            // The bulb sits inside the shade at local y 0.022. Its renderer casts no shadow, so
            // the glowing sphere does not block light from the spot next to it.
            var bulb = ProcMesh.Prim(PrimitiveType.Sphere, "Bulb", head.transform, bulbMat, new Vector3(0, 0.022f, 0), Quaternion.identity, Vector3.one * 0.03f);
            bulb.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;

            var lightGo = ProcMesh.Empty("LampLight", head.transform, new Vector3(0, -0.004f, 0), Quaternion.identity);
            // World rotation is set directly, overriding the head's rotation, so the spot's
            // forward axis points along downDir toward the work area.
            lightGo.transform.rotation = Quaternion.LookRotation(downDir, Vector3.forward);
            lamp = lightGo.AddComponent<Light>();
            lamp.type = LightType.Spot;
            lamp.spotAngle = 82f;
            lamp.innerSpotAngle = 40f;
            // A range of 1.5 reaches the tabletop and nearby props from the shoulder height of
            // about 1.03.
            lamp.range = 1.5f;
            lamp.intensity = 1.6f;
            lamp.color = new Color(1, 0.85f, 0.66f);
            lamp.shadows = LightShadows.Soft;
            lamp.shadowStrength = 0.8f;
            lamp.shadowNearPlane = 0.03f;
        }

        /// <summary>
        /// Unity's built-in cylinder is 2 units tall along Y. A Y scale of half the segment length,
        /// centred at the midpoint and turned from up to the segment direction, makes it run
        /// exactly from `from` to `to`.
        /// </summary>
        private void Arm(Transform parent, Vector3 from, Vector3 to, Material m)
        {
            var mid = (from + to) * 0.5f;
            var d = (to - from);
            var rot = Quaternion.FromToRotation(Vector3.up, d.normalized);
            ProcMesh.Prim(PrimitiveType.Cylinder, "Arm", parent, m, mid, rot, new Vector3(0.011f, d.magnitude * 0.5f, 0.011f));
        }

        private void BuildProps()
        {
            // mug/notebook/crate are readable clutter; kept away from the tool lanes
            Place(BenchProps.Mug(transform), new Vector3(-0.6f, TableTopY, -0.10f), 30f);
            Place(BenchProps.Notebook(transform), new Vector3(-0.4f, TableTopY, -0.16f), -12f);
            Place(BenchProps.Crate(transform), new Vector3(0.64f, TableTopY, 0.13f), -8f);

        }

        private void BuildTools()
        {
            var p = transform;
            // stones, strop and supplies around the board; each remembers its rest pose
            riverStoneGo = BenchProps.RiverStone(p, out riverPad);
            doubleStoneGo = BenchProps.DoubleStone(p, out finePad, out coarsePad);
            stropGo = BenchProps.Strop(p, out stropPad);
            steelWoolGo = BenchProps.SteelWool(p);
            sandpaperGo = BenchProps.Sandpaper(p);
            gloveGo = BenchProps.Glove(p);
            ragGo = BenchProps.Rag(p);
            bowlGo = BenchProps.WaterBowl(p);
            sandGo = BenchProps.SandDish(p);
            // PlaceTool records each rest pose so ReturnStone can put a stone back after it leaves
            // the holder.
            PlaceTool(bowlGo, new Vector3(-0.52f, TableTopY, 0.30f), 0f);
            PlaceTool(sandGo, new Vector3(-0.50f, TableTopY, 0.11f), 0f);
            PlaceTool(ragGo, new Vector3(-0.30f, TableTopY, 0.12f), 15f);
            PlaceTool(riverStoneGo, new Vector3(-0.30f, TableTopY, 0.31f), 70f);
            PlaceTool(doubleStoneGo, new Vector3(-0.08f, TableTopY, 0.34f), 90f);
            PlaceTool(stropGo, new Vector3(0.20f, TableTopY, 0.36f), 90f);
            PlaceTool(steelWoolGo, new Vector3(0.38f, TableTopY, 0.21f), 0f);
            PlaceTool(sandpaperGo, new Vector3(0.20f, TableTopY, 0.19f), 10f);
            PlaceTool(gloveGo, new Vector3(0.56f, TableTopY, -0.04f), -30f);
            // Tool-zone tools, shown once owned.
            oilCanGo = BenchProps.OilCan(p, out _);
            hammerGo = BenchProps.Hammer(p);
            spiritGo = BenchProps.SpiritBottle(p);
            rivetKitGo = BenchProps.RivetKit(p);
            filesGo = BenchProps.Files(p);
            PlaceTool(oilCanGo, new Vector3(-0.16f, TableTopY, 0.20f), 200f);
            PlaceTool(spiritGo, new Vector3(-0.67f, TableTopY, 0.15f), 0f);
            PlaceTool(rivetKitGo, new Vector3(0.13f, TableTopY, 0.06f), -12f);
            PlaceTool(filesGo, new Vector3(-0.22f, TableTopY, 0f), 20f);
            // The hammer lies on its side on the bench.
            hammerGo.transform.SetPositionAndRotation(new Vector3(0.47f, TableTopY + 0.0085f, 0.07f),
                Quaternion.Euler(0f, -30f, 0f) * Quaternion.Euler(90f, 0f, 0f));
            // The hammer is tipped 90° about X and then yawed, which PlaceTool's yaw-only Place
            // cannot express. Its rest pose is therefore recorded here by hand.
            restPoses[hammerGo.transform] = new Pose(hammerGo.transform.position, hammerGo.transform.rotation);
        }

        /// <summary>
        /// Sets a world position and a rotation about Y only.
        /// </summary>
        private void Place(GameObject go, Vector3 pos, float yaw)
        {
            go.transform.SetPositionAndRotation(pos, Quaternion.Euler(0f, yaw, 0f));
        }

        /// <summary>
        /// Same as Place, and it also stores the resulting pose under the prop's transform.
        /// </summary>
        private void PlaceTool(GameObject go, Vector3 pos, float yaw)
        {
            Place(go, pos, yaw);
            restPoses[go.transform] = new Pose(go.transform.position, go.transform.rotation);
        }

        /// <summary>
        /// With null tools, only the river stone, rag, bowl and sand dish show, plus any active
        /// stone's prop. The glove prop's state set here is overridden every frame by LateUpdate.
        /// </summary>
        public void ShowTools(ToolSet tools)
        {
            shownTools = tools;
            bool hasFine = tools != null && tools.Has(ShopItemId.DoubleStone);
            bool hasStrop = tools != null && tools.Has(ShopItemId.Strop);
            SetToolVisible(riverStoneGo, true);
            SetToolVisible(doubleStoneGo, hasFine);
            SetToolVisible(stropGo, hasStrop);
            SetToolVisible(steelWoolGo, tools != null && tools.Has(ShopItemId.SteelWool));
            SetToolVisible(sandpaperGo, tools != null && tools.Has(ShopItemId.Sandpaper));
            SetToolVisible(gloveGo, tools != null && tools.Has(ShopItemId.LeatherGlove));
            SetToolVisible(ragGo, true);
            SetToolVisible(bowlGo, true);
            SetToolVisible(sandGo, true);
            // Hide owned tool-zone tools while they are in use elsewhere.
            SetToolVisible(oilCanGo, ShowOwned(tools, ShopItemId.Oil));
            SetToolVisible(hammerGo, ShowOwned(tools, ShopItemId.Hammer));
            SetToolVisible(spiritGo, ShowOwned(tools, ShopItemId.Spirit));
            SetToolVisible(rivetKitGo, ShowOwned(tools, ShopItemId.RivetKit));
            SetToolVisible(filesGo, ShowOwned(tools, ShopItemId.File));
            // Keeps the hand's glove in line with ownership. The glove prop on the bench is
            // handled in LateUpdate.
            if (hand != null) hand.SetGlove(tools != null && tools.Has(ShopItemId.LeatherGlove));
        }

        /// <summary>
        /// True only for an owned item not currently marked in use.
        /// </summary>
        private bool ShowOwned(ToolSet tools, ShopItemId id)
        {
            return tools != null && tools.Has(id) && !toolsInUse.Contains(id);
        }

        /// <summary>Marks an owned tool as in use elsewhere, which hides it from the bench.</summary>
        public void SetToolInUse(ShopItemId id, bool inUse)
        {
            // HashSet Add and Remove return true only when the set changed. Repeated calls with
            // the same state therefore skip the refresh.
            if (inUse ? toolsInUse.Add(id) : toolsInUse.Remove(id))
                ShowTools(shownTools);
        }

        private void SetToolVisible(GameObject go, bool on)
        {
            if (go == null) return;
            // The prop that the active pad's Root refers to is forced on, so a stone on the holder
            // stays visible even when ShowTools would hide it.
            if (activePad != null && activePad.Root == go.transform) on = true;
            // deactivating GameObjects is cheaper than rendering hidden props every frame
            if (go.activeSelf != on) go.SetActive(on);
        }

        /// <summary>Day progression drives lighting. t01: 0=dawn, 1=dusk.</summary>
        public void SetTimeOfDay(float t01)
        {
            // Out-of-range input is clamped, and timeOfDay stores the clamped value.
            float t = Mathf.Clamp01(t01);
            timeOfDay = t;
            // arc is 0 at dawn and dusk and 1 at t = 0.5. Sun height, sun strength, window glow
            // and ambient all rise and fall with it.
            float arc = Mathf.Sin(t * Mathf.PI);
            // Elevation runs 24° at t = 0, 20 + 24 = 44° at t = 0.5, and 16° at t = 1.
            float elevation = Mathf.Lerp(24f, 16f, t) + arc * 24f;
            float bearing = Mathf.Lerp(-26f, 26f, t);
            if (sun != null)
            {
                // Yaw is 153° plus the bearing, so the sun swings from 127° to 179° across the
                // day.
                sun.transform.rotation = Quaternion.Euler(elevation, 180f - 27f + bearing, 0f);
                var warm = new Color(1.0f, 0.86f, 0.70f);
                var neutral = new Color(1.0f, 0.96f, 0.90f);
                var low = new Color(1.0f, 0.60f, 0.36f);
                // Warm to neutral over the first half, then neutral to low orange over the second.
                // Both lerps meet at neutral at t = 0.5.
                sun.color = t < 0.5f ? Color.Lerp(warm, neutral, t * 2f) : Color.Lerp(neutral, low, (t - 0.5f) * 2f);
                // Intensity is 0.85 at t = 0, 1.4 at t = 0.5, and 0.85 - 0.3 = 0.55 at t = 1. The
                // extra drop only starts after t = 0.75.
                sun.intensity = 0.85f + arc * 0.55f - Mathf.Max(0f, t - 0.75f) * 1.2f;
            }
            // The lamp brightens as the day goes on, from 1.35 at dawn to 1.95 at dusk.
            if (lamp != null) lamp.intensity = 1.35f + t * 0.6f;
            // Window sky: pale in the morning, white at mid-day, warmer late in the afternoon;
            // its brightness also follows `arc`.
            var sky = t < 0.6f
                ? Color.Lerp(new Color(0.95f, 0.93f, 0.88f), Color.white, arc)
                : Color.Lerp(Color.white, new Color(1.0f, 0.72f, 0.50f), (t - 0.6f) / 0.4f);
            // The property check skips the update for a shader without emission. The multiplier
            // goes from 0.9 at the ends to 1.8 at midday. At t = 0.6, arc is about 0.95, so the
            // morning branch is already near white when the afternoon branch takes over from
            // white.
            if (windowMat != null && windowMat.HasProperty("_EmissionColor"))
                windowMat.SetColor("_EmissionColor", sky * (0.9f + arc * 0.9f));
            // The ambient scale is 0.75 at dawn, 1.1 at t = 0.5, and 0.75 - 0.18 = 0.57 at dusk.
            float amb = 0.75f + arc * 0.35f - Mathf.Max(0f, t - 0.7f) * 0.6f;
            RenderSettings.ambientSkyColor = new Color(0.44f, 0.42f, 0.40f) * amb;
            RenderSettings.ambientEquatorColor = new Color(0.36f, 0.29f, 0.23f) * amb;
            RenderSettings.ambientGroundColor = new Color(0.16f, 0.12f, 0.09f) * amb;
            // keep reflections current while the clock moves
            if (probe != null && Mathf.Abs(t - lastProbeT) > 0.04f)
            {
                // The probe re-renders only after the clock has moved more than 0.04 since the
                // last render. A slowly advancing clock therefore triggers an occasional realtime
                // render, not one per call.
                lastProbeT = t;
                probe.RenderProbe();
            }
        }

        /// <summary>
        /// Both fine and coarse return pads from the double stone. Any other kind gives null.
        /// </summary>
        public StonePad GetStonePad(StoneKind kind)
        {
            switch (kind)
            {
                case StoneKind.RiverStone: return riverPad;
                case StoneKind.Coarse240: return coarsePad;
                case StoneKind.Fine800: return finePad;
                case StoneKind.Strop: return stropPad;
                default: return null;
            }
        }

        // Moves the chosen stone onto the holder; any other active stone goes back to its rest pose.
        public StonePad SetActiveStone(StoneKind kind)
        {
            var pad = GetStonePad(kind);
            // Returns null without changes for an unknown kind or a pad with no root.
            if (pad == null || pad.Root == null) return null;
            // The previous stone goes back to its rest pose only when it is a different prop.
            // Choosing the other face of the same double stone just re-poses it.
            if (activePad != null && activePad.Root != pad.Root) ReturnStone(activePad);
            // The prop is activated even when ShowTools had hidden it. From then on SetToolVisible
            // keeps it on while it is active.
            pad.Root.gameObject.SetActive(true);
            var rot = stoneAnchor.rotation;
            var pos = stoneAnchor.position;
            // stones whose working face is the bottom are flipped over
            if (pad.SurfaceIsBottom)
            {
                // A 180° roll about Z puts the bottom face up, and the 0.03 lift keeps the flipped
                // stone from sinking into the holder.
                rot *= Quaternion.Euler(0f, 0f, 180f);
                pos += Vector3.up * 0.03f;
            }
            pad.Root.SetPositionAndRotation(pos, rot);
            activePad = pad;
            return pad;
        }

        public void ClearActiveStone()
        {
            // Nothing happens when no stone is active.
            if (activePad == null) return;
            var rest = activePad;
            // activePad is cleared before ShowTools runs, so the returned stone loses its forced
            // visibility and follows ownership again.
            activePad = null;
            ReturnStone(rest);
            ShowTools(shownTools);
        }

        private void ReturnStone(StonePad pad)
        {
            // Only props with a recorded rest pose are moved. Others stay where the holder left
            // them.
            if (pad.Root != null && restPoses.TryGetValue(pad.Root, out var rest))
                pad.Root.SetPositionAndRotation(rest.position, rest.rotation);
        }

        /// <summary>
        /// Each preset picks a look point and a camera position a little above and in front of it.
        /// The default is the fixed overview. Paper and Tomato follow the test area's position.
        /// </summary>
        public void FocusOn(BenchFocus focus)
        {
            Vector3 look, pos;
            switch (focus)
            {
                case BenchFocus.Stone:
                    look = new Vector3(0f, 0.82f, 0.04f);
                    pos = look + new Vector3(0f, 0.25f, -0.20f);
                    break;
                case BenchFocus.Paper:
                    look = testArea.position + new Vector3(0f, 0.19f, 0f);
                    pos = look + new Vector3(0f, 0.11f, -0.44f);
                    break;
                case BenchFocus.Tomato:
                    look = testArea.position + new Vector3(0f, 0.04f, 0f);
                    pos = look + new Vector3(0f, 0.25f, -0.31f);
                    break;
                default:
                    look = new Vector3(0f, 0.79f, 0.12f);
                    pos = new Vector3(0f, 1.16f, -0.50f);
                    break;
            }
            FocusOn(look, pos);
        }

        /// <summary>Point the camera rig at a world location.</summary>
        public void FocusOn(Vector3 lookAt, Vector3 cameraPosition)
        {
            // Only the targets change here. LateUpdate eases the real camera toward them.
            camLookTarget = lookAt;
            camPosTarget = cameraPosition;
        }

        /// <summary>Small physical jolt, e.g. when something breaks. Decays quickly.</summary>
        public void AddCameraJolt(float strength) => jolt = Mathf.Max(jolt, Mathf.Clamp01(strength));

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            // k = 1 - e^(-4.5 dt) makes the easing independent of frame rate. At 60 fps k is about
            // 0.072, and after one second about 1.1% of the gap remains.
            float k = 1f - Mathf.Exp(-dt * 4.5f);
            camPos = Vector3.Lerp(camPos, camPosTarget, k);
            camLook = Vector3.Lerp(camLook, camLookTarget, k);
            ApplyCamera(dt);

            if (activePad != null) activePad.Flush(false);

            // the glove prop leaves the bench while the visible hand is wearing it
            if (gloveGo != null && hand != null)
            {
                // The glove prop shows only when it is owned and the hand is hidden or bare. A
                // gloved visible hand takes the glove off the bench.
                bool gloveVisible = shownTools != null && shownTools.Has(ShopItemId.LeatherGlove)
                    && (!hand.Visible || !hand.Gloved);
                if (gloveGo.activeSelf != gloveVisible) gloveGo.SetActive(gloveVisible);
            }
        }

        private void ApplyCamera(float dt)
        {
            // Does nothing until BuildCamera has created the camera.
            if (cam == null) return;
            var fwd = camLook - camPos;
            // When look point and position nearly coincide, forward is used, because LookRotation
            // needs a non-zero direction.
            if (fwd.sqrMagnitude < 1e-6f) fwd = Vector3.forward;
            var rot = Quaternion.LookRotation(fwd, Vector3.up);
            var pos = camPos;
            // Noise values lie in -0.5..0.5. At jolt 1 the camera moves up to about 7 mm and turns
            // up to about 3° in pitch and 2° in yaw and roll. Decay by e^(-6.5 dt) halves jolt in
            // about 0.11 s, and values below 0.001 snap to zero so the shake ends.
            if (jolt > 0.001f)
            {
                float tt = Time.time + joltSeed;
                float ox = (Mathf.PerlinNoise(tt * 31f, 0.3f) - 0.5f);
                float oy = (Mathf.PerlinNoise(0.7f, tt * 33f) - 0.5f);
                float roll = (Mathf.PerlinNoise(tt * 27f, 5.1f) - 0.5f);
                pos += (rot * new Vector3(ox, oy, 0f)) * (0.014f * jolt);
                rot *= Quaternion.Euler(oy * 6f * jolt, ox * 4f * jolt, roll * 4f * jolt);
                jolt *= Mathf.Exp(-dt * 6.5f);
                if (jolt < 0.001f) jolt = 0f;
            }
            cam.transform.SetPositionAndRotation(pos, rot);
        }

        // ---------------- day state and blood drops --------

        private int lastDay = int.MinValue;
        /// <summary>
        /// Drops in spawn order, oldest first, so trimming removes from the front.
        /// </summary>
        private readonly List<GameObject> bloodDrops = new();
        private Material bloodMat;

        /// <summary>
        /// lastDay starts at int.MinValue, so the first non-null day clears the drops and bandages.
        /// A null day skips the reset but is still passed to the hand.
        /// </summary>
        public void SyncDay(DayState day, ToolSet tools)
        {
            if (day != null && day.DayNumber != lastDay)
            {
                lastDay = day.DayNumber;
                ClearBloodDrops();
                if (hand != null) hand.SetBandages(0);
            }
            if (hand != null) hand.SyncWithDay(day, tools);
        }

        public void ClearBloodDrops()
        {
            // Entries may already be destroyed, which Unity's null check catches before Destroy is
            // called.
            for (int i = 0; i < bloodDrops.Count; i++)
                if (bloodDrops[i] != null) UnityEngine.Object.Destroy(bloodDrops[i]);
            bloodDrops.Clear();
        }

        public void SpawnBloodDrop(Vector3 near)
        {
            // One seed shapes the main droplet, and seed + s + 1 shapes each satellite, so the
            // droplets in a splash differ from each other.
            int seed = UnityEngine.Random.Range(0, 1000);
            var fling = UnityEngine.Random.insideUnitCircle * 0.03f;
            // The drop lands up to 3 cm from `near`, 0.4 mm above the top so it does not flicker
            // against the planks.
            var p = new Vector3(near.x + fling.x, TableTopY + 0.0004f, near.z + fling.y);
            var drop = ProcMesh.Empty("BloodDrop", transform, p,
                Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
            ProcMesh.Obj("Drop", drop.transform,
                ProcMesh.Droplet(UnityEngine.Random.Range(0.0035f, 0.0055f), 0.0014f, seed),
                bloodMat, Vector3.zero, Quaternion.identity, castShadows: false);
            // The integer Range excludes its upper bound, so a drop gets 0, 1 or 2 satellites,
            // each 7 to 14 mm from its centre.
            int satellites = UnityEngine.Random.Range(0, 3);
            for (int s = 0; s < satellites; s++)
            {
                var off = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(0.007f, 0.014f);
                ProcMesh.Obj("Spatter", drop.transform,
                    ProcMesh.Droplet(UnityEngine.Random.Range(0.0009f, 0.0016f), 0.0006f, seed + s + 1),
                    bloodMat, new Vector3(off.x, 0f, off.y), Quaternion.identity, castShadows: false);
            }
            bloodDrops.Add(drop);
            // At most nine drops are kept. Each new drop past that destroys the oldest.
            while (bloodDrops.Count > 9)
            {
                if (bloodDrops[0] != null) UnityEngine.Object.Destroy(bloodDrops[0]);
                bloodDrops.RemoveAt(0);
            }
        }

        /// <summary>Where a test cut lands: under the hand while it is visible, else a fixed spot.</summary>
        public Vector3 CutSpot()
        {
            // While the hand is visible, its x is clamped to ±0.60 and its z to -0.22..0.30, so
            // the spot stays on the tabletop at TableTopY.
            if (hand != null && hand.Visible)
            {
                var p = hand.transform.position;
                return new Vector3(Mathf.Clamp(p.x, -0.60f, 0.60f), TableTopY,
                    Mathf.Clamp(p.z, -0.22f, 0.30f));
            }
            // Without a visible hand, the spot is offset from the knife rest, which works out to
            // (0.18, TableTopY + 0.003, -0.09).
            return knifeRest.position + new Vector3(-0.12f, 0f, 0.04f);
        }
    }
}
