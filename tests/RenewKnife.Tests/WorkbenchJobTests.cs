using System;
using System.Collections.Generic;
using System.Linq;
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.UI;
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

        static void Aim(Vector3 world) { HostInput.SetMouse(GameJob.OnScreen(world)); Host.RunFor(0.1f); }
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
            for (int f = 1; f <= frames; f++) { HostInput.SetMouse(GameJob.OnScreen(path(f / (float)frames))); Host.RunFrame(); }
            Button(0, false);
        }

        /// <summary>5 mm circles at 1.5 turns a second, their centre running along the given line and back.</summary>
        static Func<float, Vector3> Circles(float seconds, Func<float, Vector3> line) => t =>
        {
            float a = t * seconds * 1.5f * 2f * Mathf.PI;
            return line(1f - Mathf.Abs(t * 2f % 2f - 1f)) + View.transform.TransformDirection(new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * 0.005f);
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

        /// <summary>Oils the pivot when it runs dry and swings the blade by its middle between closed and as far as it goes, until it opens fully.</summary>
        static void FreeTheMechanism(KnifeState k)
        {
            var g = View.Geometry;
            for (int swing = 0; swing < 12 && !RepairModel.OpensFully(k); swing++)
            {
                if (k.PivotOil < 0.3f) { Aim(View.PivotWorld); Hold(4.2f); }
                float r = 0.5f * View.BladeLength, th = View.BladeAngleDeg;
                Vector3 At(float deg) => View.transform.TransformPoint(g.PivotPoint + r * new Vector3(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad), 0f));
                float lo = g.ClosedAngleDeg + 2f, hi = g.ClosedAngleDeg + View.MechanismOpenLimit * (g.OpenAngleDeg - g.ClosedAngleDeg) - 3f;
                Aim(At(th));
                HostInput.SetMouseButton(0, true);
                for (int f = 0, dir = -1; f < 600; f++)
                {
                    th += dir * 0.5f;
                    if (th < lo) dir = 1; else if (th > hi) dir = -1;
                    HostInput.SetMouse(GameJob.OnScreen(At(th))); Host.RunFrame();
                }
                Button(0, false);
            }
        }

        /// <summary>The screen points over the crack in the handle, in order along it (from a scan of the screen as the eye would find it).</summary>
        static List<Vector2> CrackPath()
        {
            var found = new List<(float along, Vector2 at)>();
            for (int x = 0; x < 1920; x += 8)
                for (int y = 0; y < 1080; y += 8)
                    if (View.TryGetHandleUV(Camera.main.ScreenPointToRay(new Vector3(x, y, 0f)), out Vector2 uv, out _, out _))
                    {
                        float along = View.CrackAlongAt(uv, out float d);
                        if (d < 0.002f) found.Add((along, new Vector2(x, y)));
                    }
            var path = new List<Vector2>();
            for (int i = 0; i <= 20 && found.Count > 0; i++)
                path.Add(found.OrderBy(p => Mathf.Abs(p.along - i / 20f)).First().at);
            return path;
        }

        [Fact]
        public void StrokesWithTheRagBelowTheKnifeNeverCut()
        {
            KnifeState k = Bench("chef20", Severity.Light, 1);
            foreach (var e in k.Edge) e.Sharpness = 60f;
            GameJob.Press(Key.Digit2);
            // Each stroke runs from one to three blade heights past the edge, off the knife.
            Vector3 edge = Blade(0.5f, 0f), away = edge - Blade(0.5f, 1f);
            for (int i = 0; i < 150; i++) Scrub(0.3f, t => edge + away * Mathf.Lerp(1f, 3f, t));
            Assert.Equal(0, D.Profile.Day.Cuts);
        }

        [Fact]
        public void EachRepairTaskIsDoneWithItsToolAndABlockerKeepsTheKnifeFromTheStoneUntilThen()
        {
            KnifeState k = Bench("twistlock", Severity.Heavy, 10);
            GameJob.Press(Key.Space);
            Host.RunFor(1.5f);
            Assert.Equal(GamePhase.Repair, D.Phase);
            Assert.Equal(RepairKind.ReplacePart, D.Repair.ActiveKind);

            // The missing lock ring and the stiff joint keep the knife from the stone, and the message says why.
            GameJob.Press(Key.Space);
            Assert.Equal(GamePhase.Repair, D.Phase);
            Assert.Contains(Loc.Get("repair.block.part") + "\n" + Loc.Get("repair.block.mechanism"), GameJob.Screen());

            // Without oil the pivot says so, and the list offers the shop.
            GameJob.Press(Key.Digit2);
            Host.RunFor(1.5f);
            Assert.Equal(RepairKind.FreeMechanism, D.Repair.ActiveKind);
            Aim(View.PivotWorld); Hold(0.5f);
            Assert.True(GameJob.Shows("repair.msg.needoil"));
            GameJob.Click("ui.repair.toshop");
            GameJob.Click("ui.common.yes");
            Assert.Equal(GamePhase.Shop, D.Phase);
            Assert.True(D.BuyShopItem(ShopItemId.Oil) && D.BuyShopItem(ShopItemId.RivetKit));
            D.StartWorkOn(k);
            Host.RunFrame();
            GameJob.Press(Key.Space);
            GameJob.Press(Key.Digit2);
            Host.RunFor(1.5f);

            FreeTheMechanism(k);
            Assert.True(RepairModel.OpensFully(k));

            // The crack is on the other face: right-click turns the knife, then glue is worked along it.
            GameJob.Press(Key.Digit3);
            HostInput.SetMouse(new Vector2(960f, 900f));
            RightClick();
            List<Vector2> crack = CrackPath();
            HostInput.SetMouse(crack[0]);
            HostInput.SetMouseButton(0, true);
            for (int i = 0; i < 4 * 20 * crack.Count; i++)
            {
                int j = i / 20 % (2 * crack.Count);
                HostInput.SetMouse(crack[j < crack.Count ? j : 2 * crack.Count - 1 - j]); Host.RunFrame();
            }
            Button(0, false);
            Assert.True(k.CrackGlued >= RepairModel.CrackGlueDone);

            // The original part is bought, taken from the tray and dropped on its seat.
            Assert.True(HostUi.Click(Loc.Get("ui.repair.buypart").Split('{')[0]));
            Host.RunFor(1.5f);
            Transform item = Host.Roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).First(t => t.name == "TrayPart_LockRing");
            Aim(item.TransformPoint(View.Geometry.FindPart(KnifePartKind.LockRing, 0).Center));
            Button(0, true);
            Assert.True(D.Repair.IsHoldingPart);
            Vector2 from = GameJob.OnScreen(item.position), to = GameJob.OnScreen(View.PartCenterWorld(KnifePartKind.LockRing, 0));
            for (int i = 1; i <= 60; i++) { HostInput.SetMouse(Vector2.Lerp(from, to, i / 60f)); Host.RunFrame(); }
            Button(0, false);
            Assert.False(k.IsPartMissing(KnifePartKind.LockRing));
            Assert.True(RepairModel.CanSharpen(k));

            // Clean again takes the knife back to the rag for the handle; then Next passes repair on to the stone.
            GameJob.Click("ui.hud.back.clean");
            Assert.Equal(GamePhase.Cleaning, D.Phase);
            Host.RunFor(1.5f);
            GameJob.Press(Key.Digit2);
            float grime = k.HandleGrimeRemaining;
            Scrub(4f, Circles(4f, t => Handle(Mathf.Lerp(0.05f, 0.95f, t))));
            Assert.True(k.HandleGrimeRemaining < grime - 0.05f);
            GameJob.Press(Key.Space);
            Assert.Equal(GamePhase.Repair, D.Phase);
            GameJob.Press(Key.Space);
            Assert.Equal(GamePhase.Sharpening, D.Phase);

            // Rivets and a bent tip take the hammer: light taps on each loose rivet, then on the tip's right face.
            k = Bench("paring", Severity.Heavy, 19, ShopItemId.Hammer);
            GameJob.Press(Key.Space);
            Host.RunFor(1.5f);
            Assert.Equal(RepairKind.TightenRivets, D.Repair.ActiveKind);
            for (int tap = 0; tap < 12 && k.MaxRivetLooseness() > RepairModel.TightLimit; tap++)
            {
                Aim(View.RivetHeadWorld(Array.FindIndex(k.RivetLooseness, l => l > RepairModel.TightLimit), D.Repair.FaceUp));
                Hold(0.54f);
            }
            Assert.True(k.MaxRivetLooseness() <= RepairModel.TightLimit);
            GameJob.Press(Key.Digit2);
            Host.RunFor(1.5f);
            Assert.Equal(BladeSide.Right, D.Repair.FaceUp);
            for (int tap = 0; tap < 12 && Mathf.Abs(k.TipBend) > RepairModel.StraightLimit; tap++)
            {
                Aim(Blade(0.9f, 0.45f));
                Hold(1.2f * Mathf.Min(RepairModel.IdealTipForce, RepairModel.IdealTipForce * Mathf.Abs(k.TipBend) / RepairModel.StraightenPerTap));
                Host.RunFor(0.5f);
            }
            Assert.True(Mathf.Abs(k.TipBend) <= RepairModel.StraightLimit && !k.TipSnapped);
            Assert.True(RepairModel.Tasks(k).TrueForAll(t => t.Done || t.Kind == RepairKind.CleanHandle));
        }

        static string[] GuideLines()
        {
            List<string> lines = GameJob.Screen();
            int at = lines.FindIndex(l => l.StartsWith(Loc.Get("ui.guide.title")));
            return at < 0 ? new string[0] : new[] { lines[at], lines[at + 1] };
        }

        [Fact]
        public void TheQuestionMarkOpensTheHintGotItClosesItAndTheGuideMovesOnAsEachStepIsDone()
        {
            KnifeState k = Bench("rybicka", Severity.Light, 3);
            // The running guide walks the cleaning, so its hint waits for the "?".
            Assert.Equal(new[] { Loc.Format("ui.guide.title.step", "1", "4"), Loc.Get("ui.guide.clean.mud") }, GuideLines());
            Assert.False(GameJob.Shows("ui.hint.cleaning"));
            Assert.True(HostUi.Click("?"));
            Host.RunFrame();
            Assert.True(GameJob.Shows("ui.hint.cleaning"));
            GameJob.Click("ui.hint.ok");
            Assert.False(GameJob.Shows("ui.hint.cleaning"));
            Assert.True(Hints.Seen("cleaning"));

            // Washing the mud off both faces moves the guide on to the rust.
            for (int side = 0; side < 2; side++)
            {
                for (int pass = 0; pass < 4 && k.MudRemaining > 0.02f; pass++)
                    Scrub(5f, Circles(5f, u => Blade(Mathf.Lerp(0.05f, 0.95f, u), pass % 2 == 0 ? 0.45f : 0.65f)));
                if (side == 0) { HostInput.SetMouse(new Vector2(960f, 1000f)); RightClick(); }
            }
            Host.RunFrame();
            Assert.True(k.MudRemaining <= 0.02f);
            Assert.Equal(new[] { Loc.Format("ui.guide.title.step", "2", "4"), Loc.Get("ui.guide.clean.rust") }, GuideLines());

            // In repair the guide has its step; once the general hint is read, the chosen task's hint opens by itself.
            GameJob.Press(Key.Space);
            Host.RunFrame();
            Assert.Equal(Loc.Get("ui.guide.repair"), GuideLines()[1]);
            Assert.True(HostUi.Click("?"));
            Host.RunFrame();
            Assert.True(GameJob.Shows("ui.hint.repair"));
            GameJob.Click("ui.hint.ok");
            Assert.True(GameJob.Shows("ui.hint.repair_freemechanism"));
            GameJob.Click("ui.hint.ok");
            Assert.False(GameJob.Shows("ui.hint.repair_freemechanism"));
            Assert.True(Hints.Seen("repair_freemechanism"));
        }
    }
}
