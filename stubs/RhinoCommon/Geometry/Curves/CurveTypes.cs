// Stand-in for the Rhino host's SDK (RhinoCommon): the concrete curve kinds (data as in Curve.cs).
// Real: LineCurve (domain 0..length), PolylineCurve (parameter i at point i), PolyCurve (segments in turn, each
// keeping its own span breaks; Explode / SegmentCurve give them back). Plain: ArcCurve and NurbsCurve are fine
// polylines (arcs at 1 degree steps, domain 0..angle, one span; a circle's NURBS curve has four spans, a
// rectangle's one span per side), so they are not exactly round.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) { Init(new[] { from, to }, new[] { 0, from.DistanceTo(to) }); }
        public LineCurve(Line line) : this(line.From, line.To) { }
        public Line Line => new Line(PointAtStart, PointAtEnd);
    }

    public partial class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) { Init(points); }
        public int PointCount => P.Count;
        public Point3d Point(int index) => P[index];
        public void SetPoint(int index, Point3d point) => P[index] = point;
        public Polyline ToPolyline() => new Polyline(P);
    }

    public partial class ArcCurve : Curve
    {
        public ArcCurve(Arc arc)
        {
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(arc.Angle) / (Math.PI / 180)));
            var t = Enumerable.Range(0, n + 1).Select(i => arc.Angle * i / n).ToList();
            Init(t.Select(a => arc.Plane.PointAt(arc.Radius * Math.Cos(a), arc.Radius * Math.Sin(a))), t, t.Select(_ => false));
        }
    }

    public partial class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points, IEnumerable<double> t, IEnumerable<bool> kinks) { Init(points, t, kinks); }
    }

    public partial class PolyCurve : Curve
    {
        internal List<Curve> S;
        // Takes the curves as they are (nested PolyCurves give their segments); each follows on in parameter.
        internal PolyCurve(IEnumerable<Curve> segments)
        {
            S = segments.SelectMany(c => c is PolyCurve p ? p.S : new List<Curve> { c }).ToList();
            Build();
        }
        void Build()
        {
            P = new List<Point3d>(); T = new List<double>(); K = new List<bool>();
            foreach (var s in S)
            {
                int k = P.Count == 0 ? 0 : 1;
                if (k == 1) { double o = T[T.Count - 1] - s.T[0]; for (int i = 0; i < s.T.Count; i++) s.T[i] += o; }
                P.AddRange(s.P.Skip(k)); T.AddRange(s.T.Skip(k)); K.AddRange(s.K.Skip(k));
            }
        }
        public int SegmentCount => S.Count;
        public Curve SegmentCurve(int index) => S[index];
        public Curve[] Explode() => S.Select(s => s.Copy()).ToArray();

        internal override Curve Copy() => new PolyCurve(S.Select(s => s.Copy()));
        internal override Curve WithPoints(IList<Point3d> points)
        {
            int k = 0;
            return new PolyCurve(S.Select(s => { var c = s.WithPoints(points.Skip(k).Take(s.P.Count).ToList()); k += s.P.Count - 1; return c; }));
        }
        internal override Curve Sub(double a, double b)
        {
            var r = new List<Curve>();
            for (int i = 0; i < S.Count; i++)
            {
                var s = S[i];
                double a0 = i == 0 ? a : Math.Max(a, s.T[0]), b0 = i == S.Count - 1 ? b : Math.Min(b, s.T[s.T.Count - 1]);
                if (b0 - a0 > 1e-9 * Math.Max(1, b - a)) r.Add(s.Sub(a0, b0));
            }
            return new PolyCurve(r);
        }
        internal override void Flip(double s)
        {
            foreach (var c in S) c.Flip(s);
            S.Reverse(); Build();
        }
        public override bool Transform(Transform xform)
        {
            foreach (var c in S) c.Transform(xform);
            Build();
            return true;
        }
        public override Curve[] DuplicateSegments() => S.SelectMany(s => s.DuplicateSegments()).ToArray();
    }
}
