/*
 * Builds a procedurally meshed hand under a scaled Geo child, drives its finger and thumb joints
 * toward angle tables, and eases the root toward world targets for the workbench animation. Build
 * creates the joint chains once. LateUpdate then lerps the live angle arrays curF/curT toward the
 * table entry picked by handPose, writes them through ApplyAngles, and, once SetPose has been
 * called, blends the root's position and rotation. The grip, pinch and fingertip helpers compute
 * anchors analytically from the same tables and bone lengths, so callers can place the root before
 * the joints finish blending. Mirroring flips Geo's x scale and the same x sign in every anchor.
 */
using System.Collections.Generic;
using RenewKnife.Core;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// 工作台双手代理：以掌根为原点，四指各 3 节指骨、拇指 3 节，网格程序生成；
    /// 关节角按姿态表平滑插值，支持手套、包扎与镜像（左手）。
    /// </summary>
    public sealed class HandProxy : MonoBehaviour
    {
        // ---- 骨架（掌根原点；+z 指尖，+y 手背，+x 拇指侧）----
        // Joint values are degrees and are applied directly as Unity local Euler rotations.
        /// <summary>几何在 Geo 节点下以 HandScale 缩放到根部。</summary>
        public const float HandScale = 0.8f;
        /// <summary>包扎上限（食/中/无名各一）。</summary>
        public const int MaxBandages = 3;
        /// <summary>
        /// Rate used by LateUpdate's exponential blend; at 60 fps a = 1 - exp(-9/60) ≈ 0.14, so
        /// each frame closes about 14% of the remaining angle gap, and after one second roughly
        /// 0.01% of it remains.
        /// </summary>
        public const float DefaultPoseBlendSpeed = 9f;
        /// <summary>
        /// Shared flattening factor passed to every finger phalanx and bandage mesh, and used by
        /// AddNail to lift the nail onto the back surface; changing it moves the nails relative to
        /// the skin.
        /// </summary>
        const float FingerFlat = 0.86f;
        /// <summary>
        /// Grip anchor in Geo space, before mirroring and HandScale; GripCenterLocal maps it to
        /// root space, e.g. (-0.0016, -0.0216, 0.0296) for a right hand, with x positive when
        /// mirrored.
        /// </summary>
        public static readonly Vector3 GripCenterGeo = new Vector3(-0.002f, -0.027f, 0.037f);

        /// <summary>
        /// MCP joint positions in Geo space; the array index is the finger index f shared by
        /// BoneLen, FingerR, the pose tables and the bandage slots.
        /// </summary>
        static readonly Vector3[] KnucklePos =
        {
            new Vector3(-0.028f, 0.0015f, 0.046f),   // 食
            new Vector3(-0.0095f, 0.0025f, 0.0495f), // 中
            new Vector3(0.0095f, 0.0015f, 0.0475f),  // 无名
            new Vector3(0.026f, -0.0005f, 0.041f),   // 小
        };
        // Proximal/middle/distal lengths per finger.
        static readonly float[,] BoneLen =
        {
            { 0.040f, 0.024f, 0.019f }, { 0.045f, 0.028f, 0.020f }, { 0.042f, 0.026f, 0.019f }, { 0.032f, 0.019f, 0.017f },
        };
        /// <summary>
        /// Base radius per finger, multiplied by Taper at each joint boundary; e.g. the index
        /// proximal segment runs from 0.0089 to 0.0089 × 0.87 ≈ 0.0077.
        /// </summary>
        static readonly float[] FingerR = { 0.0089f, 0.0092f, 0.0086f, 0.0076f };
        /// <summary>
        /// Four entries for three phalanges: segment j uses Taper[j] and Taper[j + 1], and Taper[3]
        /// is the fingertip radius used by TipWorld and FingerTipGeo.
        /// </summary>
        static readonly float[] Taper = { 1.00f, 0.87f, 0.77f, 0.70f };
        /// <summary>
        /// Thumb CMC joint in Geo space, behind the knuckle line (negative z); ThumbTipGeo starts
        /// its chain here.
        /// </summary>
        static readonly Vector3 ThumbBasePos = new Vector3(-0.026f, -0.01f, -0.032f);
        static readonly float[] ThumbLen = { 0.040f, 0.031f, 0.026f };
        /// <summary>
        /// Like Taper, four radii for three segments: ThumbR[j] and ThumbR[j + 1] bound segment j,
        /// and ThumbR[3] sizes the tip.
        /// </summary>
        static readonly float[] ThumbR = { 0.0135f, 0.0108f, 0.0098f, 0.0088f };

        /// <summary>
        /// One pose table entry; ApplyAngles writes these angles directly, with each finger's yaw
        /// applied before its MCP pitch.
        /// </summary>
        struct PoseDef
        {
            public float[] F;  // 16: per finger (spread yaw, MCP, PIP, DIP)
            public float[] T;  // 5: CMC euler x/y/z, MCP, IP
        }

        /// <summary>
        /// Builds the table indexed by the integer value of HandPose; LateUpdate, SetHandPose and
        /// the anchor helpers all index it that way, so entry order must match the enum. Each F
        /// holds 16 values and each T holds 5, matching the copy loops.
        /// </summary>
        static PoseDef[] BuildPoses()
        {
            var list = new PoseDef[5];
            // Relaxed (0) — flat hand
            list[0] = new PoseDef
            {
                F = new[] {
                    -7f,  18f, 24f, 12f,   // 食
                    -2f,  22f, 28f, 14f,   // 中
                     3f,  26f, 32f, 16f,   // 无名
                     8f,  30f, 34f, 18f,   // 小
                },
                T = new[] { 14f, -36f, 50f, 12f, 10f }
            };
            // GripHandle (1) — all fingers deeply curled
            list[1] = new PoseDef
            {
                F = new[] {
                    -3f,  74f, 88f, 52f,
                    -1f,  78f, 90f, 54f,
                     1f,  82f, 92f, 56f,
                     3f,  86f, 92f, 58f,
                },
                T = new[] { 40f, -16f, 72f, 26f, 22f }
            };
            // Pinch (2) — relaxed grip
            list[2] = new PoseDef
            {
                F = new[] {
                    -4f,  50f, 50f, 30f,
                    -1f,  58f, 62f, 36f,
                     2f,  66f, 72f, 42f,
                     5f,  74f, 78f, 48f,
                },
                T = new[] { 32f, -8f, 60f, 12f, 10f }
            };
            // FlatPress (3) — fingers extended
            list[3] = new PoseDef
            {
                F = new[] {
                    -6f,  -4f,  4f,  3f,
                    -2f,  -4f,  3f,  3f,
                     2f,  -4f,  3f,  3f,
                     6f,  -3f,  4f,  3f,
                },
                T = new[] { 8f, -42f, 45f, 4f, 2f }
            };
            // Claw (4) — fingers curled, thumb out
            list[4] = new PoseDef
            {
                F = new[] {
                    -4f,  46f, 84f, 58f,
                    -1f,  48f, 86f, 60f,
                     2f,  52f, 86f, 60f,
                     5f,  58f, 84f, 58f,
                },
                T = new[] { 24f, -26f, 62f, 18f, 24f }
            };
            return list;
        }
        /// <summary>
        /// Built once when the type is initialized and shared by all instances; the arrays are only
        /// read afterwards, since curF and curT copy values out of them.
        /// </summary>
        static readonly PoseDef[] Poses = BuildPoses();

        // ---- API ----
        /// <summary>当前包扎数（0..3）。</summary>
        public int Bandages => bandageCount;
        public bool Gloved => gloved;
        /// <summary>
        /// Target pose only; the joints may still be blending toward it.
        /// </summary>
        public HandPose CurrentHandPose => handPose;

        public bool Visible
        {
            get => gameObject.activeSelf;
            // Toggles only when the state differs; hiding triggers OnDisable, which clears
            // following so the next SetPose snaps.
            set { if (gameObject.activeSelf != value) gameObject.SetActive(value); }
        }
        public bool Mirrored
        {
            get => mirrored;
            // Reapplies Geo's x scale immediately; the anchor helpers read mirrored on each call,
            // so they follow the change too.
            set { if (mirrored == value) return; mirrored = value; ApplyScale(); }
        }

        /// <summary>Exponential rate for blending joint angles toward the target pose.</summary>
        public float PoseBlendSpeed
        {
            get => poseBlendSpeed;
            // Clamped to at least 0.5 so a zero or negative value cannot stop or reverse the
            // blend.
            set => poseBlendSpeed = Mathf.Max(0.5f, value);
        }

        public static HandProxy Create(Transform parent) => Create(parent, false);

        /// <summary>Local x is negated for a left-hand proxy while finger and thumb orientation stays unchanged.</summary>
        public static HandProxy Create(Transform parent, bool leftHand)
        {
            var go = new GameObject(leftHand ? "HandProxyLeft" : "HandProxy");
            go.transform.SetParent(parent, false);
            var h = go.AddComponent<HandProxy>();
            // The field is set directly before Build; Build calls ApplyScale once geo exists, so
            // the mirror takes effect without going through the Mirrored setter.
            h.mirrored = leftHand;
            h.Build();
            // Starts hidden; callers show it through Visible.
            go.SetActive(false);
            return h;
        }

        /// <summary>
        /// Scaled, possibly mirrored child that owns all meshes and joint chains; every "Geo space"
        /// point is relative to it.
        /// </summary>
        Transform geo;
        /// <summary>
        /// Indexed [finger, phalanx]; each joint is a child of the previous one, so rotations
        /// compound down the finger.
        /// </summary>
        readonly Transform[,] fingerJ = new Transform[4, 3];
        readonly Transform[] thumbJ = new Transform[3];
        HandPose handPose;
        bool mirrored;
        /// <summary>
        /// SetGlove swaps skinMat and gloveMat on the skin renderers; nailMat stays on the nails,
        /// which are hidden instead.
        /// </summary>
        Material skinMat, gloveMat, nailMat;
        /// <summary>
        /// Palm and every phalanx renderer, but not the cuff, nails or bandages, so the glove
        /// replaces only the skin.
        /// </summary>
        Renderer[] skinRenderers;
        GameObject[] nails;
        /// <summary>
        /// One slot per bandaged finger, index f = 0..2; all start inactive.
        /// </summary>
        GameObject[] bandages;
        int bandageCount;
        bool gloved;

        void Build()
        {
            skinMat = BenchMaterials.Lit(Color.white, SkinTexture(), 0.38f);
            skinMat.name = "HandSkin";
            gloveMat = BenchMaterials.Lit(Color.white,
                ProcTex.Leather("leatherGlove", new Color(0.55f, 0.36f, 0.2f)), 0.3f);
            nailMat = BenchMaterials.Lit(new Color(0.94f, 0.8f, 0.76f), null, 0.66f);
            Material cuffMat = BenchMaterials.Lit(Color.white,
                ProcTex.Cloth("handCuffKnit", new Color(0.3f, 0.22f, 0.2f), new Color(0.22f, 0.16f, 0.15f), true), 0.12f);
            Material bandageMat = BenchMaterials.Lit(Color.white,
                ProcTex.Cloth("bandageTex", new Color(0.93f, 0.9f, 0.82f), Color.white, false), 0.2f);
            // Geo sits at the root with zero position and identity rotation, so its only transform
            // is scale; ToRoot relies on this to map Geo points into root space.
            geo = ProcMesh.Empty("Geo", transform, Vector3.zero, Quaternion.identity).transform;
            ApplyScale();
            var skin = new List<Renderer>();
            var nailList = new List<GameObject>();

            // Palm: elliptical cross-section rings from the wrist to the knuckle line.
            var palmRings = new HandMeshes.Ring[]
            {
                new HandMeshes.Ring(-0.150f, 0.030f,  0.023f,  0.024f,  -0.002f, 2.0f),
                new HandMeshes.Ring(-0.115f, 0.029f,  0.0215f, 0.0225f, -0.002f, 2.0f),
                new HandMeshes.Ring(-0.080f, 0.0275f, 0.019f,  0.020f,  -0.002f, 2.1f),
                new HandMeshes.Ring(-0.060f, 0.0285f, 0.017f,  0.0185f, -0.002f, 2.2f),
                new HandMeshes.Ring(-0.045f, 0.033f,  0.0155f, 0.0175f, -0.001f, 2.4f),
                new HandMeshes.Ring(-0.025f, 0.038f,  0.0145f, 0.016f,   0f,     2.6f),
                new HandMeshes.Ring( 0.000f, 0.041f,  0.0138f, 0.015f,   0f,     2.7f),
                new HandMeshes.Ring( 0.022f, 0.0425f, 0.013f,  0.014f,   0f,     2.7f),
                new HandMeshes.Ring( 0.036f, 0.0425f, 0.0122f, 0.0128f,  0f,     2.6f),
                new HandMeshes.Ring( 0.045f, 0.040f,  0.0105f, 0.011f,   0f,     2.4f),
                new HandMeshes.Ring( 0.051f, 0.034f,  0.0078f, 0.008f,   0f,     2.2f),
                new HandMeshes.Ring( 0.055f, 0.022f,  0.0045f, 0.0045f,  0f,     2.0f),
            };
            var knuckles = new Vector2[4];
            // Only the x of each knuckle is passed to the palm mesh, paired with a shared 0.038.
            for (int k = 0; k < 4; k++) knuckles[k] = new Vector2(KnucklePos[k].x, 0.038f);
            skin.Add(ProcMesh.Obj("Palm", geo, HandMeshes.Palm(palmRings, knuckles, 0.7f, 28), skinMat, Vector3.zero)
                .GetComponent<Renderer>());
            // Knit cuff at the wrist.
            ProcMesh.Obj("Cuff", geo,
                HandMeshes.Phalanx(0.028f, 0.0335f, 0.0325f, 0.82f, 0.000f, 0.25f, 0f, 1f, 20),
                cuffMat, new Vector3(0f, -0.002f, -0.16f));

            // Sized by MaxBandages; only the first three fingers fill it, so slot f holds finger
            // f's bandage.
            bandages = new GameObject[MaxBandages];
            // Four fingers with three phalanges each; bandage rings sit on the proximal phalanx.
            {
                for (int f = 0; f < 4; f++)
                {
                    // Each finger starts at its knuckle under geo; after each phalanx, parent and
                    // local advance so the next joint sits at the previous bone's end, L along its
                    // +z.
                    var parent = geo;
                    Vector3 local = KnucklePos[f];
                    for (int j = 0; j < 3; j++)
                    {
                        var jt = ProcMesh.Empty("F" + f + "_" + j, parent, local,
                            Quaternion.identity).transform;
                        fingerJ[f, j] = jt;
                        float L = BoneLen[f, j];
                        // For j = 0 on the index finger: r0 = 0.0089 and r1 ≈ 0.0077.
                        float r0 = FingerR[f] * Taper[j];
                        float r1 = FingerR[f] * Taper[j + 1];
                        // Only the distal segment gets the tip-specific mesh parameters and a
                        // nail.
                        bool tip = (j == 2);
                        var mesh = HandMeshes.Phalanx(L, r0, r1, FingerFlat,
                            j == 0 ? 0.1f : 0.14f, tip ? 0.95f : 0.8f,
                            tip ? 0.76f : 0f, tip ? 1 : 0.7f, 14);
                        skin.Add(ProcMesh.Obj("Bone", jt, mesh, skinMat, Vector3.zero).GetComponent<Renderer>());
                        if (tip) nailList.Add(AddNail(jt, L, r0, r1));
                        if (j == 0 && f < 3) // 包扎只贴在食/中/无名的 MCP 指节。
                        {
                            // Ring radius is 22% above the mean segment radius so it sits outside
                            // the skin; for the index finger (0.0089 + 0.0077) / 2 × 1.22 ≈
                            // 0.0102, placed 42% along the bone.
                            float r = (r0 + r1) * 0.5f * 1.22f;
                            var bm = ProcMesh.Obj("Bandage", jt, HandMeshes.Phalanx(0.012f, r, r * 0.97f,
                                FingerFlat, 0f, 0.35f, 0f, 1f, 14), bandageMat,
                                new Vector3(0f, 0f, L * 0.42f));
                            // Hidden until SetBandages shows it.
                            bm.SetActive(false);
                            bandages[f] = bm;
                        }
                        parent = jt;
                        local = new Vector3(0f, 0f, L);
                    }
                }
            }
            {
                var parent = geo;
                // The thumb chain is built the same way from ThumbBasePos, with its own radii and
                // without bandages.
                Vector3 local = ThumbBasePos;
                for (int j = 0; j < 3; j++)
                {
                    var jt = ProcMesh.Empty("T_" + j, parent, local, Quaternion.identity).transform;
                    thumbJ[j] = jt;
                    float L = ThumbLen[j];
                    bool tip = j == 2;
                    var mesh = HandMeshes.Phalanx(L, ThumbR[j], ThumbR[j + 1],
                        j == 0 ? 0.8f : 0.88f, j == 0 ? 0.000f : 0.12f, tip ? 0.95f : 0.8f,
                        tip ? 0.76f : 0f, tip ? 1 : 0.7f, 14);
                    skin.Add(ProcMesh.Obj("Bone", jt, mesh, skinMat, Vector3.zero).GetComponent<Renderer>());
                    if (tip) nailList.Add(AddNail(jt, L, ThumbR[j], ThumbR[j + 1]));
                    parent = jt;
                    local = new Vector3(0f, 0f, L);
                }
            }

            skinRenderers = skin.ToArray();
            nails = nailList.ToArray();
            // Starts from table entry 0 and applies it, so the hand is not drawn with identity
            // joints before the first LateUpdate.
            for (int i = 0; i < 16; i++) curF[i] = Poses[0].F[i];
            for (int i = 0; i < 5; i++) curT[i] = Poses[0].T[i];
            ApplyAngles();
        }

        GameObject AddNail(Transform distal, float len, float r0, float r1)
        {
            // Nail width comes from the radius 60% along the distal segment; for the index distal,
            // r0 ≈ 0.00685 and r1 ≈ 0.00623 give bow ≈ 0.00648 and width ≈ 0.0104.
            float bow = Mathf.Lerp(r0, r1, 0.6f);
            float nw = bow * 2f * 0.8f;
            float nl = len * 0.66f;
            // Tilt the nail to follow the taper of the distal phalanx and rest it on the back surface.
            float pitch = Mathf.Atan2(r0 - r1, len) * Mathf.Rad2Deg;
            // Height is the radius 35% along the segment, flattened by FingerFlat, plus a small
            // offset so the nail clears the skin surface.
            Vector3 lp = new Vector3(0f, Mathf.Lerp(r0, r1, 0.35f) * FingerFlat + 0.00045f, len * 0.34f);
            return ProcMesh.Obj("Nail", distal, HandMeshes.Nail(nw, nl, bow * 0.32f),
                nailMat, lp, Quaternion.Euler(pitch, 0f, 0f), false);
        }

        void ApplyScale()
        {
            if (geo == null) return;
            // A negative x scale mirrors the whole geometry into a left hand; joint angles stay
            // the same because they are local to Geo.
            geo.localScale = new Vector3(mirrored ? -HandScale : HandScale, HandScale, HandScale);
        }

        // Procedural skin: banding across u, a flushed tint toward the tip, fine noise and blotches.
        static Texture2D SkinTexture()
        {
            // Each texel is sampled at its centre: u = (x + 0.5) / 64 and v = (y + 0.5) / 128.
            const int W = 64, H = 128;
            Color lower = new Color(0.86f, 0.64f, 0.52f);
            Color upper = new Color(0.92f, 0.70f, 0.60f);
            Color blood = new Color(0.90f, 0.62f, 0.55f);
            var pix = new Color32[W * H];
            for (int y = 0; y < H; y++)
            {
                float v = (y + 0.5f) / H;
                for (int x = 0; x < W; x++)
                {
                    float u = (x + 0.5f) / W;
                    // band = 0.5 - 0.5cos(2πu) is 0 at u = 0 and 1, 1 at u = 0.5 and 0.5 at u =
                    // 0.25, so the shading meets itself across u under Repeat wrapping.
                    float band = Mathf.Clamp01(0.5f - 0.5f * Mathf.Cos(u * Mathf.PI * 2f));
                    Color c = Color.Lerp(lower, upper, ProcTex.Smooth(0.35f, 0.9f, band));
                    // Only v above 0.74 takes the flushed tint, with its weight scaled by 0.8.
                    if (v > 0.74f) c = Color.Lerp(c, blood,
                        ProcTex.Smooth(0.74f, 0.95f, v) * 0.8f);
                    float n = ProcTex.TileFbm(u, v, 9f, 3, 41) - 0.5f;
                    float fine = ProcTex.TileFbm(u, v, 36f, 2, 7) - 0.5f;
                    float shade = 1f + n * 0.1f + fine * 0.05f;
                    // Blotches raise red while lowering green and blue less, which reddens rather
                    // than darkens the skin.
                    float blotch = ProcTex.Smooth(0.58f, 0.8f, ProcTex.TileFbm(u, v, 5f, 2, 13)) * 0.05f;
                    pix[y * W + x] = ProcTex.C32(c.r * shade + blotch, c.g * shade - blotch * 0.4f,
                        c.b * shade - blotch * 0.3f, 1f);
                }
            }
            return ProcTex.Make(W, H, pix, false, true, TextureWrapMode.Repeat, false, "handSkin");
        }

        public void SetGlove(bool on)
        {
            // The flag is set even when no renderers exist, so Gloved always reports the last
            // request.
            gloved = on;
            Material m = on ? gloveMat : skinMat;
            if (skinRenderers != null)
                for (int i = 0; i < skinRenderers.Length; i++) if (skinRenderers[i] != null) skinRenderers[i].sharedMaterial = m;
            // Nails are hidden while gloved and shown otherwise; the activeSelf check skips
            // redundant SetActive calls.
            if (nails != null)
                for (int i = 0; i < nails.Length; i++)
                    if (nails[i] != null && nails[i].activeSelf == on) nails[i].SetActive(!on);
        }

        /// <summary>包扎数 0..3（创可贴最多三指各一）。</summary>
        public void SetBandages(int count)
        {
            // Clamped to 0..3 first, so AddBandage past the limit stays at 3 and negative counts
            // give 0.
            bandageCount = Mathf.Clamp(count, 0, MaxBandages);
            if (bandages == null) return;
            for (int i = 0; i < bandages.Length; i++)
                if (bandages[i] != null && bandages[i].activeSelf != i < bandageCount) bandages[i].SetActive(i < bandageCount);
        }

        /// <summary>受伤动画收尾：多包一处，直到 MaxBandages。</summary>
        public void AddBandage() => SetBandages(bandageCount + 1);

        /// <summary>按工作台规则同步手套/包扎（创可贴上限 = 当日缺口数）。</summary>
        public void SyncWithDay(DayState day, ToolSet tools)
        {
            // Only lowers or clears the count, never raises it: with 3 bandages and Cuts = 1 the
            // count drops to 1, and with Cuts = 5 it stays unchanged.
            if (day == null || day.Cuts <= 0) SetBandages(0);  // 缺口≤0 清零
            else if (bandageCount > day.Cuts) SetBandages(day.Cuts);
            // The glove follows ownership of the LeatherGlove item; a null tool set removes it.
            SetGlove(tools != null && tools.Has(ShopItemId.LeatherGlove));
        }

        // World pose targets used by the bench animation.
        Vector3 targetPos;
        /// <summary>
        /// following starts false, so the first SetPose places the root directly instead of easing
        /// from wherever it was.
        /// </summary>
        Quaternion targetRot = Quaternion.identity;
        bool following;
        float followSpeed = 18f;

        public void SetPose(Vector3 pos, Quaternion rot, bool immediate)
        {
            targetPos = pos; targetRot = rot;
            // Snaps when asked or when not yet following; otherwise only the target moves and
            // LateUpdate eases toward it.
            if (immediate || !following) transform.SetPositionAndRotation(pos, rot);
            following = true;
        }
        /// <summary>
        /// The minimum of 1 keeps the follow blend moving.
        /// </summary>
        public void SetFollowSpeed(float speed) => followSpeed = Mathf.Max(1f, speed);
        /// <summary>
        /// Changes the target only; LateUpdate blends the joints toward it over the following
        /// frames.
        /// </summary>
        public void SetHandPose(HandPose pose) => handPose = pose;
        public void SetHandPose(HandPose pose, bool immediate)
        {
            handPose = pose;
            if (!immediate) return;
            // Immediate mode copies the table straight into the live arrays, so the next
            // LateUpdate lerps between equal values and leaves the angles unchanged.
            var def = Poses[(int)pose];
            for (int i = 0; i < 16; i++) curF[i] = def.F[i];
            for (int i = 0; i < 5; i++) curT[i] = def.T[i];
            ApplyAngles();
        }

        // Geo-space anchors mapped to the proxy root: mirror x, then scale.

        Vector3 ToRoot(Vector3 geoPoint)
        {
            // Mirrors x before scaling, matching Geo's localScale; because Geo has zero position
            // and identity rotation, this is the full Geo-to-root map.
            return new Vector3((mirrored ? -geoPoint.x : geoPoint.x) * HandScale,
                geoPoint.y * HandScale, geoPoint.z * HandScale);
        }

        public Vector3 GripCenterLocal => ToRoot(GripCenterGeo);
        public Vector3 PinchPointLocal
        {
            get
            {
                PoseDef p = Poses[(int)HandPose.Pinch];
                // Uses the Pinch table entry, not the live joints, so the pinch point stays fixed
                // while angles blend.
                return ToRoot((ThumbTipGeo(p.T) + FingerTipGeo(0, p.F)) * 0.5f);
            }
        }
        /// <summary>
        /// Uses FingerTipGeo with index 1, the second entry of the four-finger arrays, taken from
        /// the requested pose's table entry.
        /// </summary>
        public Vector3 FingertipLocal(HandPose pose) => ToRoot(FingerTipGeo(1, Poses[(int)pose].F));

        /// <summary>
        /// Root pose that puts the grip center at gripPointWorld with the blade along bladeDirWorld and the
        /// forearm side along forearmDirWorld. leanDeg tilts the hand about the axis across both directions.
        /// </summary>
        public Pose GripPose(Vector3 gripPointWorld, Vector3 bladeDirWorld, Vector3 forearmDirWorld)
        {
            return GripPose(gripPointWorld, bladeDirWorld, forearmDirWorld, 0f);
        }

        public Pose GripPose(Vector3 gripPointWorld, Vector3 bladeDirWorld,
            Vector3 forearmDirWorld, float leanDeg)
        {
            // geoFrame is the root-local frame the hand presents: local -x (or +x when mirrored)
            // as forward and local -z as up. Right-multiplying by its inverse makes q send that
            // forward onto the blade direction and -z, toward the wrist, onto the forearm
            // direction.
            Quaternion geoFrame = Quaternion.LookRotation(
                mirrored ? Vector3.right : Vector3.left, Vector3.back);
            // A near-zero blade direction falls back to world left.
            Vector3 fwd = bladeDirWorld.sqrMagnitude > 1e-8f
                ? bladeDirWorld.normalized : Vector3.left;
            // Removes the blade component from the forearm direction so up is perpendicular to
            // fwd.
            Vector3 up = forearmDirWorld - Vector3.Dot(forearmDirWorld, fwd) * fwd;
            // If the forearm runs along the blade, a vector perpendicular to fwd and world forward
            // is used; if fwd itself lies along world forward, that cross product is zero too and
            // world down is used.
            if (up.sqrMagnitude < 1e-6f)
                up = Vector3.Cross(fwd, Vector3.forward);
            if (up.sqrMagnitude < 1e-6f) up = Vector3.down;
            Quaternion q = Quaternion.LookRotation(fwd, up.normalized) * Quaternion.Inverse(geoFrame);
            // The lean rotates in world space about fwd × up, the axis across blade and forearm,
            // after the base orientation.
            if (Mathf.Abs(leanDeg) > 0.01f)
            {
                Vector3 lean = Vector3.Cross(fwd, up.normalized);
                if (lean.sqrMagnitude > 1e-6f)
                    q = Quaternion.AngleAxis(leanDeg, lean.normalized) * q;
            }
            // The root is offset so the rotated grip-center offset lands exactly on
            // gripPointWorld.
            return new Pose(gripPointWorld - q * GripCenterLocal, q);
        }

        /// <summary>
        /// Pose so the pinch point (midway between thumb tip and index tip in the Pinch pose) meets pointWorld:
        /// fingerDirWorld is the forward direction, backDirWorld is the 指背 direction.
        /// </summary>
        public Pose PinchPose(Vector3 pointWorld, Vector3 fingerDirWorld, Vector3 backDirWorld)
        {
            // Root +z follows fingerDirWorld and root +y, the back of the hand, follows
            // backDirWorld.
            Quaternion q = SafeLook(fingerDirWorld, backDirWorld);
            return new Pose(pointWorld - q * PinchPointLocal, q);
        }

        /// <summary>
        /// Pose so the fingertip of finger 1 in <paramref name="pose"/> meets
        /// <paramref name="pointWorld"/>, pointing along fingerDirWorld with the 指背 along backDirWorld.
        /// </summary>
        public Pose FingertipPose(HandPose pose, Vector3 pointWorld, Vector3 fingerDirWorld, Vector3 backDirWorld)
        {
            Quaternion q = SafeLook(fingerDirWorld, backDirWorld);
            return new Pose(pointWorld - q * FingertipLocal(pose), q);
        }

        static Quaternion SafeLook(Vector3 fwd, Vector3 up)
        {
            // A zero forward becomes world forward; an up parallel to forward is replaced by world
            // up, or by world forward when fwd lies within about 26° of vertical (|y| ≥ 0.9).
            if (fwd.sqrMagnitude < 1e-8f) fwd = Vector3.forward;
            if (Vector3.Cross(fwd, up).sqrMagnitude < 1e-8f)
                up = Mathf.Abs(fwd.y) < 0.9f ? Vector3.up : Vector3.forward;
            return Quaternion.LookRotation(fwd, up);
        }

        // World position of a fingertip (0 = thumb). Falls back to the proxy root when the joints are missing.
        public Vector3 TipWorld(int finger)
        {
            // finger 0 or below selects the thumb; 1..4 select the fingers at index finger - 1,
            // and values above 4 clamp to the last finger.
            Transform t = finger <= 0 ? thumbJ[2] : fingerJ[Mathf.Clamp(finger - 1, 0, 3), 2];
            if (t == null) return transform.position;
            // Tip point sits past the distal bone end, slightly volar.
            float L = finger <= 0 ? ThumbLen[2] : BoneLen[Mathf.Clamp(finger - 1, 0, 3), 2];
            float r = finger <= 0 ? ThumbR[3] : FingerR[Mathf.Clamp(finger - 1, 0, 3)] * Taper[3];
            // The offset is in the distal joint's local space, so TransformPoint applies Geo's
            // scale and mirror; for the index finger r ≈ 0.00623, giving (0, -0.0037, 0.0215)
            // before scaling.
            return t.TransformPoint(new Vector3(0f, -r * 0.6f, L + r * 0.4f));
        }

        // Analytic tip positions for a pose table entry, independent of the live transforms.
        static Vector3 FingerTipGeo(int f, float[] F)
        {
            // Rebuilds the chain ApplyAngles builds (yaw, then MCP pitch, then PIP and DIP about
            // x), with each bone extending along the rotated +z. The result matches TipWorld when
            // the joints hold this entry's angles, but it stays in Geo space; callers pass it
            // through ToRoot.
            var q = Quaternion.Euler(0f, F[f * 4], 0f) * Quaternion.Euler(F[f * 4 + 1], 0f, 0f);
            Vector3 p = KnucklePos[f] + q * new Vector3(0, 0, BoneLen[f, 0]);
            q *= Quaternion.Euler(F[f * 4 + 2], 0, 0);
            p += q * new Vector3(0, 0, BoneLen[f, 1]);
            q *= Quaternion.Euler(F[f * 4 + 3], 0, 0);
            float r = FingerR[f] * Taper[3];
            // Same tip offset that TipWorld uses.
            return p + q * new Vector3(0, -r * 0.6f, BoneLen[f, 2] + r * 0.4f);
        }

        static Vector3 ThumbTipGeo(float[] T)
        {
            // The CMC joint uses all three Euler angles in one rotation, matching thumbJ[0] in
            // ApplyAngles.
            var q = Quaternion.Euler(T[0], T[1], T[2]);
            Vector3 p = ThumbBasePos + q * new Vector3(0, 0, ThumbLen[0]);
            q *= Quaternion.Euler(T[3], 0, 0);
            p += q * new Vector3(0, 0, ThumbLen[1]);
            q *= Quaternion.Euler(T[4], 0, 0);
            return p + q * new Vector3(0, -ThumbR[3] * 0.6f, ThumbLen[2] + ThumbR[3] * 0.4f);
        }

        void ApplyAngles()
        {
            for (int f = 0; f < 4; f++)
            {
                // Skips a finger whose joints were never created.
                if (fingerJ[f, 0] == null) continue;
                fingerJ[f, 0].localRotation = Quaternion.Euler(0f, curF[f * 4], 0f) * Quaternion.Euler(curF[f * 4 + 1], 0, 0);
                fingerJ[f, 1].localRotation = Quaternion.Euler(curF[f * 4 + 2], 0, 0);
                fingerJ[f, 2].localRotation = Quaternion.Euler(curF[f * 4 + 3], 0, 0);
            }
            if (thumbJ[0] != null)
            {
                thumbJ[0].localRotation = Quaternion.Euler(curT[0], curT[1], curT[2]);
                thumbJ[1].localRotation = Quaternion.Euler(curT[3], 0, 0);
                thumbJ[2].localRotation = Quaternion.Euler(curT[4], 0, 0);
            }
        }

        readonly float[] curF = new float[16];
        readonly float[] curT = new float[5];
        float poseBlendSpeed = DefaultPoseBlendSpeed;

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            PoseDef target = Poses[(int)handPose];
            // a = 1 - exp(-dt × speed) keeps the blend independent of frame rate: two frames of
            // dt/2 close the same gap as one frame of dt.
            float a = 1f - Mathf.Exp(-dt * poseBlendSpeed);
            for (int i = 0; i < 16; i++) curF[i] = Mathf.Lerp(curF[i], target.F[i], a);
            for (int i = 0; i < 5; i++) curT[i] = Mathf.Lerp(curT[i], target.T[i], a);
            ApplyAngles();

            // Joint blending runs every frame; root movement runs only after SetPose and until the
            // next disable.
            if (!following) return;
            // At the default followSpeed of 18 and 60 fps, t ≈ 0.26 per frame.
            float t = 1f - Mathf.Exp(-dt * followSpeed);
            transform.SetPositionAndRotation(
                Vector3.Lerp(transform.position, targetPos, t),
                Quaternion.Slerp(transform.rotation, targetRot, t));
        }

        /// <summary>
        /// Clears following so that after the hand is hidden, the next SetPose snaps instead of
        /// easing from an outdated transform.
        /// </summary>
        void OnDisable() => following = false;
    }
}
