/*
 * A constraint that keeps its mesh point fixed: it adds no variables (Size 0), returns the stored
 * point whatever vector it is given, and ignores translation.
 */
using Rhino.Geometry;

namespace BradeNor.Optimizations
{
    public class FixedConstrain : Constrain
    {
        public override int Size => 0;

        public FixedConstrain(Point3d meshPoint, int meshIndex = -1) : base(meshPoint, meshIndex) { }

        public override Constrain Assign(int meshIndex)
        {
            return new FixedConstrain(MeshPoint, meshIndex);
        }

        public override Point3d GetValue(double[] vector)
        {
            return MeshPoint;
        }

        public override void Translate(Vector3d translation)
        {

        }
    }
}
