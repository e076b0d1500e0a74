// Stand-in for the Rhino host's SDK (RhinoCommon): surfaces, extrusions and area properties of planar regions.
// A surface is carried as its planar pieces (a brep of planar faces, see Brep.cs); a brep face is its own piece.
// Real: CreateExtrusion (a straight extrusion of the profile's polyline, one face per segment, normal = direction x
// tangent, so a joint face points away from its own part as the fitting-space callers need), Extrusion.Create
// (along the closed curve's winding normal, capped solid oriented outward), ToBrep,
// NormalAt (the normal of the first piece; u, v ignored), Domain (the first piece's extent along its plane axes),
// TryGetPlane / IsPlanar (all pieces in one plane), AreaMassProperties (area centroid of planar polygons with holes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Surface : GeometryBase
    {
        internal Brep S;
        internal Surface() { }
        internal virtual List<BrepFace> Fs => S.F;
        internal override IEnumerable<Point3d> BoxPoints => Fs.SelectMany(f => f.L.SelectMany(l => l));
        public override bool Transform(Transform xform) => S.Transform(xform);
        public override GeometryBase Duplicate() => new Surface { S = S.DuplicateBrep() };

        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            var b = BG.Loft(new List<List<Point3d>> { profile.P.Select(p => p + direction).ToList(), profile.P }, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            return b == null ? null : new Surface { S = b };
        }
        public virtual Brep ToBrep() => S.DuplicateBrep();
        public Vector3d NormalAt(double u, double v) => Fs[0].N;
        public Interval Domain(int direction)
        {
            var pl = Fs[0].Pl; var c = Fs[0].L[0].Select(p => (p - pl.Origin) * (direction == 0 ? pl.XAxis : pl.YAxis)).ToList();
            return new Interval(c.Min(), c.Max());
        }
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            var p = plane = Fs[0].Pl;
            return Fs.All(f => f.N * p.Normal > 0.999 && f.L.All(l => l.All(q => Math.Abs(p.DistanceTo(q)) <= tolerance)));
        }
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
    }

    public partial class Extrusion : Surface
    {
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            double t = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var p = planarCurve.P; var d = height * BG.Unit(BG.Area(p));
            var b = planarCurve.IsClosed ? BG.Loft(new List<List<Point3d>> { p, p.Select(x => x + d).ToList() }, t) : null;
            if (b == null) return null;
            if (cap && (b = b.CapPlanarHoles(t) ?? b).GetVolume() < 0) b.Flip();
            return new Extrusion { S = b };
        }
    }

    public sealed partial class AreaMassProperties
    {
        public Point3d Centroid { get; private set; }
        public static AreaMassProperties Compute(Surface surface) => Of(surface.Fs);
        public static AreaMassProperties Compute(Brep brep) => Of(brep.F);
        public static AreaMassProperties Compute(Curve closedPlanarCurve) => Of(new[] { new BrepFace(new[] { BG.Clean(closedPlanarCurve.P, 0).ToArray() }) });
        // Triangles fanned from the first point of each face, signed along its normal (holes count negative).
        static AreaMassProperties Of(IEnumerable<BrepFace> faces)
        {
            double a = 0; var c = new Vector3d();
            foreach (var f in faces)
            {
                var n = f.N; var o = f.L[0][0];
                foreach (var l in f.L)
                    for (int k = 0; k < l.Length; k++)
                    {
                        Point3d p = l[k], q = l[(k + 1) % l.Length]; double t = Vector3d.CrossProduct(p - o, q - o) * n / 2;
                        a += t; c += t / 3 * (new Vector3d(o) + new Vector3d(p) + new Vector3d(q));
                    }
            }
            return Math.Abs(a) < 1e-12 ? null : new AreaMassProperties { Centroid = new Point3d(c / a) };
        }
    }
}
