/*
 * Tests the bounding-rectangle and sheet-fitting code on a 100 x 20 rectangle turned 30 degrees,
 * the errors BoundingRec raises on bad curves, and InequalitySolver through a one-variable
 * subclass whose steps are traced in numbers.
 */
using System;
using System.Linq;
using BradeNor.Optimizations;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class FittingTests
    {
        // A closed 100 x 20 rectangle turned 30 degrees about the origin.
        static Polyline Rect()
        {
            // Each corner (x, y) is turned by the 2D rotation matrix; the fifth point repeats the
            // first to close the outline.
            double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
            return new Polyline(new[] { (0, 0), (100, 0), (100, 20), (0, 20), (0, 0) }.Select(p => new Point3d(p.Item1 * c - p.Item2 * s, p.Item1 * s + p.Item2 * c, 0)));
        }

        [Fact]
        public void BoundingRectangleOfRotatedRectangle()
        {
            // The fitted rectangle matches the turned one exactly: Length takes the long side,
            // 100, and Width the short side, 20.
            var b = new BoundingRec(Rect().ToPolylineCurve(), 10, 0.01);
            Assert.Equal(100, b.Length, 6);
            Assert.Equal(20, b.Width, 6);
            Assert.Equal(2000, b.Rectangle.Area, 3);
        }

        [Fact]
        public void BoundingRectanglePlaneOfRotatedRectangle()
        {
            // the plane sits on a corner of the turned rectangle: its corners lie 0 to 100 along one axis, 0 to 20 along the other
            var pl = new BoundingRec(Rect().ToPolylineCurve(), 10, 0.01).Plane;
            // Rounding to six places lets Distinct merge the corners and the repeated closing
            // point into the two offsets along each axis.
            var x = Rect().Select(p => Math.Round((p - pl.Origin) * pl.XAxis, 6)).Distinct().OrderBy(v => v);
            var y = Rect().Select(p => Math.Round((p - pl.Origin) * pl.YAxis, 6)).Distinct().OrderBy(v => v);
            Assert.Equal(new[] { 0.0, 100 }, x);
            Assert.Equal(new[] { 0.0, 20 }, y);
        }

        [Fact]
        public void FitShapeToSheet()
        {
            // Success gives a rectangle whose plane holds every point of the shape within the 110
            // x 30 sheet, to 1e-6.
            Assert.True(new FitShapeToRectange2(Rect(), new Rectangle3d(Plane.WorldXY, 110, 30)).GetRectangle(out var rec));
            var pl = rec.Plane;
            Assert.All(Rect(), p =>
            {
                Assert.InRange((p - pl.Origin) * pl.XAxis, -1e-6, 110 + 1e-6);
                Assert.InRange((p - pl.Origin) * pl.YAxis, -1e-6, 30 + 1e-6);
            });
            // A 50 x 10 sheet is shorter than 100 x 20 on both sides, so no placement exists.
            Assert.False(new FitShapeToRectange2(Rect(), new Rectangle3d(Plane.WorldXY, 50, 10)).GetRectangle(out _));
        }

        [Fact]
        public void BoundingRecRejectsBadCurves()
        {
            var bent = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 5), new Point3d(0, 10, 0), new Point3d(0, 0, 0) });
            // Assert.Throws matches the exact type Exception, not a subclass of it.
            Assert.Equal("Curve is not planar!", Assert.Throws<Exception>(() => new BoundingRec(bent, 10, 0.01)).Message);
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            Assert.Equal("Not enough points!", Assert.Throws<Exception>(() => new BoundingRec(line, 10, 0.01)).Message);
        }

        // x[0] - 1 <= 0
        class BelowOne : InequalitySolver
        {
            /// <summary>
            /// max is the iteration limit, as InequalitySolverStops shows.
            /// </summary>
            public BelowOne(int max) : base(max) { }
            /// <summary>
            /// One constraint, met while its value is at most 0; its gradient is 1 for every x.
            /// </summary>
            public override Func<double[], double>[] Inequalities => new Func<double[], double>[] { x => x[0] - 1 };
        }

        [Fact]
        public void InequalitySolverStepsIntoTheFeasibleSide()
        {
            // Each step moves a quarter of the unit gradient: 5.1 - 17 * 0.25 = 0.85.
            var s = new BelowOne(100);
            s.Solve(new[] { 5.1 });
            Assert.True(s.Converged());
            Assert.Equal(0.85, s.CurrentVariables[0], 6);
            Assert.Equal(-0.15, s.CurrentValues[0], 6);
            // Sixteen steps reach 1.1, which is still infeasible; the seventeenth reaches 0.85.
            Assert.Equal(17, s.Iteration);
        }

        [Fact]
        public void InequalitySolverStops()
        {
            // At the iteration limit.
            var s = new BelowOne(3);
            s.Solve(new[] { 5.0 });
            Assert.False(s.Converged());
            // Three quarter steps from 5.0: 5.0 - 0.75 = 4.25.
            Assert.Equal((3, 4.25), (s.Iteration, System.Math.Round(s.CurrentVariables[0], 6)));
            // On the boundary x = 1 a value of 0 neither moves nor counts as converged.
            s = new BelowOne(100);
            s.Solve(new[] { 5.0 });
            Assert.False(s.Converged());
            // Sixteen steps give 5.0 - 4 = 1.0 exactly; the run ends after 17 iterations, far
            // below the limit of 100.
            Assert.Equal((17, 1.0), (s.Iteration, System.Math.Round(s.CurrentVariables[0], 6)));
        }
    }
}
