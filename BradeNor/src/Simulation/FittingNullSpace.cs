/*
 * Represents the empty set of fitting directions: it contains no vector, has an unset Direction,
 * and anything added to it stays empty. Its Dimension of 0 makes other types hand combinations to
 * it.
 */
using Rhino.Geometry;

namespace BradeNor.Simulation
{
    public class FittingNullSpace : IFittingSpace
    {
        public override Vector3d Direction
        {
            get
            {
                return Vector3d.Unset;
            }
        }

        public override int Dimension => 0;

        public override IFittingSpace Add(IFittingSpace space)
        {
            return this;
        }

        public override bool Contains(Vector3d vector)
        {
            return false;
        }

        public override IFittingSpace CreateInstance()
        {
            return new FittingNullSpace();
        }
    }
}
