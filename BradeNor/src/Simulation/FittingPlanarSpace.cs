/*
 * Models the plane of directions perpendicular to Plane.Normal, ranked at Dimension 5. Add
 * intersects it with another space. Two planes meet in a line usable both ways, a solid region is
 * cut and reduced to the face lying in the plane, and a half-space trims the plane to a
 * half-plane.
 */
using Rhino.Geometry;

namespace BradeNor.Simulation
{
    public class FittingPlanarSpace : IFittingSpace
    {
        public Plane Plane { get; private set; }

        public FittingPlanarSpace(Plane plane)
        {

            this.Plane = plane;

        }

        public override Vector3d Direction
        {
            get
            {
                return Plane.XAxis;
            }
        }

        public override int Dimension => 5;

        public override IFittingSpace Add(IFittingSpace space)
        {
            if (space.Dimension < Dimension)
            {
                return space.Add(this);
            }
            if (space is FittingPlanarSpace)
            {
                FittingPlanarSpace space1 = (FittingPlanarSpace)space;

                // Only the normals are compared. Non-parallel normals meet in the line along their
                // cross product.
                if (space1.Plane.Normal.IsParallelTo(Plane.Normal, Tolerance) == 0)
                {
                    Vector3d binormal = Vector3d.CrossProduct(Plane.Normal, space1.Plane.Normal);
                    binormal.Unitize();

                    return new Fitting1DBidirectionalSpace(binormal);
                }
                else
                {
                    return CreateInstance();
                }
            }
            else if (space is Fitting3dSpace)
            {
                // Cuts the region with the half-space on the normal side. If a 3D region remains,
                // its OverlapFace is the part lying in this plane.
                var s = ((Fitting3dSpace)space).Intersect(Plane.Normal);
                if (s is Fitting3dSpace ts)
                {
                    return ts.OverlapFace;
                }
                else
                {
                    return s;
                }
            }
            else if (space is Fitting3dCornerSpace)
            {
                var s = ((Fitting3dCornerSpace)space).Intersect(Plane.Normal);
                if (s is Fitting3dSpace ts)
                {
                    return ts.OverlapFace;
                }
                else
                {
                    return s;
                }
            }
            else if (space is FittingHalfSpace3d)
            {
                FittingHalfSpace3d space1 = (FittingHalfSpace3d)space;

                // Parallel normals put this whole plane on the half-space boundary, which counts
                // as inside.
                if (Plane.Normal.IsParallelTo(space1.Normal, Tolerance) != 0)
                {
                    return CreateInstance();
                }
                else
                {
                    Vector3d edge1 = space1.Normal;
                    // edge2 lies in the plane at right angles to the half-space normal and becomes
                    // the half-plane boundary. Example: plane normal Z and half-space normal X
                    // give edge2 = X × Z = -Y and binormal (-Y) × Z = -X. That is flipped to +X
                    // toward the half-space, so the result keeps the side x ≥ 0.
                    Vector3d edge2 = Vector3d.CrossProduct(edge1, Plane.Normal);
                    edge2.Unitize();

                    return new FittingHalf2dSpace(Plane.Normal, edge2, space1.Normal);
                }
            }
            else
                return CreateInstance();

        }

        public override bool Contains(Vector3d vector)
        {
            return Plane.Normal.IsPerpendicularTo(vector, Tolerance);
        }

        public override IFittingSpace CreateInstance()
        {
            return new FittingPlanarSpace(Plane);
        }

    }
}
