// Stand-in for the Rhino host's SDK (RhinoCommon): 4x4 transformation matrix (row-major, points are columns).
// All real value maths. A * B applies B first. ChangeBasis(plane0, plane1) takes the point that has coordinates c
// in plane1 to the point that has the same coordinates c in plane0 (ChangeBasis(Plane.WorldXY, p) goes to p's local
// coordinates, ChangeBasis(p, Plane.WorldXY) comes back).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial struct Transform
    {
        readonly double[] _m; // never changed after creation, so copies may share it
        Transform(double[] m) { _m = m; }
        internal double this[int row, int column] => _m == null ? 0 : _m[row * 4 + column];

        static Transform Identity => new Transform(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        // Local-to-world matrix of a plane: columns X, Y, Z, origin.
        static Transform Frame(Plane p) => new Transform(new[] {
            p.XAxis.X, p.YAxis.X, p.ZAxis.X, p.Origin.X, p.XAxis.Y, p.YAxis.Y, p.ZAxis.Y, p.Origin.Y,
            p.XAxis.Z, p.YAxis.Z, p.ZAxis.Z, p.Origin.Z, 0, 0, 0, 1 });
        // World-to-local: the transpose of the rotation, then minus the origin.
        static Transform InverseFrame(Plane p)
        {
            Vector3d x = p.XAxis, y = p.YAxis, z = p.ZAxis, o = new Vector3d(p.Origin);
            return new Transform(new[] { x.X, x.Y, x.Z, -(x * o), y.X, y.Y, y.Z, -(y * o), z.X, z.Y, z.Z, -(z * o), 0, 0, 0, 1 });
        }

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);
        public static Transform Translation(double dx, double dy, double dz) => new Transform(new double[] { 1, 0, 0, dx, 0, 1, 0, dy, 0, 0, 1, dz, 0, 0, 0, 1 });
        public static Transform ChangeBasis(Plane plane0, Plane plane1) => Frame(plane0) * InverseFrame(plane1);
        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor) =>
            Frame(plane) * new Transform(new double[] { xScaleFactor, 0, 0, 0, 0, yScaleFactor, 0, 0, 0, 0, zScaleFactor, 0, 0, 0, 0, 1 }) * InverseFrame(plane);
        // About the world Z axis.
        public static Transform Rotation(double angleRadians, Point3d rotationCenter) => Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);
        // Right-handed about the axis through the centre.
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var k = rotationAxis; k.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c, x = k.X, y = k.Y, z = k.Z;
            var r = new Transform(new[] { t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0, t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0, 0, 0, 0, 1 });
            var o = new Vector3d(rotationCenter);
            return Translation(o) * r * Translation(-o);
        }
        // Orthogonal projection onto the plane.
        public static Transform PlanarProjection(Plane plane)
        {
            Vector3d z = plane.ZAxis; double d = z * new Vector3d(plane.Origin);
            double[] m = Identity._m, n = { z.X, z.Y, z.Z };
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) m[i * 4 + j] -= n[i] * n[j];
                m[i * 4 + 3] = d * n[i];
            }
            return new Transform(m);
        }
        public static Transform Multiply(Transform a, Transform b) => a * b;
        public static Transform operator *(Transform a, Transform b)
        {
            var m = new double[16];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) for (int k = 0; k < 4; k++) m[i * 4 + j] += a[i, k] * b[k, j];
            return new Transform(m);
        }

        public Point3d[] TransformList(IEnumerable<Point3d> points)
        {
            var x = this;
            return points.Select(p => { p.Transform(x); return p; }).ToArray();
        }
        // Gauss-Jordan with partial pivoting; false for a singular matrix.
        public bool TryGetInverse(out Transform inverseTransform)
        {
            var a = new double[16]; var inv = Identity._m;
            for (int i = 0; i < 16; i++) a[i] = this[i / 4, i % 4];
            inverseTransform = new Transform(new double[16]);
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                if (Math.Abs(a[p * 4 + c]) < 1e-300) return false;
                for (int k = 0; k < 4; k++) { (a[c * 4 + k], a[p * 4 + k]) = (a[p * 4 + k], a[c * 4 + k]); (inv[c * 4 + k], inv[p * 4 + k]) = (inv[p * 4 + k], inv[c * 4 + k]); }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 4 + c];
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            inverseTransform = new Transform(inv);
            return true;
        }

        double[] Cells() { var x = this; return Enumerable.Range(0, 16).Select(i => x[i / 4, i % 4]).ToArray(); }
        public override bool Equals(object obj) => obj is Transform t && t.Cells().SequenceEqual(Cells());
        public override int GetHashCode() => HashCode.Combine(this[0, 0], this[1, 1], this[2, 2], this[0, 3], this[1, 3], this[2, 3]);
        public override string ToString() => string.Join(",", Cells());
    }
}
