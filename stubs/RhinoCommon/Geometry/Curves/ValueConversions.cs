// Stand-in for the Rhino host's SDK (RhinoCommon): the curve conversions of value types.
// Real: Polyline.ToPolylineCurve, Rectangle3d.ToNurbsCurve (a closed degree-1 curve through the corners, parameter
// = length along it; it winds counter-clockwise about the rectangle's plane whatever the signs of width and height, so
// Extrusion.Create runs along the plane normal as GeometryUtility.Create_Box expects of AddGroove's negative depth). Plain: Circle.ToNurbsCurve is a 360-point closed polyline (four spans, domain 0..2 pi).
using System;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Polyline
    {
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    }

    public partial struct Circle
    {
        public NurbsCurve ToNurbsCurve()
        {
            var c = this;
            var t = Enumerable.Range(0, 361).Select(i => i * Math.PI / 180).ToList();
            var pts = t.Select(a => c.Plane.PointAt(c.Radius * Math.Cos(a), c.Radius * Math.Sin(a))).ToList();
            pts[360] = pts[0];
            return new NurbsCurve(pts, t, t.Select((_, i) => i % 90 == 0));
        }
    }

    public partial struct Rectangle3d
    {
        public NurbsCurve ToNurbsCurve()
        {
            var pl = ToPolyline();
            if (_x.Length * _y.Length < 0) pl.Reverse();
            double l = 0;
            return new NurbsCurve(pl, pl.Select((p, i) => l += i > 0 ? p.DistanceTo(pl[i - 1]) : 0).ToList(), pl.Select(_ => true));
        }
    }
}
