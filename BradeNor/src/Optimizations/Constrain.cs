/*
 * Describes a mesh point's freedom. MeshPoint is the point's current place, GetValue reads Size
 * entries starting at VectorIndex (which stays -1 until set), and Translate moves the point.
 */
using Rhino.Geometry;

namespace BradeNor.Optimizations
{
    public abstract class Constrain
    {
        public readonly int MeshIndex;

        public int VectorIndex { get; set; } = -1;
        public abstract int Size { get; }

        public Point3d MeshPoint { get; internal set; }

        protected Constrain(Point3d point, int meshIndex = -1)
        {
            MeshPoint = point;
            MeshIndex = meshIndex;
        }

        public abstract Point3d GetValue(double[] vector);

        public abstract Constrain Assign(int meshIndex);

        public abstract void Translate(Vector3d translation);
    }
}
