using System;
using System.Collections.Generic;
using BradeNor.Optimizations;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class OptimizationTests
    {
        static readonly Point3d[] Quad = { new(0, 0, 0), new(10, 0, 0), new(10, 10, 2), new(0, 10, 0) };

        static PlanarityOptimization Warped()
        {
            var m = new Mesh();
            m.Vertices.AddVertices(Quad);
            m.Faces.AddFace(new MeshFace(0, 1, 2, 3));
            // (0,0,0) fixed, (10,0,0) kept in z=0, (10,10,2) moves only along z, (0,10,0) free.
            return new PlanarityOptimization(m, new List<Constrain> { new FixedConstrain(Quad[0]),
                new PlaneConstrain(Plane.WorldXY, Quad[1]), new LineConstrain(Quad[2], Vector3d.ZAxis) });
        }

        static Point3d V(Mesh m, int i) => new Point3d(m.Vertices[i]);

        // Volume spanned by the quad's corners: 0 when flat, 200 at the start.
        static double Warp(Mesh m) => Math.Abs((V(m, 1) - V(m, 0)) * Vector3d.CrossProduct(V(m, 2) - V(m, 0), V(m, 3) - V(m, 0)));

        static void KeepsConstraints(Mesh m)
        {
            Assert.Equal(Quad[0], V(m, 0));
            Assert.Equal(0, V(m, 1).Z, 5);
            Assert.Equal((10, 10), (V(m, 2).X, V(m, 2).Y));
        }

        [Fact]
        public void SolversFlattenAWarpedQuad()
        {
            var o = Warped();
            Assert.True(o.GradientBaseSolver(1e-4, 1000, 1, 0.001, 0, 0, out var msg), msg);
            Assert.Matches("^(Function|Gradient) converged after \\d+ iterations$", msg);
            Assert.InRange(Warp(o.M), 0, 20);
            KeepsConstraints(o.M);

            o = Warped();
            int steps = 0;
            o.Progress += (s, e) => steps++;
            // With stiffness the fixed vertex keeps a force it cannot follow; only real moves count.
            Assert.True(o.ForceBasedSolver(1e-4, 1000, 1, 0.1, 0.5, 0));
            Assert.InRange(Warp(o.M), 0, 100);
            Assert.InRange(steps, 1, 999);
            KeepsConstraints(o.M);
        }

        [Fact]
        public void EdgeLengthOfAnUnweldedMesh()
        {
            // at the start every edge has its rest length; the second quad's own vertices number the mesh unlike its topology
            var pm = new PolyMesh(Models.CoplanarUnwelded, new List<Constrain>());
            Assert.Equal(0, pm.EdgeLength(pm.FillVector()));
        }

        [Fact]
        public void SolversStopAtTheIterationLimit()
        {
            Assert.False(Warped().GradientBaseSolver(1e-12, 1, 1, 0.001, 1, 1, out var msg));
            Assert.Equal("Maximum number of iteration have been reached", msg);
            Assert.False(Warped().ForceBasedSolver(0, 1, 1, 0.01, 0.5, 0));
        }
    }
}
