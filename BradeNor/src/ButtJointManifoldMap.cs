/*
 * Builds the cross-section graph for a butt joint between two paths taken in Config order. Nearly
 * parallel axes give one edge per path across its thickness. Coplanar paths use the points closest
 * to the section origin, and other paths are shifted by push and pull from FindExtends around the
 * common point of three planes. Otherwise the paths' intersection yields two edges that share an
 * inner point. The first configured path is kept from offsetting, and configurations are drawn
 * from permutations of the path keys.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GraphData;
namespace BradeNor
{
    internal class ButtJointManifoldMap : CrossSectionMap, IButtJointMap
    {
        public override JointBase JointBase => JointBase.Butt;
        public bool _cleanUp { get; set; }
        public bool _centralized { get; set; }
        public double Extension { get; set; }

        public ButtJointManifoldMap(Part[] parts, Joint joint, bool joinCoPlanar, double gap, double extension, double angleTolerance) :
            base(parts, joint, joinCoPlanar, gap, angleTolerance)
        {
            AngleTolerance = angleTolerance;
            Extension = extension;
        }

        public ButtJointManifoldMap(CrossSectionMap map) : base(map) { }

        public override void Build(ref Messenger messenger)
        {
            CrossSectionPath path1 = GetPathByKey(Config[0]) as CrossSectionPath;
            CrossSectionPath path2 = GetPathByKey(Config[1]) as CrossSectionPath;
            double angle = Math.Abs(Vector3d.VectorAngle(path1.Axis, path2.Axis));
            Vector3d axis = path1.Axis;
            // IsParallelTo returns a nonzero value for both parallel and antiparallel vectors, so
            // this branch also covers parts that meet head on.
            if (axis.IsParallelTo(path2.Axis, AngleTolerance) != 0) 
            {
                Point3d bottom1, top1, bottom2, top2;
                if (path1.IsCoplanarWith(path2))
                {
                    bottom1 = path1.BottomPlane.ClosestPoint(CrossSectionPlane.Origin);
                    bottom2 = path2.BottomPlane.ClosestPoint(CrossSectionPlane.Origin);
                    top1 = path1.TopPlane.ClosestPoint(CrossSectionPlane.Origin);
                    top2 = path2.TopPlane.ClosestPoint(CrossSectionPlane.Origin);
                }
                else
                {
                    Intersection.PlanePlanePlane(CrossSectionPlane, path1.AxialPlane, path2.AxialPlane, out Point3d p);
                    // The first path is pulled back along its own axis by push, and the second is
                    // moved forward along its own axis by pull.
                    FindExtends(path1.Thickness, path2.Thickness, angle, out double push, out double pull);
                    bottom1 = path1.BottomPlane.ClosestPoint(p) - path1.Axis * push;
                    top1 = path1.TopPlane.ClosestPoint(p) - path1.Axis * push;
                    top2 = path2.TopPlane.ClosestPoint(p) + pull * path2.Axis;
                    bottom2 = path2.BottomPlane.ClosestPoint(p) + pull * path2.Axis;
                }
                GraphNode<Point3d> start1 = AddNode(bottom1);
                GraphNode<Point3d> start2 = AddNodeIfUnique(bottom2);
                GraphNode<Point3d> end1 = AddNode(top1);
                GraphNode<Point3d> end2 = AddNodeIfUnique(top2);
                GraphEdge<bool> edge1 = AddEdge(true, end1, start1);
                path1.Add(edge1);
                GraphEdge<bool> otherEdge = AddEdgeIfUnique(true, end2, start2, out bool dump);
                path2.Add(otherEdge);
                return;

            }
            // The inner points sit half of the returned offset vectors away from the center and
            // are pulled back by Extension along the first path's axis, while pOut is not. The
            // first path therefore gets the edge between the two inner points, and the second path
            // gets the edge from pIn2 out to pOut.
            Point3d center = CrossSectionPath.Intersect(path1, path2, out Vector3d orthogonalOut, out Vector3d orthogonalIn);
            Point3d pIn1 = center + (-orthogonalOut - orthogonalIn) / 2 - Extension * path1.Axis;
            Point3d pIn2 = center + (orthogonalOut - orthogonalIn) / 2 - Extension * path1.Axis;
            Point3d pOut = center + (orthogonalOut + orthogonalIn) / 2;
            GraphEdge<bool> edge = AddEdgeIfUnique(pIn1, pIn2);
            GraphEdge<bool> edge2 = AddEdgeIfUnique(pIn2, pOut);
            path1.Add(edge);
            path2.Add(edge2);
        }


        public static void FindExtends(double t1, double t2, double angle, out double push, out double pull) 
        {
            // Up to a right angle both offsets divide by twice the sine, e.g. thicknesses 1 and 1
            // at 60 degrees give push about 0.29 and pull about 0.87.
            if (angle <= Math.PI / 2)
            {
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                push = (t2 - t1 * cos) / (2 * sin);
                pull = (t1 + t2 * cos) / (2 * sin);
            }
            else 
            {
                // Beyond it both run from their right-angle values to t1 at parallel and are equal for equal
                // thicknesses, so each part's tenons (push past the origin) gain what its sockets (pull behind it) lose.
                double cos = Math.Cos(Math.PI - angle);
                double sin = Math.Sin(Math.PI - angle);
                push = t1 * cos + t2 * sin / 2;
                pull = t1 * (cos + sin / 2);
            }
        }

        /// <summary>
        /// Config[0] is never offset; every other path defers to the base rule.
        /// </summary>
        internal override bool CanOffsetPath(CrossSectionPath path)
        {
            return path.Key != Config[0] && base.CanOffsetPath(path);
        }


        /// <summary>
        /// Helpers.ElemenetAtWrap picks one permutation of the path keys using the config index.
        /// </summary>
        public override int[] GetConfiguration(int config)
        {
            return Helpers.ElemenetAtWrap(Helpers.Permute(PathArray.Select((p) => p.Key)), config).ToArray();
        }

        /// <summary>
        /// Returns the first path unless the argument has its key, in which case it returns the
        /// second. With more than two paths, the remaining ones are never returned.
        /// </summary>
        public CrossSectionPath GetIntersectingPath(CrossSectionPath path)
        {
            GraphPath[] paths = PathArray;
            if(path.Key != paths[0].Key) return paths[0] as CrossSectionPath;
            return paths[1] as CrossSectionPath;
        }
    }
}
