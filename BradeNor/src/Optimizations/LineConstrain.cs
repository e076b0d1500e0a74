/*
 * Holds a point to a line through one variable, the distance from MeshPoint along the unitized
 * direction.
 */
using Rhino.Geometry;

namespace BradeNor.Optimizations
{
    public class LineConstrain : Constrain
    {
        private readonly Vector3d _direction;

        public LineConstrain(Point3d origin, Vector3d dir, int meshIndex = -1) : base(origin, meshIndex)
        {
            _direction = dir;
            _direction.Unitize();
        }

        public override int Size => 1;

        public override Point3d GetValue(double[] vector)
        {
            var a = vector[VectorIndex];
            return MeshPoint + a * _direction;
        }

        public override Constrain Assign(int meshIndex)
        {
            return new LineConstrain(MeshPoint, _direction, meshIndex);
        }

        /// <summary>
        /// Projects the moved point back onto the infinite line, keeping only the part of the move
        /// along the direction; a move of (1,1,0) on an X direction shifts the point 1 along X.
        /// </summary>
        public override void Translate(Vector3d translation)
        {
            var target = MeshPoint + translation;
            var line = new Line(MeshPoint, _direction);
            MeshPoint = line.ClosestPoint(target, false);
        }
    }
}
