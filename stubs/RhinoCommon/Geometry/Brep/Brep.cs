// Stand-in for the Rhino host's SDK (RhinoCommon): boundary representations of planar-faced solids.
// A face is a plane region: an outer polygon (counter-clockwise about the face normal) and hole polygons. Vertices
// and edges come from welding coincident loop points within the brep's tolerance; indices follow the face order.
// Real on planar faces: CreatePlanarBreps (nested loops become holes), CreateFromCornerPoints, straight lofts,
// CreateEdgeSurface, JoinBreps (along shared edges, T-junctions split, orientation made consistent), JoinNakedEdges,
// CapPlanarHoles, MergeCoplanarFaces, MergeAllEdges, Trim by a plane (keeps the part behind it, points within tolerance
// of it lying on it; open, one brep per connected piece; none when the plane does not cut), Trim by a planar-faced
// brep (each face met by the cutter is clipped to the region behind the cutter's trace in its plane, open traces
// extended past their ends; other faces kept when behind the nearest cutter face; none when the cutter does not meet
// the brep), IsSolid, SolidOrientation, Flip, GetArea, edge curves.
// Curved input is carried as the polylines of the curve stand-in; a non-planar patch becomes a fan of triangles.
// Plain (solid modelling not rebuilt): CreateBooleanUnion returns the largest operand, CreateBooleanDifference the
// first operand(s), CreateBooleanIntersection only convex operands (Brep.BooleanIntersection.cs); CreateFilletEdges returns the brep unchanged; CreatePipe is a
// square prism round the rail's chord; CreateFromSweep translates the shape along the rail (no rotation).
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public partial class Brep : GeometryBase
    {
        internal List<BrepFace> F = new List<BrepFace>();
        internal double T = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        internal List<BrepVertex> V; internal List<BrepEdge> E; List<BrepLoop> _l;

        public Brep() { }
        internal Brep(IEnumerable<BrepFace> faces, double tol) { T = tol; F.AddRange(faces); }
        internal void Dirty() => E = null;
        internal IEnumerable<Point3d> Pts => F.SelectMany(f => f.L.SelectMany(l => l));

        // Topology from the face loops: welded vertices, edges with their uses (face, loop, runs start to end).
        internal void Topo()
        {
            if (E != null) return;
            V = new List<BrepVertex>(); E = new List<BrepEdge>(); _l = new List<BrepLoop>();
            var map = new Dictionary<(int, int), BrepEdge>();
            for (int i = 0; i < F.Count; i++)
            {
                var f = F[i]; f.B = this; f.I = i; f.E = new List<int>(); f.Lp = new List<BrepLoop>();
                for (int k = 0; k < f.L.Count; k++)
                {
                    var lp = new BrepLoop { P = f.L[k] }; f.Lp.Add(lp); _l.Add(lp);
                    var ids = f.L[k].Select(Weld).ToArray();
                    for (int j = 0; j < ids.Length; j++)
                    {
                        int a = ids[j], b = ids[(j + 1) % ids.Length];
                        if (a == b) continue;
                        var key = (Math.Min(a, b), Math.Max(a, b));
                        if (!map.TryGetValue(key, out var e))
                        {
                            map[key] = e = new BrepEdge(this, E.Count, V[a], V[b]); E.Add(e);
                            V[a].E.Add(e.EdgeIndex); V[b].E.Add(e.EdgeIndex);
                        }
                        e.U.Add((i, k, e.StartVertex.VertexIndex == a));
                        if (!f.E.Contains(e.EdgeIndex)) f.E.Add(e.EdgeIndex);
                    }
                }
            }
        }
        int Weld(Point3d p)
        {
            int i = V.FindIndex(v => v.Location.DistanceTo(p) <= T);
            if (i < 0) V.Add(new BrepVertex { Location = p, VertexIndex = i = V.Count });
            return i;
        }

        public BrepFaceList Faces { get { Topo(); return new BrepFaceList { B = this }; } }
        public BrepEdgeList Edges { get { Topo(); return new BrepEdgeList { B = this, L = E }; } }
        public BrepVertexList Vertices { get { Topo(); return new BrepVertexList { L = V }; } }
        public BrepLoopList Loops { get { Topo(); return new BrepLoopList { L = _l }; } }
        public BrepSurfaceList Surfaces { get { Topo(); return new BrepSurfaceList { B = this }; } }
        public bool IsSolid { get { Topo(); return F.Count > 0 && E.All(e => e.U.Count == 2); } }
        public BrepSolidOrientation SolidOrientation => (BrepSolidOrientation)(!IsSolid ? 0 : GetVolume() < 0 ? -1 : 1);
        public override bool IsValid => F.Count > 0 && F.All(f => f.L.All(l => l.Length > 2) && f.Area > T * T);
        internal override IEnumerable<Point3d> BoxPoints => Pts;
        public override bool Transform(Transform xform)
        {
            foreach (var f in F) f.L = f.L.Select(l => xform.TransformList(l)).ToList();
            Dirty();
            return true;
        }
        public override GeometryBase Duplicate() => DuplicateBrep();
        public Brep DuplicateBrep() => new Brep(F.Select(f => f.Dup()), T);
        public void Flip() { foreach (var f in F) f.L = f.Dup(true).L; Dirty(); }
        public void Append(Brep other) { F.AddRange(other.F.Select(f => f.Dup())); Dirty(); }
        public double GetArea(double relativeTolerance, double absoluteTolerance) => F.Sum(f => f.Area);
        public bool CullUnusedVertices() => true;
        public bool Repair(double tolerance) { T = Math.Max(T, tolerance); Dirty(); return IsValid; }
        public Curve[] DuplicateEdgeCurves() { Topo(); return E.Select(e => e.EdgeCurve).ToArray(); }
        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner)
        {
            Topo();
            return E.Where(e => e.U.Count == 1 && (e.U[0].k == 0 ? nakedOuter : nakedInner)).Select(e => e.EdgeCurve).ToArray();
        }

        // ---- creation
        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var ls = BG.Chain(inputLoops.Where(c => c != null).Select(c => c.P).ToList(), tolerance, false)
                .Where(l => l[0].DistanceTo(l[^1]) <= tolerance).Select(l => BG.Clean(l, tolerance));
            var r = BG.Faces(ls, tolerance).Select(f => new Brep(new[] { f }, tolerance)).ToArray();
            return r.Length == 0 ? null : r;
        }
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance) =>
            BG.Patch(new[] { corner1, corner2, corner3 }, tolerance);
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance) =>
            BG.Patch(new[] { corner1, corner2, corner3, corner4 }, tolerance);
        public static Brep CreateEdgeSurface(IEnumerable<Curve> curves)
        {
            double t = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var l = BG.Chain(curves.Select(c => c.P).ToList(), t, false);
            return l.Count == 1 && l[0][0].DistanceTo(l[0][^1]) <= t ? BG.Patch(BG.Clean(l[0], t), t) : null;
        }
        // Straight only: curves with the same point count, point i joined to point i; none when that fails.
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            var c = curves.Select(x => x.P).ToList();
            if (closed) c.Add(c[0]);
            var b = BG.Loft(c, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            return b == null ? new Brep[0] : new[] { b };
        }
        public static Brep[] CreateFromSweep(Curve rail, Curve shape, bool closed, double tolerance)
        {
            var b = BG.Loft(rail.P.Select(p => shape.P.Select(q => q + (p - rail.P[0])).ToList()).ToList(), tolerance);
            return b == null ? new Brep[0] : new[] { b };
        }
        public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians)
        {
            var d = rail.PointAtEnd - rail.PointAtStart;
            var pl = new Plane(rail.PointAtStart, d);
            var sq = new[] { -1, 1, 1, -1, -1 }.Zip(new[] { -1, -1, 1, 1, -1 }, (x, y) => pl.PointAt(x * radius, y * radius)).ToList();
            var b = BG.Loft(new List<List<Point3d>> { sq, sq.Select(p => p + d).ToList() }, absoluteTolerance);
            return new[] { b.CapPlanarHoles(absoluteTolerance) ?? b };
        }

        // ---- plain solid modelling
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) =>
            breps.OrderByDescending(b => Math.Abs(b.GetVolume())).Take(1).Select(b => b.DuplicateBrep()).ToArray();
        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance) => new[] { firstBrep.DuplicateBrep() };
        public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance) =>
            firstSet.Select(b => b.DuplicateBrep()).ToArray();
        public static Brep[] CreateFilletEdges(Brep brep, IEnumerable<int> edgeIndices, IEnumerable<double> startRadii, IEnumerable<double> endRadii,
            BlendType blendType, RailType railType, double tolerance) => new[] { brep.DuplicateBrep() };


        // ---- joining and editing
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var b = new Brep(brepsToJoin.Where(x => x != null).SelectMany(x => x.F.Select(f => f.Dup())), tolerance);
            b.Split();
            return b.Parts(true);
        }
        public int JoinNakedEdges(double tolerance)
        {
            int n = Edges.Count(e => e.U.Count == 1);
            T = Math.Max(T, tolerance); Split();
            return (n - Edges.Count(e => e.U.Count == 1)) / 2;
        }
        // Splits edges at vertices of other faces lying on them (T-junctions).
        void Split()
        {
            var all = Pts.ToList();
            foreach (var f in F)
                f.L = f.L.Select(l => BG.Clean(l.SelectMany((a, k) =>
                {
                    var b = l[(k + 1) % l.Length]; var d = b - a; double dd = d * d;
                    return all.Select(p => (p, t: (p - a) * d / dd)).Where(x => x.t > 0 && x.t < 1 && x.p.DistanceTo(a) > T && x.p.DistanceTo(b) > T
                        && (a + x.t * d).DistanceTo(x.p) <= T).OrderBy(x => x.t).Select(x => x.p).Prepend(a);
                }), T).ToArray()).ToList();
            Dirty();
        }
        // One brep per edge-connected piece; orient: faces turned to run their shared edges oppositely. An edge that a
        // face runs both ways (a slit in its loop) tells nothing of its turn, so it links no faces.
        internal Brep[] Parts(bool orient)
        {
            Topo();
            var seen = new bool[F.Count]; var flip = new bool[F.Count]; var r = new List<Brep>();
            for (int s = 0; s < F.Count; s++)
            {
                if (seen[s]) continue;
                var b = new Brep { T = T }; var q = new Queue<int>(); q.Enqueue(s); seen[s] = true;
                while (q.Count > 0)
                {
                    int i = q.Dequeue(); b.F.Add(F[i].Dup(flip[i]));
                    foreach (var e in F[i].E.Select(x => E[x]))
                    {
                        var u = e.U.First(x => x.f == i);
                        foreach (var w in e.U.Where(x => !seen[x.f] && e.U.Count(y => y.f == x.f || y.f == i) == 2))
                        { seen[w.f] = true; flip[w.f] = orient && w.fwd ^ !(u.fwd ^ flip[i]); q.Enqueue(w.f); }
                    }
                }
                r.Add(b);
            }
            return r.ToArray();
        }
        public Brep CapPlanarHoles(double tolerance)
        {
            Topo();
            var segs = E.Where(e => e.U.Count == 1).Select(e => new[] { e.StartVertex.Location, e.EndVertex.Location }.ToList()).ToList();
            foreach (var (s, e) in segs.Zip(E.Where(e => e.U.Count == 1))) if (e.U[0].fwd) s.Reverse();
            var caps = BG.Faces(BG.Chain(segs, tolerance, true).Where(l => l[0].DistanceTo(l[^1]) <= tolerance).Select(l => BG.Clean(l, tolerance)), tolerance);
            if (caps.Count == 0) return null;
            var r = DuplicateBrep(); r.F.AddRange(caps);
            return r;
        }
        public bool MergeCoplanarFaces(double tolerance)
        {
            bool any = false;
            for (bool go = true; go;)
            {
                go = false; Topo();
                foreach (var e in E.Where(e => e.U.Count == 2))
                {
                    BrepFace f = F[e.U[0].f], g = F[e.U[1].f]; var pl = f.Pl;
                    if (f == g || f.N.IsParallelTo(g.N, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 1 ||
                        !g.L.All(l => l.All(p => Math.Abs(pl.DistanceTo(p)) <= tolerance))) continue;
                    var c = new ClipperD(6) { PreserveCollinear = true }; var t = new PolyTreeD();
                    c.AddSubject(new PathsD(f.L.Concat(g.L).Select(l => BG.Path(pl, l))));
                    c.Execute(ClipType.Union, FillRule.NonZero, t);
                    F.Remove(f); F.Remove(g); F.AddRange(BG.Tree(t, pl, f.L.Concat(g.L).SelectMany(l => l).ToList(), tolerance));
                    Dirty(); any = go = true;
                    break;
                }
            }
            return any;
        }
        // Drops vertices where just two edges meet in a straight line.
        internal int MergeEdges(double angle)
        {
            Topo();
            var rm = V.Where(v => v.E.Count == 2 && (v.E.Select(i => E[i]).Select(e => e.StartVertex == v ? e.EndVertex : e.StartVertex).ToArray() is var o) &&
                Vector3d.VectorAngle(v.Location - o[0].Location, o[1].Location - v.Location) <= angle).Select(v => v.Location).ToList();
            foreach (var f in F) f.L = f.L.Select(l => l.Where(p => !rm.Any(x => x.DistanceTo(p) <= T)).ToArray()).ToList();
            Dirty();
            return rm.Count;
        }
        public Brep[] Trim(Plane cutter, double intersectionTolerance)
        {
            double tol = intersectionTolerance;
            double D(Point3d p) { var x = cutter.DistanceTo(p); return Math.Abs(x) <= tol ? 0 : x; }
            var d = Pts.Select(cutter.DistanceTo).ToList();
            if (!d.Any(x => x > tol) || !d.Any(x => x < -tol)) return new Brep[0];
            var r = new Brep { T = T };
            foreach (var f in F)
            {
                var fd = f.L.SelectMany(l => l).Select(cutter.DistanceTo).ToList();
                if (fd.All(x => x <= tol)) r.F.Add(f.Dup());
                if (fd.All(x => x <= tol) || fd.All(x => x >= -tol)) continue;
                // each loop cut edge by edge, with points within tol of the cutter on it, so cut faces meet whole ones there
                var pl = f.Pl; var c = new ClipperD(6) { PreserveCollinear = true }; var t = new PolyTreeD();
                c.AddSubject(new PathsD(f.L.Select(l => BG.Path(pl, l.SelectMany((p, k) => { var q = l[(k + 1) % l.Length]; double a = D(p), b = D(q);
                    return (a <= 0 ? new[] { p } : new Point3d[0]).Concat(a * b < 0 ? new[] { p + a / (a - b) * (q - p) } : new Point3d[0]); })))));
                c.Execute(ClipType.Union, FillRule.Positive, t);
                r.F.AddRange(BG.Tree(t, pl, f.L.SelectMany(l => l).ToList(), tol));
            }
            return r.Parts(false);
        }
        static List<BrepFace> Clip(BrepFace f, Plane pl, PathsD region, double tol)
        {
            var c = new ClipperD(6) { PreserveCollinear = true }; var t = new PolyTreeD();
            c.AddSubject(new PathsD(f.L.Select(l => BG.Path(pl, l)))); c.AddClip(region); c.Execute(ClipType.Intersection, FillRule.Positive, t);
            return BG.Tree(t, pl, f.L.SelectMany(l => l).ToList(), tol);
        }
        public Brep[] Trim(Brep cutter, double intersectionTolerance)
        {
            double tol = intersectionTolerance; var r = new Brep { T = T }; bool cut = false;
            foreach (var f in F)
            {
                var pl = f.Pl;
                if (!cutter.F.Any(c => Intersect.Intersection.Overlap(Intersect.Intersection.Section(f, c.Pl, tol), Intersect.Intersection.Section(c, pl, tol), tol).Any()))
                {
                    var a = f.L[0][0]; var p = a + 0.5 * (f.L[0][1] - a) + 10 * tol * BG.Unit(Vector3d.CrossProduct(pl.Normal, f.L[0][1] - a));
                    var n = cutter.F.Select(c => (c, q: c.Closest(p))).OrderBy(x => x.q.DistanceTo(p)).FirstOrDefault();
                    if (n.c == null || (p - n.q) * n.c.N <= tol) r.F.Add(f.Dup());
                    continue;
                }
                cut = true;
                // the cutter's trace in this face's plane, turned to have the part behind the cutter on its left:
                // closed chains bound that part, open ones are extended past their ends and closed round their left
                var segs = cutter.F.SelectMany(c => Intersect.Intersection.Section(c, pl, tol)
                    .Select(x => Vector3d.CrossProduct(pl.Normal, x.Direction) * c.N > 0 ? new List<Point3d> { x.To, x.From } : new List<Point3d> { x.From, x.To })).ToList();
                double m = 10 * f.L[0].Max(q => q.DistanceTo(pl.Origin)) + 1;
                var pieces = new List<BrepFace> { f }; var closed = new PathsD();
                foreach (var ch in BG.Chain(segs, tol, true))
                {
                    var p = BG.Path(pl, ch);
                    if (ch[0].DistanceTo(ch[^1]) <= tol) { closed.Add(p); continue; }
                    PointD u(PointD a, PointD b) { double l = Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y)); return new PointD((b.x - a.x) / l, (b.y - a.y) / l); }
                    PointD d0 = u(p[0], p[1]), d1 = u(p[^2], p[^1]), l0 = new PointD(-d0.y, d0.x), l1 = new PointD(-d1.y, d1.x), lm = u(new PointD(0, 0), new PointD(l0.x + l1.x, l0.y + l1.y));
                    p[0] = new PointD(p[0].x - m * d0.x, p[0].y - m * d0.y); p[^1] = new PointD(p[^1].x + m * d1.x, p[^1].y + m * d1.y);
                    PointD e = p[^1], s = p[0];
                    p.Add(new PointD(e.x + 4 * m * l1.x, e.y + 4 * m * l1.y)); p.Add(new PointD((e.x + s.x) / 2 + 4 * m * lm.x, (e.y + s.y) / 2 + 4 * m * lm.y)); p.Add(new PointD(s.x + 4 * m * l0.x, s.y + 4 * m * l0.y));
                    pieces = pieces.SelectMany(x => Clip(x, pl, new PathsD { p }, tol)).ToList();
                }
                // clockwise traces have the part behind them outside: a big square round them keeps that
                if (closed.Sum(BG.Area2) < 0) closed.Add(new PathD { new PointD(-9 * m, -9 * m), new PointD(9 * m, -9 * m), new PointD(9 * m, 9 * m), new PointD(-9 * m, 9 * m) });
                r.F.AddRange(closed.Count == 0 ? pieces : pieces.SelectMany(x => Clip(x, pl, closed, tol)));
            }
            return cut ? r.Parts(false) : new Brep[0];
        }
    }

    // Planar polygon helpers of the brep stand-in.
    internal static class BG
    {
        // Area vector (Newell): length = area, direction = normal of the counter-clockwise side.
        internal static Vector3d Area(IList<Point3d> p)
        {
            var v = new Vector3d();
            for (int i = 0; i < p.Count; i++) v += Vector3d.CrossProduct(new Vector3d(p[i]), new Vector3d(p[(i + 1) % p.Count]));
            return v / 2;
        }
        internal static Vector3d Unit(Vector3d v) { v.Unitize(); return v; }
        internal static double Area2(PathD p) => Enumerable.Range(0, p.Count).Sum(i => p[i].x * p[(i + 1) % p.Count].y - p[(i + 1) % p.Count].x * p[i].y) / 2;
        internal static PathD Path(Plane pl, IEnumerable<Point3d> l) => new PathD(l.Select(q => new PointD((q - pl.Origin) * pl.XAxis, (q - pl.Origin) * pl.YAxis)));
        // Back to 3D, snapped to a nearby original point so shared edges keep their exact ends.
        internal static Point3d To3(Plane pl, PointD q, List<Point3d> snap, double tol)
        {
            var x = pl.PointAt(q.x, q.y);
            foreach (var s in snap) if (s.DistanceTo(x) <= tol) return s;
            return x;
        }
        // Consecutive and closing duplicates dropped.
        internal static List<Point3d> Clean(IEnumerable<Point3d> pts, double tol)
        {
            var r = new List<Point3d>();
            foreach (var q in pts) if (r.Count == 0 || r[^1].DistanceTo(q) > tol) r.Add(q);
            while (r.Count > 1 && r[0].DistanceTo(r[^1]) <= tol) r.RemoveAt(r.Count - 1);
            return r;
        }
        internal static bool Planar(IList<Point3d> l, double tol, out Plane pl)
        {
            var n = Area(l); var p = pl = new Plane(l[0], n);
            return l.Count > 2 && n.Length > tol * tol && l.All(x => Math.Abs(p.DistanceTo(x)) <= tol);
        }
        // Polylines chained end to start (dir) or either way; closed chains end on their start point.
        internal static List<List<Point3d>> Chain(List<List<Point3d>> s, double tol, bool dir)
        {
            var r = new List<List<Point3d>>(); var used = new bool[s.Count];
            for (int i = 0; i < s.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true; var c = new List<Point3d>(s[i]);
                for (bool go = true; go && (c.Count < 3 || c[0].DistanceTo(c[^1]) > tol);)
                {
                    go = false;
                    for (int j = 0; j < s.Count && !go; j++)
                    {
                        if (used[j]) continue;
                        List<Point3d> a = s[j], b = Enumerable.Reverse(a).ToList();
                        if (a[0].DistanceTo(c[^1]) <= tol || !dir && (a = b)[0].DistanceTo(c[^1]) <= tol) c.AddRange(a.Skip(1));
                        else if ((a = s[j])[^1].DistanceTo(c[0]) <= tol || !dir && (a = b)[^1].DistanceTo(c[0]) <= tol) c.InsertRange(0, a.Take(a.Count - 1));
                        else continue;
                        used[j] = go = true;
                    }
                }
                r.Add(c);
            }
            return r;
        }
        // Planar faces from closed loops: coplanar loops nest, odd depth makes a hole of the loop around it.
        internal static List<BrepFace> Faces(IEnumerable<List<Point3d>> loops, double tol)
        {
            var ls = loops.Where(l => Planar(l, tol, out _)).ToList();
            var r = new List<BrepFace>(); var done = new bool[ls.Count];
            for (int i = 0; i < ls.Count; i++)
            {
                if (done[i]) continue;
                Planar(ls[i], tol, out var pl);
                var g = Enumerable.Range(i, ls.Count - i).Where(j => !done[j] && Math.Abs(Unit(Area(ls[j])) * pl.Normal) > 0.9999 &&
                    ls[j].All(p => Math.Abs(pl.DistanceTo(p)) <= tol)).ToList();
                foreach (var j in g) done[j] = true;
                var ps = g.Select(j => Path(pl, ls[j])).ToList();
                Func<int, int, bool> inside = (a, b) => a != b && ps[a].Select(p => Clipper.PointInPolygon(p, ps[b], 6)) is var k &&
                    k.All(x => x != PointInPolygonResult.IsOutside) && k.Any(x => x == PointInPolygonResult.IsInside);
                var depth = g.Select((_, a) => g.Where((_, b) => inside(a, b)).Count()).ToArray();
                for (int a = 0; a < g.Count; a++)
                {
                    if (depth[a] % 2 == 1) continue;
                    var n = Area(ls[g[a]]); var f = new BrepFace(new[] { ls[g[a]].ToArray() });
                    for (int b = 0; b < g.Count; b++)
                        if (depth[b] == depth[a] + 1 && inside(b, a))
                            f.L.Add((Area(ls[g[b]]) * n > 0 ? Enumerable.Reverse(ls[g[b]]) : ls[g[b]]).ToArray());
                    r.Add(f);
                }
            }
            return r;
        }
        // Faces of a clipper tree (outer paths counter-clockwise in the plane, holes clockwise; islands recurse).
        internal static List<BrepFace> Tree(PolyPathD t, Plane pl, List<Point3d> snap, double tol)
        {
            var r = new List<BrepFace>();
            Point3d[] to3(PathD p, bool ccw) => Clean((Area2(p) > 0 == ccw ? p : Enumerable.Reverse(p)).Select(q => To3(pl, q, snap, tol)), tol).ToArray();
            for (int i = 0; i < t.Count; i++)
            {
                var o = t[i]; var f = new BrepFace(new[] { to3(o.Polygon, true) });
                for (int j = 0; j < o.Count; j++) { f.L.Add(to3(o[j].Polygon, false)); r.AddRange(Tree(o[j], pl, snap, tol)); }
                if (f.L[0].Length > 2 && f.Area > tol * tol) r.Add(f);
            }
            return r;
        }
        // One planar face, or a fan of triangles when the corners are not coplanar.
        internal static Brep Patch(IList<Point3d> p, double tol)
        {
            p = Clean(p, tol);
            if (p.Count < 3) return null;
            var b = new Brep { T = tol };
            if (Planar(p, tol, out _)) b.F.Add(new BrepFace(new[] { p.ToArray() }));
            else for (int i = 1; i + 1 < p.Count; i++) b.F.Add(new BrepFace(new[] { new[] { p[0], p[i], p[i + 1] } }));
            b.F.RemoveAll(f => f.Area <= tol * tol);
            return b.F.Count == 0 ? null : b;
        }
        // Straight loft: point k of each polyline joined to point k of the next.
        internal static Brep Loft(List<List<Point3d>> c, double tol)
        {
            var b = new Brep { T = tol };
            for (int i = 0; i + 1 < c.Count; i++)
            {
                if (c[i].Count != c[i + 1].Count) return null;
                for (int k = 0; k + 1 < c[i].Count; k++)
                    b.F.AddRange(Patch(new[] { c[i][k], c[i][k + 1], c[i + 1][k + 1], c[i + 1][k] }, tol)?.F ?? new List<BrepFace>());
            }
            return b.F.Count == 0 ? null : b;
        }
    }
}
