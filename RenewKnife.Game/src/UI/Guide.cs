using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.Workbench;
using UnityEngine;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// The first-knife walk-through: one ui.guide.* step at a time, read from the state of the
    /// bench (what is still dirty, the angle, the burr, the tests passed). It runs until the
    /// first auction or until switched off in Settings, and is kept in PlayerPrefs beside the
    /// settings.
    /// </summary>
    public static class Guide
    {
        private const string KeyActive = "rk_guide";

        /// <summary>A step of the walk-through: its text key, and its place (from 1) among the phase's Count steps.</summary>
        public struct Step
        {
            public string Key;
            public int Index;
            public int Count;
        }

        /// <summary>On for a new player; off once finished.</summary>
        public static bool Active { get { return PlayerPrefs.GetInt(KeyActive, 1) == 1; } }

        public static void Finish()
        {
            PlayerPrefs.SetInt(KeyActive, 0);
            PlayerPrefs.Save();
        }

        public static void Restart()
        {
            PlayerPrefs.SetInt(KeyActive, 1);
            PlayerPrefs.Save();
        }

        /// <summary>True for the phase hints whose ground the running guide already walks through.</summary>
        public static bool Covers(string hintId)
        {
            if (!Active) return false;
            return hintId == "cleaning" || hintId == "repair" || hintId == "sharpening" || hintId == "strop" || hintId == "testing";
        }

        /// <summary>The step for what is on the bench now; false when the guide is off or there is no work.</summary>
        public static bool Current(GameDirector director, out Step step)
        {
            step = new Step();
            if (!Active || director == null || director.Profile == null) return false;
            KnifeState k = director.CurrentKnife;
            if (k == null) return false;
            switch (director.Phase)
            {
                case GamePhase.Cleaning: return Cleaning(k, out step);
                case GamePhase.Repair: step = Make("ui.guide.repair", 1, 1); return true;
                case GamePhase.Sharpening: return Sharpening(director, k, out step);
                case GamePhase.Testing:
                    bool passed = k.PassedTests != null && k.PassedTests.Count > 0;
                    step = passed ? Make("ui.guide.test.passed", 2, 2) : Make("ui.guide.test.pick", 1, 2);
                    return true;
                default: return false;
            }
        }

        /// <summary>Mud, then rust, then the handle; a remainder of 2 % (3 % on the handle) counts as clean, as the HUD shows it.</summary>
        private static bool Cleaning(KnifeState k, out Step step)
        {
            if (k.MudRemaining > 0.02f) step = Make("ui.guide.clean.mud", 1, 4);
            else if (k.RustRemaining > 0.02f) step = Make("ui.guide.clean.rust", 2, 4);
            else if (k.HandleGrimeRemaining > 0.03f)
                step = Make(k.HandleGrime == HandleGrimeKind.Grease ? "ui.guide.clean.handle.grease" : "ui.guide.clean.handle", 3, 4);
            else step = Make("ui.guide.clean.done", 4, 4);
            return true;
        }

        /// <summary>
        /// Lay the blade on, find the angle (within 2°, the HUD's "Angle: right"), stroke until
        /// the burr runs along the whole edge, flip; done once the edge would pass the paper
        /// test. The strop has its own single step.
        /// </summary>
        private static bool Sharpening(GameDirector director, KnifeState k, out Step step)
        {
            step = new Step();
            SharpeningStage ss = director.Sharpening;
            if (ss == null) return false;
            if (director.SelectedStone == StoneKind.Strop) { step = Make("ui.guide.sharpen.strop", 1, 1); return true; }
            SharpeningSession sess = ss.Session;
            float cap = director.Profile.Tools != null ? director.Profile.Tools.SharpnessCap : ToolSet.CapLevel1;
            if (k.EffectiveSharpness(cap) >= SharpnessTests.PaperPassAverage) step = Make("ui.guide.sharpen.done", 5, 5);
            else if (sess == null || (!ss.HasContact && k.StrokesLeft + k.StrokesRight == 0)) step = Make("ui.guide.sharpen.lay", 1, 5);
            else if (Mathf.Abs(ss.AngleDeg - sess.TargetAngleDeg) > 2f) step = Make("ui.guide.sharpen.angle", 2, 5);
            else if (sess.BurrProgress >= 1f) step = Make("ui.guide.sharpen.flip", 4, 5);
            else step = Make(BenchOptions.Pressure == PressureMode.Stroke ? "ui.guide.sharpen.stroke.lead" : "ui.guide.sharpen.stroke.hold", 3, 5);
            return true;
        }

        private static Step Make(string key, int index, int count)
        {
            return new Step { Key = key, Index = index, Count = count };
        }
    }
}
