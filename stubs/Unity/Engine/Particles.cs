// A stand-in for Unity's ParticleSystem, written for this project (not Unity's code): the system and its modules keep
// the values set on them; no particles are simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        /// <summary>
        /// Both arguments are ignored, and only isPlaying is cleared. Unity honours them, stopping
        /// child systems and clearing particles as asked.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
        /// <summary>
        /// Emits nothing, while Unity spawns count particles using these parameters.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { }

        public sealed class MainModule
        {
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve gravityModifier { get; set; } = 0f;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public int maxParticles { get; set; } = 1000;
        }

        public sealed class EmissionModule
        {
            public bool enabled { get; set; } = true;
        }

        public sealed class ShapeModule
        {
            public bool enabled { get; set; } = true;
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve size { get; set; } = 1f;
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float rotation { get; set; }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public AnimationCurve curve { get; set; }

            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            /// <summary>
            /// The multiplier is dropped in this stub, while Unity keeps it as the curve's
            /// multiplier.
            /// </summary>
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }
}
