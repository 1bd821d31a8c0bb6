/*
 * Builds the workbench props as procedural Unity object trees. Each public builder makes an empty
 * root at the parent's origin, adds boxes, lathed profiles, sticks and primitives through
 * ProcMesh, and returns that root for the caller to place. Materials come from BenchMaterials,
 * mostly through Shared with a string key, and several props pass the same key with the same
 * values as another prop. The river stone, double stone and strop also fill StonePad records and
 * build paint textures from pixel arrays. Those pixels come from a readable source texture, or
 * from grain noise when none is readable.
 */
using RenewKnife.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// 作業台に置く小物の一式。全部プロシージャル。
    /// </summary>
    static class BenchProps
    {
        // 修理台の上面の高さ。
        public const float RepairBoardTop = 0.0152f;

        /// <summary>
        /// 金槌の水平リーチ。
        /// </summary>
        public const float HammerReach = 0.17f;

        /// <summary>
        /// Top centre of the BenchBlock that RepairBoard builds. The block is 0.0016 thick and
        /// centred 0.0008 below this point, so it spans 0.0136 to 0.0152. Its top is therefore
        /// exactly RepairBoardTop, while the 0.014 board under it ends 0.0004 lower.
        /// </summary>
        public static readonly Vector3 RepairAnvilCenter = new Vector3(0.085f, RepairBoardTop, 0f);

        // ── 木 ──

        static Material WoodMat(string key, Color tint)
        {
            // Both wood variants share the procedural wood albedo and normal map and differ only
            // in key and tint. The normal map is set on whatever Shared returns, so every call for
            // a key sets it again.
            var m = BenchMaterials.Shared(key, tint, ProcTex.WoodAlbedo(), 0.32f, 0f);
            BenchMaterials.SetNormalMap(m, ProcTex.WoodNormal(), 0.6f);
            return m;
        }

        /// <summary>
        /// Plain wood with a white tint, so the albedo shows unchanged.
        /// </summary>
        public static Material Wood()     { return WoodMat("wood",     Color.white); }
        /// <summary>
        /// Same wood textures as Wood, darkened by a brownish multiply; used for the strop, parts
        /// tray and repair board.
        /// </summary>
        public static Material DarkWood() { return WoodMat("woodDark", new Color(0.62f, 0.52f, 0.45f)); }

        // ── 石 ──

        /// <summary>
        /// 石の塗り用ピクセル。読める石目テクスチャがあればその明度に石の色味を掛け、
        /// 無ければ粒状ノイズで作る。
        /// </summary>
        static Color32[] StonePixels(Color a, Color b, float scale, float grain,
                                     int seed, int w, int h)
        {
            // The texture must be non-null and readable. GetPixelBilinear needs CPU-side pixel
            // data, so an unreadable asset drops to the grain fallback rather than being sampled.
            var marble = ProcTex.StoneAlbedoLoaded();
            if (marble != null && marble.isReadable)
            {
                // One pixel per texel in row-major order (index y * w + x). The caller must pass
                // the same w and h to CreatePaintTexture.
                var pix = new Color32[w * h];
                // 石目の明度に石の色味を掛けてベース色を作る。
                var tint = Color.Lerp(a, b, 0.5f) * 1.6f;
                // Tint is the midpoint of a and b scaled by 1.6. For the river stone that is
                // (0.48, 0.46, 0.425) * 1.6 = (0.768, 0.736, 0.68), which is multiplied into every
                // sampled grey.
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        // Sampling at texel centres (+0.5). The v term simplifies to (y + 0.5) /
                        // w, so both axes step at the same rate and the marble grain is not
                        // stretched along the long side. For 128 x 256, v runs to about 2, and
                        // values above 1 follow the source texture's wrap mode.
                        var uv = new Vector2((x + 0.5f) / w, (y + 0.5f) / h * h / w);
                        // Bilinear lookup in normalised coordinates; only r, g and b are used
                        // below.
                        var c = marble.GetPixelBilinear(uv.x, uv.y);
                        c = new Color(c.r * tint.r, c.g * tint.g, c.b * tint.b);
                        // Alpha is forced to 1 whatever the source holds.
                        pix[y * w + x] = ProcTex.C32(c.r, c.g, c.b, 1f);
                    }
                return pix;
            }
            // Fallback when no readable marble exists: grain noise between a and b with the given
            // scale, grain amount and seed. A fixed seed gives the same pattern on every build.
            return ProcTex.GrainPixels(a, b, scale, grain, seed, w, h);
        }

        /// <summary>
        /// Egg-shaped hand stone that rests on the bench. The StonePad it fills through pad
        /// describes the rubbing surface for the sharpening code.
        /// </summary>
        public static GameObject RiverStone(Transform parent, out StonePad pad)
        {
            var root = ProcMesh.Empty("RiverStone", parent, Vector3.zero, Quaternion.identity);
            // The half extents are 0.85 of the pebble's first two size arguments (0.034 and
            // 0.064), and SurfaceLocal's height equals the third (0.026). Elliptic marks the pad
            // outline as an ellipse rather than a rectangle. Change these together with the Pebble
            // call.
            pad = new StonePad
            {
                Kind = StoneKind.RiverStone, Root = root.transform,
                HalfX = 0.0289f, HalfZ = 0.0544f, Elliptic = true,
                SurfaceLocal = new Vector3(0f, 0.026f, 0f),
                SlurryColor = new Color(0.30f, 0.28f, 0.26f),
            };
            // Dark-to-light grey stone at 128 x 256. The 1:2 texture shape roughly follows the
            // pebble's 0.034 : 0.064 footprint.
            var pix = StonePixels(new Color(0.38f, 0.37f, 0.35f), new Color(0.58f, 0.55f, 0.50f),
                                  5f, 0.25f, 71, 128, 256);
            // The pad builds the paintable texture from the pixels. Its 128 x 256 must match the
            // size used to make pix, or the array and texture disagree.
            var tex = pad.CreatePaintTexture(pix, 128, 256, "riverStonePaint");
            // Lit rather than Shared, with a white tint, so the painted texture shows as
            // generated.
            var pebbleMat = BenchMaterials.Lit(Color.white, tex, 0.38f, 0f);

            // 不整形の卵——円だと「回す」が円の中心を当てただけに見える。
            ProcMesh.Obj("Pebble", root.transform,
                         ProcMesh.Pebble(0.034f, 0.064f, 0.026f, 3), pebbleMat, Vector3.zero);
            // Only the root is returned; the pebble mesh is reached through pad.Root or the
            // hierarchy.
            return root;
        }

        /// <summary>
        /// 合わせ砥石。粗い(240)面を下、細かい(800)面を上に重ねる。
        /// </summary>
        public static GameObject DoubleStone(Transform parent,
                                             out StonePad fine, out StonePad coarse)
        {
            // Both pads share this one root, so moving or turning it moves both faces.
            var root = ProcMesh.Empty("DoubleStone", parent, Vector3.zero, Quaternion.identity);

            // 粗い方が下の面。
            coarse = new StonePad
            {
                Kind = StoneKind.Coarse240, Root = root.transform,
                HalfX = 0.0325f, HalfZ = 0.1f,
                SurfaceLocal = Vector3.zero,
                SurfaceIsBottom = true,
                SlurryColor = new Color(0.22f, 0.22f, 0.21f),
            };
            // Coarse side uses a darker grey, larger noise scale and heavier grain (9, 0.55) than
            // the fine side (6, 0.18).
            var coarsePix = StonePixels(new Color(0.24f, 0.25f, 0.25f),
                                        new Color(0.42f, 0.43f, 0.42f),
                                        9f, 0.55f, 5, 96, 288);
            // 96 x 288 matches the pixel array above. The 1:3 shape follows the 0.065 x 0.2 face.
            var coarseMat = BenchMaterials.Lit(Color.white,
                coarse.CreatePaintTexture(coarsePix, 96, 288, "stone240Paint"), 0.22f, 0f);
            // A 0.015-thick slab centred at 0.0075, so it occupies 0 to 0.015. The coarse pad's
            // SurfaceLocal of zero with SurfaceIsBottom marks the underside at height 0 as the
            // working face.
            ProcMesh.Obj("Side240", root.transform,
                         ProcMesh.Box(new Vector3(0.065f, 0.015f, 0.2f), true, 1f, Vector2.zero),
                         coarseMat, new Vector3(0f, 0.0075f, 0f));

            // 細かい方が上の面。
            fine = new StonePad
            {
                Kind = StoneKind.Fine800, Root = root.transform,
                HalfX = 0.0325f, HalfZ = 0.1f,
                SurfaceLocal = new Vector3(0f, 0.03f, 0f),
                SlurryColor = new Color(0.52f, 0.40f, 0.30f),
            };
            // Warm tan fine-side colours, with its own seed so the two faces' noise differs.
            var finePix = StonePixels(new Color(0.66f, 0.47f, 0.31f),
                                      new Color(0.78f, 0.6f, 0.42f),
                                      6f, 0.18f, 9, 96, 288);
            // The fine pixels and texture use the same 96 x 288 size as the coarse ones.
            var fineMat = BenchMaterials.Lit(Color.white,
                fine.CreatePaintTexture(finePix, 96, 288, "stone800Paint"), 0.30f, 0f);
            // Stacked on the coarse slab: centred at 0.0225 it spans 0.015 to 0.03, and the fine
            // pad's SurfaceLocal height 0.03 is this top face. Both pads' HalfX 0.0325 and HalfZ
            // 0.1 are half of the 0.065 x 0.2 box.
            ProcMesh.Obj("Side800", root.transform,
                         ProcMesh.Box(new Vector3(0.065f, 0.015f, 0.2f), true, 1f, Vector2.zero),
                         fineMat, new Vector3(0f, 0.0225f, 0f));
            // Both pads come back through out parameters; fine is assigned second.
            return root;
        }

        /// <summary>
        /// Leather strop on a wooden paddle. Its pad surface is the top of the leather strip.
        /// </summary>
        public static GameObject Strop(Transform parent, out StonePad pad)
        {
            // Uses the dark wood material for both wooden parts.
            var root = ProcMesh.Empty("Strop", parent, Vector3.zero, Quaternion.identity);
            var wood = DarkWood();

            // Paddle 0.018 thick centred at 0.009, so its top is at 0.018. The last vector offsets
            // the wood UVs so the paddle and handle show different parts of the grain.
            ProcMesh.Obj("Paddle", root.transform,
                         ProcMesh.Box(new Vector3(0.07f, 0.018f, 0.29f), false,
                                      ProcTex.WoodUvPerMetre, new Vector2(0.1f, 0.3f)),
                         wood, new Vector3(0f, 0.009f, 0f));
            // Handle runs from -0.24 to -0.14 along z and overlaps the paddle's -0.145 end by
            // 0.005. It is slightly thinner (0.016) and sits on the same floor.
            ProcMesh.Obj("Handle", root.transform,
                         ProcMesh.Box(new Vector3(0.034f, 0.016f, 0.1f), false,
                                      ProcTex.WoodUvPerMetre, new Vector2(0.4f, 0.6f)),
                         wood, new Vector3(0f, 0.008f, -0.19f));

            // HalfZ 0.135 is half the 0.27 leather length. HalfX 0.029 is just inside the
            // leather's 0.030 half width. SurfaceLocal height 0.022 is the leather top (see
            // Leather below).
            pad = new StonePad
            {
                Kind = StoneKind.Strop, Root = root.transform,
                HalfX = 0.029f, HalfZ = 0.135f,
                SurfaceLocal = new Vector3(0f, 0.022f, 0f),
                SlurryColor = new Color(0.20f, 0.17f, 0.15f),
            };
            // The same colour goes to the leather texture and to the noise fallback, so both paths
            // give a similar brown.
            var pix = LeatherPixels(ProcTex.Leather("leatherStrop", new Color(0.56f, 0.38f, 0.23f)),
                                    new Color(0.56f, 0.38f, 0.23f), 64, 288);
            // 64 x 288 must match the size passed to LeatherPixels.
            var leatherTex = pad.CreatePaintTexture(pix, 64, 288, "stropPaint");
            var leatherMat = BenchMaterials.Lit(Color.white, leatherTex, 0.35f, 0f);

            // Leather 0.004 thick centred at 0.020, spanning 0.018 to 0.022, directly on the
            // paddle top.
            ProcMesh.Obj("Leather", root.transform,
                         ProcMesh.Box(new Vector3(0.060f, 0.004f, 0.27f), true, 1f, Vector2.zero),
                         leatherMat, new Vector3(0f, 0.020f, 0f));
            return root;
        }

        /// <summary>革テクスチャから塗り用ピクセルを切り出す。読めなければ粒状ノイズで作る。</summary>
        static Color32[] LeatherPixels(Texture2D leather, Color baseCol, int w, int h)
        {
            // Same readable check as in StonePixels; GetPixelBilinear needs CPU-readable pixels.
            if (leather != null && leather.isReadable)
            {
                // Row-major, one entry per texel, sized to the paint texture the caller makes.
                var pix = new Color32[w * h];
                // u covers only 0 to 0.25 of the source across the 64 columns, while v covers the
                // whole height over 288 rows. A narrow strip of the texture thus fills the long,
                // thin strop face.
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // 革テクスチャを横倍率 0.25 で切り出す。
                        Color c = leather.GetPixelBilinear((x + 0.5f) / w * 0.25f,
                                                           (y + 0.5f) / h);
                        // Alpha is forced to 1.
                        pix[y * w + x] = ProcTex.C32(c.r, c.g, c.b, 1f);
                    }
                }
                return pix;
            }
            // Noise fallback spanning 0.85 to 1.1 times the base colour. For the strop base (0.56,
            // 0.38, 0.23) that runs from (0.476, 0.323, 0.196) to (0.616, 0.418, 0.253).
            return ProcTex.GrainPixels(baseCol * 0.85f, baseCol * 1.1f, 7f, 0.12f, 33, w, h);
        }

        /// <summary>
        /// A loose heap of seven flattened spheres sharing one grain-textured material.
        /// </summary>
        public static GameObject SteelWool(Transform parent)
        {
            var root = ProcMesh.Empty("SteelWool", parent, Vector3.zero, Quaternion.identity);
            // The same key, colours, scale, grain and seed appear in CleaningProxy's SteelWool
            // case. Keep both in step.
            var mat = BenchMaterials.Shared("steelWool", Color.white,
                ProcTex.Grain("steelWoolTex", new Color(0.35f, 0.35f, 0.36f),
                              new Color(0.72f, 0.72f, 0.74f), 18f, 0.9f, seed: 4),
                0.45f, 0.7f);
            // Fixed seed, so the tuft layout is identical every time the prop is built.
            var rng = new System.Random(5);
            for (int i = 0; i < 7; i++)
            {
                // Angle in radians over about a full turn. Multiplying by 57 below turns it into
                // roughly degrees (one radian is about 57.3), so each tuft is yawed to match its
                // direction.
                float a = (float)rng.NextDouble() * 6.28f;
                // Tuft centres fall within 0.025 of the root's axis.
                float r = (float)rng.NextDouble() * 0.025f;
                // Size s lies in 0.03 to 0.05.
                float s = 0.03f + (float)rng.NextDouble() * 0.02f;
                // Height s * 0.3 equals the half height of a unit sphere scaled to s * 0.6, so
                // each tuft's underside touches y = 0. For s = 0.04: centre at 0.012, half height
                // 0.012.
                var pos = new Vector3(Mathf.Cos(a) * r, s * 0.3f, Mathf.Sin(a) * r);
                ProcMesh.Prim(PrimitiveType.Sphere, "Tuft", root.transform, mat, pos,
                              Quaternion.Euler(0, a * 57f, 0),
                              new Vector3(s * 1.3f, s * 0.6f, s));
            }
            return root;
        }

        /// <summary>
        /// Two overlapping sheets and a narrow strip, each turned a little differently so they look
        /// dropped.
        /// </summary>
        public static GameObject Sandpaper(Transform parent)
        {
            var root = ProcMesh.Empty("Sandpaper", parent, Vector3.zero, Quaternion.identity);
            // Key and values match CleaningProxy's Sandpaper case.
            var grit = BenchMaterials.Shared("sandpaper", Color.white,
                ProcTex.Grain("sandpaperTex", new Color(0.42f, 0.22f, 0.16f),
                              new Color(0.62f, 0.38f, 0.28f), 30f, 1.2f, seed: 8),
                0.12f, 0f);
            // Paper-textured backing for the bottom sheet, so one side of the stack shows plain
            // paper rather than grit.
            var back = BenchMaterials.Shared("sandpaperBack", new Color(0.86f, 0.80f, 0.66f),
                ProcTex.Paper(), 0.15f, 0f);

            // 0.0008 thick centred at 0.0004, so it lies on y = 0.
            ProcMesh.Obj("SheetA", root.transform,
                         ProcMesh.Box(new Vector3(0.093f, 0.0008f, 0.115f), true, 1f, Vector2.zero),
                         back, new Vector3(0f, 0.0004f, 0f),
                         Quaternion.Euler(0, -8f, 0), true);
            // Centred at 0.0012, so it spans 0.0008 to 0.0016 and rests on SheetA.
            ProcMesh.Obj("SheetB", root.transform,
                         ProcMesh.Box(new Vector3(0.093f, 0.0008f, 0.115f), true, 1f, Vector2.zero),
                         grit, new Vector3(0.006f, 0.0012f, 0.004f),
                         Quaternion.Euler(0, 6f, 0), true);
            // Narrow 0.030 strip spanning 0.0018 to 0.0026, just above SheetB's 0.0016 top, and
            // turned 20 degrees.
            ProcMesh.Obj("Strip", root.transform,
                         ProcMesh.Box(new Vector3(0.093f, 0.0008f, 0.030f), true, 1f, Vector2.zero),
                         grit, new Vector3(-0.01f, 0.0022f, -0.03f),
                         Quaternion.Euler(0, 20f, 0), true);
            return root;
        }

        /// <summary>
        /// Glove built from spheres, capsules and a cylinder, all sharing one leather material.
        /// </summary>
        public static GameObject Glove(Transform parent)
        {
            var root = ProcMesh.Empty("Glove", parent, Vector3.zero, Quaternion.identity);
            // White tint, so the leather texture's own colour shows.
            var leather = BenchMaterials.Shared("gloveLeather", Color.white,
                ProcTex.Leather("leatherGlove", new Color(0.55f, 0.36f, 0.20f)), 0.30f, 0f);

            // Flattened sphere for the palm. Its z half length is 0.0475, which is where the
            // fingers begin.
            ProcMesh.Prim(PrimitiveType.Sphere, "Palm", root.transform, leather,
                          new Vector3(0f, 0.012f, 0f), Quaternion.identity,
                          new Vector3(0.085f, 0.024f, 0.095f));
            // fx holds each finger's sideways offset and fl its length scale; the two arrays are
            // indexed together and must stay four long.
            float[] fx = { -0.027f, -0.009f, 0.009f, 0.026f };
            float[] fl = { 0.026f, 0.029f, 0.027f, 0.021f };
            // Rotating 90 degrees about x lays each capsule along z. Unity's capsule is 2 units
            // tall, so a y scale of fl gives length 2 * fl. Centred at 0.045 + fl, a finger spans
            // 0.045 to 0.045 + 2 * fl, starting at the palm edge. The yaw (i - 1.5) * 4 fans the
            // fingers at -6, -2, 2 and 6 degrees.
            for (int i = 0; i < 4; i++)
                ProcMesh.Prim(PrimitiveType.Capsule, "Finger" + i, root.transform, leather,
                              new Vector3(fx[i], 0.010f, 0.045f + fl[i]),
                              Quaternion.Euler(90f, (i - 1.5f) * 4f, 0f),
                              new Vector3(0.019f, fl[i], 0.017f));
            // Thumb angled 50 degrees outward at the palm's side.
            ProcMesh.Prim(PrimitiveType.Capsule, "Thumb", root.transform, leather,
                          new Vector3(-0.055f, 0.010f, 0.012f), Quaternion.Euler(90f, -50f, 0f),
                          new Vector3(0.021f, 0.022f, 0.019f));
            // Cylinder laid along z. With Unity's 2-unit cylinder height and a 0.025 y scale it
            // spans z -0.085 to -0.035, overlapping the palm's back edge.
            ProcMesh.Prim(PrimitiveType.Cylinder, "Cuff", root.transform, leather,
                          new Vector3(0f, 0.014f, -0.060f), Quaternion.Euler(90f, 0f, 0f),
                          new Vector3(0.080f, 0.025f, 0.030f));
            return root;
        }

        /// <summary>
        /// Lathed glazed bowl with a flat disc of water inside.
        /// </summary>
        public static GameObject WaterBowl(Transform parent)
        {
            var root = ProcMesh.Empty("WaterBowl", parent, Vector3.zero, Quaternion.identity);
            // Profile points are (radius, height), running out along the floor, up the outer wall
            // to the rim at 0.042 to 0.043, then back down the inner wall to a floor at 0.008. The
            // 0.0001 radius at each end sits just off the axis.
            var profile = new Vector2[]
            {
                new Vector2(0.0001f, 0f), new Vector2(0.045f, 0f), new Vector2(0.058f, 0.012f),
                new Vector2(0.066f, 0.035f), new Vector2(0.068f, 0.042f),
                new Vector2(0.062f, 0.043f), new Vector2(0.058f, 0.032f),
                new Vector2(0.046f, 0.012f), new Vector2(0.0001f, 0.008f),
            };
            // No texture; only the colour and a high value distinguish the glaze.
            var glaze = BenchMaterials.Shared("bowlGlaze", new Color(0.36f, 0.46f, 0.52f),
                                              null, 0.82f);
            // 36 segments around the axis.
            ProcMesh.Obj("Bowl", root.transform, ProcMesh.Lathe(profile, 36, 1f),
                         glaze, Vector3.zero);
            // Water uses its own key and a higher value than the glaze.
            var water = BenchMaterials.Shared("water", new Color(0.16f, 0.22f, 0.24f),
                                              null, 0.97f);
            // The surface sits at 0.030 with a 0.057 radius. The inner wall passes radius 0.058 at
            // height 0.032, so the water edge meets the wall there.
            ProcMesh.Obj("Water", root.transform,
                         ProcMesh.Blob(0.057f, 0f, 1, 36), water,
                         new Vector3(0f, 0.030f, 0f), Quaternion.identity, false);
            return root;
        }

        /// <summary>
        /// Striped cloth material shared by the Rag prop and the Rag and Sand cleaning proxies.
        /// </summary>
        static Material RagMat()
        {
            return BenchMaterials.Shared("rag", Color.white,
                ProcTex.Cloth("ragTex", new Color(0.78f, 0.74f, 0.66f),
                              new Color(0.35f, 0.45f, 0.62f), stripes: true),
                0.10f, 0f);
        }

        /// <summary>
        /// Folded cloth with a smaller folded piece on top.
        /// </summary>
        public static GameObject Rag(Transform parent)
        {
            var root = ProcMesh.Empty("Rag", parent, Vector3.zero, Quaternion.identity);
            // One material for both layers.
            var fabric = RagMat();
            // The last argument of FoldedCloth differs between the two layers (2 and 7), so the
            // shapes do not repeat.
            ProcMesh.Obj("Cloth", root.transform,
                         ProcMesh.FoldedCloth(0.15f, 0.11f, 0.0016f, 2),
                         fabric, Vector3.zero);
            // Raised 0.0075 and turned 24 degrees so the top fold sits on the main cloth.
            ProcMesh.Obj("Fold", root.transform,
                         ProcMesh.FoldedCloth(0.085f, 0.06f, 0.0016f, 7),
                         fabric, new Vector3(0.01f, 0.0075f, 0.008f),
                         Quaternion.Euler(0, 24f, 0), true);
            return root;
        }

        // ── 工具 ──

        static Material ToolSteel()
        {
            // Plain grey with no texture, used for the hammer head and peen.
            return BenchMaterials.Shared("toolSteel", new Color(0.5f, 0.51f, 0.53f),
                                         null, 0.55f, 1f);
        }

        /// <summary>
        /// 金槌。木の柄と鋼の頭で、台の脇に横たえて置く。
        /// </summary>
        public static GameObject Hammer(Transform parent)
        {
            // The hammer lies on its side. The handle runs along -x from the root, and the head
            // stands upright at the far end.
            var root = ProcMesh.Empty("Hammer", parent, Vector3.zero, Quaternion.identity);
            var wood = Wood();
            var steel = ToolSteel();

            // Handle from x = 0 to -0.166 at height 0.022, radius 0.0055.
            ProcMesh.Stick("Handle", root.transform, wood,
                new Vector3(0f, 0.022f, 0f), new Vector3(-0.166f, 0.022f, 0f), 0.0055f);
            // Head axis is vertical at x = -0.170, the same figure as HammerReach. It runs from y
            // = 0 to 0.038, so its lowest point rests on the bench. Radius 0.0085 puts its near
            // face at -0.1615.
            ProcMesh.Stick("Head", root.transform, steel,
                new Vector3(-0.170f, 0f, 0f), new Vector3(-0.170f, 0.038f, 0f), 0.0085f);
            // Narrower peen continuing the head axis from 0.038 to 0.047.
            ProcMesh.Stick("Peen", root.transform, steel,
                new Vector3(-0.170f, 0.038f, 0f), new Vector3(-0.170f, 0.047f, 0f), 0.0055f);
            // Short dark disc from -0.1615 to -0.1595, starting at the head's near face where the
            // handle enters.
            ProcMesh.Stick("Wedge", root.transform,
                BenchMaterials.Shared("darkSteel", new Color(0.22f, 0.22f, 0.23f),
                                      null, 0.4f, 1f),
                new Vector3(-0.1615f, 0.022f, 0f), new Vector3(-0.1595f, 0.022f, 0f), 0.006f);
            return root;
        }

        /// <summary>潤滑油の缶。細い注ぎ口の先端を nozzleTip で返す。</summary>
        public static GameObject OilCan(Transform parent, out Transform nozzleTip)
        {
            // Lathed can body with a brass spout and a two-piece wire handle. The spout's far end
            // is also returned as an empty transform.
            var root = ProcMesh.Empty("OilCan", parent, Vector3.zero, Quaternion.identity);
            // Both materials are untextured; the colours and the two values set the tin and brass
            // looks.
            var tin = BenchMaterials.Shared("oilCanTin", new Color(0.20f, 0.36f, 0.24f),
                                            null, 0.55f, 0.45f);
            var brass = BenchMaterials.Shared("oilCanBrass", new Color(0.78f, 0.6f, 0.3f),
                                              null, 0.65f, 1f);
            // (radius, height) profile: flat base, 0.030 wall up to 0.026, shoulder narrowing to
            // 0.008 at the 0.040 top.
            var profile = new Vector2[]
            {
                new Vector2(0.0001f, 0f), new Vector2(0.028f, 0f), new Vector2(0.030f, 0.004f),
                new Vector2(0.030f, 0.026f), new Vector2(0.022f, 0.036f),
                new Vector2(0.008f, 0.040f), new Vector2(0.0001f, 0.040f),
            };
            // 28 segments around the axis.
            ProcMesh.Obj("Body", root.transform, ProcMesh.Lathe(profile, 28, 1f),
                         tin, Vector3.zero);
            // Single source for the spout end; the spout stick and the NozzleTip transform both
            // use it.
            var spoutEnd = new Vector3(0.078f, 0.088f, 0f);
            // Spout starts just off the axis near the top of the body (0.038) and rises to
            // spoutEnd.
            ProcMesh.Stick("Spout", root.transform, brass,
                new Vector3(0.004f, 0.038f, 0f), spoutEnd, 0.0024f);
            // Handle is two sticks meeting at (-0.042, 0.024), forming a bent loop on the side
            // opposite the spout.
            ProcMesh.Stick("HandleA", root.transform, tin,
                new Vector3(-0.024f, 0.012f, 0f), new Vector3(-0.042f, 0.024f, 0f), 0.0025f);
            ProcMesh.Stick("HandleB", root.transform, tin,
                new Vector3(-0.042f, 0.024f, 0f), new Vector3(-0.022f, 0.036f, 0f), 0.0025f);
            // The tip sits at the far end of the spout with identity
            // rotation. Its axes follow the can, not the spout's direction. Moving spoutEnd
            // moves both the spout end and the returned tip.
            var tip = ProcMesh.Empty("NozzleTip", root.transform, spoutEnd, Quaternion.identity);
            // Returned through out so a caller can find the tip without searching the hierarchy.
            nozzleTip = tip.transform;
            // The tip is a child of root, so it follows the can wherever the caller moves it.
            return root;
        }

        /// <summary>接着剤のチューブ。斜めに立てた細い口金付き。</summary>
        public static GameObject GlueTube(Transform parent)
        {
            // A small tube leaning in the x-y plane, built from sticks along one axis.
            var root = ProcMesh.Empty("GlueTube", parent, Vector3.zero, Quaternion.identity);
            var metal = BenchMaterials.Shared("glueTube", new Color(0.86f, 0.86f, 0.82f),
                                              null, 0.5f, 0.6f);
            var band = BenchMaterials.Shared("glueBand", new Color(0.18f, 0.32f, 0.62f),
                                             null, 0.4f, 0f);
            var brass = BenchMaterials.Shared("glueNozzle", new Color(0.92f, 0.9f, 0.84f),
                                              null, 0.3f, 0f);
            // Unit axis about 30.5 degrees from vertical toward +x (tan = 0.5 / 0.85). Every part
            // below is placed at a distance along it.
            var axial = new Vector3(0.5f, 0.85f, 0f).normalized;
            // Nozzle from 0 to 0.012 along the axis; its base is at the root.
            ProcMesh.Stick("Nozzle", root.transform, brass, Vector3.zero, axial * 0.012f, 0.0014f);
            // Shoulder from 0.011 to 0.016 overlaps the nozzle by 0.001, so no gap shows.
            ProcMesh.Stick("Shoulder", root.transform, metal, axial * 0.011f, axial * 0.016f, 0.0045f);
            // Main body from 0.016 to 0.058, radius 0.0075.
            ProcMesh.Stick("Body", root.transform, metal, axial * 0.016f, axial * 0.058f, 0.0075f);
            // Band radius 0.0077 is slightly larger than the body's 0.0075, so it covers the body
            // between 0.030 and 0.045.
            ProcMesh.Stick("Band", root.transform, band, axial * 0.030f, axial * 0.045f, 0.0077f);
            // Flat crimp at 0.061, beyond the body end at 0.058. FromToRotation turns the cube's
            // up to the tube axis, so its thin 0.005 side runs along the tube.
            ProcMesh.Prim(PrimitiveType.Cube, "Crimp", root.transform, metal,
                          axial * 0.061f,
                          Quaternion.FromToRotation(Vector3.up, axial),
                          new Vector3(0.017f, 0.005f, 0.003f));
            // Turns shadows off for every renderer under the root, including children ProcMesh
            // created.
            foreach (var r in root.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = ShadowCastingMode.Off;
            return root;
        }

        /// <summary>
        /// リベットの道具箱。蓋付きのブリキ箱・小さなリベット・チューブ2本。
        /// </summary>
        public static GameObject RivetKit(Transform parent)
        {
            // Lidded tin with four rivets and two tubes lying beside it.
            var root = ProcMesh.Empty("RivetKit", parent, Vector3.zero, Quaternion.identity);
            var tin = BenchMaterials.Shared("rivetTin", new Color(0.30f, 0.38f, 0.52f),
                                            null, 0.50f, 0.60f);
            // Same key and values as OilCan's brass.
            var brass = BenchMaterials.Shared("oilCanBrass", new Color(0.78f, 0.6f, 0.3f),
                                              null, 0.65f, 1f);
            // Box 0.016 tall centred at 0.008, resting on y = 0.
            ProcMesh.Obj("Tin", root.transform, ProcMesh.Box(new Vector3(0.070f, 0.016f, 0.045f)),
                         tin, new Vector3(0f, 0.008f, 0f));
            // Lid 0.003 thick centred at 0.0175 spans 0.016 to 0.019, on the box top. It is nudged
            // and turned 4 degrees to look set down loosely.
            ProcMesh.Obj("Lid", root.transform,
                         ProcMesh.Box(new Vector3(0.072f, 0.003f, 0.047f)), tin,
                         new Vector3(0.002f, 0.0175f, 0.001f), Quaternion.Euler(0f, 4f, 0f), true);
            // Four horizontal rivets, each 0.006 long along z. Each one steps 0.006 in x and 0.004
            // in z, from x 0.042, z -0.018..-0.012 to x 0.060, z -0.006..0. At height 0.0015 with
            // radius 0.0015 they touch the bench.
            for (int i = 0; i < 4; i++)
                ProcMesh.Stick("Rivet" + i, root.transform, brass,
                               new Vector3(0.042f + i * 0.006f, 0.0015f, -0.018f + i * 0.004f),
                               new Vector3(0.042f + i * 0.006f, 0.0015f, -0.012f + i * 0.004f),
                               0.0015f);
            // チューブは接着剤チューブと同じ材質で、横たえて置く。
            var tube = BenchMaterials.Shared("glueTube", new Color(0.86f, 0.86f, 0.82f),
                                             null, 0.5f, 0.6f);
            // Same key and values as GlueTube's band; keep them matched.
            var band = BenchMaterials.Shared("glueBand", new Color(0.18f, 0.32f, 0.62f),
                                             null, 0.4f, 0f);
            // Lying tube at height 0.0075 with radius 0.0072, so its underside is 0.0003 above the
            // bench.
            ProcMesh.Stick("TubeA", root.transform, tube,
                           new Vector3(-0.030f, 0.0075f, 0.032f),
                           new Vector3(0.025f, 0.0075f, 0.036f), 0.0072f);
            // Band radius 0.0074 is slightly above the tube's 0.0072 and follows TubeA's slight z
            // slope between its ends.
            ProcMesh.Stick("TubeABand", root.transform, band,
                           new Vector3(-0.012f, 0.0075f, 0.0333f),
                           new Vector3(0.004f, 0.0075f, 0.0345f), 0.0074f);
            // Second tube, angled the other way in z. It has no band.
            ProcMesh.Stick("TubeB", root.transform, tube,
                           new Vector3(-0.028f, 0.0075f, 0.050f),
                           new Vector3(0.027f, 0.0075f, 0.047f), 0.0072f);
            return root;
        }

        /// <summary>
        /// アルコールの瓶。色付きのガラス瓶＋赤いキャップ＋胴のラベル。
        /// </summary>
        public static GameObject SpiritBottle(Transform parent)
        {
            // Lathed glass bottle with a cylinder cap and a paper label band.
            var root = ProcMesh.Empty("SpiritBottle", parent, Vector3.zero, Quaternion.identity);
            // (radius, height) profile: 0.028 body to 0.09, shoulder to 0.112, neck of radius
            // 0.011 ending at 0.130.
            var profile = new Vector2[]
            {
                new Vector2(0.0001f, 0f), new Vector2(0.026f, 0f), new Vector2(0.028f, 0.006f),
                new Vector2(0.028f, 0.09f), new Vector2(0.016f, 0.112f),
                new Vector2(0.011f, 0.130f), new Vector2(0.0001f, 0.130f),
            };
            // Untextured tinted material with a high value.
            ProcMesh.Obj("Bottle", root.transform, ProcMesh.Lathe(profile, 28, 1f),
                         BenchMaterials.Shared("spiritGlass", new Color(0.40f, 0.30f, 0.62f),
                                               null, 0.92f), Vector3.zero);
            // Unity's cylinder is 2 units tall, so a 0.008 y scale gives 0.016. Centred at 0.137
            // it spans 0.129 to 0.145 and covers the neck top at 0.130. Its 0.012 radius is just
            // over the neck's 0.011.
            ProcMesh.Prim(PrimitiveType.Cylinder, "Cap", root.transform,
                          BenchMaterials.Shared("spiritCap", new Color(0.72f, 0.16f, 0.12f),
                                                null, 0.5f), new Vector3(0f, 0.137f, 0f),
                          Quaternion.identity, new Vector3(0.024f, 0.008f, 0.024f));
            // 胴に巻いたラベル。
            var labelProfile = new Vector2[]
            {
                new Vector2(0.0285f, 0.030f), new Vector2(0.0285f, 0.070f),
            };
            // A two-point profile lathed into an open band of radius 0.0285, just outside the
            // 0.028 body, from height 0.030 to 0.070.
            ProcMesh.Obj("Label", root.transform, ProcMesh.Lathe(labelProfile, 28, 1f),
                         BenchMaterials.Shared("spiritLabel", Color.white, ProcTex.Paper(),
                                               0.2f, 0f), Vector3.zero);
            // All parts are children of root and share its origin at the bottle base.
            return root;
        }

        /// <summary>
        /// やすり2本。鋼の刃と木の柄で、2本目は少し斜めに置く。
        /// </summary>
        public static GameObject Files(Transform parent)
        {
            // Two files, each under its own child root so it can be offset and skewed as a unit.
            var root = ProcMesh.Empty("Files", parent, Vector3.zero, Quaternion.identity);
            // Fine, high-scale grain stands in for the file teeth.
            var steel = BenchMaterials.Shared("fileSteel", Color.white,
                ProcTex.Grain("fileTeeth", new Color(0.22f, 0.22f, 0.23f),
                              new Color(0.48f, 0.48f, 0.50f), 60f, 1.6f, seed: 12),
                0.35f, 1f);
            var wood = Wood();

            // Index 0 gets z -0.013, no skew and 0.014 width. Index 1 gets z 0.013, a 9-degree yaw
            // and 0.009 width.
            for (int i = 0; i < 2; i++)
            {
                float z = (i == 0) ? -0.013f : 0.013f;
                float skew = (i == 0) ? 0f : 9f;
                // The offset and yaw sit on the child root, so the blade and handle below keep the
                // same local layout for both files.
                var fileRoot = ProcMesh.Empty("File" + i, root.transform,
                    new Vector3(0f, 0f, z), Quaternion.Euler(0, skew, 0));

                float width = (i == 0) ? 0.014f : 0.009f;
                // Blade 0.130 long centred at x 0.03, spanning -0.035 to 0.095. Centre height
                // 0.00175 is half its 0.0035 thickness, so it lies flat. The UV scale of 12 tiles
                // the grain densely.
                ProcMesh.Obj("Blade", fileRoot.transform,
                             ProcMesh.Box(new Vector3(0.130f, 0.0035f, width), false,
                                          12f, Vector2.zero),
                             steel, new Vector3(0.03f, 0.00175f, 0f));
                // Handle from -0.035, where the blade ends, to -0.100. Height 0.007 equals its
                // radius, so it rests on the bench.
                ProcMesh.Stick("Handle", fileRoot.transform, wood,
                               new Vector3(-0.035f, 0.007f, 0f),
                               new Vector3(-0.100f, 0.007f, 0f), 0.007f);
            }
            return root;
        }

        /// <summary>
        /// Dark wooden tray with four rims and a felt lining.
        /// </summary>
        public static GameObject PartsTray(Transform parent)
        {
            var root = ProcMesh.Empty("PartsTray", parent, Vector3.zero, Quaternion.identity);
            var wood = DarkWood();
            // Shared UV density; each box gets its own UV offset so the pieces show different
            // grain.
            float w = ProcTex.WoodUvPerMetre;
            // Base 0.004 thick, 0.110 x 0.075.
            ProcMesh.Obj("Bottom", root.transform,
                         ProcMesh.Box(new Vector3(0.110f, 0.004f, 0.075f), false, w, new Vector2(0.3f, 0.2f)),
                         wood, new Vector3(0f, 0.002f, 0f));
            // North and south rims at z ±0.035, 0.005 thick. Their outer faces at ±0.0375 line up
            // with the base edges.
            ProcMesh.Obj("RimN", root.transform,
                         ProcMesh.Box(new Vector3(0.110f, 0.012f, 0.005f), false, w, new Vector2(0.1f, 0.6f)),
                         wood, new Vector3(0f, 0.006f, 0.035f));
            ProcMesh.Obj("RimS", root.transform,
                         ProcMesh.Box(new Vector3(0.110f, 0.012f, 0.005f), false, w, new Vector2(0.5f, 0.1f)),
                         wood, new Vector3(0f, 0.006f, -0.035f));
            // East and west rims at x ±0.0525, outer faces at ±0.055, matching the base's 0.110
            // width. Their 0.065 length fits between the inner faces of the north and south rims
            // at ±0.0325.
            ProcMesh.Obj("RimE", root.transform,
                         ProcMesh.Box(new Vector3(0.005f, 0.012f, 0.065f), false, w, new Vector2(0.7f, 0.3f)),
                         wood, new Vector3(0.0525f, 0.006f, 0f));
            ProcMesh.Obj("RimW", root.transform,
                         ProcMesh.Box(new Vector3(0.005f, 0.012f, 0.065f), false, w, new Vector2(0.2f, 0.8f)),
                         wood, new Vector3(-0.0525f, 0.006f, 0f));
            // Felt grain is built at size 128. The low value fits cloth.
            var felt = BenchMaterials.Shared("trayFelt", Color.white,
                ProcTex.Grain("felt", new Color(0.12f, 0.24f, 0.19f),
                              new Color(0.18f, 0.32f, 0.25f), 12f, 0.5f, seed: 2, size: 128),
                0.05f, 0f);
            // Felt 0.001 thick centred at 0.0045, so it spans 0.004 to 0.005 on top of the base.
            ProcMesh.Obj("Felt", root.transform,
                         ProcMesh.Box(new Vector3(0.100f, 0.001f, 0.065f), false, 6f, Vector2.zero),
                         felt, new Vector3(0f, 0.0045f, 0f));
            return root;
        }

        public static GameObject RepairBoard(Transform parent)
        {
            // Board plus a thin steel block whose top is the repair point exposed through
            // RepairAnvilCenter.
            var root = ProcMesh.Empty("RepairBoard", parent, Vector3.zero, Quaternion.identity);
            // Board 0.014 thick centred at 0.007; its top is at 0.014, below RepairBoardTop.
            ProcMesh.Obj("Board", root.transform,
                         ProcMesh.Box(new Vector3(0.300f, 0.014f, 0.120f), false,
                                      ProcTex.WoodUvPerMetre, new Vector2(0.4f, 0.1f)),
                         DarkWood(), new Vector3(0f, 0.007f, 0f));
            var block = BenchMaterials.Shared("benchBlock", new Color(0.46f, 0.47f, 0.49f),
                                              null, 0.62f, 1f);
            // Placed from RepairAnvilCenter, so changing that constant or RepairBoardTop moves the
            // block with it. The 0.0008 drop is half the block's thickness and keeps the block's
            // top at the constant's height.
            ProcMesh.Obj("BenchBlock", root.transform,
                         ProcMesh.Box(new Vector3(0.070f, 0.0016f, 0.060f)), block,
                         new Vector3(RepairAnvilCenter.x, RepairAnvilCenter.y - 0.0008f, RepairAnvilCenter.z));
            return root;
        }

        public static GameObject SandDish(Transform parent)
        {
            // Lathed clay dish with a mound of sand inside.
            var root = ProcMesh.Empty("SandDish", parent, Vector3.zero, Quaternion.identity);
            // (radius, height) profile: outer wall to a 0.052 rim at 0.020, inner wall back to a
            // floor at about 0.005.
            var profile = new Vector2[]
            {
                new Vector2(0.0001f, 0f), new Vector2(0.040f, 0f), new Vector2(0.050f, 0.016f),
                new Vector2(0.052f, 0.020f), new Vector2(0.047f, 0.020f),
                new Vector2(0.040f, 0.006f), new Vector2(0.0001f, 0.005f),
            };
            // Same key and values as PlantPot's clay.
            var clay = BenchMaterials.Shared("clay", new Color(0.62f, 0.38f, 0.26f), null, 0.25f);
            ProcMesh.Obj("Dish", root.transform, ProcMesh.Lathe(profile, 28, 1f),
                         clay, Vector3.zero);
            // Same key and values as CleaningProxy's Sand case.
            var sand = BenchMaterials.Shared("sand", Color.white,
                ProcTex.Grain("sandTex", new Color(0.66f, 0.55f, 0.38f),
                              new Color(0.86f, 0.76f, 0.56f), 20f, 1.1f, seed: 6),
                0.08f, 0f);
            // Sand mound of radius 0.043 set at 0.005, the height of the dish's inner floor.
            ProcMesh.Obj("Sand", root.transform,
                         ProcMesh.Droplet(0.043f, 0.016f, 4), sand,
                         new Vector3(0f, 0.005f, 0f));
            return root;
        }

        public static GameObject Mug(Transform parent)
        {
            // Lathed mug with a tea surface and a handle made of six spheres.
            var root = ProcMesh.Empty("Mug", parent, Vector3.zero, Quaternion.identity);
            // (radius, height) profile: wall up to the 0.092 lip, inner wall down to a floor at
            // 0.060.
            var profile = new Vector2[]
            {
                new Vector2(0.0001f, 0f), new Vector2(0.037f, 0f), new Vector2(0.040f, 0.004f),
                new Vector2(0.041f, 0.09f), new Vector2(0.037f, 0.092f),
                new Vector2(0.035f, 0.085f), new Vector2(0.0001f, 0.060f),
            };
            var glaze = BenchMaterials.Shared("mugGlaze", new Color(0.82f, 0.36f, 0.22f),
                                              null, 0.75f);
            ProcMesh.Obj("Body", root.transform, ProcMesh.Lathe(profile, 32, 1f), glaze,
                         Vector3.zero);
            var tea = BenchMaterials.Shared("tea", new Color(0.25f, 0.12f, 0.05f),
                                            null, 0.95f);
            // Tea surface at 0.07, with radius 0.035 matching the inner wall's 0.035 radius near
            // the top.
            ProcMesh.Obj("Tea", root.transform, ProcMesh.Blob(0.035f, 0f, 2, 28), tea,
                         new Vector3(0f, 0.07f, 0f), Quaternion.identity, false);
            // i / 5 runs 0 to 1, so the six spheres span -80 to 80 degrees on an elliptical arc
            // (0.022 wide, 0.025 tall) centred at x 0.041, height 0.047. For i = 0: x = 0.041 +
            // cos(-80°) × 0.022 ≈ 0.0448, y = 0.047 − 0.985 × 0.025 ≈ 0.0224. Both ends lie near
            // the 0.041 wall; the middle reaches out to about 0.062.
            for (int i = 0; i < 6; i++)
            {
                float a = Mathf.Lerp(-80, 80, i / 5f) * Mathf.Deg2Rad;
                ProcMesh.Prim(PrimitiveType.Sphere, "Handle" + i, root.transform, glaze,
                              new Vector3(0.041f + Mathf.Cos(a) * 0.022f,
                                          0.047f + Mathf.Sin(a) * 0.025f, 0f),
                              Quaternion.identity, new Vector3(0.012f, 0.012f, 0.012f));
            }
            return root;
        }

        public static GameObject Notebook(Transform parent)
        {
            // A closed notebook (pages between two covers) with a pencil alongside.
            var root = ProcMesh.Empty("Notebook", parent, Vector3.zero, Quaternion.identity);
            // The grey leather texture is tinted green by the material colour.
            var cover = BenchMaterials.Shared("notebookCover", new Color(0.24f, 0.32f, 0.26f),
                                              ProcTex.Leather("leatherNotebook", new Color(0.6f, 0.6f, 0.6f)),
                                              0.25f, 0f);
            var paper = BenchMaterials.Shared("paperMat", Color.white, ProcTex.Paper(), 0.15f, 0f);
            // Pages 0.012 thick centred at 0.007, spanning 0.001 to 0.013, shifted 0.002 toward
            // +x.
            ProcMesh.Obj("Pages", root.transform,
                         ProcMesh.Box(new Vector3(0.140f, 0.012f, 0.200f), true, 1f, Vector2.zero),
                         paper, new Vector3(0.002f, 0.007f, 0f));
            // Top cover spans 0.013 to 0.015, just over the pages, and overhangs them by 0.003 at
            // the sides.
            ProcMesh.Obj("Cover", root.transform,
                         ProcMesh.Box(new Vector3(0.146f, 0.002f, 0.205f), true, 1f, Vector2.zero),
                         cover, new Vector3(0f, 0.014f, 0f));
            // Back cover spans 0 to 0.002, so the pages rest on it.
            ProcMesh.Obj("Back", root.transform,
                         ProcMesh.Box(new Vector3(0.146f, 0.002f, 0.205f), true, 1f, Vector2.zero),
                         cover, new Vector3(0f, 0.001f, 0f));
            var pencil = BenchMaterials.Shared("pencil", new Color(0.9f, 0.7f, 0.2f), null, 0.5f);
            // Cylinder turned onto z and yawed 12 degrees. A 0.085 y scale on Unity's 2-unit
            // cylinder gives a 0.17 length. Centre height 0.004 is just over its 0.0035 radius.
            ProcMesh.Prim(PrimitiveType.Cylinder, "Pencil", root.transform, pencil,
                          new Vector3(0.095f, 0.004f, 0f), Quaternion.Euler(90, 12f, 0),
                          new Vector3(0.007f, 0.085f, 0.007f));
            return root;
        }

        public static GameObject Crate(Transform parent)
        {
            // Open wooden crate made of five boards with a cloth pad inside.
            var root = ProcMesh.Empty("Crate", parent, Vector3.zero, Quaternion.identity);
            var wood = Wood();
            float w = ProcTex.WoodUvPerMetre;
            // Floor 0.010 thick centred at 0.005.
            ProcMesh.Obj("Bottom", root.transform,
                         ProcMesh.Box(new Vector3(0.200f, 0.010f, 0.140f), false, w, new Vector2(0.2f, 0.1f)),
                         wood, new Vector3(0f, 0.005f, 0f));
            // Front board is 0.060 tall, lower than the back and sides at 0.070.
            ProcMesh.Obj("Front", root.transform,
                         ProcMesh.Box(new Vector3(0.200f, 0.060f, 0.010f), false, w, new Vector2(0.3f, 0.5f)),
                         wood, new Vector3(0f, 0.030f, -0.065f));
            ProcMesh.Obj("Back", root.transform,
                         ProcMesh.Box(new Vector3(0.200f, 0.070f, 0.010f), false, w, new Vector2(0.5f, 0.2f)),
                         wood, new Vector3(0f, 0.035f, 0.065f));
            // Side boards at x ±0.095 fit between the front and back boards at z ±0.065.
            ProcMesh.Obj("Left", root.transform,
                         ProcMesh.Box(new Vector3(0.010f, 0.070f, 0.130f), false, w, new Vector2(0.7f, 0.4f)),
                         wood, new Vector3(-0.095f, 0.035f, 0f));
            ProcMesh.Obj("Right", root.transform,
                         ProcMesh.Box(new Vector3(0.010f, 0.070f, 0.130f), false, w, new Vector2(0.1f, 0.7f)),
                         wood, new Vector3(0.095f, 0.035f, 0f));
            // Its own key and colours, distinct from RagMat.
            var rag = BenchMaterials.Shared("ragDark", new Color(0.55f, 0.50f, 0.45f),
                ProcTex.Cloth("ragTex2", new Color(0.7f, 0.55f, 0.45f),
                              new Color(0.5f, 0.2f, 0.15f), stripes: true),
                0.10f, 0f);
            // Cloth pad placed on the crate floor top at 0.010.
            ProcMesh.Obj("Cloth", root.transform,
                         ProcMesh.ClothPad(0.170f, 0.110f, 0.030f, 11),
                         rag, new Vector3(0f, 0.010f, 0f));
            return root;
        }

        public static GameObject Jar(Transform parent, Color tint, float height)
        {
            // Lathed jar whose height comes from the caller. The neck starts narrowing at 0.8 ×
            // height and reaches the rim at 0.92 × height.
            var root = ProcMesh.Empty("Jar", parent, Vector3.zero, Quaternion.identity);
            var profile = new Vector2[]
            {
                new Vector2(0.0001f, 0f), new Vector2(0.030f, 0f), new Vector2(0.034f, 0.010f),
                new Vector2(0.034f, height * 0.8f), new Vector2(0.026f, height * 0.92f),
                new Vector2(0.026f, height), new Vector2(0.0001f, height),
            };
            // Lit rather than a keyed Shared material, so each call can take its own tint.
            var glass = BenchMaterials.Lit(tint, null, 0.92f, 0f);
            ProcMesh.Obj("Glass", root.transform, ProcMesh.Lathe(profile, 28, 1f),
                         glass, Vector3.zero);
            // The lid material is keyed and shared by every jar regardless of tint.
            var lid = BenchMaterials.Shared("jarLid", new Color(0.55f, 0.48f, 0.30f),
                                            null, 0.6f, 0.8f);
            // Unity's 2-unit cylinder with a 0.005 y scale is 0.010 tall. At height + 0.004 it
            // spans height - 0.001 to height + 0.009, over the rim. Its 0.028 radius is just over
            // the 0.026 neck.
            ProcMesh.Prim(PrimitiveType.Cylinder, "Lid", root.transform, lid,
                          new Vector3(0f, height + 0.004f, 0f), Quaternion.identity,
                          new Vector3(0.056f, 0.005f, 0.056f));
            return root;
        }

        public static GameObject PlantPot(Transform parent)
        {
            // Clay pot with nine leaves fanned from its rim centre.
            var root = ProcMesh.Empty("Plant", parent, Vector3.zero, Quaternion.identity);
            // (radius, height) profile widening to a 0.050 lip at 0.080, with the soil surface at
            // 0.070.
            var pot = new Vector2[]
            {
                new Vector2(0.0001f, 0f), new Vector2(0.035f, 0f), new Vector2(0.046f, 0.075f),
                new Vector2(0.050f, 0.080f), new Vector2(0.044f, 0.080f),
                new Vector2(0.0001f, 0.070f),
            };
            // Same clay key and values as SandDish.
            ProcMesh.Obj("Pot", root.transform, ProcMesh.Lathe(pot, 28, 1f),
                         BenchMaterials.Shared("clay", new Color(0.62f, 0.38f, 0.26f), null, 0.25f),
                         Vector3.zero);
            var leaf = BenchMaterials.Shared("leaf", new Color(0.24f, 0.45f, 0.20f), null, 0.45f);
            // Fixed seed keeps the leaf arrangement the same on every build.
            var rng = new System.Random(3);
            for (int i = 0; i < 9; i++)
            {
                // Nine even 40-degree steps around the pot, each pushed up to 20 degrees further
                // at random.
                float a = i / 9f * 360f + (float)rng.NextDouble() * 20f;
                // Each leaf leans 30 to 60 degrees from vertical.
                float tilt = 30f + (float)rng.NextDouble() * 30f;
                // The tilt is applied first and the yaw second, so each leaf leans outward in the
                // direction of its yaw.
                var rot = Quaternion.Euler(0f, a, 0f) * Quaternion.Euler(tilt, 0f, 0f);
                // The leaf centre sits 0.035 out along its tilted axis from (0, 0.075, 0). The
                // sphere's 0.030 half length (0.060 y scale) runs along that axis, so the leaf's
                // base starts 0.005 from that point.
                var pos = new Vector3(0f, 0.075f, 0f) + rot * new Vector3(0f, 0.035f, 0f);
                ProcMesh.Prim(PrimitiveType.Sphere, "Leaf" + i, root.transform, leaf,
                              pos, rot, new Vector3(0.022f, 0.060f, 0.006f));
            }
            return root;
        }

        public static GameObject OilBottle(Transform parent)
        {
            // A single lathed bottle with no cap.
            var root = ProcMesh.Empty("OilBottle", parent, Vector3.zero, Quaternion.identity);
            // (radius, height) profile: 0.026 body to 0.075, tapering to a 0.008 neck at 0.120.
            var profile = new Vector2[]
            {
                new Vector2(0.0001f, 0f), new Vector2(0.024f, 0f), new Vector2(0.026f, 0.006f),
                new Vector2(0.026f, 0.075f), new Vector2(0.012f, 0.095f),
                new Vector2(0.008f, 0.120f), new Vector2(0.0001f, 0.120f),
            };
            // 24 segments around the axis.
            ProcMesh.Obj("Bottle", root.transform, ProcMesh.Lathe(profile, 24, 1f),
                         BenchMaterials.Shared("oilGlass", new Color(0.45f, 0.32f, 0.08f),
                                               null, 0.9f), Vector3.zero);
            return root;
        }

        /// <summary>
        /// 手に持つ掃除道具の見た目。道具ごとに小物を組み、影は落とさない。
        /// </summary>
        public static GameObject CleaningProxy(CleaningTool tool, Transform parent)
        {
            // Root name includes the enum name. An enum value with no case below still gets this
            // empty root back.
            var root = ProcMesh.Empty("Tool_" + tool, parent, Vector3.zero, Quaternion.identity);
            var tf = root.transform;
            // -45 degrees about z. Most pieces below share it so the held tool reads as angled in
            // the hand.
            var canted = Quaternion.Euler(0, 0, -45f);

            switch (tool)
            {
                // Bristles sit closest to the root at z -0.007 and the head behind them at -0.019.
                // The handle reaches down and to the right of the head.
                case CleaningTool.WaterBrush:
                {
                    var handle = Wood();
                    var bristle = BenchMaterials.Shared("bristle", new Color(0.82f, 0.72f, 0.50f),
                                                        null, 0.2f);
                    ProcMesh.Prim(PrimitiveType.Cube, "Bristles", tf, bristle,
                                  new Vector3(0f, 0f, -0.007f), canted,
                                  new Vector3(0.030f, 0.018f, 0.014f));
                    ProcMesh.Prim(PrimitiveType.Cube, "Head", tf, handle,
                                  new Vector3(0f, 0f, -0.019f), canted,
                                  new Vector3(0.034f, 0.022f, 0.010f));
                    ProcMesh.Prim(PrimitiveType.Cylinder, "Handle", tf, handle,
                                  new Vector3(0.04f, -0.04f, -0.024f), canted,
                                  new Vector3(0.012f, 0.045f, 0.012f));
                    break;
                }
                // Rag, Sand and Spirit share the cloth pieces. Spirit and Sand then add their own
                // extra piece below.
                case CleaningTool.Rag:
                case CleaningTool.Sand:
                case CleaningTool.Spirit:
                {
                    // Spirit gets its own lilac material with a higher value. It reuses the
                    // "ragTex" texture key and colours from RagMat.
                    var cloth = tool == CleaningTool.Spirit
                        ? BenchMaterials.Shared("spiritRag", new Color(0.80f, 0.74f, 0.86f),
                            ProcTex.Cloth("ragTex", new Color(0.78f, 0.74f, 0.66f),
                                          new Color(0.35f, 0.45f, 0.62f), stripes: true),
                            0.45f, 0f)
                        : RagMat();
                    // The yaw is applied first, then -90 degrees about x. That turns the cloth's
                    // up face toward local -z, the side where the other pieces sit.
                    var lay = Quaternion.Euler(-90, 0, 0) * Quaternion.Euler(0, 30f, 0);
                    // Pad sits 0.0005 behind the root.
                    ProcMesh.Obj("Pad", tf, ProcMesh.FoldedCloth(0.045f, 0.036f, 0.0014f, 3),
                                 cloth, new Vector3(0f, 0f, -0.0005f), lay, false);
                    // A looser fold hangs down and to the right, tilted a further 60 degrees
                    // beyond the cant.
                    ProcMesh.Obj("Loose", tf, ProcMesh.FoldedCloth(0.050f, 0.030f, 0.0012f, 9),
                                 cloth, new Vector3(0.022f, -0.024f, -0.009f),
                                 canted * Quaternion.Euler(-60f, 0, 0), false);
                    // Capsule for bunched cloth, further down along the same diagonal.
                    ProcMesh.Prim(PrimitiveType.Capsule, "Bunch", tf, cloth,
                                  new Vector3(0.036f, -0.042f, -0.016f), canted,
                                  new Vector3(0.016f, 0.024f, 0.012f));
                    // A thin, flattened sphere just in front of the pad shows a wet patch.
                    if (tool == CleaningTool.Spirit)
                    {
                        var wet = BenchMaterials.Shared("spiritWet", new Color(0.45f, 0.36f, 0.62f),
                                                        null, 0.85f);
                        ProcMesh.Prim(PrimitiveType.Sphere, "WetSpot", tf, wet,
                                      new Vector3(-0.004f, 0.002f, -0.0078f), Quaternion.identity,
                                      new Vector3(0.022f, 0.018f, 0.0012f));
                    }
                    if (tool == CleaningTool.Sand)
                    {
                        // The key and values repeat SandDish's sand material. SteelWool and
                        // Sandpaper below likewise repeat the bench props' materials, so keep
                        // each pair the same.
                        var grit = BenchMaterials.Shared("sand", Color.white,
                            ProcTex.Grain("sandTex", new Color(0.66f, 0.55f, 0.38f),
                                          new Color(0.86f, 0.76f, 0.56f), 20f, 1.1f, seed: 6),
                            0.08f, 0f);
                        // A flattened sphere of sand on the cloth pad.
                        ProcMesh.Prim(PrimitiveType.Sphere, "SandCake", tf, grit,
                                      new Vector3(0f, 0f, -0.003f), Quaternion.identity,
                                      new Vector3(0.028f, 0.024f, 0.006f));
                    }
                    break;
                }
                // Two overlapping flattened spheres using the same material values as the
                // SteelWool prop.
                case CleaningTool.SteelWool:
                {
                    var wool = BenchMaterials.Shared("steelWool", Color.white,
                        ProcTex.Grain("steelWoolTex", new Color(0.35f, 0.35f, 0.36f),
                                      new Color(0.72f, 0.72f, 0.74f), 18f, 0.9f, seed: 4),
                        0.45f, 0.7f);
                    // PadA is the front lump, rolled 20 degrees; PadB sits behind and below,
                    // rolled the other way.
                    ProcMesh.Prim(PrimitiveType.Sphere, "PadA", tf, wool,
                                  new Vector3(0f, 0f, -0.010f), Quaternion.Euler(0, 0, 20f),
                                  new Vector3(0.036f, 0.028f, 0.020f));
                    ProcMesh.Prim(PrimitiveType.Sphere, "PadB", tf, wool,
                                  new Vector3(0.018f, -0.014f, -0.018f),
                                  Quaternion.Euler(0, 0, -30f), new Vector3(0.030f, 0.024f, 0.022f));
                    break;
                }
                // Same material key and values as the Sandpaper prop.
                case CleaningTool.Sandpaper:
                {
                    var grit = BenchMaterials.Shared("sandpaper", Color.white,
                        ProcTex.Grain("sandpaperTex", new Color(0.42f, 0.22f, 0.16f),
                                      new Color(0.62f, 0.38f, 0.28f), 30f, 1.2f, seed: 8),
                        0.12f, 0f);
                    // A flat sheet held on the diagonal.
                    ProcMesh.Prim(PrimitiveType.Cube, "Sheet", tf, grit,
                                  new Vector3(0.012f, -0.012f, -0.002f), canted,
                                  new Vector3(0.030f, 0.060f, 0.002f));
                    // A smaller flap folded back 70 degrees from the sheet, further down the
                    // diagonal.
                    ProcMesh.Prim(PrimitiveType.Cube, "Fold", tf, grit,
                                  new Vector3(0.025f, -0.025f, -0.012f),
                                  canted * Quaternion.Euler(70f, 0, 0),
                                  new Vector3(0.030f, 0.030f, 0.002f));
                    break;
                }
            }
            // Turns shadow casting off for every renderer the case made, whichever tool was
            // chosen.
            foreach (var r in root.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = ShadowCastingMode.Off;
            // The caller places and parents the returned root; it starts at the parent's origin.
            return root;
        }
    }
}
