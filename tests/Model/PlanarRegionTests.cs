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
    }
}
