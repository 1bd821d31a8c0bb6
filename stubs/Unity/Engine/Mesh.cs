// A stand-in for Unity's Mesh and MeshFilter, written for this project (not Unity's code): the mesh keeps its arrays and
// submeshes and computes bounds, normals and tangents; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        readonly Vector2[][] m_Uvs = { new Vector2[0], new Vector2[0] };
        readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        public Mesh() { name = ""; }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = Copy(value); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = Copy(value); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = Copy(value); }
        public Vector2[] uv { get => (Vector2[])m_Uvs[0].Clone(); set => m_Uvs[0] = Copy(value); }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        // All submeshes' triangles, one after another; setting them makes a single submesh.
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in m_SubMeshes) all.AddRange(s); return all.ToArray(); }
            set { m_SubMeshes.Clear(); m_SubMeshes.Add(Copy(value)); RecalculateBounds(); }
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (value >= 0 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            // An index past subMeshCount grows subMeshCount here, while Unity reports an error and
            // sets no triangles.
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            var t = Copy(triangles);
            if (baseVertex != 0) for (int i = 0; i < t.Length; i++) t[i] += baseVertex;
            m_SubMeshes[submesh] = t;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetTriangles(triangles.ToArray(), submesh, calculateBounds, baseVertex);

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => m_Uvs[channel] = uvs.ToArray();
        internal Vector3[] RawVertices => m_Vertices;
        internal Vector2[] RawUv(int channel) => m_Uvs[channel];
        internal List<int[]> RawSubMeshes => m_SubMeshes;

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_Colors = new Color[0];
            for (int i = 0; i < m_Uvs.Length; i++) m_Uvs[i] = new Vector2[0];
            m_SubMeshes.Clear(); m_SubMeshes.Add(new int[0]);
            bounds = default;
        }

        /// <summary>
        /// Does nothing in this stub, while Unity marks the mesh's buffers for frequent updates.
        /// </summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex gets the normalized sum of its triangles' (area-weighted) face normals.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var sub in m_SubMeshes)
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    var f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        // Tangents along the uv's u direction, orthogonalized against the normal; w gives the bitangent's side.
        public void RecalculateTangents()
        {
            var uv = m_Uvs[0];
            if (uv.Length != m_Vertices.Length || m_Normals.Length != m_Vertices.Length) return;
            var tan = new Vector3[m_Vertices.Length];
            var bit = new Vector3[m_Vertices.Length];
            foreach (var sub in m_SubMeshes)
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                    Vector2 d1 = uv[b] - uv[a], d2 = uv[c] - uv[a];
                    float det = d1.x * d2.y - d2.x * d1.y;
                    if (Mathf.Abs(det) < 1e-12f) continue;
                    float r = 1f / det;
                    var t = (e1 * d2.y - e2 * d1.y) * r;
                    var s = (e2 * d1.x - e1 * d2.x) * r;
                    tan[a] += t; tan[b] += t; tan[c] += t;
                    bit[a] += s; bit[b] += s; bit[c] += s;
                }
            var result = new Vector4[m_Vertices.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var n = m_Normals[i];
                var t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                if (t == Vector3.zero) t = Vector3.Cross(n, Mathf.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Hands back the shared mesh itself and creates an empty one only when none is set. Unity
        /// instead duplicates an assigned shared mesh on the first read, so this filter gets its
        /// own copy.
        /// </summary>
        public Mesh mesh { get => sharedMesh ??= new Mesh(); set => sharedMesh = value; }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
