/*
 * Builds knife geometry with KnifeMeshBuilder from catalogue definitions and checks the positions
 * the workbench stages rely on, then checks StonePad.Contains. The theory runs once per catalogue
 * id and samples the blade along its length. The facts cover BladeDeform tip loss and bend, the
 * folding blade's angle as a function of opening, rivet head points on each face, and pad contact
 * under rotation, ellipse mode and a margin. The "Game" collection keeps these tests from running
 * in parallel with the other game tests.
 */
using System.Collections.Generic;
using System.Linq;
using RenewKnife.Core;
using RenewKnife.Game.KnifeModel;
using RenewKnife.Game.Workbench;
using UnityEngine;
using Xunit;

namespace RenewKnife.Tests
{
    /// <summary>The knife geometry the workbench stages rest on, and the stone pad's contact test.</summary>
    [Collection("Game")]
    public class GeometryTests
    {
        /// <summary>
        /// Each catalogue definition becomes one theory case that carries only its id.
        /// </summary>
        public static IEnumerable<object[]> Catalogue() => KnifeCatalog.All.Select(d => new object[] { d.Id });

        [Theory]
        [MemberData(nameof(Catalogue))]
        public void CatalogueBlade_RunsItsLengthWithTheEdgeUnderTheSpine(string id)
        {
            var def = KnifeCatalog.Get(id);
            var g = KnifeMeshBuilder.Build(def);
            // The expected length is the length in centimetres times 0.01, with 0.03 as the floor:
            // a 20 cm blade gives 0.2, and a 2 cm blade gives 0.03 rather than 0.02.
            Assert.Equal(Mathf.Max(0.03f, def.BladeLengthCm * 0.01f), g.BladeLength, 5);
            // This samples t = 0, 0.1 … 0.9; the end point is covered by the clamp check after the
            // loop.
            for (int i = 0; i <= 9; i++)
            {
                float t = i / 10f;
                // Edge x grows linearly with t, so on a 0.2 blade at t = 0.5 it is 0.1.
                Assert.Equal(t * g.BladeLength, g.EdgePoint(t).x, 5);
                Assert.Equal(g.EdgePoint(t).x, g.SpinePoint(t).x, 5);
                Assert.True(g.HeightAt(t) > 0f, id + " at " + t);
                // Height is spine y minus edge y, so a positive height puts the spine above the
                // edge.
                Assert.Equal(g.SpinePoint(t).y - g.EdgePoint(t).y, g.HeightAt(t), 5);
            }
            // Points past the ends are held to the blade.
            Assert.Equal(g.EdgePoint(1f), g.EdgePoint(1.5f));
        }

        [Fact]
        public void DamagedBlade_SnappedTipShortensIt_BendMovesTheTipSideways()
        {
            var def = KnifeCatalog.Get("chef20");
            var straight = KnifeMeshBuilder.Build(def);
            var snapped = KnifeMeshBuilder.Build(def, new BladeDeform { TipLost = 0.25f });
            // Losing a quarter of the tip shortens a 0.2 blade to 0.15.
            Assert.Equal(straight.BladeLength * 0.75f, snapped.BladeLength, 5);
            // A positive bend puts the tip toward the left face (+z), a negative one toward the right.
            float z0 = straight.EdgePoint(1f).z;
            // A 0.005 shift in z is 5 mm in the metre units fixed by the length check above.
            Assert.True(KnifeMeshBuilder.Build(def, new BladeDeform { TipBend = 1f }).EdgePoint(1f).z > z0 + 0.005f);
            Assert.True(KnifeMeshBuilder.Build(def, new BladeDeform { TipBend = -1f }).EdgePoint(1f).z < z0 - 0.005f);
            // The bend leaves the first three quarters of the blade where they were.
            Assert.Equal(straight.EdgePoint(0.5f).z, KnifeMeshBuilder.Build(def, new BladeDeform { TipBend = 1f }).EdgePoint(0.5f).z, 5);
        }

        [Fact]
        public void FoldingBlade_AngleFollowsTheOpening_FixedBladeStaysOpen()
        {
            foreach (var def in KnifeCatalog.All)
            {
                var g = KnifeMeshBuilder.Build(def);
                if (!def.Folding)
                {
                    // A fixed blade reports its open angle even at opening 0, so it never folds.
                    Assert.Equal(g.OpenAngleDeg, g.BladeAngle(0f));
                    continue;
                }
                // Closed, the blade lies roughly half a turn back from open.
                Assert.InRange(g.ClosedAngleDeg, -200f, -160f);
                Assert.Equal(g.ClosedAngleDeg, g.BladeAngle(0f), 4);
                Assert.Equal(0f, g.BladeAngle(1f), 4);
                // The angle runs linearly from closed at 0 to 0 at 1, so a closed angle of -180
                // gives -135 at 0.25; an opening of 2 is held at 0.
                Assert.Equal(g.ClosedAngleDeg * 0.75f, g.BladeAngle(0.25f), 3);
                Assert.Equal(0f, g.BladeAngle(2f), 4);
                // Open, the tip is where the blade puts it; closed, it lies back over the handle.
                Assert.Equal(g.EdgePoint(1f).x, g.BladeToKnife(g.EdgePoint(1f), 1f).x, 4);
                // Closed, the tip lies more than half a blade length behind the pivot.
                Assert.True(g.BladeToKnife(g.EdgePoint(1f), 0f).x < g.PivotPoint.x - 0.5f * g.BladeLength, def.Id);
            }
        }

        [Fact]
        public void RivetHeads_SitOnTheFaceAskedFor()
        {
            int seen = 0;
            foreach (var def in KnifeCatalog.All)
            {
                var g = KnifeMeshBuilder.Build(def);
                var rivets = g.Parts.Where(p => p.Kind == KnifePartKind.Rivet).ToList();
                // A knife may have fewer built rivets than its definition counts, but never more.
                Assert.True(rivets.Count <= def.RivetCount, def.Id);
                for (int i = 0; i < rivets.Count; i++)
                {
                    var part = g.FindPart(KnifePartKind.Rivet, i);
                    Assert.Equal(i, part.Index);
                    Vector3 left = g.RivetHeadPoint(i, BladeSide.Left), right = g.RivetHeadPoint(i, BladeSide.Right);
                    Assert.Equal(part.Center.x, left.x, 5);
                    Assert.Equal(part.Center.y, right.y, 5);
                    // The left head sits on the mesh's largest z and the right head on its
                    // smallest.
                    Assert.Equal(part.Mesh.bounds.max.z, left.z, 5);
                    Assert.Equal(part.Mesh.bounds.min.z, right.z, 5);
                    Assert.True(left.z > right.z, def.Id);
                    seen++;
                }
                // An index with no rivet gives the origin.
                Assert.Equal(Vector3.zero, g.RivetHeadPoint(rivets.Count, BladeSide.Left));
            }
            // This ensures at least one catalogue knife has rivets, so the loop above really
            // checked something.
            Assert.True(seen > 0);
        }

        [Fact]
        public void StonePad_ContainsPointsOnItsRectangleOrEllipse()
        {
            var go = new GameObject("Stone");
            try
            {
                go.transform.position = new Vector3(1f, 0.5f, 0f);
                go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                var pad = new StonePad { Root = go.transform, HalfX = 0.1f, HalfZ = 0.03f };
                // Turned a quarter round, the pad's long local x runs along world z.
                Assert.True(pad.Contains(new Vector3(1f, 0.5f, 0.09f)));
                // An offset of 0.09 along world x falls on the pad's short local z, which is only
                // 0.03.
                Assert.False(pad.Contains(new Vector3(1.09f, 0.5f, 0f)));
                // A corner is on the rectangle but off the ellipse.
                var corner = new Vector3(1.025f, 0.5f, 0.09f);
                // In local terms the corner is 0.09 of 0.1 along x and 0.025 of 0.03 along z. The
                // ellipse sum is 0.81 + 0.69 ≈ 1.5, which is above 1.
                Assert.True(pad.Contains(corner));
                pad.Elliptic = true;
                Assert.False(pad.Contains(corner));
                // The margin widens both semi-axes.
                Assert.True(pad.Contains(new Vector3(1f, 0.5f, 0.105f), 0.01f));
                // With no margin, 0.105 is past HalfX 0.1; the 0.01 margin above reaches it.
                Assert.False(pad.Contains(new Vector3(1f, 0.5f, 0.105f)));
                // A pad with no Root set reports no contact, even at the origin.
                Assert.False(new StonePad { HalfX = 1f, HalfZ = 1f }.Contains(Vector3.zero));
            }
            finally { Object.Destroy(go); }
        }
    }
}
