/*
 * Builds procedural hand meshes: phalanx tubes, a palm lofted from superellipse rings, nail plates
 * and small spheres. Phalanx and Palm both lay vertices out as rows of seg+1 columns around the z
 * axis. The extra column repeats angle 0 so the U coordinate can run from 0 to 1. RingTriangles
 * stitches adjacent rows together. After RecalculateNormals, WeldSeam averages the normals of the
 * duplicated column, and the end normals are then overridden with fixed ±z directions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// 手模型共用的程序几何：指节（带指根圆头与指尖收口的管体，背侧可隆起）、
    /// 掌部（超椭圆截面环放样，含骨节与掌面肌肉起伏）、指甲板与小球。
    /// </summary>
    internal static class HandMeshes
    {
        private const float TwoPi = Mathf.PI * 2f;
        /// <summary>
        /// Z is the position along the hand, HalfW is the x half-width, Top and Bottom are the
        /// heights of the upper (cos &gt; 0) and lower halves measured from YCenter, and Exp is the
        /// superellipse exponent.
        /// </summary>
        public struct Ring   // 掌部截面环（米）
        {
            public float Z, HalfW, Top, Bottom, YCenter, Exp;
            public Ring(float z, float halfW, float top, float bottom, float yCenter, float exp)
            {
                Z = z; HalfW = halfW; Top = top; Bottom = bottom; YCenter = yCenter; Exp = exp;
            }
        }

        /// <summary>
        /// The tube runs along +z from 0 to length, with radius going from r0 to r1. flat scales y,
        /// knuckleBulge swells the back near the base, capLen sets each end cap's depth relative to
        /// its radius, and v0 to v1 is the V range spread over the whole z extent.
        /// </summary>
        public static Mesh Phalanx(float length, float r0, float r1, float flat,
            float knuckleBulge, float capLen, float v0, float v1, int seg = 14)
        {
            const int steps = 6;
            List<float> z = new List<float>();
            List<float> h = new List<float>();
            List<float> bump = new List<float>();
            // i=0 gives an apex of radius 0 at z = -r0*capLen. The body's j=0 row then supplies
            // the full r0 at z=0.
            for (int i = 0; i < 4; i++)   // 指根圆头
            {
                float e = i / 4f * Mathf.PI * 0.5f;
                z.Add(-r0 * capLen * Mathf.Cos(e));
                h.Add(r0 * Mathf.Sin(e));
                bump.Add(1f);
            }
            for (int j = 0; j <= steps; j++)
            {
                float s = j / (float)steps;
                z.Add(s * length);
                h.Add(Mathf.Lerp(r0, r1, s));
                // This is a Gaussian in s with width 0.22: s=0 gives 1, s=0.22 gives about 0.37
                // and s=0.5 gives about 0.006, so the bulge sits near the base.
                bump.Add(Mathf.Exp(-(s / 0.22f) * (s / 0.22f)));
            }
            // The cap starts at i=1 so it does not duplicate the body's last row at z=length. i=4
            // gives a near-zero radius at length + r1*capLen. In total there are 4+7+4 = 15 rows.
            for (int i = 1; i <= 4; i++)  // 指尖收口
            {
                float e = i / 4f * Mathf.PI * 0.5f;
                z.Add(length + r1 * capLen * Mathf.Sin(e));
                h.Add(r1 * Mathf.Cos(e));
                bump.Add(0f);
            }
            float zMin = z[0], zMax = z[z.Count - 1];
            int rows = z.Count, cols = seg + 1;
            Vector3[] vs = new Vector3[rows * cols];
            Vector2[] uvs = new Vector2[rows * cols];
            for (int r = 0; r < rows; r++)
            {
                float v = Mathf.Lerp(v0, v1, (z[r] - zMin) / Mathf.Max(1e-6f, zMax - zMin));
                for (int c = 0; c < cols; c++)
                {
                    float ang = (float)c / seg * TwoPi;
                    float sin = Mathf.Sin(ang), cos = Mathf.Cos(ang);
                    float hr = h[r];
                    // The bulge applies only on the back half. At cos=1 with bump=1, a
                    // knuckleBulge of 0.15 widens the radius by 15%.
                    if (cos > 0f) hr *= 1f + knuckleBulge * bump[r] * cos;
                    // Angle 0 lies on +y (x = sin = 0), so column 0 and the seam sit on the back
                    // ridge. flat scales only the y component.
                    vs[r * cols + c] = new Vector3(sin * hr, cos * hr * flat, z[r]);
                    uvs[r * cols + c] = new Vector2((float)c / seg, v);
                }
            }
            int[] tris = RingTriangles(rows, seg);
            Mesh mesh = new Mesh();
            mesh.name = "Phalanx";
            mesh.vertices = vs;
            mesh.uv = uvs;
            mesh.triangles = tris;
            mesh.RecalculateNormals();
            Vector3[] nrm = mesh.normals;
            WeldSeam(nrm, rows, cols);
            // The first and last rows collapse to poles, where averaged normals are unreliable, so
            // they are forced to -z and +z.
            for (int c = 0; c < cols; c++)
            {
                nrm[c] = Vector3.back;
                nrm[(rows - 1) * cols + c] = Vector3.forward;
            }
            mesh.normals = nrm;
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            return mesh;
        }

        public static Mesh Palm(Ring[] rings, Vector2[] knuckles, float vMax, int seg = 28)
        {
            int rows = rings.Length, cols = seg + 1;
            List<Vector3> vs = new List<Vector3>(rows * cols + 2);
            List<Vector2> uvs = new List<Vector2>(rows * cols + 2);
            float zMin = rings[0].Z, zMax = rings[rows - 1].Z;
            for (int r = 0; r < rows; r++)
            {
                Ring ring = rings[r];
                float v = (ring.Z - zMin) / Mathf.Max(1e-6f, zMax - zMin) * vMax;
                for (int c = 0; c < cols; c++)
                {
                    float ang = (float)c / seg * TwoPi;
                    float s = Mathf.Sin(ang), cos = Mathf.Cos(ang);
                    // Example: Exp=2 gives e=1, a plain ellipse, while Exp=4 gives e=0.5, a boxier
                    // section. Exp is floored at 1.2. Using Sign together with Pow of the absolute
                    // value keeps each point in its own quadrant.
                    float e = 2f / Mathf.Max(1.2f, ring.Exp);
                    float x = ring.HalfW * Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), e);
                    float y = (cos > 0f ? ring.Top : ring.Bottom)
                              * Mathf.Sign(cos) * Mathf.Pow(Mathf.Abs(cos), e) + ring.YCenter;
                    // Each knuckle adds a 3 mm Gaussian bump at (x, z = knuckles[k].y) with radii
                    // of 7.5 mm in x and 9.5 mm in z. Scaling by cos fades the bump toward the
                    // sides.
                    if (cos > 0f && knuckles != null)
                    {
                        for (int k = 0; k < knuckles.Length; k++)
                        {
                            float dx = (x - knuckles[k].x) / 0.0075f;
                            float dz = (ring.Z - knuckles[k].y) / 0.0095f;
                            y += 0.003f * Mathf.Exp(-dx * dx - dz * dz) * cos;
                        }
                        // 手背中段沿各指骨方向的细肌腱脊，越往近端越向中线收拢。
                        float mid = Mathf.Clamp01((ring.Z + 0.045f) / 0.08f)
                                    * (1f - Mathf.Clamp01((ring.Z - 0.03f) / 0.012f));   // 中掌 z 带
                        // The term mid ramps up from z = -0.045 and then drops to zero between z =
                        // 0.03 and 0.042. Each ridge's x moves from 0.55 times the knuckle's x at
                        // the proximal end to the full x distally.
                        for (int k = 0; k < knuckles.Length; k++)
                        {
                            float aX = knuckles[k].x * Mathf.Lerp(0.55f, 1f, Mathf.Clamp01((ring.Z + 0.045f) / 0.08f));
                            float da = (x - aX) / 0.0028f;
                            y += 0.0008f * Mathf.Exp(-da * da) * mid * cos;
                        }
                    }
                    // On the palm side cos is negative, so -cos is positive and each subtraction
                    // pushes the surface further toward -y.
                    if (cos < 0f)
                    {
                        // 掌面肌肉隆起：大鱼际、小鱼际与远端横带。
                        float thX = (x + 0.02f) / 0.015f, thZ = (ring.Z + 0.02f) / 0.022f;
                        // The bulge is centred at x = -0.02, z = -0.02 and reaches up to 7.5 mm
                        // deep.
                        y -= 0.0075f * Mathf.Exp(-thX * thX - thZ * thZ) * -cos;
                        float cX = (x - 0.026f) / 0.012f, cZ = (ring.Z + 0.016f) / 0.030f;
                        y -= 0.0038f * Mathf.Exp(-cX * cX - cZ * cZ) * -cos;
                        float ar = (ring.Z - 0.034f) / 0.010f;      // 远端横带
                        y -= 0.0025f * Mathf.Exp(-ar * ar) * -cos;
                    }
                    vs.Add(new Vector3(x, y, ring.Z));
                    uvs.Add(new Vector2((float)c / seg, v));
                }
            }
            // The triangles are copied into a list so the two cap fans can be appended.
            List<int> tris = new List<int>(RingTriangles(rows, seg));
            int cap0 = vs.Count;  // 近端封口
            // 近端封口中心落在首环的 yCenter 高度。
            vs.Add(new Vector3(0f, rings[0].YCenter, rings[0].Z));
            uvs.Add(new Vector2(0.5f, 0f));
            // The fan covers columns 0 to seg. Because column seg repeats column 0, seg triangles
            // close the cap. Its winding is the reverse of the far cap's.
            for (int c = 0; c < seg; c++)
            {
                tris.Add(cap0); tris.Add(c); tris.Add(c + 1);
            }
            int cap1 = vs.Count;  // 远端指根横切面
            // Pushing the centre 1.5 mm past the last ring makes the far cap a shallow cone rather
            // than a flat disc.
            vs.Add(new Vector3(0f, rings[rows - 1].YCenter, zMax + 0.0015f));
            uvs.Add(new Vector2(0.5f, vMax));
            int lastRow = (rows - 1) * cols;
            for (int c = 0; c < seg; c++)
            {
                tris.Add(lastRow + c); tris.Add(cap1); tris.Add(lastRow + c + 1);
            }
            Mesh mesh = new Mesh();
            mesh.name = "Palm";
            mesh.SetVertices(vs);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            Vector3[] nrm = mesh.normals;
            WeldSeam(nrm, rows, cols);
            // The cap centres lie outside the rows*cols range that WeldSeam touches. The ring
            // vertices they share keep their smoothed body normals.
            nrm[cap0] = Vector3.back;
            nrm[cap1] = Vector3.forward;
            mesh.normals = nrm;
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// Builds a 7×7 grid in which t runs from -1 to 1 across and s runs along the length. y =
        /// -curve*t² drops both edges by curve.
        /// </summary>
        public static Mesh Nail(float width, float length, float curve)
        {
            const int seg = 6;
            int cols = seg + 1;
            Vector3[] vs = new Vector3[(seg + 1) * cols];
            Vector2[] uvs = new Vector2[vs.Length];
            for (int j = 0; j <= seg; j++)
            {
                float s = j / (float)seg;
                float hw = width * 0.5f;
                if (s > 0.7f)
                {
                    float u = (s - 0.7f) / 0.3f;
                    // At s=1 the half-width factor is sqrt(0.15), about 0.39, so the tip stays
                    // rounded and never becomes a point. Max guards the square root against
                    // negative input.
                    hw *= Mathf.Sqrt(Mathf.Max(0f, 1f - u * u * 0.85f));
                }
                hw *= Mathf.Lerp(0.78f, 1f, ProcTex.Smooth(0f, 0.2f, s));   // 甲根收窄
                for (int i = 0; i <= seg; i++)
                {
                    float t = i / (float)seg * 2f - 1f;
                    float x = t * hw;
                    float y = -curve * t * t;
                    vs[j * cols + i] = new Vector3(x, y, s * length);
                    uvs[j * cols + i] = new Vector2((float)i / seg, s);
                }
            }
            int[] tris = new int[seg * seg * 6];
            int k = 0;
            for (int j = 0; j < seg; j++)
            {
                for (int i = 0; i < seg; i++)
                {
                    int v0 = j * cols + i, v1 = v0 + 1, v2 = v0 + cols, v3 = v2 + 1;
                    // The surface is single-sided with no normal overrides. Unlike Phalanx and
                    // Palm, no tangents are computed.
                    tris[k++] = v0; tris[k++] = v2; tris[k++] = v1;
                    tris[k++] = v1; tris[k++] = v2; tris[k++] = v3;
                }
            }
            Mesh mesh = new Mesh();
            mesh.name = "Nail";
            mesh.vertices = vs;
            mesh.uv = uvs;
            mesh.triangles = tris;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Emits two triangles for each quad between row r and row r+1, giving (rows-1)*seg*6
        /// indices: for example 15 rows with seg 14 gives 1176. With a single row the array is
        /// empty.
        /// </summary>
        private static int[] RingTriangles(int rows, int seg)
        {
            int cols = seg + 1;
            int[] outTris = new int[(rows - 1) * seg * 6];
            int k = 0;
            for (int r = 0; r < rows - 1; r++)
            {
                for (int c = 0; c < seg; c++)
                {
                    int v0 = r * cols + c, v1 = v0 + 1, v2 = v0 + cols, v3 = v2 + 1;
                    outTris[k++] = v0; outTris[k++] = v2; outTris[k++] = v1;
                    outTris[k++] = v2; outTris[k++] = v3; outTris[k++] = v1;
                }
            }
            return outTris;
        }

        /// <summary>
        /// Columns 0 and seg occupy the same positions but are separate vertices, so
        /// RecalculateNormals gives them separate normals and a visible seam. Averaging the pair
        /// removes it.
        /// </summary>
        private static void WeldSeam(Vector3[] n, int rows, int cols)
        {
            for (int r = 0; r < rows; r++)
            {
                int a = r * cols, b = r * cols + cols - 1;
                // Stops if the array is shorter than rows*cols.
                if (b >= n.Length) break;
                Vector3 avg = n[a] + n[b];
                // A pair whose normals cancel out is skipped so a zero vector is never normalized.
                if (avg.sqrMagnitude < 1e-10f) continue;
                avg.Normalize();
                n[a] = avg;
                n[b] = avg;
            }
        }

        public static Mesh Sphere(float radius, int rings = 6, int seg = 10)
        {
            Vector2[] prof = new Vector2[rings + 1];
            for (int i = 0; i <= rings; i++)
            {
                float a = i / (float)rings * Mathf.PI;
                // The profile runs from -radius at the bottom pole to +radius at the top. The pole
                // radii are floored at 1e-5 instead of 0.
                prof[i] = new Vector2(Mathf.Max(1e-5f, Mathf.Sin(a) * radius), -Mathf.Cos(a) * radius);
            }
            Mesh m = ProcMesh.Lathe(prof, seg, 1f);
            m.name = "SmallSphere";
            return m;
        }
    }
}
