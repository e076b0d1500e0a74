using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class SlicerTests
    {
        static Slicer L(double min, double dist) => new Slicer(new PolygonMesh(Models.L, 0.01, 0.01), Plane.WorldXY, 30, min, dist, 1);

        [Fact]
        public void PlanesOverTheHeight()
        {
            var msg = new Messenger();
            var even = L(0, 0).GenerateSlicers(0, 0, msg);
            // 100 / 30 rounded up: four gaps of 25, none over the spacing
            Assert.Equal(new[] { 0, 25, 50, 75, 100.0 }, even.Select(p => System.Math.Round(p.Origin.Z, 3)));
            Assert.All(even, p => Assert.Equal(1, p.Normal.Z, 9));
            // Kept 5 away from the vertex heights 0 and 100, the gaps pulled toward 30.
            var kept = L(0, 5).GenerateSlicers(0, 0, msg);
            Assert.Empty(msg);
            Assert.Equal(new[] { 5, 27.5, 50, 72.5, 95 }, kept.Select(p => System.Math.Round(p.Origin.Z, 1)));
        }

        [Fact]
        public void OnePlaneBelowTheSpacing()
        {
            // 100 high less the offsets 10 and 90 leaves no height: one plane at the start offset
            var one = new Slicer(new PolygonMesh(Models.L, 0.01, 0.01), Plane.WorldXY, 120, 0, 0, 1).GenerateSlicers(10, 90, new Messenger());
            Assert.Equal(10, Assert.Single(one).Origin.Z, 9);
        }

        [Fact]
        public void OffsetsAndFailedOptimisation()
        {
            var msg = new Messenger();
            // Offsets 60 + 60 overshoot the height 100 by less than 30, 100 + 100 by more.
            Assert.Null(L(0, 0).GenerateSlicers(60, 60, msg));
            Assert.Null(L(0, 0).GenerateSlicers(100, 100, msg));
            // Four gaps of at least 40 cannot fit between 5 and 95.
            var planes = L(40, 5).GenerateSlicers(0, 0, msg);
            Assert.Equal(new[] { 0, 25, 50, 75, 100.0 }, planes.Select(p => System.Math.Round(p.Origin.Z, 3)));
            var m = Assert.Single(msg);
            Assert.Equal(("Unable to optimize slicer locations, the default locations are used.", WarningLevel.Warning), (m.Text, m.WarningLevel));
        }
    }
}
