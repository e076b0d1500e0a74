using System.Collections.Specialized;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class PlanarRegionTests
    {
        [Fact]
        public void SlitsBetweenCrossingSquares()
        {
            // 100 x 100 squares in z=0 and y=0 crossing along the x axis through their centres
            var r1 = PolygonMeshTests.Region(PolygonMeshTests.Flat);
            var r2 = PolygonMeshTests.Region(PolygonMeshTests.Upright);
            string msg = "";
            PlanarRegion.CreateSlits(r1, r2, 10, Vector3d.XAxis, 0, 0.01, ref msg);
            r1.CutWithSlits(ref msg);
            r2.CutWithSlits(ref msg);
            Assert.Empty(msg); // no failure and, for this ordinary crossing, no assembly note
            // one 10 x 50 notch each, from opposite ends, meeting at the centre
            foreach (var (r, open) in new[] { (r1, 1), (r2, -1) })
            {
                Assert.Single(r.Surface.Faces);
                Assert.Equal(9500, r.Surface.GetArea(1e-6, 1e-6), 3);
                Assert.Equal(PointContainment.Outside, r.Loops[0].Contains(new Point3d(open * 0.5, 0, 0), r.Plane, 0.01));
                Assert.Equal(PointContainment.Inside, r.Loops[0].Contains(new Point3d(-open * 0.5, 0, 0), r.Plane, 0.01));
                Assert.Equal(PointContainment.Outside, r.Loops[0].Contains(new Point3d(open * 49.5, 4.9 * (1 + open) / 2, 4.9 * (1 - open) / 2), r.Plane, 0.01));
            }
        }

        [Fact]
        public void SlitPastATongueNarrowerThanTheSlit()
        {
            // the flat region is x -50..0 with a tongue 6 wide to x=50 along the crossing; both sides of the
            // 10 wide slit meet its boundary only at x=0 and behind, so the slit runs to the crossing's end
            var r1 = PolygonMeshTests.Region(-50, -50, 0, 0, -50, 0, 0, -3, 0, 50, -3, 0, 50, 3, 0, 0, 3, 0, 0, 50, 0, -50, 50, 0);
            var r2 = PolygonMeshTests.Region(PolygonMeshTests.Upright);
            string msg = "";
            PlanarRegion.CreateSlits(r1, r2, 10, Vector3d.XAxis, 0, 0.01, ref msg);
            r1.CutWithSlits(ref msg);
            r2.CutWithSlits(ref msg);
            Assert.Empty(msg);
            // the tongue is cut off (5300 - 300); the upright square gets its 10 x 50 notch
            Assert.Equal(5000, r1.Surface.GetArea(1e-6, 1e-6), 3);
            Assert.Equal(9500, r2.Surface.GetArea(1e-6, 1e-6), 3);
        }

        [Fact]
        public void NoteForCrossingsWithANarrowGap()
        {
            // the flat comb meets y=0 at x 0-40, 50-60, 70-80 and 90-100, the upright one meets z=0 at x 0-40
            // and 45-100: together the crossing runs 0-40 and 45-100, a gap of 5 under half of either run
            var r1 = PolygonMeshTests.Region(0, -50, 0, 40, -50, 0, 40, 10, 0, 50, 10, 0, 50, -50, 0, 60, -50, 0, 60, 10, 0, 70, 10, 0,
                70, -50, 0, 80, -50, 0, 80, 10, 0, 90, 10, 0, 90, -50, 0, 100, -50, 0, 100, 50, 0, 0, 50, 0);
            var r2 = PolygonMeshTests.Region(0, 0, -50, 40, 0, -50, 40, 0, 10, 45, 0, 10, 45, 0, -50, 100, 0, -50, 100, 0, 50, 0, 0, 50);
            string msg = "";
            PlanarRegion.CreateSlits(r1, r2, 2, Vector3d.XAxis, 0, 0.01, ref msg);
            Assert.Equal("Note : you may not be able to put together the Region 0 and 0.\r\n", msg);
        }

        [Fact]
        public void OpenLoopGivesNoSurface()
        {
            // an open polyline bounds no planar surface: the region is left without one, not half built
            var r = new PlanarRegion(new Curve[] { new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0) }) },
                new NameValueCollection(), 0.01, 0.01);
            Assert.False(r.IsValid(0.01));
        }
    }
}
