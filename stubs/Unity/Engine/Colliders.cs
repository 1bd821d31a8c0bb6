// A stand-in for Unity's colliders and raycasts, written for this project (not Unity's code): rays are tested for
// real against the collider's shape in world space (a mesh collider's triangles are hit from their front side only,
// as Unity's raycasts do by default).
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        /// <summary>
        /// For a CapsuleCollider this stub fills triangleIndex, barycentricCoordinate and
        /// textureCoord from the mesh; Unity gives -1 and zeros when the collider hit is not a
        /// MeshCollider.
        /// </summary>
        public int triangleIndex { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy || !RaycastLocal(ray, out hitInfo) || hitInfo.distance > maxDistance) { hitInfo = default; return false; }
            hitInfo.collider = this;
            return true;
        }

        internal abstract bool RaycastLocal(Ray ray, out RaycastHit hit);
        public abstract Bounds bounds { get; }

        // The world box around a local box.
        internal Bounds WorldBounds(Bounds local)
        {
            var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var e = local.extents;
                b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }

        // The ray in local space: a point at world distance t lies at o + d*t here too.
        internal void LocalRay(Ray ray, out Vector3 o, out Vector3 d)
        {
            o = transform.InverseTransformPoint(ray.origin);
            d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
        }

        internal Bounds MeshBounds()
        {
            var mf = GetComponent<MeshFilter>();
            return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override void OnAdded()
        {
            var mf = GetComponent<MeshFilter>();
            if (mf != null) sharedMesh = mf.sharedMesh;
        }

        public override Bounds bounds => sharedMesh != null ? WorldBounds(sharedMesh.bounds) : default;

        internal override bool RaycastLocal(Ray ray, out RaycastHit hit) => MeshRaycast(this, sharedMesh, ray, out hit);

        // Möller–Trumbore against every triangle, in the collider's local space; the nearest front-facing hit wins.
        internal static bool MeshRaycast(Collider col, Mesh mesh, Ray ray, out RaycastHit hit)
        {
            hit = default;
            if (mesh == null) return false;
            col.LocalRay(ray, out var o, out var d);
            var s = col.transform.lossyScale;
            bool mirrored = s.x * s.y * s.z < 0f;
            var verts = mesh.RawVertices;
            float best = float.PositiveInfinity;
            int bestTri = -1, triBase = 0;
            float bu = 0f, bv = 0f;
            int ia = 0, ib = 0, ic = 0;
            foreach (var tris in mesh.RawSubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = verts[tris[i]], e1 = verts[tris[i + 1]] - a, e2 = verts[tris[i + 2]] - a;
                    var p = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, p);
                    // det = -Dot(d, Cross(e1, e2)): the ray meets the front side only when det > 0.
                    if (det <= 1e-12f) continue;
                    float inv = 1f / det;
                    var tv = o - a;
                    float u = Vector3.Dot(tv, p) * inv;
                    if (u < 0f || u > 1f) continue;
                    var q = Vector3.Cross(tv, e1);
                    float v = Vector3.Dot(d, q) * inv;
                    if (v < 0f || u + v > 1f) continue;
                    float t = Vector3.Dot(e2, q) * inv;
                    if (t < 0f || t >= best) continue;
                    best = t; bestTri = (triBase + i) / 3; bu = u; bv = v;
                    ia = tris[i]; ib = tris[i + 1]; ic = tris[i + 2];
                }
                triBase += tris.Length;
            }
            if (bestTri < 0) return false;
            var tr = col.transform;
            Vector3 wa = tr.TransformPoint(verts[ia]), wb = tr.TransformPoint(verts[ib]), wc = tr.TransformPoint(verts[ic]);
            var n = Vector3.Cross(wb - wa, wc - wa).normalized;
            var bary = new Vector3(1f - bu - bv, bu, bv);
            hit = new RaycastHit
            {
                point = ray.origin + ray.direction * best,
                normal = mirrored ? -n : n,
                distance = best,
                triangleIndex = bestTri,
                barycentricCoordinate = bary,
                textureCoord = Interpolate(mesh.RawUv(0), ia, ib, ic, bary),
            };
            return true;
        }

        static Vector2 Interpolate(Vector2[] uv, int a, int b, int c, Vector3 w)
            => uv.Length > Mathf.Max(a, Mathf.Max(b, c)) ? uv[a] * w.x + uv[b] * w.y + uv[c] * w.z : Vector2.zero;
    }

    // Its shape is taken from the object's mesh (the capsule primitive's).
    public class CapsuleCollider : Collider
    {
        public override Bounds bounds => WorldBounds(MeshBounds());
        /// <summary>
        /// With no MeshFilter mesh this capsule is never hit, and its bounds are a unit box.
        /// Unity's CapsuleCollider keeps its own radius and height and is hit whatever mesh the
        /// object has.
        /// </summary>
        internal override bool RaycastLocal(Ray ray, out RaycastHit hit)
        {
            var mf = GetComponent<MeshFilter>();
            return MeshCollider.MeshRaycast(this, mf != null ? mf.sharedMesh : null, ray, out hit);
        }
    }

}
