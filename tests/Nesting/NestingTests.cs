/*
 * Checks the nesting code's Minkowski routines and its 2D vector helpers on closed polylines in z
 * = 0. Most sum tests only check that points, or segment ends and midpoints, lie on or within the
 * expected sum, so output order is left open. ConvexSumStartsAtTheLowestVertices alone pins an
 * exact vertex sequence.
 */
using System;
using System.Linq;
using BradeNor.Nesting;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class NestingTests
    {
        /// <summary>
        /// Counterclockwise unit square, closed by repeating (0,0,0) as a fifth point; its sum with
        /// itself is the 2 x 2 square.
        /// </summary>
        static Polyline Square => new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0) });

        // On the boundary of the 2 x 2 square [0,2] x [0,2].
        static bool OnBigSquare(Point3d p) => p.X > -1e-9 && p.X < 2 + 1e-9 && p.Y > -1e-9 && p.Y < 2 + 1e-9 &&
            new[] { p.X, p.Y, 2 - p.X, 2 - p.Y }.Min() < 1e-9;

        [Fact]
        public void MinkowskiSumsOfTwoUnitSquares()
        {
            minkowski.compute_sum_of_convex(Square, Square, out var sum);
            Assert.All(sum, p => Assert.True(OnBigSquare(p), p.ToString()));
            foreach (var c in new[] { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 2, 0), new Point3d(0, 2, 0) })
                Assert.Contains(c, sum);
            // Midpoints are tested as well as ends, so a segment cutting across the interior
            // between two boundary points would fail.
            minkowski.build_reduced_convolution(Square, Square, out var segments);
            Assert.NotEmpty(segments);
            Assert.All(segments, s => Assert.True(OnBigSquare(s.From) && OnBigSquare(s.To) && OnBigSquare(0.5 * (s.From + s.To)), s.ToString()));
            // The rough sum: two points per edge of a, not closed.
            Assert.Equal(8, minkowski.minkowskiSum(Square, Square).Count);
            Assert.All(minkowski.minkowskiSum(Square, Square), p => Assert.True(OnBigSquare(p), p.ToString()));
            // A one-point polyline has no edges, and the convolution yields no segments.
            minkowski.build_reduced_convolution(new Polyline(new[] { Point3d.Origin }), Square, out segments);
            Assert.Empty(segments);
        }

        [Fact]
        public void ConvexSumStartsAtTheLowestVertices()
        {
            // The triangle's lowest vertex (2, 0) lies right of its first one (0, 1).
            var triangle = Outline(0, 1, 2, 0, 3, 2);
            // Traced from (2,0), each step adds the next edge by angle: square (1,0) gives (3,0),
            // triangle (1,2) gives (4,2), square (0,1) gives (4,3), (-1,0) gives (3,3), triangle
            // (-3,-1) gives (0,2) and square (0,-1) gives (0,1); the triangle's (2,-1) leads back
            // to (2,0), which is not listed again.
            var sum = new[] { new Point3d(2, 0, 0), new Point3d(3, 0, 0), new Point3d(4, 2, 0), new Point3d(4, 3, 0), new Point3d(3, 3, 0), new Point3d(0, 2, 0), new Point3d(0, 1, 0) };
            minkowski.compute_sum_of_convex(triangle, Square, out var sum1);
            Assert.Equal(sum, sum1);
            minkowski.compute_sum_of_convex(Square, triangle, out var sum2);
            Assert.Equal(sum, sum2);
        }

        /// <summary>
        /// Closed polyline from x, y pairs: indices wrap modulo the array length, so six numbers
        /// give four points, the last equal to the first.
        /// </summary>
        static Polyline Outline(params double[] c) => new Polyline(Enumerable.Range(0, c.Length / 2 + 1).Select(i => new Point3d(c[2 * i % c.Length], c[(2 * i + 1) % c.Length], 0)));

        [Fact]
        public void ReducedConvolutionOfLAndSquare()
        {
            // L 4 x 4, arms 2 wide, plus the unit square: the L 5 x 5 with arms 3 wide (boundary 20)
            minkowski.build_reduced_convolution(Outline(0, 0, 4, 0, 4, 2, 2, 2, 2, 4, 0, 4), Square, out var segments);
            // Inside the 5 x 5 L: both coordinates lie in [0, 5] and at least one is at most 3.
            Func<Point3d, bool> inSum = p => Math.Min(p.X, p.Y) > -1e-9 && Math.Max(p.X, p.Y) < 5 + 1e-9 && Math.Min(p.X, p.Y) < 3 + 1e-9;
            Assert.All(segments, s => Assert.True(inSum(s.From) && inSum(s.To) && inSum(0.5 * (s.From + s.To)), s.ToString()));
            var sum = Outline(0, 0, 5, 0, 5, 3, 3, 3, 3, 5, 0, 5);
            // Ten samples per outline edge, t = 0.05 to 0.95, must each lie on some segment, so
            // the segments cover the whole boundary.
            foreach (var e in sum.GetSegments())
                for (double t = 0.05; t < 1; t += 0.1)
                    Assert.Contains(segments, s => s.DistanceTo(e.PointAt(t), true) < 1e-9);
        }

        [Fact]
        public void VectorTests()
        {
            Vector2d x = new Vector2d(1, 0), y = new Vector2d(0, 1), down = new Vector2d(0, -1);
            Assert.Equal(Orientation.CounterClockWise, x.GetOrientation(y));
            Assert.Equal(Orientation.ClockWise, y.GetOrientation(x));
            Assert.Equal(Orientation.Colinear, x.GetOrientation(new Vector2d(-3, 0)));
            // AngleX measures counterclockwise from +x, so straight down gives 3π/2 rather than
            // -π/2.
            Assert.Equal(3 * Math.PI / 2, down.AngleX(), 12);
            Assert.Equal(Math.PI / 2, x.Angle(y), 12);
            Assert.True(x.IsOnRightSide(down) > 0);
            Assert.True(new Vector2d(1, 1).IsInBetween(x, y));
            // A vector equal to one of the bounds is not counted as in between.
            Assert.False(x.IsInBetween(x, y));
            // MakeVactor gives the vector from (1,1) to (3,4), which is (2,3); translating (1,2)
            // by it gives (3,5).
            Assert.Equal(new Point2d(3, 5), new Point2d(1, 2).Translate(new Point2d(1, 1).MakeVactor(new Point2d(3, 4))));
            Vector2d r = new Vector2d(1, 2);
            r.Reverse();
            Assert.Equal(new Vector2d(-1, -2), r);
            AnchoredVector a = new AnchoredVector(Anchor.Start, x), b = new AnchoredVector(Anchor.Start, down);
            Assert.Equal(new[] { x }, AnchoredVector.GetTransitions(a, b).Select(v => v.Vector));
            Assert.Equal(new[] { x }, AnchoredVector.GetTransitions(b, a).Select(v => v.Vector));
            Assert.Equal(new[] { down }, AnchoredVector.GetTransitions(new AnchoredVector(Anchor.End, x), b).Select(v => v.Vector));
            Assert.Empty(AnchoredVector.GetTransitions(new AnchoredVector(Anchor.End, down), a));
            Assert.Equal(2, AnchoredVector.GetTransitions(a, new AnchoredVector(Anchor.End, new Vector2d(2, 0))).Count());
        }
    }
}
