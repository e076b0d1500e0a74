/*
 * Represents the unconstrained set that contains every direction. Adding any space yields a copy
 * of that space, so it serves as the starting value for a chain of intersections.
 */
using Rhino.Geometry;

namespace BradeNor.Simulation
{
    public class FittingSpace : IFittingSpace
    {
        public override Vector3d Direction => Vector3d.ZAxis;

        public override int Dimension => 9;

        public override IFittingSpace Add(IFittingSpace space)
        {
            return space.CreateInstance();
        }

        public override bool Contains(Vector3d vector)
        {
            return true;
        }

        public override IFittingSpace CreateInstance()
        {
            return new FittingSpace();
        }
    }
}
