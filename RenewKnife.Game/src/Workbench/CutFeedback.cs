/*
 * Turns a cut outcome into feedback on the workbench (sound, camera jolt, blood drop, bandage),
 * computes a hand-tremor screen offset from the day's remaining tremor time, and maps outcomes to
 * message keys. Play is called once per cut. TremorOffset reads Time.unscaledTime, so calling it
 * every frame gives a moving offset. MessageKey returns null when there is no message.
 */
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// 错切手感：所有结果都播 cut_ouch（ForgivenByGlove 音量较轻）；ForgivenByGlove 只加轻微镜头震动；
    /// 其余结果加满幅震动、在切点生成血滴并给手缠上绷带。
    /// 抖动是偏移不是平移，由 TremorOffset 按剩余抖动时间给出。
    /// </summary>
    public static class CutFeedback
    {
        /// <summary>
        /// Remaining tremor time at or above which strength is full: for example, 60 seconds left
        /// gives a strength of 0.5.
        /// </summary>
        public const float TremorFullSeconds = 120f;
        public const float TremorMinPixels = 1.5f;
        public const float TremorMaxPixels = 7f;

        public static void Play(WorkbenchScene bench, CutOutcome outcome)
        {
            // The sound plays even when bench is null, because the null check comes after it.
            if (outcome == CutOutcome.None) return;
            GameAudio.PlayOneShot("cut_ouch", outcome == CutOutcome.ForgivenByGlove ? 0.6f : 0.9f);
            if (bench == null) return;
            if (outcome == CutOutcome.ForgivenByGlove)
            {
                bench.AddCameraJolt(0.4f);
                return;
            }
            // This branch is reached by Bandaged, DayOver and any other outcome that is not None.
            // The bandage is skipped when the bench has no Hand.
            bench.AddCameraJolt(1f);
            bench.SpawnBloodDrop(bench.CutSpot());
            if (bench.Hand != null) bench.Hand.AddBandage();
        }

        /// <summary>按剩余抖动时间在 1.5–7px（1080p 基准）间插值的噪声位移。</summary>
        public static Vector2 TremorOffset(DayState day)
        {
            if (day == null || day.TremorSecondsLeft <= 0f) return Vector2.zero;
            // Example: 60 seconds left gives strength 0.5, which lerps to 4.25 pixels. At a screen
            // height of 1440 that becomes about 5.67 pixels.
            float strength = Mathf.Clamp01(day.TremorSecondsLeft / TremorFullSeconds);
            float pixels = Mathf.Lerp(TremorMinPixels, TremorMaxPixels, strength) * (Screen.height / 1080f);
            float t = Time.unscaledTime;
            // Each axis adds a slow octave spanning roughly [-1, 1] and a faster octave spanning
            // roughly [-0.35, 0.35]. Different frequencies and fixed second coordinates keep x and
            // y uncorrelated. The combined amplitude can reach about 1.35 times pixels.
            float nx = (Mathf.PerlinNoise(t * 5.3f, 0.17f) - 0.5f) * 2f
                     + (Mathf.PerlinNoise(t * 13.1f, 3.1f) - 0.5f) * 0.7f;
            float ny = (Mathf.PerlinNoise(1.7f, t * 4.7f) - 0.5f) * 2f
                     + (Mathf.PerlinNoise(9.2f, t * 12.3f) - 0.5f) * 0.7f;
            return new Vector2(nx, ny) * pixels;
        }

        public static string MessageKey(CutOutcome outcome)
        {
            switch (outcome)
            {
                case CutOutcome.ForgivenByGlove: return "bench.cut.glove";
                case CutOutcome.Bandaged: return "bench.cut.bandage";
                case CutOutcome.DayOver: return "bench.cut.dayover";
                // None and any unlisted outcome give null, so callers must handle the case where
                // there is no message.
                default: return null;
            }
        }
    }
}
