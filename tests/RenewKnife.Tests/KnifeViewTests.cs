/*
 * Exercises the workbench KnifeView over a Heavy knife: brushing blade mud and handle grime, ray
 * hits on the blade faces, and how mechanism stiffness limits opening. Knife calls Host.Reset
 * before building each knife with seed 7. KnifeView.Create builds the view around the knife state,
 * and the brush methods write what they remove back to the knife's fields, which is what the
 * assertions compare. The class is in the Game collection, whose definition disables parallel
 * runs.
 */
using RenewKnife.Core;
using RenewKnife.Game.Workbench;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace RenewKnife.Tests
{
    [Collection("Game")]
    public class KnifeViewTests
    {
        static KnifeState Knife(string id)
        {
            Host.Reset();
            return KnifeFactory.Create(KnifeCatalog.Get(id), Severity.Heavy, 7);
        }

        [Fact]
        public void BrushLowersTheDirtUnderItAndTheKnifesRemainingMud()
        {
            var k = Knife("paring");
            k.MudRemaining = 0.6f;
            var view = KnifeView.Create(k);
            var at = new Vector2(0.5f, 0.5f);
            // Mud is read before brushing at the brush point, at a far point near one end (u
            // 0.05), and on the right face at the brush point.
            float under = view.MudAt(BladeSide.Left, at), far = view.MudAt(BladeSide.Left, new Vector2(0.05f, 0.5f));
            float back = view.MudAt(BladeSide.Right, at);

            // A small brush on the left face lowers only the mud under it; the far point and the
            // other face stay unchanged, and the return value equals what MudRemaining lost.
            float removed = view.ApplyBrush(BladeSide.Left, at, 0.015f, 2f, 0f, 0f, 0.1f);

            Assert.True(view.MudAt(BladeSide.Left, at) < under);
            Assert.Equal(far, view.MudAt(BladeSide.Left, new Vector2(0.05f, 0.5f)));
            Assert.Equal(back, view.MudAt(BladeSide.Right, at));
            Assert.True(k.MudRemaining < 0.6f);
            Assert.Equal(0.6f - k.MudRemaining, removed, 4);

            // Scrubbing both faces all over leaves the knife clean, as CleaningStage reads it.
            foreach (var side in new[] { BladeSide.Left, BladeSide.Right })
                for (float u = 0f; u <= 1f; u += 0.05f)
                    view.ApplyBrush(side, new Vector2(u, 0.5f), 0.05f, 100f, 100f, 100f, 1f);
            // Brushing both faces along u in steps of 0.05 must bring MudRemaining to exactly
            // zero.
            Assert.Equal(0f, k.MudRemaining);
        }

        [Fact]
        public void HandleGrimeAtAStuckPivotHoldsUntilTheMechanismIsFreed()
        {
            var k = Knife("rybicka");
            k.HandleGrimeRemaining = 0.5f;
            // Grime 0.5 with the mechanism at stiffness 0.9.
            k.MechanismStiffness = 0.9f;
            var view = KnifeView.Create(k);
            var pivot = new Vector2(0.95f, 0.25f);
            float grime = view.HandleGrimeAt(pivot);

            // While stiffness is 0.9 the brush removes nothing at pivot.
            view.ApplyHandleBrush(pivot, 0.004f, 5f, 1f);
            Assert.Equal(grime, view.HandleGrimeAt(pivot));

            // At StiffFreeLimit the same stroke removes grime, and its return value equals the
            // knife's loss of grime.
            k.MechanismStiffness = RepairModel.StiffFreeLimit;
            float removed = view.ApplyHandleBrush(pivot, 0.004f, 5f, 1f);
            Assert.True(view.HandleGrimeAt(pivot) < grime);
            Assert.Equal(0.5f - k.HandleGrimeRemaining, removed, 4);
        }

        [Fact]
        public void RayThroughABladePointReturnsItsUvAndFace()
        {
            var k = Knife("rybicka");
            var view = KnifeView.Create(k);
            // Posed partly open and rotated on all three axes, so the hit test must undo a general
            // transform.
            view.SetOpenForced(0.6f);
            view.SetPoseImmediate(new Vector3(0.1f, 0.8f, -0.1f), Quaternion.Euler(20f, 35f, 10f));
            var uv = new Vector2(0.4f, 0.5f);
            // p is the world position of blade UV (0.4, 0.5): blade to knife-local, then through
            // the view's transform.
            Vector3 p = view.transform.TransformPoint(view.BladeToKnifeLocal(view.Geometry.PointAtUV(uv.x, uv.y)));

            foreach (var face in new[] { BladeSide.Left, BladeSide.Right })
            {
                Vector3 n = view.FaceNormalWorld(face);
                // A ray starting 0.1 out along each face normal and pointing back must hit that
                // face at the same UV (x to 3 places, y to 2) and within 0.002 of p.
                Assert.True(view.TryGetBladeUV(new Ray(p + n * 0.1f, -n), out Vector2 hit, out BladeSide side, out Vector3 point));
                Assert.Equal(face, side);
                Assert.Equal(uv.x, hit.x, 3);
                Assert.Equal(uv.y, hit.y, 2);
                Assert.True(Vector3.Distance(p, point) < 0.002f);
            }
            // Shifted 0.05 along the view's up direction, the same ray is expected to miss.
            Vector3 off = p + view.transform.TransformDirection(Vector3.up) * 0.05f;
            Assert.False(view.TryGetBladeUV(new Ray(off + view.FaceNormalWorld(BladeSide.Left) * 0.1f, -view.FaceNormalWorld(BladeSide.Left)), out _, out _, out _));
        }

        [Fact]
        public void MechanismLimitHoldsSetOpenButNotSetOpenForced()
        {
            var k = Knife("rybicka");
            k.MechanismStiffness = 0.6f;
            var view = KnifeView.Create(k);
            // At stiffness 0.6 Open01 gives a limit below 0.9, and the new view starts at that
            // limit.
            float limit = RepairModel.Open01(k);
            Assert.True(limit < 0.9f);
            Assert.Equal(limit, view.Open01, 4);

            // SetOpen stays at the limit while SetOpenForced goes past it to 1.
            view.SetOpen(1f, false);
            Assert.Equal(limit, view.Open01, 4);
            view.SetOpenForced(1f, true);
            Assert.Equal(1f, view.Open01);

            // Smooth swings there over the next frames.
            view.SetOpen(0f, true);
            Assert.Equal(1f, view.Open01);
            // After one second of frames the swing back to 0 has finished.
            Host.RunFor(1f);
            Assert.Equal(0f, view.Open01);
        }
    }
}
