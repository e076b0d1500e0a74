// Stand-in for the Rhino host's SDK (RhinoCommon): the curve base, evaluation and editing.
// Every curve is carried as a polyline: points P with a parameter T each (increasing) and a flag K marking the
// span ends. Lines and polylines are exact; arcs, circles and NURBS curves are fine polylines (see CurveTypes.cs),
// so their points, lengths and tangents are those of the polyline. Real on that polyline: end points, PointAt /
// TangentAt, domain and spans, length, Reverse (in place, domain kept), Transform, Trim, Split, Extend (linear past
// the end spans), DuplicateSegments, ClosestPoint, IsClosed, IsLinear, IsInPlane, TryGetPlane, TryGetPolyline.
// Plain: Split of a closed curve does not wrap over the seam; Extend to a point off the end span's line adds a line.
// A subclass defined elsewhere (e.g. a brep edge) fills P, T and K through Init.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class Curve : GeometryBase
    {
        internal List<Point3d> P = new List<Point3d>();
        internal List<double> T = new List<double>();
        internal List<bool> K = new List<bool>();

        internal Curve() { }
        // Points with parameters t (default: 0, 1, 2, ...); kinks says which points end spans (default: all).
        internal void Init(IEnumerable<Point3d> points, IEnumerable<double> t = null, IEnumerable<bool> kinks = null)
        {
            P = points.ToList();
            T = t?.ToList() ?? Enumerable.Range(0, P.Count).Select(i => (double)i).ToList();
            K = kinks?.ToList() ?? P.Select(_ => true).ToList();
            K[0] = K[K.Count - 1] = true;
        }
        static double Tol => RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        double Eps => 1e-9 * Math.Max(1, T[T.Count - 1] - T[0]);
        internal bool Straight => K.All(k => k);
        internal override IEnumerable<Point3d> BoxPoints => P;

        internal virtual Curve Copy()
        {
            var c = (Curve)MemberwiseClone();
            c.P = new List<Point3d>(P); c.T = new List<double>(T); c.K = new List<bool>(K);
            return c;
        }
        // Same curve kind with the points moved (same count).
        internal virtual Curve WithPoints(IList<Point3d> points)
        {
            var c = Copy(); c.P = points.ToList();
            return c;
        }
        // Index of the segment holding t; outside the domain the end segments carry on.
        int Seg(double t)
        {
            int i = T.BinarySearch(t);
            if (i < 0) i = ~i - 1;
            return Math.Max(0, Math.Min(i, P.Count - 2));
        }
        internal Point3d At(double t)
        {
            int i = Seg(t);
            double d = T[i + 1] - T[i];
            return d == 0 ? P[i] : P[i] + (t - T[i]) / d * (P[i + 1] - P[i]);
        }
        // The piece over [a, b]; a or b outside the domain extends the end segments.
        internal virtual Curve Sub(double a, double b)
        {
            var c = Copy(); c.P.Clear(); c.T.Clear(); c.K.Clear();
            c.Put(At(a), a, true);
            for (int i = 1; i < P.Count - 1; i++)
                if (T[i] > a + Eps && T[i] < b - Eps) c.Put(P[i], T[i], K[i]);
            c.Put(At(b), b, true);
            return c;
        }
        void Put(Point3d p, double t, bool k) { P.Add(p); T.Add(t); K.Add(k); }
        internal virtual void Flip(double s)
        {
            P.Reverse(); K.Reverse(); T.Reverse();
            for (int i = 0; i < T.Count; i++) T[i] = s - T[i];
        }
        List<int> Kinks => Enumerable.Range(0, K.Count).Where(i => K[i]).ToList();
        // Distance from p to the curve, with the curve parameter of the closest point.
        internal double Closest(Point3d p, out double t)
        {
            double best = double.MaxValue; t = T[0];
            for (int i = 0; i < P.Count - 1; i++)
            {
                var d = P[i + 1] - P[i];
                double s = d * d > 0 ? Math.Max(0, Math.Min(1, (p - P[i]) * d / (d * d))) : 0;
                double dist = p.DistanceTo(P[i] + s * d);
                if (dist < best) { best = dist; t = T[i] + s * (T[i + 1] - T[i]); }
            }
            return best;
        }

        public Point3d PointAtStart => P[0];
        public Point3d PointAtEnd => P[P.Count - 1];
        public Interval Domain => new Interval(T[0], T[T.Count - 1]);
        public int SpanCount => K.Count(k => k) - 1;
        public Interval SpanDomain(int spanIndex) { var k = Kinks; return new Interval(T[k[spanIndex]], T[k[spanIndex + 1]]); }
        public Vector3d TangentAtStart => TangentAt(T[0]);
        public bool IsClosed => P.Count > 2 && P[0].DistanceTo(P[P.Count - 1]) <= 1e-10;
        public override bool IsValid => P.Count > 1 && GetLength() > 0;

        public Point3d PointAt(double t) => At(t);
        public Vector3d TangentAt(double t)
        {
            int i = Seg(t);
            var v = P[i + 1] - P[i];
            for (int j = 1; v.IsZero && j < P.Count; j++) v = P[Math.Min(i + j, P.Count - 1)] - P[Math.Max(i - j, 0)];
            v.Unitize();
            return v;
        }
        public double GetLength()
        {
            double l = 0;
            for (int i = 1; i < P.Count; i++) l += P[i].DistanceTo(P[i - 1]);
            return l;
        }
        public Point3d PointAtNormalizedLength(double length)
        {
            double l = length * GetLength();
            for (int i = 1; i < P.Count; i++)
            {
                double d = P[i].DistanceTo(P[i - 1]);
                if (l <= d && d > 0) return P[i - 1] + l / d * (P[i] - P[i - 1]);
                l -= d;
            }
            return PointAtEnd;
        }
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            double d = Closest(testPoint, out t);
            return maximumDistance <= 0 || d <= maximumDistance;
        }

        public bool Reverse() { Flip(T[0] + T[T.Count - 1]); return true; }
        public override bool Transform(Transform xform) { P = xform.TransformList(P).ToList(); return true; }
        public Curve DuplicateCurve() => Copy();
        public override GeometryBase Duplicate() => Copy();

        // A part of the domain; null when nothing of it lies in the domain.
        public Curve Trim(Interval domain)
        {
            double a = Math.Max(domain.Min, T[0]), b = Math.Min(domain.Max, T[T.Count - 1]);
            return b - a > Eps ? Sub(a, b) : null;
        }
        public Curve[] Split(double t) => Split(new[] { t });
        // Pieces between the parameters that lie inside the domain; none when no parameter does.
        public Curve[] Split(IEnumerable<double> t)
        {
            var ts = t.Where(x => x > T[0] + Eps && x < T[T.Count - 1] - Eps).OrderBy(x => x).ToList();
            if (ts.Count == 0) return new Curve[0];
            ts.Insert(0, T[0]); ts.Add(T[T.Count - 1]);
            return Enumerable.Range(0, ts.Count - 1).Where(i => ts[i + 1] - ts[i] > Eps).Select(i => Sub(ts[i], ts[i + 1])).ToArray();
        }
        // The end spans carry on straight to the new domain.
        public Curve Extend(Interval domain) => Sub(domain.Min, domain.Max);
        // On the end span's line the end moves there; elsewhere a line to the point is joined on.
        public Curve Extend(CurveEnd side, CurveExtensionStyle style, Point3d endPoint)
        {
            if (side == CurveEnd.None) return null;
            bool start = side == CurveEnd.Start;
            int i = start ? 0 : P.Count - 2;
            var seg = new Line(P[i], P[i + 1]);
            if (seg.Length > 0 && seg.DistanceTo(endPoint, false) <= Tol)
            {
                double t = T[i] + seg.ClosestParameter(endPoint) * (T[i + 1] - T[i]);
                return start ? Sub(t, T[T.Count - 1]) : Sub(T[0], t);
            }
            var l = start ? new LineCurve(endPoint, P[0]) : new LineCurve(PointAtEnd, endPoint);
            return JoinCurves(start ? new[] { l, this } : new[] { this, l }, Tol, true)[0];
        }

        // Straight spans become LineCurves; other spans stay pieces of this curve's kind.
        public virtual Curve[] DuplicateSegments()
        {
            var k = Kinks;
            return Enumerable.Range(0, k.Count - 1).Select(i => k[i + 1] - k[i] == 1 ? new LineCurve(P[k[i]], P[k[i + 1]]) : Sub(T[k[i]], T[k[i + 1]])).ToArray();
        }
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = Straight ? new Polyline(P) : null;
            return polyline != null;
        }
        public bool IsLinear(double tolerance)
        {
            var l = new Line(PointAtStart, PointAtEnd);
            return l.Length > tolerance && P.All(p => l.DistanceTo(p, true) <= tolerance);
        }
        public bool IsInPlane(Plane testPlane, double tolerance) => P.All(p => Math.Abs(testPlane.DistanceTo(p)) <= tolerance);
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, Tol);
        // Normal from the widest triangle on the points (a straight curve takes the plane through it nearest to
        // horizontal); a normal with negative Z is turned up. False if any point is farther than tolerance.
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            Point3d c = P[0], a = P.OrderBy(p => -p.DistanceTo(c)).First();
            var n = P.Select(p => Vector3d.CrossProduct(a - c, p - c)).OrderBy(v => -v.Length).First();
            if (n.Length <= 1e-12 * Math.Max(1, (a - c) * (a - c)))
            {
                var d = a - c; d.Unitize();
                n = d.IsParallelTo(Vector3d.ZAxis, 1e-9) != 0 ? Vector3d.XAxis : Vector3d.ZAxis - d.Z * d;
            }
            if (n.Z < 0) n = -n;
            plane = new Plane(c, n);
            if (!(a - c).IsZero && IsInPlane(plane, tolerance)) return true;
            plane = Plane.Unset;
            return false;
        }
    }
}
