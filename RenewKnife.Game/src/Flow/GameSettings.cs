/*
 * Persists settings in PlayerPrefs under fixed keys and pushes them into live systems: language to
 * Core.Loc and the player profile, volume to GameAudio, display mode and size to Screen, and bench
 * options to Workbench.BenchOptions. The Load methods read stored values at startup, with
 * LoadLanguage also loading bench options. Setters change the live value, write the key and save
 * at once, except SetVolume, whose save is left to SaveVolume.
 */
using UnityEngine;

namespace RenewKnife.Game.Flow
{
    /// <summary>Autoritativní uložené nastavení hry (PlayerPrefs) a aplikace z hlavního menu i startu scény.</summary>
    public static class GameSettings
    {
        private const string KeyLanguage = "rk_language";
        private const string KeyVolume = "rk_volume";
        private const string KeyFullscreen = "rk_fullscreen";
        private const string KeyResW = "rk_res_w";
        private const string KeyResH = "rk_res_h";
        private const string KeyPressure = "rk_pressure_mode";
        private const string KeySparks = "rk_sparks";
        private const string KeyAngleHelp = "rk_angle_help";

        /// <summary>
        /// Defaults to 0.8 until LoadAndApplyAudioAndDisplay or SetVolume runs.
        /// </summary>
        public static float Volume { get; private set; } = 0.8f;

        /// <summary>Nahraje volby měřicí pomůcky z PlayerPrefs (idempotentní).</summary>
        public static void LoadBenchOptions()
        {
            // Pressure is stored as 1 for Stroke and any other value means Hold; sparks and angle
            // help default to on when no key exists.
            Workbench.BenchOptions.Pressure = PlayerPrefs.GetInt(KeyPressure, 0) == 1
                ? Workbench.PressureMode.Stroke
                : Workbench.PressureMode.Hold;
            Workbench.BenchOptions.ShowSparks = PlayerPrefs.GetInt(KeySparks, 1) == 1;
            Workbench.BenchOptions.AngleHelp = PlayerPrefs.GetInt(KeyAngleHelp, 1) == 1;
        }
        public static void SetPressureMode(Workbench.PressureMode mode)
        {
            Workbench.BenchOptions.Pressure = mode;
            PlayerPrefs.SetInt(KeyPressure, mode == Workbench.PressureMode.Stroke ? 1 : 0);
            PlayerPrefs.Save();
        }
        public static void SetSparks(bool on)
        {
            Workbench.BenchOptions.ShowSparks = on;
            PlayerPrefs.SetInt(KeySparks, on ? 1 : 0);
            PlayerPrefs.Save();
        }
        public static void SetAngleHelp(bool on)
        {
            Workbench.BenchOptions.AngleHelp = on;
            PlayerPrefs.SetInt(KeyAngleHelp, on ? 1 : 0);
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Reads the current screen mode, not the stored key; any non-windowed mode counts as
        /// fullscreen.
        /// </summary>
        public static bool Fullscreen => Screen.fullScreenMode != FullScreenMode.Windowed;

        public static void LoadLanguage()
        {
            var lang = PlayerPrefs.GetString(KeyLanguage, "cs");
            // Unknown stored values fall back to "cs".
            if (lang != "cs" && lang != "en") lang = "cs";
            Core.Loc.Language = lang;
            LoadBenchOptions();
        }

        /// <summary>Hlasitost + rozlišení/celá obrazovka z uloženého nastavení (bootstrap).</summary>
        public static void LoadAndApplyAudioAndDisplay()
        {
            Volume = Mathf.Clamp01(PlayerPrefs.GetFloat(KeyVolume, 0.8f));
            // A failure in the audio side is logged and the stored volume is kept.
            try { Audio.GameAudio.MasterVolume = Volume; }
            catch (System.Exception e) { Debug.LogException(e); }

            // Display is touched only if something was stored; otherwise Unity's startup mode
            // stays. With only a width stored, fullscreen defaults to on.
            if (PlayerPrefs.HasKey(KeyFullscreen) || PlayerPrefs.HasKey(KeyResW))
            {
                bool fs = PlayerPrefs.GetInt(KeyFullscreen, 1) == 1;
                int w = PlayerPrefs.GetInt(KeyResW, 0);
                int h = PlayerPrefs.GetInt(KeyResH, 0);
                // A missing or zero size uses the current screen size.
                if (w <= 0 || h <= 0)
                {
                    w = Screen.width;
                    h = Screen.height;
                }
                // store is false so restoring does not rewrite the same keys.
                ApplyDisplay(fs, w, h, store: false);
            }
        }

        public static void SetLanguage(string lang)
        {
            // Other codes are ignored and nothing is saved.
            if (lang != "cs" && lang != "en") return;
            PlayerPrefs.SetString(KeyLanguage, lang);
            PlayerPrefs.Save();
            var gd = GameDirector.Instance;
            // The profile copy is updated only when a director and profile exist.
            if (gd != null && gd.Profile != null) gd.Profile.Language = lang;
            if (Core.Loc.Language != lang) Core.Loc.Language = lang;
        }
        public static void SetVolume(float v)
        {
            Volume = Mathf.Clamp01(v);
            try { Audio.GameAudio.MasterVolume = Volume; }
            catch (System.Exception e) { Debug.LogException(e); }
            PlayerPrefs.SetFloat(KeyVolume, Volume);
        }
        /// <summary>Persist hlasitost na disk (volat při potvrzení ve slideru, ne v každém snímku tažení).</summary>
        public static void SaveVolume() => PlayerPrefs.Save();
        public static void ApplyDisplay(bool fullscreen, int width, int height, bool store = true)
        {
            // FullScreenMode.FullScreenWindow (borderless) místo exkluzivního režimu.
            var mode = fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            // Without a positive size only the mode changes.
            if (width > 0 && height > 0)
                Screen.SetResolution(width, height, mode);
            else
                Screen.fullScreenMode = mode;

            if (store)
            {
                PlayerPrefs.SetInt(KeyFullscreen, fullscreen ? 1 : 0);
                // The size is stored as passed, including 0, which loading later replaces with the
                // screen size.
                PlayerPrefs.SetInt(KeyResW, width);
                PlayerPrefs.SetInt(KeyResH, height);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Falls back to the current screen size when nothing is stored.
        /// </summary>
        public static int StoredWidth => PlayerPrefs.GetInt(KeyResW, Screen.width);
        public static int StoredHeight => PlayerPrefs.GetInt(KeyResH, Screen.height);
    }
}
