/*
 * Base class for sets of fitting directions that combine by intersection through Add or the +
 * operator. Dimension ranks the types to decide which one resolves a pair.
 */
using Rhino.Geometry;
using System;

namespace BradeNor.Simulation
{
    public abstract class IFittingSpace
    {
        /// <summary>
        /// Read from the active Rhino document when the type is first used, so a document must be
        /// open at that point.
        /// </summary>
        public static double Tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
        public static double DotTolerance = Math.Sin(Tolerance);

        public abstract IFittingSpace Add(IFittingSpace space);
        public IFittingSpace Add(Vector3d normal)
        {
            return this.Add(new FittingHalfSpace3d(normal));
        }
        public static IFittingSpace operator +(IFittingSpace fittingSpace1, IFittingSpace fittingSpace2)
        {
            return fittingSpace1.Add(fittingSpace2);
        }
        public abstract IFittingSpace CreateInstance();
        internal static bool IsParallel(Vector3d vec1, Vector3d vec2)
        {
            return vec1.IsParallelTo(vec2, Tolerance) == 1;
        }
        public static bool IsAntiParallel(Vector3d vec1, Vector3d vec2)
        {
            return vec1.IsParallelTo(vec2, Tolerance) == -1;
        }
        public static bool IsOnSameSide(Vector3d vec1, Vector3d vec2)
        {
            // Example: a 1° tolerance gives DotTolerance ≈ 0.0175, so unit vectors up to about 91°
            // apart still count as being on the same side.
            return (vec1 * vec2) > -DotTolerance;
        }

        public abstract Vector3d Direction { get; }
        public abstract bool Contains(Vector3d vector);
        public abstract int Dimension { get; }
    }
}
