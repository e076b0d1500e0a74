/*
 * Represents motion in one direction along a unit vector. Add keeps it when the other space
 * contains that direction and otherwise yields an empty space.
 */
using Rhino.Geometry;
using System;

namespace BradeNor.Simulation
{
    public class Fitting1DSpace : IFittingSpace
    {
        public Vector3d Vector { get; private set; }

        /// <summary>
        /// A vector that is not unit length is rejected with an exception, so callers must unitize
        /// first.
        /// </summary>
        public Fitting1DSpace(Vector3d vector)
        {
            if (!vector.IsUnitVector)
            {
                throw new Exception("Vector must be unit length");
            }
            Vector = vector;
        }
        public override Vector3d Direction
        {
            get { return Vector; }
        }

        public override int Dimension
        {
            get
            {
                return 1;
            }
        }

        public override IFittingSpace Add(IFittingSpace space)
        {
            // At rank 1 this class handles every pair in which the other side ranks higher; only a
            // lower-ranked space is handed the call.
            if (space.Dimension < Dimension)
            {
                return space.Add(this);
            }
            if (space.Contains(Vector))
            {
                return CreateInstance();
            }
            return new FittingNullSpace();
        }

        public override bool Contains(Vector3d vector)
        {
            return IsParallel(Vector, vector);
        }

        public override IFittingSpace CreateInstance()
        {
            return new Fitting1DSpace(Vector);
        }
    }
}
