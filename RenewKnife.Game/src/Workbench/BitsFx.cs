using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// Small flung mesh bits with gravity, drag and a floor to land on. The
    /// pool is capped at MaxBits; once full, the oldest entries are reused.
    /// </summary>
    internal sealed class BitsFx : MonoBehaviour
    {
        /// <summary>
        /// Hard cap on pooled GameObjects. Spawn never creates more than this many; after that it
        /// reuses slots.
        /// </summary>
        public const int MaxBits = 64;
        private readonly List<Bit> bits = new List<Bit>();
        private int next;
        private sealed class Bit
        {
            public GameObject Go;
            public MeshFilter Mf;
            public MeshRenderer Mr;
            public Vector3 Vel;
            public Vector3 Spin;
            public Vector3 Size;
            public float Life;
            public float Age;
            public float Gravity;
            public float Drag;
            public float FloorY;
            public bool Stick;
            public bool Landed;
        }
        public static BitsFx Create(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<BitsFx>();
        }
        /// <summary>
        /// One piece. <paramref name="size"/> is the local scale of the bit.
        /// </summary>
        public void Spawn(Mesh mesh, Material mat, Vector3 pos, Vector3 vel,
            Vector3 size, float life, float gravity, float drag, float floorY, bool stick)
        {
            // A missing mesh or material drops the spawn without taking or reusing a slot.
            if (mesh == null || mat == null)
            {
                return;
            }
            Bit b;
            if (bits.Count < MaxBits)
            {
                b = new Bit();
                b.Go = new GameObject("Bit");
                b.Go.transform.SetParent(transform, false);
                b.Mf = b.Go.AddComponent<MeshFilter>();
                b.Mr = b.Go.AddComponent<MeshRenderer>();
                b.Mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                bits.Add(b);
            }
            else
            {
                // Once the pool is full, slots are reused in turn from index 0. An active bit can
                // be cut short and restarted.
                b = bits[next % bits.Count];
                next++;
            }
            b.Mf.sharedMesh = mesh;
            b.Mr.sharedMaterial = mat;
            b.Go.SetActive(true);
            b.Go.transform.position = pos;
            // Random start orientation; it tumbles while in the air.
            b.Go.transform.rotation = Random.rotation;
            b.Go.transform.localScale = size;
            b.Vel = vel;
            // Up to 720 degrees per second on each axis, applied each frame as Euler angles.
            b.Spin = Random.insideUnitSphere * 720f;
            b.Size = size;
            // The 0.05 floor keeps the shrink fade in Update from dividing by zero.
            b.Life = Mathf.Max(0.05f, life);
            b.Age = 0f;
            b.Gravity = gravity;
            b.Drag = drag;
            b.FloorY = floorY;
            b.Stick = stick;
            b.Landed = false;
        }
        /// <summary>Hide everything at once (the next attempt starts clean).</summary>
        public void Clear()
        {
            for (int i = 0; i < bits.Count; i++)
            {
                if (bits[i].Go != null)
                {
                    bits[i].Go.SetActive(false);
                }
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // While time is paused, bits neither move nor age.
            if (dt <= 0f)
            {
                return;
            }
            for (int i = 0; i < bits.Count; i++)
            {
                var b = bits[i];
                // Hidden bits stay in the list and are skipped until Spawn reuses them.
                if (b.Go == null || !b.Go.activeSelf) continue;
                b.Age += dt;
                if (b.Age >= b.Life)
                {
                    b.Go.SetActive(false);
                    continue;
                }
                var tr = b.Go.transform;
                if (!b.Landed)
                {
                    b.Vel += Vector3.down * b.Gravity * dt;
                    // Exponential decay does not depend on frame rate. With drag 2, speed falls to
                    // about 13.5% after one second, however that second is split into frames.
                    b.Vel *= Mathf.Exp(-b.Drag * dt);
                    var pos = tr.position + b.Vel * dt;
                    tr.rotation = Quaternion.Euler(b.Spin * dt) * tr.rotation;
                    if (pos.y <= b.FloorY)
                    {
                        pos.y = b.FloorY;
                        if (b.Stick)
                        {
                            b.Landed = true;
                            // Lie flattened on the floor with a random yaw.
                            tr.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                            // Example: a bit of size (0.01, 0.01, 0.02) lands with scale (0.028,
                            // 0.0022, 0.028).
                            float flat = Mathf.Max(b.Size.x, b.Size.z) * 1.4f;
                            tr.localScale = new Vector3(flat, b.Size.y * 0.22f, flat);
                        }
                        else
                        {
                            // A bit that does not stick loses its vertical speed, and on first
                            // touch 70% of its horizontal speed. It then slides along the floor,
                            // clamped there each frame.
                            float keep = tr.position.y > b.FloorY ? 0.3f : 1f;
                            b.Vel = new Vector3(b.Vel.x * keep, 0f, b.Vel.z * keep);
                            if (keep < 1f) b.Spin *= 0.2f;
                        }
                    }
                    tr.position = pos;
                }
                // Shrink out over the last 30% of its life while airborne.
                float t = 1f - Mathf.Clamp01((b.Age - b.Life * 0.7f) / (b.Life * 0.3f));
                // Landed bits keep their flattened scale and vanish only when Life runs out.
                // Example: Life 1 and Age 0.85 give t = 0.5, so the bit is half size.
                if (!b.Landed && t < 1f)
                {
                    tr.localScale = b.Size * t;
                }
            }
        }
    }
}
