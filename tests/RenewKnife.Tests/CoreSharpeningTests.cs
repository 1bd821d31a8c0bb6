/*
 * Drives a SharpeningSession on a chef20 knife with stroke samples, as a player's strokes on a
 * stone would, and checks when a stroke counts, how burr moves between the faces and what a strop
 * does. Chef sets every segment to one sharpness with no chips; Session pairs the knife with a
 * fresh stone of the given kind, an empty ToolSet and a Random seeded with 1. Each stroke calls
 * BeginStroke, then Sample for each point, then EndStroke, and whether it counted is read after
 * EndStroke.
 */
using RenewKnife.Core;
using Xunit;

namespace RenewKnife.Tests
{
    public class CoreSharpeningTests
    {
        static KnifeState Chef(float sharpness)
        {
            var k = KnifeFactory.Create(KnifeCatalog.Get("chef20"), Severity.Light, 1);
            foreach (var s in k.Edge) { s.Sharpness = sharpness; s.ChipDepth = 0f; }
            return k;
        }

        static SharpeningSession Session(KnifeState k, StoneKind stone) =>
            new SharpeningSession(k, new StoneState(stone), null, new ToolSet(), new System.Random(1));

        /// <summary>
        /// One sample at a given edge position, with angle 20, speed 1 and a 0.05 s step fixed, so
        /// only position, pressure and edge-leading vary.
        /// </summary>
        static StrokeSample At(float pos, float pressure, bool edgeLeading = false) => new StrokeSample
        {
            EdgePosition = pos, AngleDeg = 20f, Pressure = pressure, Speed = 1f,
            EdgeLeading = edgeLeading, DeltaTime = 0.05f,
        };

        static void Sweep(SharpeningSession s, float pressure, bool edgeLeading = false)
        {
            s.BeginStroke();
            // i from 0 to 40 inclusive gives 41 samples from 0.0 to 1.0 in steps of 0.025.
            for (int i = 0; i <= 40; i++) s.Sample(At(i / 40f, pressure, edgeLeading));
            s.EndStroke();
        }

        [Fact]
        public void StrokeCountsOnlyWhenItCoversTheEdgeWithPressure()
        {
            var k = Chef(30f);
            var s = Session(k, StoneKind.RiverStone);
            Sweep(s, 0.6f);
            Assert.True(s.LastStrokeCounted);
            // Before any Flip, counted strokes go to the right face.
            Assert.Equal(1, k.StrokesRight);

            // Twenty samples held at 0.5 touch only the middle of the edge, so the stroke does not
            // count.
            s.BeginStroke();
            for (int i = 0; i < 20; i++) s.Sample(At(0.5f, 0.6f));
            s.EndStroke();
            Assert.False(s.LastStrokeCounted);

            Sweep(s, 0.02f); // below the 3 % that counts as contact
            Assert.False(s.LastStrokeCounted);
            Assert.Equal(1, k.StrokesRight);

            // After Flip the next counted stroke goes to StrokesLeft.
            s.Flip();
            Sweep(s, 0.6f);
            Assert.Equal(1, k.StrokesLeft);
        }

        [Fact]
        public void GrindingOneFaceRaisesTheBurrOnTheOther()
        {
            var k = Chef(50f);
            var s = Session(k, StoneKind.RiverStone);
            // Up to ten sweeps until BurrProgress reaches 1; grinding the right face leaves burr
            // along the whole left side and none on the right.
            for (int i = 0; i < 10 && s.BurrProgress < 1f; i++) Sweep(s, 0.6f);
            Assert.Equal(1f, s.BurrProgress);
            Assert.True(k.BurrAlongWholeEdge(BladeSide.Left));
            foreach (var seg in k.Edge) Assert.Equal(0f, seg.BurrRight);

            // On the other face the same work grinds the left burr down and raises a right one.
            s.Flip();
            // Flip resets BurrProgress to 0.
            Assert.Equal(0f, s.BurrProgress);
            float leftBefore = k.BurrFraction(BladeSide.Left);
            for (int i = 0; i < 10; i++) Sweep(s, 0.6f);
            Assert.True(k.BurrFraction(BladeSide.Left) < leftBefore);
            Assert.True(k.BurrFraction(BladeSide.Right) > 0f);
        }

        [Fact]
        public void StropTakesBurrOffBothFacesButAnEdgeLeadingStrokeCutsIn()
        {
            var k = Chef(60f);
            foreach (var seg in k.Edge) { seg.BurrLeft = 0.5f; seg.BurrRight = 0.5f; }
            var s = Session(k, StoneKind.Strop);
            // One light sweep on the strop lowers both burrs on every segment without dulling any.
            Sweep(s, 0.2f);
            foreach (var seg in k.Edge)
            {
                Assert.True(seg.BurrLeft < 0.5f);
                Assert.True(seg.BurrRight < 0.5f);
                Assert.True(seg.Sharpness >= 60f);
            }

            float before = k.AverageSharpness(100f);
            // A single edge-leading sample reports strop damage with zero quality, lowers average
            // sharpness and leaves chips.
            var fb = s.Sample(At(0.5f, 0.2f, edgeLeading: true));
            Assert.True(fb.StropDamaged);
            Assert.Equal(0f, fb.Quality);
            Assert.True(k.AverageSharpness(100f) < before);
            Assert.True(k.AverageChipDepth() > 0f);
        }
    }
}
