// Stand-in for the Rhino host's SDK (RhinoCommon): the plane (origin + orthonormal X, Y, Z frame). All real value maths.
// Plane(origin, normal) picks its X axis by a fixed rule of this stand-in: the world axis least aligned with the
// normal (X before Y before Z on ties), made perpendicular to it; Y = Z x X. So Plane(o, Z) has the WorldXY frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial struct Plane
    {
        Point3d _origin; Vector3d _x, _y, _z;

        public Plane(Point3d origin, Vector3d normal)
        {
            var z = normal; z.Unitize();
            double ax = Math.Abs(z.X), ay = Math.Abs(z.Y), az = Math.Abs(z.Z);
            var a = ax <= ay && ax <= az ? Vector3d.XAxis : ay <= az ? Vector3d.YAxis : Vector3d.ZAxis;
            var x = a - (a * z) * z; x.Unitize();
            _origin = origin; _x = x; _z = z; _y = Vector3d.CrossProduct(z, x);
        }
        // X is xDirection unitized; Y is yDirection made perpendicular to it; Z = X x Y.
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            var x = xDirection; x.Unitize();
            var z = Vector3d.CrossProduct(x, yDirection); z.Unitize();
            _origin = origin; _x = x; _z = z; _y = Vector3d.CrossProduct(z, x);
        }
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }
        public Plane(Plane other) { this = other; }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { _origin = Point3d.Unset, _x = Vector3d.Unset, _y = Vector3d.Unset, _z = Vector3d.Unset };

        public Point3d Origin { get => _origin; set => _origin = value; }
        public Vector3d XAxis => _x;
        public Vector3d YAxis => _y;
        public Vector3d ZAxis => _z;
        public Vector3d Normal => _z;
        public bool IsValid => _origin.IsValid && _x.IsValid && _y.IsValid && _z.IsValid && _x.IsUnitVector && _y.IsUnitVector
            && _z.IsUnitVector && Math.Abs(_x * _y) <= 1e-9 && (Vector3d.CrossProduct(_x, _y) - _z).Length <= 1e-9;

        // Signed: positive on the side the normal points to.
        public double DistanceTo(Point3d testPoint) => (testPoint - _origin) * _z;
        public Point3d ClosestPoint(Point3d testPoint) => testPoint - DistanceTo(testPoint) * _z;
        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var v = testPoint - _origin; s = v * _x; t = v * _y;
            return true;
        }
        internal Point3d PointAt(double s, double t, double u = 0) => _origin + s * _x + t * _y + u * _z;

        // Swaps X and Y and so reverses the normal.
        public void Flip() { (_x, _y) = (_y, _x); _z = -_z; }
        // The frame follows the transformed origin and axis tips, then is made orthonormal again.
        public bool Transform(Transform xform)
        {
            Point3d o = _origin, px = _origin + _x, py = _origin + _y;
            o.Transform(xform); px.Transform(xform); py.Transform(xform);
            var p = new Plane(o, px - o, py - o);
            if (!p.IsValid) return false;
            this = p;
            return true;
        }
        public bool Translate(Vector3d delta) { _origin += delta; return true; }
        // Turns the axes about an axis through the origin.
        public bool Rotate(double angle, Vector3d axis) =>
            _x.Rotate(angle, axis) & _y.Rotate(angle, axis) & _z.Rotate(angle, axis);

        // Least squares: origin at the centroid, Z along the least spread, X along the most spread of the points.
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
        {
            var pts = points.ToList();
            plane = Unset;
            if (pts.Count < 3) return PlaneFitResult.Failure;
            var c = new Point3d(pts.Aggregate(Vector3d.Zero, (s, p) => s + new Vector3d(p)) / pts.Count);
            var m = new double[3, 3];
            foreach (var p in pts)
            {
                var d = p - c; double[] v = { d.X, d.Y, d.Z };
                for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) m[i, j] += v[i] * v[j];
            }
            var e = Jacobi(m);
            int lo = 0, hi = 0;
            for (int i = 1; i < 3; i++) { if (m[i, i] < m[lo, lo]) lo = i; if (m[i, i] > m[hi, hi]) hi = i; }
            if (lo == hi || m[hi, hi] <= 0) return PlaneFitResult.Failure;
            var x = new Vector3d(e[0, hi], e[1, hi], e[2, hi]);
            var z = new Vector3d(e[0, lo], e[1, lo], e[2, lo]);
            plane = new Plane(c, x, Vector3d.CrossProduct(z, x));
            return PlaneFitResult.Success;
        }
        // Cyclic Jacobi on a symmetric 3x3 matrix: m becomes diagonal (eigenvalues), the result holds eigenvectors as columns.
        static double[,] Jacobi(double[,] m)
        {
            var v = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(m[p, q]) < 1e-300) continue;
                        double th = (m[q, q] - m[p, p]) / (2 * m[p, q]);
                        double t = Math.Sign(th == 0 ? 1 : th) / (Math.Abs(th) + Math.Sqrt(th * th + 1));
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double a = m[k, p], b = m[k, q]; m[k, p] = c * a - s * b; m[k, q] = s * a + c * b;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double a = m[p, k], b = m[q, k]; m[p, k] = c * a - s * b; m[q, k] = s * a + c * b;
                            a = v[k, p]; b = v[k, q]; v[k, p] = c * a - s * b; v[k, q] = s * a + c * b;
                        }
                    }
            return v;
        }

        public override bool Equals(object obj) => obj is Plane p && p._origin.Equals(_origin) && p._x == _x && p._y == _y && p._z == _z;
        public override int GetHashCode() => HashCode.Combine(_origin, _x, _y, _z);
        public override string ToString() => $"Origin={_origin} XAxis={_x} YAxis={_y} ZAxis={_z}";
    }
}
