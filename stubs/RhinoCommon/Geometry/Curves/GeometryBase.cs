// Stand-in for the Rhino host's SDK (RhinoCommon): the base of all geometry objects.
// Real: Translate goes through Transform; the bounding boxes are those of the object's points (BoxPoints), which for
// curves are their (fine polyline) points, so curved parts are boxed as their polylines.
// Subclasses override: Transform (in place; this base does nothing and answers false), Duplicate (deep copy; this
// base gives a shallow MemberwiseClone), IsValid (this base answers true) and BoxPoints (this base has none).
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class GeometryBase
    {
        public virtual bool IsValid => true;
        public virtual bool Transform(Transform xform) => false;
        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
        public bool Translate(double x, double y, double z) => Transform(Geometry.Transform.Translation(x, y, z));
        public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
        internal virtual IEnumerable<Point3d> BoxPoints => Enumerable.Empty<Point3d>();

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(BoxPoints, Geometry.Transform.Translation(0, 0, 0));
        // The box in the plane's own coordinates.
        public BoundingBox GetBoundingBox(Plane plane) => new BoundingBox(BoxPoints, Geometry.Transform.ChangeBasis(Plane.WorldXY, plane));
        public BoundingBox GetBoundingBox(Plane plane, out Box worldBox)
        {
            worldBox = new Box(plane, BoxPoints);
            return GetBoundingBox(plane);
        }
    }
}
