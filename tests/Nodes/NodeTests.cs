using System.Linq;
using BradeNor.Nodes;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    /// <summary>
    /// Node types at vertex 0 of the open-box corner (three quads, each pair sharing a Butt joint) and of the pyramid
    /// apex (four triangles: the opposite parts 0 and 2 meet only at the vertex and clash under it); 18 mm shells with
    /// the material under the faces, NullNode at every other vertex.
    /// </summary>
    public class NodeTests
    {
        static Disassemble Run(Mesh mesh, Node node, out Messenger m, Shell shell = null)
        {
            var joint = new Butt_Joint(0, 0, 0, 0, true, 0.0175);
            m = new Messenger();
            var d = Models.Build(new PolygonMesh(mesh, 0.01, 0.01), e => joint, n => n == 0 ? node : new NullNode(n, 0), ref m, shell);
            d.DisAssemble();
            return d;
        }

        static readonly Shell Ten = new Shell(0, 10, BasePlaneLocation.Top, null, Vector3d.ZAxis);

        static Brep Solid(Disassemble d, int p) { var m = new Messenger(); return d.Parts[p].GetBrep(0, 0, 0, ref m).Single(); }

        static double Volume(Disassemble d, int p) => Solid(d, p).GetVolume();

        // Volume shared by the solids of parts a and b.
        static double Overlap(Disassemble d, int a, int b) => Brep.CreateBooleanIntersection(Solid(d, a), Solid(d, b), 0.01).Sum(x => x.GetVolume());

        static readonly Disassemble Apex = Run(Models.Pyramid, new NullNode(0, 0), out _);

        // The apex clash is gone: no part solid overlaps another, and every solid is closed.
        static void Resolved(Disassemble d)
        {
            for (int a = 0; a < d.Parts.Count; a++)
            {
                Assert.True(Solid(d, a).IsSolid);
                for (int b = a + 1; b < d.Parts.Count; b++)
                    Assert.Equal(0, Overlap(d, a, b), 3);
            }
        }

        [Fact]
        public void NullNodeLeavesTheCornerToItsJointsAndTheApexClashing()
        {
            var corner = Run(Models.Corner, new NullNode(0, 0), out var m);
            Assert.Equal(3, corner.Nodes[0].Solvers.Count);
            Assert.Empty(corner.Nodes[0].GetIntersectingCorners(0));
            Assert.Equal(0, Overlap(corner, 0, 1) + Overlap(corner, 0, 2) + Overlap(corner, 1, 2), 3);
            Assert.Empty(m);
            var pairs = Apex.Nodes[0].GetIntersectingCorners(0).Select(t => (t.Item1.PartIndex, t.Item2.PartIndex));
            Assert.Equal(new[] { (0, 2), (1, 3) }, pairs);
            Assert.InRange(Overlap(Apex, 0, 2), 1500, 1550);
            Assert.Equal(0, Overlap(Apex, 1, 3), 3);
            Assert.Empty(Apex.Nodes[0].GetBreps());
        }

        [Fact]
        public void CoarseNodeCutsOneClashingPartByTheOthersFace()
        {
            var d = Run(Models.Pyramid, new CoarseNode(0, 0, 0, true, 0), out var m);
            Resolved(d);
            Assert.Equal(Volume(Apex, 0), Volume(d, 0), 3);
            Assert.True(Volume(d, 2) < Volume(Apex, 2) - 1000);
            Assert.Empty(m);
        }

        [Fact]
        public void CoarseNodeTakesAReflexCornerAgainstAStraightOne()
        {
            // an L in z=0 with its reflex corner at (50,50,0); there the upright part in the plane x=y has a straight
            // vertex between its edges down and up, whose solver has no form: the L's corner is the one tested
            var m = new Messenger();
            var pm = new PolygonMesh(new[] { PolygonMeshTests.Region(0, 0, 0, 100, 0, 0, 100, 50, 0, 50, 50, 0, 50, 100, 0, 0, 100, 0),
                PolygonMeshTests.Region(50, 50, -100, 50, 50, 0, 50, 50, 100, 100, 100, 100, 100, 100, -100) }, 0.01, 0.01, m);
            var d = Models.Build(pm, e => new Butt_Joint(0, 0, 0, 0, true, 0.0175), n => new CoarseNode(n, 0, 0, true, 0), ref m);
            d.DisAssemble();
            VertexSolver reflex = d.Parts[0].VertexSolvers[3], straight = d.Parts[1].VertexSolvers[3];
            Assert.Equal((AngleType.Reflex, AngleType.Straight), (reflex.AngleType, straight.AngleType));
            Assert.False(VertexSolver.Intersect(reflex, straight, out Curve[] _));
            Assert.False(VertexSolver.Intersect(straight, reflex, out Curve[] _));
            Assert.Empty(m);
        }

        [Fact]
        public void OrthogonalNodeSquareCutsBothClashingCorners()
        {
            var d = Run(Models.Pyramid, new OrthogonalNode(0, 0, 0, true, 1), out var m);
            Resolved(d);
            Assert.True(Volume(d, 0) < Volume(Apex, 0) - 1000);
            Assert.True(Volume(d, 2) < Volume(Apex, 2) - 1000);
        }

        // On pyr5 the rest of part 0's form comes to lie wholly inside part 3's sides, where Intersect(0, 3) sees no clash.
        [Fact]
        public void OrthogonalNodeStepsUntilNeitherFormMeetsTheOther()
        {
            var d = Run(Models.Pyr5, new OrthogonalNode(0, 0, 0, true, 1), out var m, Ten);
            Assert.Empty(m);
            Resolved(d);
        }

        // Vertex 0 is the reflex corner of a floor filling three quadrants round it (part 3, listed last) and the apex of three
        // triangles dipping 30 into the fourth: the floor is the second corner of each pair, and pair (0, 3) is stepped until
        // part 0 clears the floor, while pair (1, 3) is resolved in the same pass.
        [Fact]
        public void OrthogonalNodeStepsPairsWhoseSecondCornerIsReflex()
        {
            var m = new Mesh();
            m.Vertices.AddVertices(new[] { new Point3d(0, 0, 0), new(100, 0, 0), new(100, -100, 0), new(-100, -100, 0), new(-100, 100, 0), new(0, 100, 0), new(100, 40, -30), new(40, 100, -30) });
            foreach (var f in new[] { new[] { 6, 0, 1 }, new[] { 6, 7, 0 }, new[] { 7, 5, 0 }, new[] { 2, 1, 0 }, new[] { 3, 2, 0 }, new[] { 4, 3, 0 }, new[] { 5, 4, 0 } })
                m.Faces.AddFace(new MeshFace(f[0], f[1], f[2]));
            m.Ngons.AddNgon(MeshNgon.Create(new[] { 5, 4, 3, 2, 1, 0 }, new[] { 3, 4, 5, 6 }));
            var n = Run(m, new OrthogonalNode(0, 0, 0, true, 1), out _).Nodes[0];
            Assert.Equal(AngleType.Reflex, n.Solvers[3].AngleType);
            Assert.False(VertexSolver.Intersect(n.Solvers[0], n.Solvers[3], out Curve[] c) || VertexSolver.Intersect(n.Solvers[3], n.Solvers[0], out c));
        }

        [Fact]
        public void OpenNodeCutsTheCornersAtTheRadiusAndGivesTheGuide()
        {
            var baseline = Run(Models.Corner, new NullNode(0, 0), out _);
            var d = Run(Models.Corner, new OpenNode(0, 20, 30, 0), out var m);
            var guide = d.Nodes[0].GetBreps();
            Assert.Single(guide);
            for (int p = 0; p < 3; p++)
                Assert.True(Volume(d, p) < Volume(baseline, p));
            Assert.Empty(Run(Models.Corner, new OpenNode(0, 0, 30, 0), out _).Nodes[0].GetBreps());
        }

        // Two convex panels need no opening, so Resolve cuts nothing and there is no guide either.
        [Fact]
        public void OpenNodeGivesNoGuideWhereItMadeNoOpening()
        {
            Assert.Empty(Run(Models.L, new OpenNode(0, 15, 30, 0), out _).Nodes[0].GetBreps());
        }

        // FindOpeningSize finds 0 at the four-panel apex: no cut through the vertex, every part closes as with NullNode.
        [Fact]
        public void OpenNodeWithNoOpeningFoundLeavesTheApexUncut()
        {
            var d = Run(Models.Pyramid, new OpenNode(0, 0, 20, 0), out _);
            for (int p = 0; p < 4; p++)
                Assert.Equal(Volume(Apex, p), Volume(d, p), 3);
        }

        // cutTop, ortho and symmetric pick TrimOptimizer1, 1Symmetric, 2, 2Symmetric, Ortho or OrthoSymmetric; the ortho
        // planes are set from the bottom corner, as their areas are measured.
        [Theory]
        [InlineData(false, false, false)]
        [InlineData(false, false, true)]
        [InlineData(true, false, false)]
        [InlineData(true, false, true)]
        [InlineData(false, true, false)]
        [InlineData(false, true, true)]
        public void SingleTrimNodeOptimisesOnePlanePerPart(bool cutTop, bool ortho, bool symmetric)
        {
            var d = Run(Models.Pyramid, new SingleTrimNode(0, 0, 0, true, 0, 0.01, cutTop, ortho, symmetric), out var m);
            Assert.Empty(m);
            Resolved(d);
        }

        // trimTop and ortho pick TrimOptimizer1, 2 or Ortho per clashing pair.
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void MultiTrimNodeOptimisesEachPair(bool trimTop, bool ortho)
        {
            var d = Run(Models.Pyramid, new MultiTrimNode(0, 0, 0, true, 0, 0.01, trimTop, ortho), out var m);
            Assert.Empty(m);
            Resolved(d);
        }

        // On pyr4 the single shared factor's optimum sits where the clearance jumps: the minimiser stops at its iteration
        // limit on a feasible point that no longer moves, which is taken as converged.
        [Fact]
        public void SymmetricTrimTakesTheFeasiblePointTheMinimiserStopsOn()
        {
            var d = Run(Models.Pyr4, new SingleTrimNode(0, 0, 0, true, 0, 0.01, false, false, true), out var m, Ten);
            Assert.Empty(m);
            Resolved(d);
        }

        // After the trims at pyr5's apex, the end face closing part 0's form (through all four start-plane points) comes
        // before its top cap; Build must not take it for the cap ("Unable to resolve the vertex 0 at part 0").
        [Fact]
        public void MultiTrimNodeOrthoLeavesTheFormsWhole()
        {
            var d = Run(Models.Pyr5, new MultiTrimNode(0, 0, 0, true, 0, 0.01, false, true), out var m, Ten);
            Assert.Empty(m);
            Resolved(d);
        }

        [Fact]
        public void BisectorOptmizerTurnsTheNormalBetweenTwoCorners()
        {
            VertexSolver a = Apex.Nodes[0].Solvers[0], b = Apex.Nodes[0].Solvers[2];
            var plane = new BisectorOptmizer(a, b, new Plane(a.TopCorner, Vector3d.ZAxis)).GetPlane();
            Assert.True(plane.Origin.EpsilonEquals((a.TopCorner + b.TopCorner) / 2, 1e-9));
            var n = plane.Normal;
            double c1 = System.Math.Cos(System.Math.Acos(a.Vector1 * a.Vector2) / 2) / 2, c2 = System.Math.Cos(System.Math.Acos(b.Vector1 * b.Vector2) / 2) / 2;
            Assert.True(-(a.Vector1 * n) >= c1 - 1e-3 && -(a.Vector2 * n) >= c1 - 1e-3);
            Assert.True(b.Vector1 * n >= c2 - 1e-3 && b.Vector2 * n >= c2 - 1e-3);
        }

        // With the material outside the corner (Bottom shells) the plane sits on the plates' outer corner.
        [Fact]
        public void NodePlaneGoesThroughTheCornerFarthestAlongTheVertexNormal()
        {
            var n = Run(Models.Corner, new NullNode(0, 0), out _, new Shell(0, 18, BasePlaneLocation.Bottom, null, Vector3d.ZAxis)).Nodes[0];
            var plane = n.GetNodePlane();
            Assert.True(plane.Origin.EpsilonEquals(new Point3d(-18, -18, -18), 1e-6));
            Assert.Equal(1, plane.Normal * n.VertexNormal, 9);
        }

        // Build takes the caps off each corner piece and leaves its two side faces, 1 (1% of the 100 edge) by 18.
        [Fact]
        public void NodeSurfacesAreTheFacesOfEachCornerPiece()
        {
            var n = Run(Models.Corner, new NullNode(0, 0), out _).Nodes[0];
            string text = "";
            Assert.All(n.Solvers.Keys, k => Assert.Equal(new[] { 18.0, 18.0 }, n.GetSurfaces(k, ref text).Select(s => System.Math.Round(s.ToBrep().GetArea(0.01, 0.01), 6))));
            Assert.Equal("", text);
        }

        [Fact]
        public void NegativeVertexOffsetIsClampedLikeZero()
        {
            Plane[] Planes(double offset) => Run(Models.Corner, new CoarseNode(0, 0, 0, true, offset), out _).Nodes[0].Solvers.Values
                .SelectMany(s => new[] { s.IncomingPlane, s.OutgoingPlane }).ToArray();
            var zero = Planes(0);
            Assert.Equal(zero, Planes(-5));
            Assert.NotEqual(zero, Planes(5));
        }
    }
}
