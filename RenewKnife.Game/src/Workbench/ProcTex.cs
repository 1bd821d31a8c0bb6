/*
 * Builds and caches textures for a workbench scene by filling Color32 arrays pixel by pixel from
 * shared noise helpers (Fbm, Tiled, TileFbm, Hash01) and handing them to Make, which creates
 * RGBA32 Texture2D objects. Each getter first checks one shared string-keyed cache. Several
 * getters then try a texture from Resources and fall back to generating one. The result is stored
 * under its key, so later calls return the same object. Wood albedo and normal are generated
 * together and share the woodLoaded flag, which WoodUvPerMetre and WoodNormal read only after
 * calling WoodAlbedo.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>Procedural tileable textures for the craftsman workbench.
    /// All generation is pure (no Unity randomness) and cached once per process.</summary>
    internal static class ProcTex
    {
        /// <summary>
        /// Keys passed in by callers of Grain, Leather and Cloth share this map with fixed keys
        /// such as "wood" and "paper", so a caller key equal to one of those returns that texture
        /// instead.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Set only when the wood albedo comes from Resources, and never reset; it stays false when
        /// the wood is generated.
        /// </summary>
        private static bool woodLoaded;

        /// <summary>
        /// Sums octaves of Perlin noise, each at half the amplitude and 2.03 times the frequency of
        /// the last, and offsets each octave so they don't line up. Dividing by the total amplitude
        /// keeps the result in Perlin's range: with 3 octaves the weights are 0.5, 0.25 and 0.125,
        /// and norm is 0.875. With octaves of zero or less, both sums stay 0 and the result is 0/0,
        /// which is NaN.
        /// </summary>
        public static float Fbm(float x, float y, int octaves)
        {
            float sum = 0f, amp = 0.5f, freq = 1f, norm = 0f;
            for (int i = 0; i < octaves; i++)
            {
                sum += Mathf.PerlinNoise(x * freq + i * 17.13f, y * freq + i * 31.71f) * amp;
                norm += amp;
                amp *= 0.5f;
                freq *= 2.03f;
            }
            return sum / norm;
        }

        // Tileable fbm: blend of 4 translated taps across the unit square
        public static float TileFbm(float fx, float fy, float scale, int octaves, int seed)
        {
            // The seed shifts the sample window, so different seeds read different regions of the
            // same noise field.
            float offX = seed * 13.71f + 3.1f, offY = seed * 7.37f + 9.4f;
            float r = Tiled((u, v) => Fbm(u * scale + offX, v * scale + offY, octaves), fx, fy);
            // Stretches contrast around 0.5 by 1.35 and clamps: r = 0.8 gives 0.905, and r = 0.9
            // gives 1.04, which clamps to 1.
            return Mathf.Clamp01((r - 0.5f) * 1.35f + 0.5f);
        }

        // Blends four taps one period apart, so any noise field wraps at the edges. At fx = 1 the
        // result is the tap at fx - 1 = 0, the same point the first tap samples at fx = 0. The same
        // holds for fy, so this tiles for any scale.
        static float Tiled(System.Func<float, float, float> f, float fx, float fy)
        {
            // For example, at fx = 0.5 and fy = 0 the result is the average of f(0.5, 0) and
            // f(-0.5, 0).
            return Mathf.Lerp(Mathf.Lerp(f(fx, fy), f(fx - 1f, fy), fx),
                Mathf.Lerp(f(fx, fy - 1f), f(fx - 1f, fy - 1f), fx), fy);
        }

        /// <summary>
        /// Integer hash of a pixel cell and seed, computed in unchecked arithmetic so overflow
        /// wraps instead of throwing. The same inputs always give the same value, which is what
        /// makes the per-pixel specks repeatable.
        /// </summary>
        public static float Hash01(int x, int y, int seed)
        {
            unchecked
            {
                int h = x * 374761393 + y * 668265263 + seed * -2048144777;
                h = (h ^ (int)((uint)h >> 13)) * 1274126177;
                // Keeps the low 24 bits and divides by 2^24 - 1, so the result covers 0 to 1
                // inclusive.
                return ((uint)(h ^ (int)((uint)h >> 16)) & 0xFFFFFF) / 16777215f;
            }
        }

        /// <summary>
        /// Smoothstep between e0 and e1; e0 must differ from e1. Example: Smooth(0, 1, 0.25) gives
        /// t = 0.25 and a result of 0.0625 * 2.5 = 0.15625.
        /// </summary>
        public static float Smooth(float e0, float e1, float x)
        {
            float t = Mathf.Clamp01((x - e0) / (e1 - e0));
            return t * t * (3f - 2f * t);
        }

        /// <summary>
        /// Clamps each channel to [0, 1] and adds 0.5 before truncating, so the value rounds to the
        /// nearest byte: 0.5 becomes 128. Alpha defaults to opaque.
        /// </summary>
        public static Color32 C32(float r, float g, float b, float a = 1f)
        {
            return new Color32((byte)(Mathf.Clamp01(r) * 255f + 0.5f),
                               (byte)(Mathf.Clamp01(g) * 255f + 0.5f),
                               (byte)(Mathf.Clamp01(b) * 255f + 0.5f),
                               (byte)(Mathf.Clamp01(a) * 255f + 0.5f));
        }

        /// <summary>
        /// px must hold w * h pixels, row by row from y = 0. Setting linear skips sRGB decoding,
        /// which is why the normal maps pass true. Apply uploads the pixels, and when readable is
        /// false it also releases the CPU copy, so pixels can't be read back afterwards.
        /// </summary>
        public static Texture2D Make(int w, int h, Color32[] px, bool linear, bool mips, TextureWrapMode wrap, bool readable, string name)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, mips, linear);
            t.name = name;
            t.wrapMode = wrap;
            t.filterMode = mips ? FilterMode.Trilinear : FilterMode.Bilinear;
            t.anisoLevel = 4;
            t.SetPixels32(px);
            t.Apply(mips, !readable);
            return t;
        }

        private static bool Cached(string key, out Texture2D t)
        {
            // Unity's overloaded != treats a destroyed texture as null, so a destroyed entry
            // counts as a miss and the caller rebuilds and overwrites it.
            if (cache.TryGetValue(key, out t) && t != null)
                return true;
            t = null;
            return false;
        }

        /// <summary>Tangent-space normal map from a height field (tangent-Z convention).</summary>
        public static Texture2D NormalFromHeight(float[] hgt, int w, int h, float strength, TextureWrapMode wrap, string name)
        {
            // Central differences of the height field give the slope at each pixel, and strength
            // scales it. A flat area gives (0, 0, 1), stored as (128, 128, 255).
            var px = new Color32[w * h];
            // This one flag controls wrapping on both axes. With Repeat, edge pixels take their
            // neighbours from the opposite side; otherwise the edge pixel is reused.
            bool wrapX = wrap == TextureWrapMode.Repeat;
            for (int y = 0; y < h; y++)
            {
                int ym = y > 0 ? y - 1 : (wrapX ? h - 1 : 0);
                int yp = y < h - 1 ? y + 1 : (wrapX ? 0 : h - 1);
                for (int x = 0; x < w; x++)
                {
                    int xm = x > 0 ? x - 1 : (wrapX ? w - 1 : 0);
                    int xp = x < w - 1 ? x + 1 : (wrapX ? 0 : w - 1);
                    // The lower neighbour minus the higher one, so height rising toward +x or +y
                    // tilts the normal toward -x or -y.
                    float dx = (hgt[y * w + xm] - hgt[y * w + xp]) * strength;
                    float dy = (hgt[ym * w + x] - hgt[yp * w + x]) * strength;
                    Vector3 n = new Vector3(dx, dy, 1f).normalized;
                    px[y * w + x] = C32(n.x * 0.5f + 0.5f, n.y * 0.5f + 0.5f, n.z * 0.5f + 0.5f);
                }
            }
            return Make(w, h, px, true, true, wrap, false, name);
        }

        /// <summary>UV tiling units per metre on wood: prefers the photo texture
        /// from Resources (0.625 m tile), falls back to the procedural
        /// wood (1.4 m tile). Always resolves the albedo load so the value is stable.</summary>
        public static float WoodUvPerMetre
        {
            get
            {
                // WoodAlbedo runs first so woodLoaded reflects the load result. Loaded wood gives
                // 1 / 0.625 = 1.6 units per metre, and generated wood gives about 0.714.
                WoodAlbedo();
                return woodLoaded ? (1f / 0.625f) : (1f / 1.4f);
            }
        }

        public static Texture2D WoodAlbedo()
        {
            Texture2D t;
            if (Cached("wood", out t)) return t;
            t = Resources.Load<Texture2D>("Textures/wood_albedo");
            if (t != null)
            {
                woodLoaded = true;
                cache["wood"] = t;
                return t;
            }
            // GenerateWood fills both "wood" and "woodN", so the lookup that follows always finds
            // the albedo.
            GenerateWood();
            return cache["wood"];
        }

        public static Texture2D WoodNormal()
        {
            Texture2D n;
            if (Cached("woodN", out n)) return n;
            n = Resources.Load<Texture2D>("Textures/wood_normal");
            if (n != null)
            {
                cache["woodN"] = n;
                return n;
            }
            // If the albedo has to be generated, this call also writes the generated normal under
            // "woodN", which the lookup below then returns.
            WoodAlbedo();
            if (woodLoaded) return null; // loaded albedo has no matching normal
            Cached("woodN", out n);
            return n;
        }

        private static void GenerateWood()
        {
            // Each of the 524,288 pixels samples five tiled noise functions at four taps each, so
            // this is the costliest generator in the set.
            int w = 1024, h = 512;
            var px = new Color32[w * h];
            var height = new float[w * h];
            Color pale = new Color(0.74f, 0.55f, 0.36f);
            Color dark = new Color(0.47f, 0.30f, 0.17f);
            for (int y = 0; y < h; y++)
            {
                float fy = y / (float)h;
                for (int x = 0; x < w; x++)
                {
                    float fx = x / (float)w;
                    // Every noise is tiled, and 28 rings fit the height, so the texture repeats
                    // without seams.
                    float warp = Tiled((u, v) => Fbm(u * 3f, v * 5f, 3), fx, fy);
                    // |sin(k * PI)| repeats once per unit of k, so fy * 28 draws 28 rings over the
                    // height. The two noise terms bend the rings.
                    float rings = Mathf.Abs(Mathf.Sin((fy * 28f + warp * 5.5f
                        + Tiled((u, v) => Mathf.PerlinNoise(u * 1.3f + 4f, v * 2.1f), fx, fy) * 3.0f) * Mathf.PI));
                    // Cubing narrows the dark peaks: 0.5 drops to 0.125 while 1 stays at 1.
                    rings = rings * rings * rings;
                    // Frequencies much higher in v than in u vary the noise quickly along y,
                    // giving streaks that run along x.
                    float fine = Tiled((u, v) => Mathf.PerlinNoise(u * 6f, v * 330f) * 0.6f
                               + Mathf.PerlinNoise(u * 25f + 7f, v * 900f) * 0.4f, fx, fy);
                    float patch = Tiled((u, v) => Mathf.PerlinNoise(u * 2.5f + 11f, v * 2.5f + 5f), fx, fy);
                    // A higher v leans toward the dark colour. Rings, fine streaks and large
                    // patches add together, and 0.08 shifts everything slightly darker.
                    float v = Mathf.Clamp01(rings * 0.45f + fine * 0.35f + (patch - 0.5f) * 0.45f + 0.08f);
                    Color c = Color.Lerp(pale, dark, v);
                    int idx = y * w + x;
                    px[idx] = C32(c.r, c.g, c.b);
                    // Height drops at rings and streaks, so the normal map shows them as grooves.
                    height[idx] = 1f - rings * 0.55f - fine * 0.45f;
                }
            }
            cache["wood"] = Make(w, h, px, false, true, TextureWrapMode.Repeat, false, "wood_albedo_gen");
            cache["woodN"] = NormalFromHeight(height, w, h, 2.2f, TextureWrapMode.Repeat, "wood_normal_gen");
        }

        /// <summary>Fine two-tone ground grain.</summary>
        public static Texture2D Grain(string key, Color a, Color b, float scale, float grain, int seed, int size = 256)
        {
            Texture2D t;
            if (Cached(key, out t)) return t;
            // The texture is square, and the key is also used as the texture name.
            var px = GrainPixels(a, b, scale, grain, seed, size, size);
            t = Make(size, size, px, false, true, TextureWrapMode.Repeat, false, key);
            cache[key] = t;
            return t;
        }

        public static Color32[] GrainPixels(Color a, Color b, float scale, float grain, int seed, int w, int h)
        {
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                float fy = y / (float)h;
                for (int x = 0; x < w; x++)
                {
                    float n = TileFbm(x / (float)w, fy, scale, 4, seed);
                    float m = Hash01(x, y, seed) - 0.5f;
                    // Fbm is stretched by 1.15 and lowered by 0.08. Per-pixel hash noise of up to
                    // ±0.5 * grain is then added before clamping to the blend factor.
                    float v = Mathf.Clamp01(n * 1.15f - 0.08f + m * grain);
                    Color c = Color.Lerp(a, b, v);
                    px[y * w + x] = C32(c.r, c.g, c.b);
                }
            }
            return px;
        }

        /// <summary>Loaded stone albedo, or null when none is shipped.</summary>
        public static Texture2D StoneAlbedoLoaded()
        {
            Texture2D t;
            if (Cached("stoneLoaded", out t)) return t;
            t = Resources.Load<Texture2D>("Textures/stone_albedo");
            // A failed load is not cached, so each call while no stone texture exists tries
            // Resources.Load again.
            if (t != null) cache["stoneLoaded"] = t;
            return t;
        }

        public static Texture2D Leather(string key, Color baseCol)
        {
            Texture2D t;
            if (Cached(key, out t)) return t;
            // Prefer the shipped photo texture; otherwise generate one.
            t = Resources.Load<Texture2D>("Textures/leather_albedo");
            // The loaded photo ignores baseCol, and the same asset is cached under every key it is
            // requested with.
            if (t != null) { cache[key] = t; return t; }
            int s = 256;
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
            {
                float fy = y / (float)s;
                for (int x = 0; x < s; x++)
                {
                    float fx = x / (float)s;
                    float g = TileFbm(fx, fy, 6f, 4, 21);
                    float ridge = TileFbm(fx, fy, 14f, 2, 5);
                    // Folds the noise so that values near 0.5 become 1 and the extremes become 0.
                    ridge = 1f - Mathf.Abs(ridge - 0.5f) * 2f;
                    // The eighth power keeps only a thin band near 0.5, which gives narrow
                    // creases: a folded value of 0.9 drops to about 0.43.
                    ridge = Mathf.Pow(ridge, 8f);
                    // Roughly 7% of pixels have a hash above 0.93, and each of these is darkened
                    // by 0.12.
                    float speck = Hash01(x, y, 77) > 0.93f ? 0.12f : 0f;
                    float v = (g - 0.5f) * 0.35f - ridge * 0.18f - speck;
                    // v scales the base colour, so a negative v darkens it and a positive v
                    // brightens it, before clamping.
                    px[y * s + x] = C32(baseCol.r * (1f + v), baseCol.g * (1f + v), baseCol.b * (1f + v));
                }
            }
            t = Make(s, s, px, false, true, TextureWrapMode.Repeat, false, key);
            cache[key] = t;
            return t;
        }

        public static Texture2D Plaster()
        {
            Texture2D t;
            if (Cached("plaster", out t)) return t;
            int s = 256;
            Color pale = new Color(0.80f, 0.73f, 0.62f);
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
            {
                float fy = y / (float)s;
                for (int x = 0; x < s; x++)
                {
                    float n = TileFbm(x / (float)s, fy, 3f, 4, 3);
                    float m = Hash01(x, y, 9) - 0.5f;
                    float v = (n - 0.5f) * 0.18f + m * 0.05f;
                    // The blue channel varies 1.1 times as much as red and green.
                    px[y * s + x] = C32(pale.r * (1f + v), pale.g * (1f + v), pale.b * (1f + v * 1.1f));
                }
            }
            t = Make(s, s, px, false, true, TextureWrapMode.Repeat, false, "plaster");
            cache["plaster"] = t;
            return t;
        }

        /// <summary>Plain fabric with subtle weave; optional stripes band.</summary>
        public static Texture2D Cloth(string key, Color baseCol, Color stripe, bool stripes)
        {
            Texture2D t;
            if (Cached(key, out t)) return t;
            int s = 256;
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
            {
                float fy = y / (float)s;
                for (int x = 0; x < s; x++)
                {
                    float fx = x / (float)s;
                    // A checkerboard of 2×2 pixel cells. Because 256 is a multiple of 4, it tiles.
                    float weave = ((x >> 1) + (y >> 1)) % 2 == 0 ? 0.05f : -0.05f;
                    float mid = TileFbm(fx, fy, 4f, 3, 41);
                    float v = (mid - 0.5f) * 0.25f;
                    Color c = baseCol;
                    if (stripes)
                    {
                        // There are four repeats across the texture. Vertical stripes cover 10% of
                        // each repeat, and the horizontal bands below cover 6% and blend over the
                        // vertical stripes where they cross.
                        float band = Mathf.Repeat(fx * 4f, 1f);
                        if (band > 0.12f && band < 0.22f)
                            c = Color.Lerp(baseCol, stripe, 0.75f);
                        float bandY = Mathf.Repeat(fy * 4f, 1f);
                        if (bandY > 0.12f && bandY < 0.18f)
                            c = Color.Lerp(c, stripe, 0.5f);
                    }
                    float k = 1f + weave + v;
                    px[y * s + x] = C32(c.r * k, c.g * k, c.b * k);
                }
            }
            t = Make(s, s, px, false, true, TextureWrapMode.Repeat, false, key);
            cache[key] = t;
            return t;
        }

        public static Texture2D Paper()
        {
            Texture2D t;
            if (Cached("paper", out t)) return t;
            int s = 256;
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
            {
                float fy = y / (float)s;
                for (int x = 0; x < s; x++)
                {
                    // Low-contrast fibre noise plus per-pixel speckle, both added equally to a
                    // warm near-white.
                    float fine = (TileFbm(x / (float)s, fy, 24f, 2, 13) - 0.5f) * 0.06f
                               + (Hash01(x, y, 3) - 0.5f) * 0.025f;
                    px[y * s + x] = C32(0.95f + fine, 0.94f + fine, 0.90f + fine);
                }
            }
            t = Make(s, s, px, false, true, TextureWrapMode.Repeat, false, "paper");
            cache["paper"] = t;
            return t;
        }

        public static Texture2D Sky()
        {
            Texture2D t;
            if (Cached("sky", out t)) return t;
            int w = 128, h = 128;
            var px = new Color32[w * h];
            Color blue = new Color(0.62f, 0.78f, 0.95f);
            Color haze = new Color(0.95f, 0.93f, 0.86f);
            Color hill = new Color(0.20f, 0.30f, 0.18f);
            for (int y = 0; y < h; y++)
            {
                // Dividing by h - 1 makes the top row reach exactly 1. The sky does not tile,
                // which is why it uses Clamp wrapping.
                float fy = y / (float)(h - 1);
                for (int x = 0; x < w; x++)
                {
                    float fx = x / (float)(w - 1);
                    Color c = Color.Lerp(haze, blue, Mathf.Pow(fy, 0.7f));
                    // The horizon height varies with x between 0.22 and 0.40. Hills fill the rows
                    // where fy is below it, which are the rows nearest row 0.
                    float horizon = 0.22f + Fbm(fx * 6f, 3.3f, 4) * 0.18f;
                    if (fy < horizon)
                    {
                        // The hill blend ramps from 0 to 1 over 1/40 = 0.025 of the height below
                        // the horizon, which softens the edge.
                        float m = Mathf.Clamp01((horizon - fy) * 40f);
                        Color hc = hill * (0.85f + Fbm(fx * 30f, fy * 30f, 2) * 0.3f);
                        c = Color.Lerp(c, hc, m);
                    }
                    px[y * w + x] = C32(c.r, c.g, c.b);
                }
            }
            t = Make(w, h, px, false, true, TextureWrapMode.Clamp, false, "sky");
            cache["sky"] = t;
            return t;
        }

        /// <summary>Tomato cross-section: ruby flesh, cream seed cavities, pale center.</summary>
        public static Texture2D TomatoFlesh()
        {
            Texture2D t;
            if (Cached("tomatoFlesh", out t)) return t;
            int s = 128;
            var px = new Color32[s * s];
            Color skin = new Color(0.80f, 0.12f, 0.07f);
            Color flesh = new Color(0.93f, 0.42f, 0.22f);
            Color pale = new Color(0.95f, 0.62f, 0.48f);
            Color cream = new Color(0.95f, 0.85f, 0.55f);
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    // Maps pixel centres to [-1, 1], so r is the distance from the centre in
                    // half-widths.
                    float dx = (x + 0.5f) / s * 2f - 1f;
                    float dy = (y + 0.5f) / s * 2f - 1f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    float ang = Mathf.Atan2(dy, dx);
                    Color c = skin;
                    // cos(4 * angle) has four lobes. Excluding values of -0.35 and below leaves
                    // narrow skin-coloured walls between the flesh wedges.
                    float wedge = Mathf.Cos(ang * 4f);
                    if (r < 0.78f && r > 0.22f && wedge > -0.35f)
                    {
                        c = flesh;
                        // seed cavities: clusters between the wedges
                        float band = Mathf.Repeat(r * 9f + ang * 1.3f, 1f);
                        // About 18% of pixels have a hash above 0.82, and they become seeds where
                        // the spiral band is in its first 35%.
                        if (Hash01(x, y, 5) > 0.82f && band < 0.35f) c = cream;
                    }
                    if (r < 0.2f) c = pale;
                    // The rim beyond 0.94 is darkened, and this also covers the corners, where r
                    // exceeds 1.
                    if (r > 0.94f) c *= 0.85f;
                    float n = (Hash01(x, y, 8) - 0.5f) * 0.06f;
                    px[y * s + x] = C32(c.r + n, c.g + n, c.b + n);
                }
            }
            t = Make(s, s, px, false, true, TextureWrapMode.Clamp, false, "tomatoFlesh");
            cache["tomatoFlesh"] = t;
            return t;
        }

        /// <summary>Soft white circle with a faint sparkle cross.</summary>
        public static Texture2D Dot()
        {
            Texture2D t;
            if (Cached("dot", out t)) return t;
            int s = 32;
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    float fx = (x + 0.5f) / s * 2f - 1f;
                    float fy = (y + 0.5f) / s * 2f - 1f;
                    float d = Mathf.Sqrt(fx * fx + fy * fy);
                    // Alpha falls from 1 at the centre to 0 at radius 1, and squaring it makes the
                    // falloff steeper.
                    float a = Mathf.Clamp01(1f - d);
                    a *= a;
                    // Two thin bars, 1/12 wide and 1/1.2 long, one along each axis. At the centre
                    // both count, so alpha clamps to 1.
                    float spark = Mathf.Clamp01(1f - Mathf.Abs(fx) * 12f) * Mathf.Clamp01(1f - Mathf.Abs(fy) * 1.2f)
                                + Mathf.Clamp01(1f - Mathf.Abs(fy) * 12f) * Mathf.Clamp01(1f - Mathf.Abs(fx) * 1.2f);
                    a = Mathf.Clamp01(a + spark * 0.6f);
                    px[y * s + x] = C32(1f, 1f, 1f, a);
                }
            }
            t = Make(s, s, px, false, true, TextureWrapMode.Clamp, false, "dot");
            cache["dot"] = t;
            return t;
        }
    }
}
