using System;
using RenewKnife.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace RenewKnife.Game.Workbench
{
    internal static class StageCommon
    {
        /// <summary>
        /// Starts far in the past so InGrace is false at launch. It is static, so the grace window
        /// carries across stages and contexts.
        /// </summary>
        private static float lastCutTime = -100f;
        public const float CutGraceSeconds = 2.5f;
        /// <summary>Blood reading visible on the knife after a cutting mistake.</summary>
        public const float BloodAfterCut = 0.35f;
        /// <summary>Tremor length applied after an injury when no tremor is running yet.</summary>
        public const float FallbackTremorSeconds = 90f;

        /// <summary>True when the pointer is over a Canvas control (menu, warning). Scene geometry
        /// must then treat the click as a UI press, never as blade input.</summary>
        public static bool PointerOverUI()
        {
            var es = EventSystem.current;
            return es != null && es.IsPointerOverGameObject();
        }

        /// <summary>
        /// The cursor is shown only over UI. Over the scene it stays hidden.
        /// </summary>
        public static void UpdateCursor(bool overUI)
        {
            var visible = overUI;
            if (Cursor.visible != visible)
                Cursor.visible = visible;
        }

        public static void RestoreCursor()
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        public static Vector2 MousePosition(StageContext ctx)
        {
            var m = Mouse.current;
            // With no mouse the centre of the screen is used, and tremor is still added.
            var pos = m != null ? m.position.ReadValue() : new Vector2(Screen.width * .5f, Screen.height * .5f);
            return pos + CutFeedback.TremorOffset(ctx != null && ctx.Profile != null ? ctx.Profile.Day : null);
        }

        public static float ScrollNotches()
        {
            var m = Mouse.current;
            if (m == null) return 0f;
            var y = m.scroll.ReadValue().y;
            // Dead zone: tiny wheel jitter reads as no scroll.
            if (Mathf.Abs(y) < 0.01f) return 0f;
            // Values above 10 are taken as raw wheel units at 120 per notch (240 gives 2). Small
            // values pass through unchanged.
            return Mathf.Abs(y) > 10f ? y / 120f : y;
        }

        public static bool ShiftHeld()
        {
            var k = Keyboard.current;
            return k != null && (k.leftShiftKey.isPressed || k.rightShiftKey.isPressed);
        }

        /// <summary>Intersect the cursor ray with a world-space plane (null-safe).</summary>
        public static bool RayToPlane(Camera cam, Vector2 screen, Plane plane, out Vector3 hit)
        {
            hit = Vector3.zero;
            if (cam == null) return false;
            var ray = cam.ScreenPointToRay(new Vector3(screen.x, screen.y, 0f));
            if (!plane.Raycast(ray, out var dist)) return false;
            hit = ray.GetPoint(dist);
            return true;
        }

        /// <summary>Sharpness cap from the player's current workshop tools.</summary>
        public static float ToolCap(StageContext ctx)
            => ctx == null || ctx.Profile == null || ctx.Profile.Tools == null
                ? ToolSet.CapLevel1
                : ctx.Profile.Tools.SharpnessCap;

        /// <summary>0..1 sharpness at normalized edge position t, capped by the tools.</summary>
        public static float SharpnessAt(KnifeState k, float t, float cap)
        {
            if (k == null || k.Edge == null || k.Edge.Length == 0) return 0f;
            // t = 1 would index Length, so the index is clamped to the last segment. With 10
            // segments, t = 0.55 gives segment 5.
            var i = Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01(t) * k.Edge.Length), 0, k.Edge.Length - 1);
            var seg = k.Edge[i];
            // Sharpness is on a 0..100 scale and is capped before normalising. Sharpness 80 with
            // cap 60 gives 0.6.
            return seg == null ? 0f : Mathf.Clamp01(Mathf.Min(seg.Sharpness, cap) / 100f);
        }

        public static System.Random Rng(StageContext ctx)
        {
            // Created lazily and kept on the context. ctx is dereferenced unguarded, so it must
            // not be null.
            if (ctx.Rng == null)
                ctx.Rng = new System.Random();
            return ctx.Rng;
        }

        /// <summary>
        /// Uses scaled time, so a zero timeScale freezes the window.
        /// </summary>
        public static bool InGrace() => Time.time - lastCutTime < CutGraceSeconds;

        /// <summary>Probabilistic injury from contact with registered risk (per second of exposure).</summary>
        public static bool RollCut(StageContext ctx, float perSecond, float dt)
        {
            if (ctx == null || ctx.Profile == null || ctx.Profile.Day == null) return false;
            if (perSecond <= 0f || dt <= 0f || InGrace()) return false;
            // Per-frame chance from a constant rate, which keeps risk independent of frame rate. A
            // rate of 0.5/s with dt 0.02 gives p ≈ 0.00995.
            var p = 1.0 - Math.Exp(-perSecond * dt);
            return Rng(ctx).NextDouble() < p;
        }

        public static CutOutcome RegisterCut(StageContext ctx)
        {
            if (ctx == null || ctx.Profile == null || ctx.Profile.Day == null) return CutOutcome.None;
            var outcome = ctx.Profile.Day.RegisterCut(ctx.Profile.Tools);
            ApplyCutConsequences(ctx, outcome);
            return outcome;
        }

        /// <summary>Visible consequences of a cutting mistake: knife reading, hand tremor, scene redraw
        /// and feedback. Also starts the grace window.</summary>
        public static void ApplyCutConsequences(StageContext ctx, CutOutcome o)
        {
            // No outcome means no grace window and no feedback.
            if (o == CutOutcome.None) return;
            // Every other outcome, including a glove save, restarts the grace window.
            lastCutTime = Time.time;
            if (o == CutOutcome.Bandaged || o == CutOutcome.DayOver)
            {
                // Max keeps a heavier existing stain.
                if (ctx.Knife != null)
                    ctx.Knife.BloodStain = Mathf.Max(ctx.Knife.BloodStain, BloodAfterCut);
                var d = ctx.Profile != null ? ctx.Profile.Day : null;
                // An injury starts a tremor only when none is running. A running tremor is never
                // extended.
                if (d != null && d.TremorSecondsLeft <= 0f)
                    d.TremorSecondsLeft = FallbackTremorSeconds;
                if (ctx.View != null) ctx.View.Refresh();
            }
            CutFeedback.Play(ctx.Bench, o);
        }

        /// <summary>Outcome of a Day.RegisterCut already performed elsewhere.</summary>
        public static CutOutcome OutcomeAfterRegisteredCut(DayState day, bool gloveUsedBefore)
        {
            // A missing day counts as an injury.
            if (day == null) return CutOutcome.Bandaged;
            if (day.IsOver) return CutOutcome.DayOver;
            // A glove save counts only if the glove flipped to used during this cut.
            if (day.GloveUsed && !gloveUsedBefore) return CutOutcome.ForgivenByGlove;
            return CutOutcome.Bandaged;
        }

        public static void AddPassedTest(KnifeState k, SharpnessTestKind kind, bool passed)
        {
            // Failing a test never removes an earlier pass.
            if (!passed || k == null) return;
            if (k.PassedTests == null) k.PassedTests = new System.Collections.Generic.List<SharpnessTestKind>();
            // Each kind is kept at most once.
            if (!k.PassedTests.Contains(kind)) k.PassedTests.Add(kind);
        }
    }
}
