/*
 * Represents motion along a line in both directions, held as a unit vector. Add narrows it against
 * another space to both directions, to one direction or to an empty space.
 */
using Rhino.Geometry;
using System;

namespace BradeNor.Simulation
{
    public class Fitting1DBidirectionalSpace : IFittingSpace
    {
        public Vector3d Vector;
        
        public Fitting1DBidirectionalSpace(Vector3d vector)
        {
            if (!vector.IsUnitVector)
            {
                throw new Exception("Vector must be unit length");
            }
            Vector = vector;
        }

        public override Vector3d Direction
        {
            get
            {
                return Vector;
            }
        }

        /// <summary>
        /// Used as a rank in Add, where the space with the lower value handles the pair, so this
        /// class is asked before wedges (3) and 3D corners (7).
        /// </summary>
        public override int Dimension
        {
            get
            {
                return 2;
            }
        }

        public override IFittingSpace Add(IFittingSpace space)
        {
            if (space.Dimension < Dimension)
            {
                return space.Add(this);
            }
            bool containsVector = space.Contains(Vector);
            bool containsOpposite = space.Contains(-Vector);
            // When the other space holds only one of the two directions, just that direction
            // remains, as a one-way Fitting1DSpace.
            if (containsVector && containsOpposite)
            {
                return CreateInstance();
            }
            else if (containsVector)
            {
                return new Fitting1DSpace(Vector);
            }
            else if (containsOpposite)
            {
                return new Fitting1DSpace(-Vector);
            }
            return new FittingNullSpace();
        }

        public override bool Contains(Vector3d vector)
        {
            // IsParallelTo returns 1 or -1 for either orientation, so both directions of the line
            // count as contained.
            return vector.IsParallelTo(Vector, Tolerance) != 0;
        }

        public override IFittingSpace CreateInstance()
        {
            return new Fitting1DBidirectionalSpace(Vector);
        }
    }
}
