// A stand-in for Unity's audio, written for this project (not Unity's code): sources keep their values and know
// whether they are playing (from Play until Stop, or until the clip has run out when not looping); no sound is made.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_Start, m_Offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;

        // Audio runs in real time, whatever Time.timeScale says.
        float Played => (Time.unscaledTime - m_Start) * Mathf.Abs(pitch);

        public bool isPlaying => m_Playing && clip != null && (loop || m_Offset + Played < clip.length);

        public float time
        {
            get
            {
                if (!isPlaying) return m_Offset;
                float t = m_Offset + Played;
                return loop && clip.length > 0f ? t % clip.length : t;
            }
            set { m_Offset = value; m_Start = Time.unscaledTime; }
        }

        public void Play() { if (m_Playing && !isPlaying) m_Offset = 0f; m_Playing = true; m_Start = Time.unscaledTime; }
        public void Stop() { m_Playing = false; m_Offset = 0f; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour { }
}
