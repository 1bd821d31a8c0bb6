/*
 * Sets up a world-space particle system that never emits on its own; particles come only from
 * explicit Emit calls. Create attaches a child GameObject and builds the system immediately. If
 * the additive material cannot be made, Build exits early, no system is added and ok stays false,
 * so every later Emit does nothing. Each Emit call spawns particles one at a time with their own
 * random position, velocity, size, lifetime and rotation.
 */
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// 切割火花：近白偏暖的叠加粒子，按需手动发射，生命 0.18–0.35s。
    /// </summary>
    public sealed class EdgeSparkles : MonoBehaviour
    {
        private ParticleSystem ps;
        /// <summary>
        /// Set only as the last step of a successful Build, and checked by Emit.
        /// </summary>
        private bool ok;

        public static EdgeSparkles Create(Transform parent)
        {
            GameObject go = new GameObject("EdgeSparkles");
            go.transform.SetParent(parent, false);
            EdgeSparkles s = go.AddComponent<EdgeSparkles>();
            s.Build();
            return s;
        }

        private void Build()
        {
            Material mat = BenchMaterials.AdditiveParticle(ProcTex.Dot(),
                new Color(1f, 0.95f, 0.85f, 1f));
            // Returning here happens before the ParticleSystem is added, so the object ends up
            // with no system at all.
            if (mat == null) return;
            ps = gameObject.AddComponent<ParticleSystem>();
            // Clears whatever the new system would play under its default settings before it is
            // reconfigured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ParticleSystem.MainModule m = ps.main;
            m.loop = false;
            m.playOnAwake = false;
            m.startLifetime = 0.28f;
            m.startSpeed = 0.01f;
            m.startSize = 0.006f;
            m.startColor = new Color(1f, 0.96f, 0.88f, 1f);
            // World space keeps emitted sparkles where they spawned even if the parent moves.
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.maxParticles = 256;
            m.gravityModifier = 0f;
            ParticleSystem.EmissionModule em = ps.emission;
            // With emission and shape off, the running system adds nothing by itself; only Emit
            // creates particles.
            em.enabled = false;
            ParticleSystem.ShapeModule sh = ps.shape;
            sh.enabled = false;
            ParticleSystem.SizeOverLifetimeModule sol = ps.sizeOverLifetime;
            sol.enabled = true;
            // Particles start at 20% of their size, peak at a quarter of their life, then shrink
            // to zero, giving a brief flash.
            AnimationCurve c = new AnimationCurve(
                new Keyframe(0f, 0.2f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0f));
            sol.size = new ParticleSystem.MinMaxCurve(1f, c);
            ParticleSystemRenderer r = GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            r.renderMode = ParticleSystemRenderMode.Billboard;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            // The system must be playing for manually emitted particles to simulate.
            ps.Play();
            ok = true;
        }

        /// <summary>在 world 附近发射 count 个：随机小偏移与速度、尺寸在 size 的 0.6–1.3 倍、
        /// 0.18–0.35s 生命。</summary>
        public void Emit(Vector3 world, int count, float size)
        {
            // The per-particle values set below replace the main module's 0.28 s lifetime and
            // 0.006 start size.
            if (!ok || ps == null || count <= 0) return;
            ParticleSystem.EmitParams p = new ParticleSystem.EmitParams();
            for (int i = 0; i < count; i++)
            {
                p.position = world + Random.insideUnitSphere * 0.002f;
                p.velocity = Random.insideUnitSphere * 0.015f;
                p.startSize = size * Random.Range(0.6f, 1.3f);
                p.startLifetime = Random.Range(0.18f, 0.35f);
                p.rotation = Random.Range(0f, 360f);
                // Particles are emitted one at a time so each gets its own random values from the
                // reused EmitParams. Once 256 particles are alive, the maxParticles cap limits any
                // further particles.
                ps.Emit(p, 1);
            }
        }
    }
}
