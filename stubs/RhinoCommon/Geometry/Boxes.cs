// Stand-in for the Rhino host's SDK (RhinoCommon): bounding box, plane-aligned box and rectangle. All real value maths.
// Box corners: [0..3] at Z.Min as (X.Min,Y.Min) (X.Max,Y.Min) (X.Max,Y.Max) (X.Min,Y.Max), [4..7] the same at Z.Max;
// a rectangle's corners run in the same order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial struct BoundingBox
    {
        Point3d _min, _max;
        // Box of the transformed points.
        public BoundingBox(IEnumerable<Point3d> points, Transform xform)
        {
            var p = xform.TransformList(points);
            _min = p.Length == 0 ? Point3d.Unset : new Point3d(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z));
            _max = p.Length == 0 ? Point3d.Unset : new Point3d(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z));
        }
        public Point3d Min => _min;
        public Point3d Max => _max;
        public Point3d Center => 0.5 * (_min + _max);
        public Vector3d Diagonal => _max - _min;
        public override bool Equals(object obj) => obj is BoundingBox b && b._min.Equals(_min) && b._max.Equals(_max);
        public override int GetHashCode() => HashCode.Combine(_min, _max);
        public override string ToString() => $"{_min} - {_max}";
    }

    public partial struct Box
    {
        Plane _plane; Interval _x, _y, _z;
        public Box(BoundingBox bbox)
        {
            _plane = Plane.WorldXY;
            _x = new Interval(bbox.Min.X, bbox.Max.X); _y = new Interval(bbox.Min.Y, bbox.Max.Y); _z = new Interval(bbox.Min.Z, bbox.Max.Z);
        }
        // Smallest box aligned to basePlane holding the points (intervals in plane coordinates).
        public Box(Plane basePlane, IEnumerable<Point3d> points)
        {
            _plane = basePlane; _x = _y = _z = Interval.Unset;
            Fit(points);
        }
        void Fit(IEnumerable<Point3d> points)
        {
            var pl = _plane;
            var c = points.Select(p => p - pl.Origin).ToList();
            if (c.Count == 0) return;
            Interval Span(Vector3d a) => new Interval(c.Min(v => v * a), c.Max(v => v * a));
            _x = Span(pl.XAxis); _y = Span(pl.YAxis); _z = Span(pl.ZAxis);
        }
        public Interval Y => _y;
        public Interval Z => _z;
        public Plane Plane => _plane;
        public Point3d[] GetCorners()
        {
            var r = new Point3d[8];
            for (int i = 0; i < 8; i++)
                r[i] = _plane.PointAt((i & 3) == 1 || (i & 3) == 2 ? _x.T1 : _x.T0, (i & 3) >= 2 ? _y.T1 : _y.T0, i >= 4 ? _z.T1 : _z.T0);
            return r;
        }
        // The plane follows the transform; the intervals are refitted to the transformed corners.
        public bool Transform(Transform xform)
        {
            var corners = xform.TransformList(GetCorners());
            if (!_plane.Transform(xform)) return false;
            Fit(corners);
            return true;
        }
        public override bool Equals(object obj) => obj is Box b && b._plane.Equals(_plane) && b._x.Equals(_x) && b._y.Equals(_y) && b._z.Equals(_z);
        public override int GetHashCode() => HashCode.Combine(_plane, _x, _y, _z);
    }

    public partial struct Rectangle3d
    {
        Plane _plane; Interval _x, _y;
        public Rectangle3d(Plane plane, double width, double height) { _plane = plane; _x = new Interval(0, width); _y = new Interval(0, height); }
        // The corners are projected onto the plane.
        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            _plane = plane;
            plane.ClosestParameter(cornerA, out double a0, out double a1);
            plane.ClosestParameter(cornerB, out double b0, out double b1);
            _x = new Interval(a0, b0); _y = new Interval(a1, b1);
        }
        public static Rectangle3d Unset => new Rectangle3d { _plane = Plane.Unset, _x = Interval.Unset, _y = Interval.Unset };
        public double Width => Math.Abs(_x.Length);
        public double Height => Math.Abs(_y.Length);
        public double Area => Width * Height;
        public Plane Plane => _plane;
        public bool IsValid => _plane.IsValid && _x.IsValid && _y.IsValid;
        public BoundingBox BoundingBox => new BoundingBox(Corners(), Geometry.Transform.Translation(0, 0, 0));
        Point3d[] Corners() => new[] { _plane.PointAt(_x.T0, _y.T0), _plane.PointAt(_x.T1, _y.T0), _plane.PointAt(_x.T1, _y.T1), _plane.PointAt(_x.T0, _y.T1) };
        public Point3d Corner(int index) => Corners()[index];
        // The plane follows the transform; two opposite corners are mapped and projected back onto it.
        public bool Transform(Transform xform)
        {
            var c = xform.TransformList(Corners());
            var p = _plane;
            if (!p.Transform(xform)) return false;
            this = new Rectangle3d(p, c[0], c[2]);
            return true;
        }
        // Closed: five points, the first repeated at the end.
        public Polyline ToPolyline()
        {
            var c = Corners();
            return new Polyline(c) { c[0] };
        }
        public override bool Equals(object obj) => obj is Rectangle3d r && r._plane.Equals(_plane) && r._x.Equals(_x) && r._y.Equals(_y);
        public override int GetHashCode() => HashCode.Combine(_plane, _x, _y);
    }
}
