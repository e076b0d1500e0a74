/*
 * Holds a point to a plane. Two variables scale the plane's X and Y axes from MeshPoint, and
 * Translate keeps only the in-plane part of a move.
 */
using Rhino.Geometry;

namespace BradeNor.Optimizations
{
    public class PlaneConstrain : Constrain
    {
        private readonly Plane _plane;

        public PlaneConstrain(Plane plane, Point3d meshPoint, int meshIndex = -1) : base(meshPoint, meshIndex)
        {
            _plane = plane;
        }

        public override int Size => 2;

        public override Constrain Assign(int meshIndex)
        {
            return new PlaneConstrain(_plane, MeshPoint, meshIndex);
        }

        public override Point3d GetValue(double[] vector)
        {
            return MeshPoint + _plane.XAxis * vector[VectorIndex] + _plane.YAxis * vector[VectorIndex + 1];
        }

        public override void Translate(Vector3d translation)
        {
            var target = MeshPoint + translation;
            // MeshPoint need not start on the plane, but after this closest-point step it lies on
            // it.
            MeshPoint = _plane.ClosestPoint(target);
        }
    }
}
