/*
 * Models a whetstone surface that can be hit-tested and painted with slurry. Contains tests a
 * world point against the rectangle or ellipse in root-local space. Paint maps a world point to
 * texture coordinates and blends pixels toward the slurry colour by their accumulated wetness.
 * CreatePaintTexture must run first: until then Paint, ClearSlurry and Flush do nothing. Painting
 * only marks the texture dirty, and Flush uploads the pixels, at most once per 0.05 s of unscaled
 * time unless forced.
 */
using RenewKnife.Core;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>A whetstone: rectangular or elliptic surface plus a paintable slurry texture.</summary>
    public sealed class StonePad
    {
        public StoneKind Kind;
        public Transform Root;
        public float HalfX, HalfZ;   // surface half extents
        public Color SlurryColor = new Color(0.35f, 0.33f, 0.31f);

        /// <summary>Surface point in root-local space.</summary>
        public Vector3 SurfaceLocal;
        /// <summary>The surface faces down; the texture's v axis is flipped.</summary>
        public bool SurfaceIsBottom;

        private Texture2D tex;
        private Color32[] basePx, px;
        private float[] wet;
        private int w, h;
        /// <summary>
        /// Set by Paint and ClearSlurry, and cleared only when Flush actually uploads.
        /// </summary>
        private bool dirty;
        private float lastApply;

        public float TopWorldY => Root != null ? Root.TransformPoint(SurfaceLocal).y : 0f;
        public Vector3 CenterWorld => Root != null ? Root.TransformPoint(SurfaceLocal) : Vector3.zero;

        /// <summary>Elliptic surface instead of a rectangle.</summary>
        public bool Elliptic;

        /// <summary>
        /// The margin widens both half extents, and local y is ignored, so points above or below
        /// the surface still count. Elliptic example: HalfX 0.1, HalfZ 0.05 and local (0.06, y,
        /// 0.03) give 0.36 + 0.36 = 0.72, which is inside.
        /// </summary>
        public bool Contains(Vector3 world, float margin = 0f)
        {
            if (Root == null) return false;
            var local = Root.InverseTransformPoint(world);
            var mx = HalfX + margin;
            var mz = HalfZ + margin;
            if (Elliptic)
            {
                var nx = local.x / mx;
                var nz = local.z / mz;
                return nx * nx + nz * nz <= 1f;
            }
            return Mathf.Abs(local.x) <= mx && Mathf.Abs(local.z) <= mz;
        }

        public Texture2D CreatePaintTexture(Color32[] basePixels, int width, int height, string name)
        {
            w = width; h = height;
            basePx = basePixels;
            // The working copy is cloned so that painting never changes basePx, which every blend
            // starts from.
            px = (Color32[])basePixels.Clone();
            wet = new float[w * h];
            tex = new Texture2D(w, h, TextureFormat.RGBA32, false, false);
            tex.name = name;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.anisoLevel = 4;
            tex.SetPixels32(px);
            tex.Apply(false, false);
            return tex;
        }

        public Texture2D Texture => tex;

        public void Paint(Vector3 world, float radius, float amount)
        {
            if (tex == null || Root == null || amount <= 0f) return;
            var local = Root.InverseTransformPoint(world);
            // Local x in -HalfX..HalfX maps to u in 0..1; for example HalfX 0.1 and x 0.05 give u
            // 0.75.
            var u = local.x / (2f * HalfX) + 0.5f;
            var v = local.z / (2f * HalfZ) + 0.5f;
            if (SurfaceIsBottom) v = 1f - v;
            if (u < 0f || u > 1f || v < 0f || v > 1f) return;

            var cx = u * w;
            var cy = v * h;
            // The world radius becomes a pixel radius per axis, with a floor of 1 pixel; for
            // example radius 0.01, HalfX 0.1 and w 256 give 12.8 pixels.
            var radX = Mathf.Max(1f, radius / (2f * HalfX) * w);
            var radY = Mathf.Max(1f, radius / (2f * HalfZ) * h);
            var minX = Mathf.Max(0, (int)(cx - radX));
            var maxX = Mathf.Min(w - 1, (int)(cx + radX));
            var minY = Mathf.Max(0, (int)(cy - radY));
            var maxY = Mathf.Min(h - 1, (int)(cy + radY));
            var slurry = (Color32)SlurryColor;

            for (var y = minY; y <= maxY; y++)
            {
                var ny = (y + 0.5f - cy) / radY;
                for (var x = minX; x <= maxX; x++)
                {
                    var nx = (x + 0.5f - cx) / radX;
                    var r2 = nx * nx + ny * ny;
                    // r2 is the normalized elliptic distance; only pixels strictly inside the
                    // brush change, and the falloff is 1 - r2.
                    if (r2 >= 1f) continue;
                    var i = y * w + x;
                    var before = wet[i];
                    wet[i] = Mathf.Min(1f, wet[i] + amount * (1f - r2));
                    // Wetness saturates at 1, so repeated strokes on a soaked pixel skip the
                    // recolour.
                    if (wet[i] == before) continue;
                    // At full wetness the pixel keeps 20% of its base colour, and alpha is forced
                    // opaque.
                    var f = wet[i] * 0.8f;
                    var b = basePx[i];
                    px[i] = new Color32(
                        (byte)(b.r + (slurry.r - b.r) * f),
                        (byte)(b.g + (slurry.g - b.g) * f),
                        (byte)(b.b + (slurry.b - b.b) * f),
                        255);
                    dirty = true;
                }
            }
        }

        /// <summary>Restore the clean stone texture.</summary>
        public void ClearSlurry()
        {
            if (tex == null) return;
            System.Array.Copy(basePx, px, px.Length);
            System.Array.Clear(wet, 0, wet.Length);
            dirty = true;
            // Forcing bypasses the throttle, so the clean stone shows at once.
            Flush(true);
        }

        public void Flush(bool force)
        {
            if (!dirty || tex == null) return;
            // A throttled call leaves dirty set, so a later Flush still uploads the pending paint.
            if (!force && Time.unscaledTime - lastApply < 0.05f) return;
            lastApply = Time.unscaledTime;
            dirty = false;
            tex.SetPixels32(px);
            tex.Apply(false, false);
        }
    }
}
