// Stand-in for the Rhino host's SDK (RhinoCommon): the curve operations that are kernel work in Rhino.
// Real on the curves' polylines: JoinCurves (end-to-end chaining within the tolerance; straight pieces give a
// PolylineCurve, pieces with arcs a PolyCurve, a lone piece its own kind), Contains (point in a closed planar curve),
// Offset (planar, sharp mitred corners: every vertex moves to where the offset lines of its two spans meet; a
// positive distance in Offset(plane, ...) goes to the side of tangent x plane normal), CreateBooleanDifference
// (planar, handed on to Clipper2; closed PolylineCurves, holes as separate curves, each starting at the vertex
// nearest curveA's start; vertices within the tolerance of their neighbours' line, spikes too, are dropped, and so
// are pieces thinner than the tolerance (area at most the tolerance times half the perimeter)),
// Simplify (merges collinear spans of straight curves) and CreateFilletCornersCurve (arcs in the corners of straight
// curves). Plain: an offset never splits into pieces or removes loops it makes,
// curves with arcs are not simplified or filleted (null / unchanged copy).
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => JoinCurves(inputCurves, joinTolerance, false);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            var left = inputCurves.Where(c => c != null).Select(c => c.Copy()).ToList();
            var res = new List<Curve>();
            bool Near(Point3d a, Point3d b) => a.DistanceTo(b) <= joinTolerance;
            while (left.Count > 0)
            {
                var ch = new List<Curve> { left[0] };
                left.RemoveAt(0);
                for (bool grow = !ch[0].IsClosed; grow && !(ch.Count > 1 && Near(ch[0].PointAtStart, ch[ch.Count - 1].PointAtEnd));)
                {
                    grow = false;
                    for (int i = 0; i < left.Count && !grow; i++)
                    {
                        Curve c = left[i]; Point3d s = ch[0].PointAtStart, e = ch[ch.Count - 1].PointAtEnd;
                        if (c.IsClosed) continue;
                        if (Near(c.PointAtStart, e)) ch.Add(c);
                        else if (!preserveDirection && Near(c.PointAtEnd, e)) { c.Reverse(); ch.Add(c); }
                        else if (Near(c.PointAtEnd, s)) ch.Insert(0, c);
                        else if (!preserveDirection && Near(c.PointAtStart, s)) { c.Reverse(); ch.Insert(0, c); }
                        else continue;
                        left.RemoveAt(i); grow = true;
                    }
                }
                if (ch.Count == 1) { res.Add(ch[0]); continue; }
                if (ch.All(c => c is LineCurve || c is PolylineCurve))
                {
                    var pts = ch[0].P.Concat(ch.Skip(1).SelectMany(c => c.P.Skip(1))).ToList();
                    if (Near(pts[0], pts[pts.Count - 1])) pts[pts.Count - 1] = pts[0];
                    res.Add(new PolylineCurve(pts));
                }
                else res.Add(new PolyCurve(ch));
            }
            return res.ToArray();
        }

        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Outside;
            var toL = Geometry.Transform.ChangeBasis(Plane.WorldXY, plane);
            var q = toL.TransformList(P); var p = toL.TransformList(new[] { testPoint })[0];
            bool inside = false;
            for (int i = 0; i < q.Length - 1; i++)
            {
                Point3d a = new Point3d(q[i].X, q[i].Y, 0), b = new Point3d(q[i + 1].X, q[i + 1].Y, 0);
                if (new Line(a, b).DistanceTo(new Point3d(p.X, p.Y, 0), true) <= tolerance) return PointContainment.Coincident;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) / (b.Y - a.Y) * (b.X - a.X)) inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        // The side of directionPoint (seen from the nearest curve point) takes the distance, the other side -distance.
        public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            Closest(directionPoint, out double t);
            var side = Vector3d.CrossProduct(TangentAt(t), normal);
            return Offset(new Plane(PointAtStart, normal), (directionPoint - PointAt(t)) * side < 0 ? -distance : distance, tolerance, cornerStyle);
        }
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            var q = Geometry.Transform.ChangeBasis(Plane.WorldXY, plane).TransformList(P);
            int n = q.Length; bool closed = IsClosed;
            // Unit normals (tangent x Z) of the segments; a zero-length segment takes its neighbour's.
            var nm = new Vector3d[n - 1];
            for (int i = 0; i < n - 1; i++)
            {
                var d = new Vector3d(q[i + 1].X - q[i].X, q[i + 1].Y - q[i].Y, 0);
                nm[i] = new Vector3d(d.Y, -d.X, 0);
                nm[i].Unitize();
            }
            for (int i = 1; i < n - 1; i++) if (nm[i].IsZero) nm[i] = nm[i - 1];
            for (int i = n - 3; i >= 0; i--) if (nm[i].IsZero) nm[i] = nm[i + 1];
            var r = new Point3d[n];
            for (int j = 0; j < n; j++)
            {
                Vector3d a = j > 0 ? nm[j - 1] : closed ? nm[n - 2] : nm[0], b = j < n - 1 ? nm[j] : closed ? nm[0] : nm[n - 2];
                double c = 1 + a * b;
                r[j] = q[j] + distance * (c > 1e-9 ? (a + b) / c : a);
            }
            return new[] { WithPoints(Geometry.Transform.ChangeBasis(plane, Plane.WorldXY).TransformList(r)) };
        }

        public static Curve[] CreateBooleanDifference(Curve curveA, Curve curveB, double tolerance) => CreateBooleanDifference(curveA, new[] { curveB }, tolerance);
        public static Curve[] CreateBooleanDifference(Curve curveA, IEnumerable<Curve> subtractors, double tolerance)
        {
            if (!curveA.IsClosed || !curveA.TryGetPlane(out Plane pl, tolerance)) return new Curve[0];
            var toL = Geometry.Transform.ChangeBasis(Plane.WorldXY, pl);
            double Area(PathD p) => Enumerable.Range(0, p.Count).Sum(i => p[i].x * p[(i + 1) % p.Count].y - p[(i + 1) % p.Count].x * p[i].y);
            double Length(PathD p) => Enumerable.Range(0, p.Count).Sum(i => Math.Sqrt(Math.Pow(p[(i + 1) % p.Count].x - p[i].x, 2) + Math.Pow(p[(i + 1) % p.Count].y - p[i].y, 2)));
            PathD Path(Curve c)
            {
                var p = new PathD(toL.TransformList(c.P.Take(c.P.Count - 1)).Select(v => new PointD(v.X, v.Y)));
                if (Area(p) < 0) p.Reverse();
                return p;
            }
            var clip = new PathsD(subtractors.Where(c => c != null && c.IsClosed).Select(Path));
            var a = Path(curveA);
            bool ccw = Area(new PathD(toL.TransformList(curveA.P).Select(v => new PointD(v.X, v.Y)))) > 0;
            int dp = Math.Max(0, Math.Min(8, (int)Math.Ceiling(-Math.Log10(tolerance)) + 2));
            var toW = Geometry.Transform.ChangeBasis(pl, Plane.WorldXY);
            var s = toL.TransformList(new[] { curveA.PointAtStart })[0];
            return Clipper.SimplifyPaths(Clipper.Difference(new PathsD { a }, clip, FillRule.NonZero, dp), tolerance).Where(p => p.Count > 2 && Math.Abs(Area(p)) > tolerance * Length(p)).Select(p =>
            {
                if ((Area(p) > 0) != ccw) p.Reverse();
                int k = Enumerable.Range(0, p.Count).OrderBy(i => Math.Pow(p[i].x - s.X, 2) + Math.Pow(p[i].y - s.Y, 2)).First();
                var pts = Enumerable.Range(0, p.Count + 1).Select(i => p[(i + k) % p.Count]).Select(v => new Point3d(v.x, v.y, 0));
                return (Curve)new PolylineCurve(toW.TransformList(pts));
            }).ToArray();
        }

        // Null when nothing merges (as Rhino answers when nothing can be simplified).
        public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians)
        {
            if (!Straight) return null;
            var pts = new List<Point3d> { P[0] };
            for (int j = 1; j < P.Count; j++)
            {
                var last = pts[pts.Count - 1];
                if (P[j].DistanceTo(last) <= distanceTolerance) { if (j == P.Count - 1) pts[pts.Count - 1] = P[j]; continue; }
                if (pts.Count > 1 && Vector3d.VectorAngle(last - pts[pts.Count - 2], P[j] - last) <= angleToleranceRadians) pts[pts.Count - 1] = P[j];
                else pts.Add(P[j]);
            }
            return pts.Count < P.Count || this is PolyCurve ? new PolylineCurve(pts) : null;
        }

        // Each corner of a straight curve whose arc fits between its neighbours' gets an arc of the radius.
        public static Curve CreateFilletCornersCurve(Curve curve, double radius, double tolerance, double angleTolerance)
        {
            if (!curve.Straight) return curve.DuplicateCurve();
            var p = curve.P; int n = p.Count; bool closed = curve.IsClosed;
            var u = Enumerable.Range(0, n - 1).Select(i => { var v = p[i + 1] - p[i]; v.Unitize(); return v; }).ToArray();
            var len = Enumerable.Range(0, n - 1).Select(i => p[i].DistanceTo(p[i + 1])).ToArray();
            var d = new double[n];
            for (int j = 0; j < n; j++)
            {
                if (!closed && (j == 0 || j == n - 1) || closed && j == n - 1) continue;
                double a = Vector3d.VectorAngle(u[j > 0 ? j - 1 : n - 2], u[j]);
                if (a > angleTolerance && a < Math.PI - angleTolerance) d[j] = radius * Math.Tan(a / 2);
            }
            if (closed) d[n - 1] = d[0];
            var ok = d.Select((x, j) => x > 0 && x + d[j > 0 ? j - 1 : n - 2] <= len[j > 0 ? j - 1 : n - 2] + tolerance
                && x + d[j < n - 1 ? j + 1 : 1] <= len[j < n - 1 ? j : 0] + tolerance).ToArray();
            for (int j = 0; j < n; j++) if (!ok[j]) d[j] = 0;
            if (d.All(x => x == 0)) return curve.DuplicateCurve();
            var parts = new List<Curve>();
            for (int i = 0; i < n - 1; i++)
            {
                Point3d a = p[i] + d[i] * u[i], b = p[i + 1] - d[i + 1] * u[i];
                if (a.DistanceTo(b) > tolerance) parts.Add(new LineCurve(a, b));
                if (d[i + 1] == 0) continue;
                var uo = u[(i + 1) % (n - 1)]; var w = uo - u[i]; w.Unitize();
                double h = Math.Sqrt(d[i + 1] * d[i + 1] + radius * radius);
                parts.Add(new ArcCurve(new Arc(b, p[i + 1] + (h - radius) * w, p[i + 1] + d[i + 1] * uo)));
            }
            return new PolyCurve(parts);
        }
    }
}
