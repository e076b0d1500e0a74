/*
 * Models the half-space of directions whose dot product with Normal is not clearly negative.
 * Combining two such half-spaces gives the same half-space, a plane or a corner space.
 */
using Rhino.Geometry;

namespace BradeNor.Simulation
{
    public class FittingHalfSpace3d : IFittingSpace
    {
        public Vector3d Normal { get; private set; }
        public FittingHalfSpace3d(Vector3d normal)
        {
            Normal = normal;
        }

        public override Vector3d Direction => Normal;

        public override int Dimension => 8;

        public override IFittingSpace Add(IFittingSpace space)
        {
            if (space.Dimension < Dimension)
            {
                return space.Add(this);
            }
            else if (space is FittingHalfSpace3d halfSpace3d)
            {
                int isParallel = Normal.IsParallelTo(halfSpace3d.Normal, Tolerance);

                // The same normal gives the same half-space. Opposite normals share only the
                // boundary plane through the origin. Any other pair cuts a wedge, kept as a
                // Fitting3dCornerSpace.
                if (isParallel == 1)
                {
                    return CreateInstance();
                }
                else if (isParallel == -1)
                {
                    return new FittingPlanarSpace(new Plane(Point3d.Origin, Normal));
                }
                else
                {
                    return new Fitting3dCornerSpace(Normal, halfSpace3d.Normal);
                }
            }
            else
                return CreateInstance();
        }
        /// <summary>
        /// The boundary plane itself counts as inside.
        /// </summary>
        public override bool Contains(Vector3d vector)
        {
            return IsOnSameSide(vector, Normal);
        }

        public override IFittingSpace CreateInstance()
        {
            return new FittingHalfSpace3d(Normal);
        }
    }
}
