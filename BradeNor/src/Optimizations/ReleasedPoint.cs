/*
 * Leaves a point free: three variables add directly to MeshPoint's X, Y and Z, and Translate
 * applies a move in full.
 */
using Rhino.Geometry;

namespace BradeNor.Optimizations
{
    public class ReleasedPoint : Constrain
    {
        public ReleasedPoint(Point3d meshPoint, int meshIndex = -1) : base(meshPoint, meshIndex)
        {
        }

        public override int Size => 3;

        public override Constrain Assign(int meshIndex)
        {
            return new ReleasedPoint(MeshPoint, meshIndex);
        }

        public override Point3d GetValue(double[] vector)
        {
            return new Point3d(
                MeshPoint.X + vector[VectorIndex],
                MeshPoint.Y + vector[VectorIndex + 1],
                MeshPoint.Z + vector[VectorIndex + 2]);
        }

        public override void Translate(Vector3d translation)
        {
            MeshPoint += translation;
        }
    }
}
