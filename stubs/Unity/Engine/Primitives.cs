// Meshes for GameObject.CreatePrimitive, written for this project (not Unity's code): the shapes and sizes of
// Unity's primitives (cube 1, sphere diameter 1, cylinder and capsule 2 high, plane 10×10, quad 1×1 facing -Z).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    static class Primitives
    {
        internal static Mesh Build(PrimitiveType type)
        {
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            Func<Vector3, Vector3> outward;
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        var a = Mathf.Abs(n.y) > 0.5f ? Vector3.forward : Vector3.up;
                        var b = Vector3.Cross(n, a);
                        Quad(v, uv, t, n * 0.5f, b, a, 1, 1);
                    }
                    outward = c => c;
                    break;
                case PrimitiveType.Plane:
                    Quad(v, uv, t, Vector3.zero, Vector3.right * 10f, Vector3.forward * 10f, 10, 10);
                    outward = c => Vector3.up;
                    break;
                case PrimitiveType.Quad:
                    Quad(v, uv, t, Vector3.zero, Vector3.right, Vector3.up, 1, 1);
                    outward = c => Vector3.back;
                    break;
                case PrimitiveType.Sphere:
                    Revolve(v, uv, t, 16, i => { float a = Mathf.PI * i / 16f; return new Vector2(0.5f * Mathf.Sin(a), -0.5f * Mathf.Cos(a)); }, 24);
                    outward = c => c;
                    break;
                case PrimitiveType.Capsule:
                    Revolve(v, uv, t, 17, i =>
                    {
                        float a = Mathf.PI * (i < 9 ? i : i - 1) / 16f;
                        return new Vector2(0.5f * Mathf.Sin(a), -0.5f * Mathf.Cos(a) + (i < 9 ? -0.5f : 0.5f));
                    }, 24);
                    outward = c => c - new Vector3(0f, Mathf.Clamp(c.y, -0.5f, 0.5f), 0f);
                    break;
                default: // Cylinder: side, then the two caps
                    Revolve(v, uv, t, 1, i => new Vector2(0.5f, i == 0 ? -1f : 1f), 24);
                    foreach (float y in new[] { -1f, 1f })
                    {
                        int centre = v.Count;
                        v.Add(new Vector3(0f, y, 0f)); uv.Add(new Vector2(0.5f, 0.5f));
                        for (int j = 0; j <= 24; j++)
                        {
                            float a = 2f * Mathf.PI * j / 24f;
                            v.Add(new Vector3(0.5f * Mathf.Cos(a), y, 0.5f * Mathf.Sin(a)));
                            uv.Add(new Vector2(0.5f + 0.5f * Mathf.Cos(a), 0.5f + 0.5f * Mathf.Sin(a)));
                            if (j > 0) t.AddRange(new[] { centre, centre + j, centre + j + 1 });
                        }
                    }
                    outward = c => Mathf.Abs(c.y) > 0.999f ? new Vector3(0f, c.y, 0f) : new Vector3(c.x, 0f, c.z);
                    break;
            }
            // Each triangle faces outward (front = clockwise seen from outside, as Unity draws).
            for (int i = 0; i < t.Count; i += 3)
            {
                Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), outward((a + b + c) / 3f)) < 0f) (t[i + 1], t[i + 2]) = (t[i + 2], t[i + 1]);
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.SetVertices(v);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(t, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            return mesh;
        }

        // A grid of nu×nv cells centred on c, spanning the vectors su (u from 0 to 1) and sv.
        static void Quad(List<Vector3> v, List<Vector2> uv, List<int> t, Vector3 c, Vector3 su, Vector3 sv, int nu, int nv)
        {
            int start = v.Count;
            for (int j = 0; j <= nv; j++)
                for (int i = 0; i <= nu; i++)
                {
                    float u = (float)i / nu, w = (float)j / nv;
                    v.Add(c + su * (u - 0.5f) + sv * (w - 0.5f));
                    uv.Add(new Vector2(u, w));
                }
            for (int j = 0; j < nv; j++)
                for (int i = 0; i < nu; i++)
                {
                    int a = start + j * (nu + 1) + i;
                    t.AddRange(new[] { a, a + nu + 1, a + 1, a + 1, a + nu + 1, a + nu + 2 });
                }
        }

        // A surface of revolution about Y: profile(i) = (radius, y) for i = 0..rings, segments around.
        static void Revolve(List<Vector3> v, List<Vector2> uv, List<int> t, int rings, Func<int, Vector2> profile, int segments)
        {
            int start = v.Count;
            for (int i = 0; i <= rings; i++)
            {
                var p = profile(i);
                for (int j = 0; j <= segments; j++)
                {
                    float a = 2f * Mathf.PI * j / segments;
                    v.Add(new Vector3(p.x * Mathf.Cos(a), p.y, p.x * Mathf.Sin(a)));
                    uv.Add(new Vector2((float)j / segments, (float)i / rings));
                }
            }
            for (int i = 0; i < rings; i++)
                for (int j = 0; j < segments; j++)
                {
                    int a = start + i * (segments + 1) + j, b = a + segments + 1;
                    t.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
        }
    }
}
