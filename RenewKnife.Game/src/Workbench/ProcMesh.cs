/*
 * Builds meshes in code and wraps them, or Unity primitives, in child GameObjects for assembling
 * props. Obj, Prim and Empty create objects under a parent Transform at a local pose; Stick places
 * a cylinder primitive between two points. The mesh builders return a new Mesh on each call, which
 * callers then hand to Obj. Box builds its faces through AddFace and Comp, Droplet starts from a
 * Lathe mesh and then reshapes it, and TomatoHalf uses Flip when it mirrors. No state is kept
 * between calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// 程序化网格与基元搭建工具（纯几何）。
    /// </summary>
    internal static class ProcMesh
    {
        /// <summary>基础构件：给网格包一层游戏物体 + 渲染器。</summary>
        public static GameObject Obj(string name, Transform parent, Mesh mesh, Material mat,
            Vector3 localPos, Quaternion localRot, bool castShadows = true)
        {
            var go = new GameObject(name);
            // Passing false keeps the parent's transform from being folded in, so the local
            // position and rotation set next are measured from the parent.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = localRot;
            // sharedMesh assigns the Mesh itself rather than an instance, so one generated mesh
            // can back several objects, and editing it changes all of them.
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            // Only shadow casting is switched; receiving shadows keeps the renderer's default.
            mr.shadowCastingMode = castShadows
                ? UnityEngine.Rendering.ShadowCastingMode.On
                : UnityEngine.Rendering.ShadowCastingMode.Off;
            return go;
        }

        /// <summary>
        /// Identity rotation with shadows on, for parts that need only an offset.
        /// </summary>
        public static GameObject Obj(string name, Transform parent, Mesh mesh, Material mat, Vector3 localPos)
        {
            return Obj(name, parent, mesh, mat, localPos, Quaternion.identity);
        }

        /// <summary>基元体（Y 轴对齐的圆柱/球等）。</summary>
        public static GameObject Prim(PrimitiveType type, string name, Transform parent, Material mat,
            Vector3 localPos, Quaternion localRot, Vector3 scale)
        {
            // CreatePrimitive returns an object that already has a mesh, a default material and,
            // for the standard shapes, a collider.
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            // Object.Destroy takes effect at the end of the frame, so the collider still exists
            // until then.
            var col = go.GetComponent<Collider>();
            if (col != null) Object.Destroy(col); // 搭建道具不要碰撞体干扰
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = localRot;
            // Unity's built-in primitives have fixed unit sizes, so the final dimensions come only
            // from this scale; see Stick for the cylinder case.
            go.transform.localScale = scale;
            var r = go.GetComponent<Renderer>();
            if (r != null) r.sharedMaterial = mat;
            return go;
        }

        public static GameObject Empty(string name, Transform parent, Vector3 localPos, Quaternion localRot)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = localRot;
            return go;
        }

        /// <summary>
        /// Defaults to the parent's origin and identity rotation.
        /// </summary>
        public static GameObject Empty(string name, Transform parent, Vector3 localPos = default(Vector3))
        {
            return Empty(name, parent, localPos, Quaternion.identity);
        }

        /// <summary>
        /// 长方体网格。size 为外包尺寸（米）。
        /// </summary>
        public static Mesh Box(Vector3 size, bool normalizedUV, float uvPerMetre, Vector2 uvOffset = default(Vector2))
        {
            // Each face gets its own four vertices, 24 in total with 36 indices, so every corner
            // can carry that face's flat normal and its own UVs.
            Vector3 h = size * 0.5f;
            var verts = new List<Vector3>(24);
            var normals = new List<Vector3>(24);
            var uvs = new List<Vector2>(24);
            var tris = new List<int>(36);

            // 每个面：法线方向 n，面上两个切向 a/b
            AddFace(verts, normals, uvs, tris, Vector3.up,    Vector3.right,   Vector3.forward, h, normalizedUV, uvPerMetre, uvOffset);
            // The order of a and b decides which way a face's two triangles are wound, so swapping
            // them on one row would turn that face inside out.
            AddFace(verts, normals, uvs, tris, Vector3.down,  Vector3.right,   Vector3.back,    h, normalizedUV, uvPerMetre, uvOffset);
            AddFace(verts, normals, uvs, tris, Vector3.right, Vector3.forward, Vector3.up,      h, normalizedUV, uvPerMetre, uvOffset);
            AddFace(verts, normals, uvs, tris, Vector3.left,  Vector3.back,    Vector3.up,      h, normalizedUV, uvPerMetre, uvOffset);
            AddFace(verts, normals, uvs, tris, Vector3.forward, Vector3.left,  Vector3.up,      h, normalizedUV, uvPerMetre, uvOffset);
            AddFace(verts, normals, uvs, tris, Vector3.back,  Vector3.right,   Vector3.up,      h, normalizedUV, uvPerMetre, uvOffset);

            var mesh = new Mesh { name = "Box" };
            mesh.SetVertices(verts);
            // Normals are set directly and not recalculated, which keeps every face flat with
            // sharp edges.
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            // Tangents are derived from the normals and UVs, so this must come after both are set.
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// Tiled UVs at one unit per metre with no offset; a 0.4 by 0.2 m top face gets UVs from
        /// (0,0) to (0.4,0.2).
        /// </summary>
        public static Mesh Box(Vector3 size)
        {
            return Box(size, false, 1f, Vector2.zero);
        }

        /// <summary>
        /// Dot product of the absolute axis with the half-size, which picks out the half-extent
        /// along a unit axis and ignores its sign; with h=(0.2,0.05,0.1), both up and down give
        /// 0.05.
        /// </summary>
        private static float Comp(Vector3 axis, Vector3 h)
        {
            return Mathf.Abs(axis.x) * h.x + Mathf.Abs(axis.y) * h.y + Mathf.Abs(axis.z) * h.z;
        }

        private static void AddFace(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> tri,
            Vector3 normal, Vector3 a, Vector3 b, Vector3 h, bool normalized, float uvPerMetre, Vector2 off)
        {
            // h 为半尺寸，a/b 为面上的两个单位轴，长度取对应半尺寸分量
            float a2 = Comp(normal, h); // 面到中心的法线向距离
            float ax = Comp(a, h);
            float ay = Comp(b, h);
            var center = normal * a2;
            // Index of this face's first vertex, so the triangle indices below point at the four
            // vertices just added.
            int start = v.Count;
            v.Add(center - a * ax - b * ay);
            v.Add(center - a * ax + b * ay);
            v.Add(center + a * ax + b * ay);
            v.Add(center + a * ax - b * ay);
            for (int i = 0; i < 4; i++) n.Add(normal);
            // Normalized mode stretches the whole 0..1 texture over each face, whatever its size.
            if (normalized)
            {
                uv.Add(new Vector2(0, 0));
                uv.Add(new Vector2(0, 1));
                uv.Add(new Vector2(1, 1));
                uv.Add(new Vector2(1, 0));
            }
            else
            {
                // Tiled mode keeps texture density constant: 2·ax is the full edge length, so a
                // 0.3 m edge at 2 units per metre spans 0.6 in U, and every face starts at the
                // same offset.
                float us = 2f * ax * uvPerMetre;
                float vs = 2f * ay * uvPerMetre;
                uv.Add(off);
                uv.Add(off + new Vector2(0, vs));
                uv.Add(off + new Vector2(us, vs));
                uv.Add(off + new Vector2(us, 0));
            }
            // Two triangles split the quad along the diagonal from the first vertex to the third.
            tri.Add(start); tri.Add(start + 1); tri.Add(start + 2);
            tri.Add(start); tri.Add(start + 2); tri.Add(start + 3);
        }
        /// <summary>
        /// 旋转体（Lathe）：仅半径剖面绕 Y 旋转，细分为 N 段。
        /// </summary>
        public static Mesh Lathe(Vector2[] profile, int segments, float uvV = 1f)
        {
            // Profile points are (radius, height) pairs spun around the Y axis; at least two
            // points and one segment are needed before any triangles are formed.
            int pc = profile.Length;
            // One column more than there are segments: the last column repeats angle 0 at 2π, so U
            // can run from 0 to 1 without wrapping.
            int rings = segments + 1;
            var verts = new Vector3[pc * rings];
            var uvs = new Vector2[pc * rings];
            for (int r = 0; r < pc; r++)
            {
                for (int s = 0; s < rings; s++)
                {
                    float a = s / (float)segments * Mathf.PI * 2f;
                    verts[r * rings + s] = new Vector3(Mathf.Cos(a) * profile[r].x, profile[r].y, Mathf.Sin(a) * profile[r].x);
                    // V steps evenly per profile point, not by distance along the profile, from 0
                    // at the first point to uvV at the last.
                    uvs[r * rings + s] = new Vector2(s / (float)segments, r / (float)(pc - 1) * uvV);
                }
            }
            // Each band between two neighbouring profile points holds segments quads of two
            // triangles each.
            var tris = new int[(pc - 1) * segments * 6];
            int j = 0;
            for (int r = 0; r < pc - 1; r++)
            {
                for (int s = 0; s < segments; s++)
                {
                    int i0 = r * rings + s;
                    int i1 = r * rings + (s + 1);
                    int i2 = (r + 1) * rings + s;
                    int i3 = (r + 1) * rings + (s + 1);
                    tris[j++] = i0; tris[j++] = i2; tris[j++] = i1;
                    tris[j++] = i2; tris[j++] = i3; tris[j++] = i1;
                }
            }
            var mesh = new Mesh { name = "Lathe" };
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris;
            // Normals come from triangle adjacency, so the repeated seam column is shaded from its
            // own triangles only.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// 卵石（扁平不规则鹅卵石）：球坐标网格 + 噪声扰动，整体紧扣着地。
        /// </summary>
        public static Mesh Pebble(float halfX, float halfZ, float height, int seed)
        {
            // 15 latitude rows of 29 columns; the last column repeats phi = 2π so the seam
            // vertices coincide.
            const int ring = 29;
            var verts = new Vector3[15 * ring];
            var uvs = new Vector2[verts.Length];
            float maxY = height;
            for (int c = 0; c <= 14; c++)
            {
                float theta = Mathf.PI * c / 14f;
                // cosT runs from -1 at the bottom row to +1 at the top, so heights grow upward
                // from y = 0.
                float cosT = -Mathf.Cos(theta);
                float sinT = Mathf.Sin(theta);
                for (int s = 0; s < ring; s++)
                {
                    // Noise is sampled on a circle via cos and sin of phi, so it matches at the
                    // seam and varies smoothly around it; the seed and row shift the pattern.
                    float phi = s / (float)(ring - 1) * Mathf.PI * 2f;
                    float n = Mathf.PerlinNoise(Mathf.Cos(phi) * 1.3f + seed * 0.7f, Mathf.Sin(phi) * 1.3f + c * 0.21f + seed);
                    // Radius factor is about 0.88 to 1.10 for noise in 0..1.
                    float r = 0.88f + n * 0.22f;
                    float x = Mathf.Cos(phi) * sinT * halfX * r;
                    float z = Mathf.Sin(phi) * sinT * halfZ * r;
                    // Heights reach 1.25·height and are then clamped to height. Rows 10 to 14
                    // exceed it, for example row 10 gives about 1.01·height, so they all sit at y
                    // = height and form a flat top. The bottom row collapses to the origin.
                    float yy = (cosT * 0.5f + 0.5f) * height * 1.25f;
                    if (yy > maxY) yy = maxY;
                    verts[c * ring + s] = new Vector3(x, yy, z);
                    // Top-down planar projection: x = ±halfX maps to U 0 and 1, and noise can push
                    // slightly outside that range.
                    uvs[c * ring + s] = new Vector2(x / (2f * halfX) + 0.5f, z / (2f * halfZ) + 0.5f);
                }
            }
            // 14 bands times 28 quads, two triangles each.
            var tris = new int[(14 * (ring - 1)) * 6];
            int j = 0;
            for (int c = 0; c < 14; c++)
            {
                for (int s = 0; s < ring - 1; s++)
                {
                    int a = c * ring + s, b = c * ring + s + 1, d = (c + 1) * ring + s, e = (c + 1) * ring + s + 1;
                    tris[j++] = a; tris[j++] = d; tris[j++] = b; tris[j++] = d; tris[j++] = e; tris[j++] = b;
                }
            }
            var mesh = new Mesh { name = "Pebble" };
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// 扁平圆形贴片：中心+周边顶点的圆盘，半径带噪声起伏。
        /// </summary>
        public static Mesh Blob(float radius, float irregularity, int seed, int segments = 24)
        {
            // A centre vertex plus one rim vertex per segment, joined as a triangle fan in the XZ
            // plane.
            var verts = new Vector3[segments + 1];
            var uvs = new Vector2[segments + 1];
            verts[0] = Vector3.zero;
            uvs[0] = new Vector2(0.5f, 0.5f);
            for (int s = 0; s < segments; s++)
            {
                float a = s / (float)segments * Mathf.PI * 2f;
                float n = Mathf.PerlinNoise(Mathf.Cos(a) * 1.7f + seed * 3.1f, Mathf.Sin(a) * 1.7f + seed * 1.3f);
                // At noise 0.5 the radius is exact; with irregularity 0.4 it ranges from 0.8 to
                // 1.2 times radius.
                float r = radius * (1f - irregularity * 0.5f + n * irregularity);
                verts[s + 1] = new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                uvs[s + 1] = new Vector2(Mathf.Cos(a) * 0.5f + 0.5f, Mathf.Sin(a) * 0.5f + 0.5f);
            }
            var tris = new int[segments * 3];
            for (int s = 0; s < segments; s++)
            {
                // The modulo wraps the last triangle back to rim vertex 1; with 24 segments, s =
                // 23 gives a = 24 and b = 1.
                int a = s + 1, b = (s + 1) % segments + 1;
                tris[s * 3] = 0; tris[s * 3 + 1] = b; tris[s * 3 + 2] = a;
            }
            var mesh = new Mesh { name = "Blob" };
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// 稍饱满的圆形贴片（四分之一圆剖面旋转而成，边缘带噪声起伏）。
        /// </summary>
        public static Mesh Droplet(float radius, float height, int seed)
        {
            var profile = new List<Vector2>();
            // Six profile points trace a quarter circle from (radius, 0) up to the axis at full
            // height.
            int ringsP = 5;
            for (int i = 0; i <= ringsP; i++)
            {
                float t = i / (float)ringsP;
                float a = t * Mathf.PI * 0.5f;
                // The tiny offset keeps the top ring at a small nonzero radius instead of exactly
                // zero.
                profile.Add(new Vector2(Mathf.Cos(a) * radius + 0.0001f, Mathf.Sin(a) * height));
            }
            // Lathe with 20 segments and V from 0 to 1; its vertices are then reshaped in place.
            var mesh = Lathe(profile.ToArray(), 20);
            var verts = mesh.vertices;
            for (int i = 0; i < verts.Length; i++)
            {
                // Scale depends only on the angle around Y, so every row at that angle gets the
                // same 0.8 to 1.2 factor and the outline wobbles evenly from base to top.
                float a = Mathf.Atan2(verts[i].z, verts[i].x);
                float n = Mathf.PerlinNoise(Mathf.Cos(a) * 1.5f + seed, Mathf.Sin(a) * 1.5f + seed * .37f);
                float r = 0.8f + n * 0.4f;
                verts[i] = new Vector3(verts[i].x * r, verts[i].y, verts[i].z * r);
            }
            mesh.vertices = verts;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// 软抹布：一整块自由软布，无硬边长方体，只在边缘微圆，形状由种子驱动。
        /// </summary>
        public static Mesh ClothPad(float sx, float sz, float thickness, int seed)
        {
            var pts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            // A 17 by 13 grid height field with u along X and v along Z; only a top surface is
            // built.
            for (int y = 0; y <= 12; y++)
            {
                for (int x = 0; x <= 16; x++)
                {
                    float u = x / 16f, v = y / 12f;
                    // Nearness to the border in UV space, scaled by 6 and clamped, reaches 1 at
                    // one sixth of the way in; u = 0.0625 gives 0.375.
                    float edge = Mathf.Clamp01(Mathf.Min(Mathf.Min(u, 1f - u), Mathf.Min(v, 1f - v)) * 6f);
                    float n = Mathf.PerlinNoise(u * 3f + seed, v * 3f + seed * 0.5f) * 0.6f + Mathf.Sin(u * 9f + seed) * 0.15f;
                    // Border vertices sit at 0.3·thickness. Inside, n is about -0.15 to 0.75, so
                    // heights run roughly from 0.85 to 1.75 times thickness.
                    float h = thickness * (0.3f + edge * (0.7f + n));
                    // The same noise offset moves X one way and Z the other, up to 4 percent of
                    // the size, skewing the outline.
                    float ku = (Mathf.PerlinNoise(u * 4f + 9f + seed, v * 4f) - 0.5f) * 0.08f;
                    pts.Add(new Vector3((u - 0.5f + ku) * sx, h, (v - 0.5f - ku) * sz));
                    // UVs tile six times per metre in each direction.
                    uvs.Add(new Vector2(u * sx * 6f, v * sz * 6f));
                }
            }
            // Row stride equals the 17 vertices per row produced above.
            int cols = 17;
            for (int y = 0; y < 12; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    int i = y * cols + x, ix = y * cols + x + 1, iy = (y + 1) * cols + x, iyx = (y + 1) * cols + x + 1;
                    tris.Add(i); tris.Add(iy); tris.Add(iyx);
                    tris.Add(i); tris.Add(iyx); tris.Add(ix);
                }
            }
            var mesh = new Mesh { name = "ClothPad" };
            mesh.SetVertices(pts);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// 折起的软布：底部平直一段，右端经半圆弯折后沿顶部折回到折缝处。
        /// 横截面沿 z 挤出，正反两面各一层，带噪声起伏。
        /// </summary>
        public static Mesh FoldedCloth(float sx, float sz, float thickness, int seed)
        {
            // Thickness and gap have floors so very thin input still leaves room for the bend.
            // With sx = 0.2 and thickness = 0.002: gap = 0.0032, xMax = 0.0968, fold = -0.06.
            float t = Mathf.Max(0.0008f, thickness);        // 厚度
            float gap = Mathf.Max(t * 1.6f, 0.003f);        // 上折处薄布间隙（无重叠）
            float xMin = -sx * 0.5f;                        // 左端（固定边）
            float xMax = sx * 0.5f - gap;                   // 折弯处右端
            // The fold line lies 20 percent of the width in from the left end, so the top flap
            // reaches back to there.
            float fold = -sx * 0.5f + sx * 0.2f;            // 折缝（上折片的末端）
            float baseY = t * 0.5f;                         // 底部所在高度

            // 中心线（折片的横截面）
            var pos = new List<Vector2>();
            var nrm = new List<Vector2>();
            var acc = new List<float>();
            float total = 0f;
            // 平底段：从左端到 (xMax, baseY)，法线朝下
            for (int i = 0; i <= 16; i++)
            {
                float u = i / 16f;
                pos.Add(new Vector2(Mathf.Lerp(xMin, xMax, u), baseY));
                nrm.Add(new Vector2(0f, -1f));
            }
            // 弯折：一段 180° 的圆弧（半径为 gap），把底部与上折段圆滑相接
            for (int i = 1; i <= 8; i++)
            {
                float a = -Mathf.PI * 0.5f + Mathf.PI * i / 8f;
                Vector2 nn = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                // Normals on the arc point outward from its centre at (xMax, baseY + gap); at i =
                // 8 the point reaches (xMax, baseY + 2·gap), where the top flap starts.
                pos.Add(new Vector2(xMax, baseY + gap) + nn * gap);
                nrm.Add(nn);
            }
            // 上折段：(xMax, baseY+2gap) → (fold, baseY+2gap)，沿水平折回
            const int FoldN = 14;
            for (int i = 1; i <= FoldN; i++)
            {
                float u = i / (float)FoldN;
                // With 17 bottom, 8 arc and 14 top points, the centre line has 39 points.
                pos.Add(new Vector2(Mathf.Lerp(xMax, fold, u), baseY + 2f * gap));
                nrm.Add(new Vector2(0f, 1f));
            }
            // 归一化弧长参数
            for (int i = 0; i < pos.Count; i++)
            {
                // Cumulative arc length; it drives both the normalized position v and the U
                // coordinate.
                if (i > 0) total += Vector2.Distance(pos[i], pos[i - 1]);
                acc.Add(total);
            }

            // 沿中心线的法线向两侧各推出半个厚度，得到正反两层
            int profileCount = pos.Count;
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();

            // Two passes build the two sides from the same centre line; they share no vertices,
            // and no triangles join them along the edges.
            for (int pass = 0; pass < 2; pass++)
            {
                // On the bottom run the normal points down, so pass 0 is the underside there and
                // the outside of the curl overall.
                float faceSign = (pass == 0) ? 1f : -1f;      // 正面沿法线外推；反面沿法线内推
                int startVert = verts.Count;
                for (int i = 0; i < profileCount; i++)
                {
                    // taper is 1 at v = 0, falls to 0 by v = 1/3, stays at or below 0 until v =
                    // 0.75, then rises to 1 at v = 1. Clamped, it leaves the middle with the
                    // smallest ripple.
                    float v = acc[i] / Mathf.Max(0.0001f, total);
                    // 两端起伏幅度较大，中段收小
                    float taper = Mathf.Max(1f - v * 3f, (v - 0.75f) * 4f);
                    for (int z = 0; z <= 10; z++)
                    {
                        float cz = z / 10f;                  // [0,1]
                        float lz = (cz - 0.5f) * sz;
                        // Noise offset along the normal of up to about ±0.6·t in the middle and
                        // ±1.85·t near the ends.
                        float bellyBend = (Mathf.PerlinNoise(v * 7f + seed * 1.7f, cz * 5f + seed) - .5f) * t * (1.2f + 2.5f * Mathf.Clamp01(taper));
                        // Wave ripple along Z, reaching about 0.9 mm amplitude by the free end and
                        // only present beyond v = 0.85.
                        float rim = Mathf.Sin(cz * 9f + seed) * (0.0012f) * Mathf.Clamp01((v - 0.85f) * 6f);
                        Vector2 P = pos[i] + nrm[i] * (bellyBend + rim);
                        // The first 17 points are the flat bottom; this keeps their centre line
                        // from dipping below baseY.
                        if (i <= 16) P.y = Mathf.Max(baseY, P.y);
                        // Each side sits half a thickness from the centre line, on opposite sides
                        // of the normal.
                        Vector2 E = P + nrm[i] * (faceSign * t * 0.5f);
                        // roundX does not depend on the pass, so both sides shift together at each
                        // point; it is at most about ±3 mm.
                        float roundX = (Mathf.PerlinNoise(cz * 3f + 5f + seed, v * 2f) - 0.5f) * 0.006f;
                        verts.Add(new Vector3(E.x + roundX, Mathf.Max(0f, E.y), lz));
                        // UVs tile six times per metre along the arc and across the width.
                        uvs.Add(new Vector2(acc[i] * 6f, lz * 6f));
                    }
                }
                // Stride is the 11 vertices each centre line point gets across Z.
                int stride = 11;
                for (int i = 0; i < profileCount - 1; i++)
                {
                    for (int z = 0; z < 10; z++)
                    {
                        int a2 = startVert + i * stride + z;
                        int b2 = startVert + i * stride + z + 1;
                        int c2 = startVert + (i + 1) * stride + z;
                        int d2 = startVert + (i + 1) * stride + z + 1;
                        // The two passes use opposite winding, so each side faces away from the
                        // other.
                        if (pass == 0) { tris.Add(a2); tris.Add(c2); tris.Add(b2); tris.Add(b2); tris.Add(c2); tris.Add(d2); }
                        else { tris.Add(a2); tris.Add(b2); tris.Add(c2); tris.Add(b2); tris.Add(d2); tris.Add(c2); }
                    }
                }
            }

            var mesh = new Mesh { name = "FoldedCloth" };
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// 牙签：细长圆柱。轴为 Y（长度按 Y 拉伸）。
        /// </summary>
        public static GameObject Stick(string name, Transform parent, Material mat, Vector3 a, Vector3 b, float radius)
        {
            // The length floor keeps the division finite when a and b coincide.
            var d = b - a;
            float len = Mathf.Max(0.00001f, d.magnitude);
            var rot = Quaternion.FromToRotation(Vector3.up, d / len);
            // Unity's cylinder primitive is 2 units tall and 1 unit across, so Y scale len/2 gives
            // length len and X/Z scale 2r gives radius r. For a = origin, b = (0,0.06,0), r =
            // 0.001, the scale is (0.002,0.03,0.002) at (0,0.03,0).
            return Prim(PrimitiveType.Cylinder, name, parent, mat, (a + b) * 0.5f, rot,
                new Vector3(radius * 2f, len * 0.5f, radius * 2f));
        }

        /// <summary>
        /// 番茄半个：外皮为半球壳（子网格 0），切面为圆盘（子网格 1）。
        /// </summary>
        public static Mesh TomatoHalf(float r, float ySquash, bool front)
        {
            // Shell of 11 rows by 29 columns; theta runs from the rim at z = 0 to the pole at z =
            // r, and column 28 repeats phi = 2π.
            int rings = 10, ring = 29;
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            var capTris = new List<int>();

            for (int a = 0; a <= rings; a++)
            {
                float theta = (a / (float)rings) * Mathf.PI * 0.5f;
                for (int b = 0; b < ring; b++)
                {
                    float phi = (b / (float)(ring - 1)) * Mathf.PI * 2f;
                    // Five lobes around the fruit, fading to nothing at the pole where cos(theta)
                    // is 0.
                    float bulg = 1f + 0.035f * Mathf.Cos(phi * 5f) * Mathf.Cos(theta);
                    // ySquash flattens only the Y direction of the rim plane; depth along Z stays
                    // r.
                    verts.Add(new Vector3(r * bulg * Mathf.Cos(theta) * Mathf.Cos(phi),
                        r * bulg * Mathf.Cos(theta) * Mathf.Sin(phi) * ySquash,
                        r * Mathf.Sin(theta)));
                    uvs.Add(new Vector2(b / (float)(ring - 1), a / (float)rings));
                }
            }
            for (int a = 0; a < rings; a++)
            {
                for (int b = 0; b < ring - 1; b++)
                {
                    int i = a * ring + b, j = a * ring + b + 1, p = (a + 1) * ring + b, q = (a + 1) * ring + b + 1;
                    tris.Add(i); tris.Add(j); tris.Add(p);
                    tris.Add(j); tris.Add(q); tris.Add(p);
                }
            }

            // The cap is a fan of its own vertices at z = 0, so normals across the shell and cap
            // edge are computed separately and the edge stays sharp.
            int capStart = verts.Count;
            verts.Add(Vector3.zero);
            uvs.Add(new Vector2(0.5f, 0.5f)); // 切面中心
            int rimStart = verts.Count;
            for (int b = 0; b < ring - 1; b++)
            {
                float phi = (b / (float)(ring - 1)) * Mathf.PI * 2f;
                // The rim carries the shell's lobes at theta 0, so the two edges meet.
                float bulg = 1f + 0.035f * Mathf.Cos(phi * 5f);
                verts.Add(new Vector3(r * bulg * Mathf.Cos(phi), r * bulg * Mathf.Sin(phi) * ySquash, 0f));
                uvs.Add(new Vector2(Mathf.Cos(phi) * 0.5f + 0.5f, Mathf.Sin(phi) * 0.5f + 0.5f));
            }
            for (int b = 0; b < ring - 1; b++)
            {
                // The cap rim has no repeated seam vertex, so the modulo closes the fan back to
                // the first rim vertex.
                int o = rimStart + b, iN = rimStart + (b + 1) % (ring - 1);
                capTris.Add(capStart); capTris.Add(iN); capTris.Add(o);
            }

            if (front)
            {
                // Mirroring Z turns the dome toward -Z; a mirror reverses triangle winding, so
                // Flip restores which side each triangle faces.
                for (int i = 0; i < verts.Count; i++) verts[i] = new Vector3(verts[i].x, verts[i].y, -verts[i].z);
                Flip(tris); Flip(capTris);
            }

            var mesh = new Mesh { name = front ? "TomatoFront" : "TomatoBack" };
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            // Two submeshes, so a renderer can assign separate materials to the skin (0) and the
            // cut face (1).
            mesh.subMeshCount = 2;
            mesh.SetTriangles(tris, 0);
            mesh.SetTriangles(capTris, 1);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Reverses each triangle in place by swapping its second and third indices; any one or two
        /// trailing indices are left as they are.
        /// </summary>
        public static void Flip(List<int> tris)
        {
            for (int i = 0; i + 2 < tris.Count; i += 3)
            {
                int t = tris[i + 1];
                tris[i + 1] = tris[i + 2];
                tris[i + 2] = t;
            }
        }
    }
}
