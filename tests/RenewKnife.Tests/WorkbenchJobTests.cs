using System;
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.Workbench;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

namespace RenewKnife.Tests
{
    /// <summary>Jobs of the workbench's cleaning and repair, played with the pointer, buttons and keys as Play plays them.</summary>
    [Collection("Game")]
    public class WorkbenchJobTests
    {
        static GameDirector D => GameJob.Director;
        static KnifeView View => D.CurrentView;

        /// <summary>A new game with the tools bought, then the knife laid on the bench as a bought one is.</summary>
        static KnifeState Bench(string id, Severity severity, int seed, params ShopItemId[] tools)
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            D.Profile.Money = 5000;
            foreach (ShopItemId t in tools) Assert.True(D.BuyShopItem(t));
            KnifeState k = KnifeFactory.Create(KnifeCatalog.Get(id), severity, seed);
            D.Profile.Inventory.Add(k);
            D.StartWorkOn(k);
            Host.RunFor(1.5f);
            return k;
        }

        static Vector2 S(Vector3 world) { Vector3 s = Camera.main.WorldToScreenPoint(world); return new Vector2(s.x, s.y); }
        static void Aim(Vector3 world) { HostInput.SetMouse(S(world)); Host.RunFor(0.1f); }
        static void Button(int button, bool down) { HostInput.SetMouseButton(button, down); Host.RunFrame(); }
        static void Hold(float seconds) { Button(0, true); Host.RunFor(seconds); Button(0, false); }
        static void RightClick() { Button(1, true); Button(1, false); Host.RunFor(1.5f); }
        static Vector3 Blade(float u, float v) => View.transform.TransformPoint(View.BladeToKnifeLocal(View.Geometry.PointAtUV(u, v)));
        static Vector3 Handle(float t)
        {
            var g = View.Geometry;
            return View.transform.TransformPoint(new Vector3(Mathf.Lerp(g.HandleFrontX, g.HandleButtX, t), g.HandleCenter.y, 0f));
        }

        /// <summary>Holds the left button while the pointer follows the path (time 0..1 → world point) for the seconds given.</summary>
        static void Scrub(float seconds, Func<float, Vector3> path)
        {
            Aim(path(0f));
            HostInput.SetMouseButton(0, true);
            int frames = Mathf.RoundToInt(seconds / Host.FrameStep);
            for (int f = 1; f <= frames; f++) { HostInput.SetMouse(S(path(f / (float)frames))); Host.RunFrame(); }
            Button(0, false);
        }

        /// <summary>5 mm circles at 1.5 turns a second, their centre running along the given line and back.</summary>
        static Func<float, Vector3> Circles(float seconds, Func<float, Vector3> line) => t =>
        {
            float a = t * seconds * 1.5f * 2f * Mathf.PI;
            return line(Mathf.PingPong(t * 2f, 1f)) + View.transform.TransformDirection(new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * 0.005f);
        };

        static string Line(string key) => GameJob.Screen().Find(l => l.StartsWith(Loc.Get(key).Split('{')[0]));

        [Fact]
        public void CleaningABoughtKnifeTakesMudRustAndGreaseOffWithTheOwnedToolsThenGoesOnToRepairOrSharpening()
        {
            KnifeState k = Bench("paring", Severity.Heavy, 19, ShopItemId.Spirit);
            CleaningStage c = D.Cleaning;
            Assert.Equal(CleaningTool.WaterBrush, c.Tool);
            float mud = k.MudRemaining, rust = k.RustRemaining, clean = c.Cleanliness;
            string bladeLine = Line("ui.hud.blade");

            // Keys pick the owned tools in their button order; a key past them does nothing.
            GameJob.Press(Key.Digit3);
            Assert.Equal(CleaningTool.Sand, c.Tool);
            GameJob.Press(Key.Digit5);
            Assert.Equal(CleaningTool.Sand, c.Tool);
            GameJob.Click("ui.tool.WaterBrush");
            Assert.Equal(CleaningTool.WaterBrush, c.Tool);

            Scrub(6f, Circles(6f, u => Blade(Mathf.Lerp(0.1f, 0.9f, u), 0.5f)));
            Host.RunFor(0.3f);
            Assert.True(k.MudRemaining < mud - 0.1f);
            Assert.True(c.Cleanliness > clean);
            Assert.NotEqual(bladeLine, Line("ui.hud.blade"));

            GameJob.Press(Key.Digit3);
            // Strokes along the blade, 1.5 cm each way at 2 a second, while sweeping the face.
            float stroke = 0.015f / View.BladeLength;
            Scrub(6f, t => Blade(Mathf.Lerp(0.15f, 0.85f, t) + stroke * Mathf.Sin(t * 6f * 2f * 2f * Mathf.PI), 0.5f));
            Assert.True(k.RustRemaining < rust - 0.03f, rust + " -> " + k.RustRemaining);

            Assert.Equal(BladeSide.Left, c.VisibleFace);
            RightClick();
            Assert.Equal(BladeSide.Right, c.VisibleFace);

            // Grease on the handle hardly moves under the rag, which says so; spirit takes it.
            GameJob.Press(Key.Digit2);
            float grime = k.HandleGrimeRemaining;
            Scrub(3f, Circles(3f, t => Handle(Mathf.Lerp(0.1f, 0.8f, t))));
            float byRag = grime - k.HandleGrimeRemaining;
            Assert.Equal("bench.status.handle_grease", c.StatusKey);
            GameJob.Press(Key.Digit4);
            Assert.Equal(CleaningTool.Spirit, c.Tool);
            grime = k.HandleGrimeRemaining;
            Scrub(3f, Circles(3f, t => Handle(Mathf.Lerp(0.1f, 0.8f, t))));
            Assert.True(grime - k.HandleGrimeRemaining > 3f * byRag && byRag > 0f);

            GameJob.Press(Key.Space);
            Assert.Equal(GamePhase.Repair, D.Phase);

            // A knife with nothing to repair (here one whose handle was never grimy) goes from cleaning straight to the stone.
            KnifeState plain = KnifeFactory.Create(KnifeCatalog.Get("chef20"), Severity.Light, 1);
            plain.InitialHandleGrime = plain.HandleGrimeRemaining = 0f;
            Assert.Empty(RepairModel.Tasks(plain));
            D.Profile.Inventory.Add(plain);
            D.StartWorkOn(plain);
            Host.RunFrame();
            GameJob.Press(Key.Space);
            Assert.Equal(GamePhase.Sharpening, D.Phase);
        }
    }
}
