using System;
using System.Linq;
using BradeNor.Simulation;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class SimulationTests
    {
        // New Disassemble and DisAssemble with 18 mm Top shells, one joint per edge from the prototype and a NullNode per vertex.
        static Disassemble Disassembled(Mesh mesh, Joint joint)
        {
            var msg = new Messenger();
            var d = Models.Build(new PolygonMesh(mesh, 0.01, 0.01), e => joint, n => new NullNode(n, 0), ref msg);
            d.DisAssemble();
            return d;
        }

        static readonly Joint Butt = new Butt_Joint(0, 0, 0, 0, true, 0.0175);

        [Fact]
        public void AssemblyOrderOfLAndOpenBox()
        {
            // Parts in assembly order with the direction each one leaves by; the floor of the L and
            // the bottom of the box, which the walls stand on, leave downward.
            foreach (var (mesh, order) in new[] { (Models.L, new[] { (1, Z), (0, -Z) }),
                (Models.OpenBox, new[] { (4, Z), (3, Y), (2, X), (1, -Y), (0, -Z) }) })
            {
                var sim = new AssemblySimulator(Disassembled(mesh, Butt));
                Assert.Equal(order.Length, sim.GetNumberOfParts());
                sim.Assemble(0, out var sequence);
                Assert.Equal(order, sequence.Select(c => (c.Key, c.FittingDirection)));
            }
        }

        [Fact]
        public void JointWithoutSimulation()
        {
            var d = Disassembled(Models.L, new OrthogonalButt_Joint(0, 0, 0, 0, true, 0.0175));
            var e = Assert.Throws<EndoskeletonExceptions>(() => new AssemblySimulator(d));
            Assert.StartsWith("Simulation of Orthogonl Butt Joint is not implemented!", e.Message);
        }

        static readonly Vector3d X = Vector3d.XAxis, Y = Vector3d.YAxis, Z = Vector3d.ZAxis;
        static IFittingSpace H(Vector3d n) => new FittingHalfSpace3d(n);

        [Fact]
        public void FittingSpaceSums()
        {
            Assert.IsType<FittingHalfSpace3d>(new FittingSpace() + H(Z));
            Assert.IsType<FittingHalfSpace3d>(H(Z) + H(Z));
            var plane = Assert.IsType<FittingPlanarSpace>(H(Z) + H(-Z));
            Assert.True(plane.Contains(X) && plane.Contains(-Y) && !plane.Contains(Z));
            var corner = Assert.IsType<Fitting3dCornerSpace>(H(Z) + H(X));
            Assert.True(corner.Contains(Y) && corner.Contains(new Vector3d(1, 0, 1)) && !corner.Contains(-X) && !corner.Contains(-Z));
            Assert.Equal(0.5 * Math.Sqrt(2), corner.Direction.X, 9);
            // A corner closed from below leaves the half plane z = 0, x >= 0.
            var half = Assert.IsType<FittingHalf2dSpace>(corner + H(-Z));
            Assert.True(half.Contains(X) && half.Contains(Y) && !half.Contains(-X) && !half.Contains(Z));
            // Cut again across its edge: the octant x, y, z >= 0 with three faces.
            var octant = Assert.IsType<Fitting3dSpace>(corner + H(Y));
            Assert.Equal(3, octant.Faces.Count);
            Assert.True(octant.Contains(new Vector3d(1, 1, 1) / Math.Sqrt(3)) && octant.Contains(Y) && !octant.Contains(-Y) && !octant.Contains(-X));
            var line = Assert.IsType<Fitting1DBidirectionalSpace>(new FittingPlanarSpace(Plane.WorldXY) + new FittingPlanarSpace(new Plane(Point3d.Origin, X)));
            Assert.True(line.Contains(Y) && line.Contains(-Y) && !line.Contains(X));
            Assert.Equal(Y, Assert.IsType<Fitting1DSpace>(line + H(Y)).Direction);
            Assert.Equal(X, Assert.IsType<Fitting1DSpace>(new Fitting1DSpace(X) + H(Y)).Direction);
            Assert.IsType<FittingNullSpace>(new Fitting1DSpace(X) + H(-X));
            Assert.IsType<FittingNullSpace>(new FittingNullSpace() + new FittingSpace());
            Assert.IsType<FittingNullSpace>(H(X) + new FittingNullSpace());
            var wedge = new Fitting2DCornerSpace(X, Y);
            Assert.True(wedge.Contains(new Vector3d(1, 1, 0)) && !wedge.Contains(-X) && !wedge.Contains(Z));
            Assert.Equal(X, Assert.IsType<Fitting1DSpace>(wedge + new Fitting2DCornerSpace(-Y, X)).Direction);
        }

        [Fact]
        public void WedgeWithOneEdgeInACorner()
        {
            // the wedge from (1,-1,0)/sqrt2 round to Y meets y, z >= 0 in X..Y, bisected by (1,1,0)/sqrt2
            var wedge = new Fitting2DCornerSpace(new Vector3d(1, -1, 0) / Math.Sqrt(2), Y);
            var part = Assert.IsType<Fitting2DCornerSpace>(wedge + new Fitting3dCornerSpace(Y, Z));
            Assert.True((part.Direction - new Vector3d(1, 1, 0) / Math.Sqrt(2)).Length < 1e-9);
        }

        [Fact]
        public void CutsOfARegionLeaveItUnchanged()
        {
            // x >= y and then y >= x cut from one octant: the second cut still sees the whole octant,
            // faces z=0 from (1,1,0)/sqrt2 to Y, x=0 from Y to Z and x=y from Z to (1,1,0)/sqrt2
            var octant = H(Z) + H(X) + H(Y);
            var d = new Vector3d(1, -1, 0) / Math.Sqrt(2);
            Assert.IsType<Fitting3dSpace>(octant + H(d));
            Assert.True((octant.Direction - new Vector3d(1, 1, 1) / Math.Sqrt(3)).Length < 1e-9);
            var mirror = Assert.IsType<Fitting3dSpace>(octant + H(-d));
            Assert.True((mirror.Direction - new Vector3d(Math.Sqrt(2), 2 + Math.Sqrt(2), 2) / Math.Sqrt(12 + 4 * Math.Sqrt(2))).Length < 1e-9);
        }

        [Fact]
        public void OctantCutNearItsZEdge()
        {
            // 2x + 2y >= z keeps the faces on X and Y and cuts Z off with a fourth face
            var cut = Assert.IsType<Fitting3dSpace>(H(Z) + H(X) + H(Y) + H(new Vector3d(2, 2, -1) / 3));
            Assert.Equal(4, cut.Faces.Count);
            Assert.True(cut.Contains(X) && cut.Contains(Y) && !cut.Contains(Z));
        }

        [Fact]
        public void OctantPlusCornerOnItsFloor()
        {
            // z <= 0 leaves the floor wedge X..Y, and y >= x cuts it to (1,1,0)/sqrt2..Y
            var floor = Assert.IsType<Fitting2DCornerSpace>(H(Z) + H(X) + H(Y) + new Fitting3dCornerSpace(-Z, new Vector3d(-1, 1, 0) / Math.Sqrt(2)));
            Assert.True((floor.Direction - new Vector3d(Math.Sqrt(2) - 1, 1, 0) / Math.Sqrt(4 - 2 * Math.Sqrt(2))).Length < 1e-9);
            Assert.True(floor.Contains(Y) && !floor.Contains(X));
        }

        [Fact]
        public void OctantPlusRegionBelowIt()
        {
            // x + y <= 0 leaves the octant only Z, which z <= 0 of the other region rules out
            var below = Assert.IsType<Fitting3dSpace>(H(new Vector3d(-1, -1, 0) / Math.Sqrt(2)) + H(-Z) + H(X));
            Assert.IsType<FittingNullSpace>(H(Z) + H(X) + H(Y) + below);
        }

        [Fact]
        public void FittingSpaceArgumentChecks()
        {
            Assert.Equal("Vector must be unit length", Assert.Throws<Exception>(() => new Fitting1DSpace(2 * X)).Message);
            Assert.Equal("Vector must be unit length", Assert.Throws<Exception>(() => new Fitting1DBidirectionalSpace(Vector3d.Zero)).Message);
            Assert.Equal("Vectors are colinear!", Assert.Throws<Exception>(() => new Fitting2DCornerSpace(X, -X)).Message);
            Assert.Equal("both vectors must be unit length", Assert.Throws<Exception>(() => new Fitting2DCornerSpace(X, 3 * Y)).Message);
            Assert.Equal("Vectors are colinear!", Assert.Throws<Exception>(() => new Fitting3dCornerSpace(Z, -Z)).Message);
        }
    }
}
