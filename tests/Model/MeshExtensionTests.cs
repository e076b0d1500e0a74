using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class MeshExtensionTests
    {
        static bool At(Point3d a, double x, double y, double z) => a.DistanceTo(new Point3d(x, y, z)) < 1e-6;
        static int Vert(Mesh m, double x, double y, double z) => Enumerable.Range(0, m.TopologyVertices.Count).Single(i => At(m.TopologyVertices[i], x, y, z));
        static int Edge(Mesh m, double x, double y, double z) => Enumerable.Range(0, m.TopologyEdges.Count).Single(i => { var l = m.TopologyEdges.EdgeLine(i); return At((l.From + l.To) / 2, x, y, z); });
        static void Same(Vector3d a, Vector3d b) => Assert.True((a - b).Length < 1e-6, $"{a} != {b}");
        // n welded 100 x 100 quads in z=0 in a row along x from x0
        static Mesh Strip(int x0, int n)
        {
            var m = new Mesh();
            m.Vertices.AddVertices(Enumerable.Range(0, n + 1).SelectMany(i => new[] { new Point3d(x0 + 100 * i, 0, 0), new Point3d(x0 + 100 * i, 100, 0) }));
            for (int i = 0; i < n; i++) m.Faces.AddFace(new MeshFace(2 * i, 2 * i + 2, 2 * i + 3, 2 * i + 1));
            return m;
        }
        static double Perimeter(Mesh m, int face) => m.NgonBoundary(m.Ngons[m.Ngons.NgonIndexFromFaceIndex(face)]).GetSegments().Sum(s => s.Length);

        [Fact]
        public void CleanUpCoplanarPair()
        {
            var w = Models.CoplanarUnwelded.TryWeld(0.01);
            Assert.Equal((6, 2), (w.Vertices.Count, w.Faces.Count));
            int shared = Edge(w, 100, 50, 0);
            Assert.True(w.IsEdgeFlat(shared, 0.01));
            Assert.True(w.IsBoundaryVertex(Vert(w, 0, 0, 0)));

            Assert.Single(Models.CoplanarUnwelded.Simplify(true, false, true, false, 0.01, 0.01, 0.01, 0.01).GetNgonAndFacesEnumerable());
            // dropping the two straight corners leaves one 200 x 100 rectangle
            var r = Models.CoplanarUnwelded.Simplify(true, true, true, false, 0.01, 0.01, 0.01, 0.01);
            Assert.Equal(4, r.Vertices.Count);
            Assert.Single(r.GetNgonAndFacesEnumerable());

            w.MergeFaces(shared, 0.01, null);
            int n = w.Ngons.NgonIndexFromFaceIndex(0);
            Assert.True(n >= 0 && n == w.Ngons.NgonIndexFromFaceIndex(1));
            var ngon = w.Ngons[n];
            var outline = w.NgonBoundary(ngon);
            Assert.Equal(7, outline.Count);
            Assert.Equal(600, outline.GetSegments().Sum(s => s.Length), 6);
            Assert.Equal(4 * Math.PI, w.SumOfInternalAngles(ngon), 6);
            Assert.Equal(Math.PI, w.GetVertexAngle(ngon, (uint)Vert(w, 100, 0, 0)), 6);
            Assert.Equal(2, w.ExtractNgon(ngon).Faces.Count);
            Assert.Equal(20000, w.GetPlanarSurface(ngon, 0.01).Sum(b => b.GetArea(1e-6, 1e-6)), 6);
        }

        [Fact]
        public void MergeFacesOfTwoNgons()
        {
            // quads 0+1 and 2+3 become ngons 0 and 1, then the middle edge joins them into one 400 x 100 ngon
            var m = Strip(0, 4);
            m.MergeFaces(Edge(m, 100, 50, 0), 0.01, null);
            m.MergeFaces(Edge(m, 300, 50, 0), 0.01, null);
            m.MergeFaces(Edge(m, 200, 50, 0), 0.01, null);
            Assert.All(Enumerable.Range(0, 4), f => Assert.Equal(0, m.Ngons.NgonIndexFromFaceIndex(f)));
            Assert.Equal(10, m.Ngons[0].BoundaryVertexCount);
            Assert.Equal(1000, Perimeter(m, 0), 6);
        }

        [Fact]
        public void MergeFacesOnAppendedStrips()
        {
            // two 2-quad strips appended: x=200 is doubled, so mesh and topology vertex numbers differ from there on
            var m = Strip(0, 2);
            m.Append(Strip(200, 2));
            m.MergeFaces(Edge(m, 100, 50, 0), 0.01, null);
            m.MergeFaces(Edge(m, 300, 50, 0), 0.01, null);
            Assert.Equal(new[] { 600.0, 600, 600, 600 }, Enumerable.Range(0, 4).Select(f => Math.Round(Perimeter(m, f), 6)));
            // the ngons left and right of the doubled x=200 share no mesh vertex, so they cannot merge and stay
            m.MergeFaces(Edge(m, 200, 50, 0), 0.01, null);
            Assert.Equal(new[] { 0, 0, 1, 1 }, Enumerable.Range(0, 4).Select(m.Ngons.NgonIndexFromFaceIndex));
            Assert.Equal(600, Perimeter(m, 2), 6);
        }

        [Fact]
        public void QueriesOnOpenBox()
        {
            var m = Models.OpenBox;
            m.Normals.ComputeNormals();
            int o = Vert(m, 0, 0, 0), ex = Edge(m, 50, 0, 0), ey = Edge(m, 0, 50, 0), ez = Edge(m, 0, 0, 50);
            // the bottom corner is closed all round, the top corner is not
            Assert.False(m.IsBoundaryVertex(o));
            Assert.True(m.IsBoundaryVertex(Vert(m, 0, 0, 100)));
            Assert.False(m.IsEdgeFlat(ex, 0.01));
            // three right angles: 3 x 90 degrees
            Assert.Equal(1.5 * Math.PI, m.GetVertexAngle(o), 6);
            // the same corner with every face on its own vertices
            var u = Models.Make(false, new[] { 0, 3, 2, 1 }, new[] { 0, 1, 5, 4 }, new[] { 3, 0, 4, 7 });
            Assert.Equal(1.5 * Math.PI, u.GetVertexAngle(Vert(u, 0, 0, 0)), 6);
            Assert.Equal(new[] { ex, ey, ez }.OrderBy(i => i), m.GetPetalEdges(o).OrderBy(i => i));
            // faces: 0 bottom, 1 front, 2 right, 3 back, 4 left
            Assert.Equal(new[] { 0, 1, 4 }, m.GetPetalFaces(o).OrderBy(i => i));
            Assert.Equal(0, m.GetFaceByEdges(ex, ey));
            var diag = new Vector3d(1, 1, 0);
            diag.Unitize();
            Same(diag, m.GetEdgesBisector(ex, ey));
            Same(diag, m.GetFaceBisectorAtVertex(0, o));
            var down = new Vector3d(0, -1, -1);
            down.Unitize();
            Same(down, m.GetEdgeBisector(ex).YAxis);
            Assert.Empty(m.GetCornerFaces(1));
        }

        [Fact]
        public void SimplifyOfNonPlanarNgonThrows()
        {
            // the L's two faces merged into one ngon across the 90 degree fold
            var l = Models.L;
            l.Normals.ComputeNormals();
            l.MergeFaces(Edge(l, 50, 0, 0), Math.PI, null);
            var ex = Assert.Throws<EndoskeletonExceptions>(() => l.Simplify(false, true, false, false, 0.01, 0.01, 0.01, 0.01));
            Assert.Contains("Invalid geometry.Unable to create planar brep.", ex.Message);
        }
    }
}
