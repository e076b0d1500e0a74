// Stand-in for the Rhino host's SDK (RhinoCommon): circle and arc values. Real value maths.
// For the curve classes of this stand-in: Plane has its origin at the centre; an arc starts on the plane's X axis
// and runs counter-clockwise (about the plane's Z) through Angle radians.
using System;

namespace Rhino.Geometry
{
    public partial struct Circle
    {
        internal Plane Plane; internal double Radius;
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
    }

    public partial struct Arc
    {
        internal Plane Plane; internal double Radius, Angle;
        // Circle through the three points; unset for collinear points.
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            Vector3d u = pointOnInterior - startPoint, v = endPoint - startPoint, w = Vector3d.CrossProduct(u, v);
            double ww = w * w;
            if (!(ww > 0)) { Plane = Plane.Unset; Radius = Angle = RhinoMath.UnsetValue; return; }
            var c = startPoint + ((u * u) * Vector3d.CrossProduct(v, w) + (v * v) * Vector3d.CrossProduct(w, u)) / (2 * ww);
            Plane = new Plane(c, startPoint - c, Vector3d.CrossProduct(w, startPoint - c));
            Radius = startPoint.DistanceTo(c);
            Angle = Vector3d.VectorAngle(Plane.XAxis, endPoint - c, Plane);
        }
    }
}
