/*
 * Plays 2D sound as one-shots from a fixed pool of sources and as per-group loops whose volume and
 * pitch are smoothed toward targets. PlayOneShot and SetLoop call Init first, which creates a
 * persistent root object holding the sources and a runner whose Update feeds unscaled frame time
 * to Tick. Clips for a group are loaded once from Resources under "Audio/" plus the group name and
 * cached, empty results included, until ClearCache. Loops sit in a dictionary for lookup and a
 * list for Tick; stopping only lowers a target, and Tick stops the source after the fade.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Game.Audio
{
    /// <summary>2D zvuk: krátké efekty z poolu hlasů a plynulé smyčky; klipy se načítají po skupinách z Resources/Audio.</summary>
    public static class GameAudio
    {
        /// <summary>
        /// Size of the one-shot pool; once every voice is busy, the next voice in rotation is cut
        /// off.
        /// </summary>
        private const int OneShotVoices = 12;
        private const string ResourceRoot = "Audio/";
        /// <summary>
        /// Time constants in seconds for Tick's exponential smoothing: attack when loop volume
        /// rises, release when it falls, glide for pitch.
        /// </summary>
        private const float LoopAttack = 0.06f;
        private const float LoopRelease = 0.14f;
        private const float PitchGlide = 0.09f;

        private static GameObject root;
        private static AudioSource[] voices;
        private static int nextVoice;
        private static float master = 1f;
        /// <summary>
        /// Set by the runner on quit or destroy; Init returns early while it is true, so no audio
        /// objects are created during shutdown.
        /// </summary>
        internal static bool Quitting;

        private static readonly Dictionary<string, AudioClip[]> clipCache = new Dictionary<string, AudioClip[]>();
        /// <summary>
        /// Last clip index picked per group, so PickClip can avoid an immediate repeat.
        /// </summary>
        private static readonly Dictionary<string, int> lastClip = new Dictionary<string, int>();
        private static readonly Dictionary<string, Loop> loops = new Dictionary<string, Loop>();
        private static readonly List<Loop> loopList = new List<Loop>();

        public static float MasterVolume
        {
            get => master;
            // Master is applied to a one-shot only when it starts, but to loops on every Tick.
            set => master = Mathf.Clamp01(value);
        }

        public static void Init()
        {
            // root is also null after its object has been destroyed; the loop tables are cleared
            // then because their sources belonged to the old root.
            if (root != null || Quitting) return;
            loops.Clear();
            loopList.Clear();
            root = new GameObject("GameAudio");
            Object.DontDestroyOnLoad(root);
            root.AddComponent<GameAudioRunner>();
            voices = new AudioSource[OneShotVoices];
            for (int i = 0; i < OneShotVoices; i++)
                voices[i] = CreateSource("Voice" + i, false);
            nextVoice = 0;
        }

        public static void PlayOneShot(string group, float volume = 1f)
        {
            if (string.IsNullOrEmpty(group)) return;
            Init();
            // Init leaves root null while Quitting is set.
            if (root == null) return;

            var clips = GetClips(group);
            if (clips.Length == 0) return;
            var clip = clips[PickClip(group, clips.Length)];
            if (clip == null) return;

            // volný hlas, jinak se přebije nejstarší v pořadí
            AudioSource source = null;
            for (int i = 0; i < voices.Length; i++)
            {
                // The scan starts at nextVoice and wraps, e.g. with nextVoice 10 it checks 10, 11,
                // 0, 1 and so on.
                int idx = (nextVoice + i) % voices.Length;
                if (voices[idx] != null && !voices[idx].isPlaying)
                {
                    source = voices[idx];
                    nextVoice = (idx + 1) % voices.Length;
                    break;
                }
            }
            // No idle voice: the one at nextVoice is stolen and the rotation moves on.
            if (source == null)
            {
                source = voices[nextVoice];
                nextVoice = (nextVoice + 1) % voices.Length;
            }
            // A pooled source may have been destroyed.
            if (source == null) return;

            source.Stop();
            source.clip = clip;
            source.loop = false;
            source.volume = Mathf.Clamp01(volume) * master;
            // A random pitch within about 4 percent varies repeated sounds.
            source.pitch = Random.Range(0.96f, 1.04f);
            source.Play();
        }

        public static void SetLoop(string group, float volume, float pitch = 1f)
        {
            if (string.IsNullOrEmpty(group)) return;
            Init();
            if (root == null) return;

            // A new loop is made when the group is unknown or its source was destroyed.
            if (!loops.TryGetValue(group, out var loop) || loop.Source == null)
            {
                // No source is created just to hold silence.
                if (volume <= 0.0001f) return;
                if (GetClips(group).Length == 0) return;
                loop = new Loop { Group = group, Source = CreateSource("Loop_" + group, true) };
                loops[group] = loop;
                loopList.Add(loop);
            }

            loop.TargetVolume = Mathf.Clamp01(volume);
            loop.TargetPitch = Mathf.Clamp(pitch, 0.25f, 3f);

            // Playback starts only when the source is stopped, at volume 0 so Tick fades it in; a
            // loop already playing just gets new targets and keeps its clip.
            if (loop.TargetVolume > 0.0001f && !loop.Source.isPlaying)
            {
                var clips = GetClips(group);
                if (clips.Length == 0) return;
                var clip = clips[PickClip(group, clips.Length)];
                if (clip == null) return;
                loop.Source.clip = clip;
                loop.Volume = 0f;
                loop.Pitch = loop.TargetPitch;
                loop.Source.volume = 0f;
                loop.Source.pitch = loop.Pitch;
                loop.Source.Play();
                // náhodný start, aby se opakované smyčky nepřekrývaly stejně
                if (clip.length > 1f)
                    loop.Source.time = Random.Range(0f, clip.length * 0.8f);
            }
        }

        public static void StopAllLoops()
        {
            // Only targets change; Tick fades each loop out and stops it.
            foreach (var loop in loopList)
                loop.TargetVolume = 0f;
        }

        public static bool HasClips(string group)
        {
            if (string.IsNullOrEmpty(group)) return false;
            // May load and cache the group, but does not call Init.
            return GetClips(group).Length != 0;
        }

        public static void ClearCache()
        {
            // The next GetClips reloads from Resources, and the next pick per group is
            // unrestricted.
            clipCache.Clear();
            lastClip.Clear();
        }

        internal static void Tick(float dt)
        {
            if (dt <= 0f) return;
            foreach (var loop in loopList)
            {
                if (loop.Source == null) continue;

                float tau = loop.TargetVolume > loop.Volume ? LoopAttack : LoopRelease;
                // Frame-rate independent smoothing, e.g. dt 0.016 with attack 0.06 gives 1 -
                // exp(-0.267) ≈ 0.23 of the gap closed this frame; with release 0.14 it is about
                // 0.11.
                loop.Volume = Mathf.Lerp(loop.Volume, loop.TargetVolume, 1f - Mathf.Exp(-dt / tau));
                // Snaps the last bit so volume reaches its target exactly.
                if (Mathf.Abs(loop.Volume - loop.TargetVolume) < 0.0005f) loop.Volume = loop.TargetVolume;
                loop.Pitch = Mathf.Lerp(loop.Pitch, loop.TargetPitch, 1f - Mathf.Exp(-dt / PitchGlide));

                // Master is reapplied here so a MasterVolume change reaches loops next frame.
                loop.Source.volume = loop.Volume * master;
                loop.Source.pitch = loop.Pitch;

                // A silenced loop stays in the list and can be restarted by SetLoop.
                if (loop.TargetVolume <= 0.0001f && loop.Volume <= 0.002f && loop.Source.isPlaying)
                    loop.Source.Stop();
            }
        }

        private static AudioSource CreateSource(string name, bool loop)
        {
            var go = new GameObject(name);
            // Requires root; children go with it, surviving scene loads.
            go.transform.SetParent(root.transform, false);
            var source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = loop;
            // Fully 2D with no Doppler, starting silent.
            source.spatialBlend = 0f;
            source.dopplerLevel = 0f;
            source.volume = 0f;
            return source;
        }

        private static AudioClip[] GetClips(string group)
        {
            // A cached empty array is returned too, so missing folders are not reloaded.
            if (clipCache.TryGetValue(group, out var clips) && clips != null) return clips;
            clips = Resources.LoadAll<AudioClip>(ResourceRoot + group) ?? new AudioClip[0];
            clipCache[group] = clips;
            return clips;
        }

        // Náhodný klip skupiny, ale nikdy dvakrát po sobě stejný.
        private static int PickClip(string group, int count)
        {
            if (count <= 1)
            {
                lastClip[group] = 0;
                return 0;
            }
            if (!lastClip.TryGetValue(group, out var last)) last = -1;

            int pick;
            if (last < 0 || last >= count)
            {
                pick = Random.Range(0, count);
            }
            else
            {
                // Draws from count - 1 values and skips past last, e.g. count 4, last 2: draws 0,
                // 1, 2 become 0, 1, 3, each equally likely.
                pick = Random.Range(0, count - 1);
                if (pick >= last) pick++;
            }
            lastClip[group] = pick;
            return pick;
        }

        /// <summary>
        /// Volume and Pitch are the smoothed current values; the Target fields are set by SetLoop.
        /// </summary>
        private sealed class Loop
        {
            public string Group;
            public AudioSource Source;
            public float Volume;
            public float TargetVolume;
            public float Pitch = 1f;
            public float TargetPitch = 1f;
        }
    }

    /// <summary>
    /// Added to the root by Init to drive Tick each frame and flag shutdown.
    /// </summary>
    internal sealed class GameAudioRunner : MonoBehaviour
    {
        private void Update() => GameAudio.Tick(Time.unscaledDeltaTime);
        private void OnApplicationQuit() => GameAudio.Quitting = true;
        private void OnDestroy() => GameAudio.Quitting = true;
    }
}
