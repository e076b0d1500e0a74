/*
 * Builds a simpler mitered cross-section graph. Each neighbouring pair of angle-sorted paths
 * shares one node on the bisector of their intersection, and no inner extension edges are added.
 * The inherited TreatCoplanarParts handles a recorded coplanar pair. Every node is then linked to
 * the area centroid of the polygon through all nodes, and each path's shortest path is built.
 */
using GraphData;
using Rhino.Geometry;
using System.Linq;
using System;

namespace BradeNor
{
    internal class SimplifiedMiteredMap : MiteredMap
    {    
        public SimplifiedMiteredMap(Part[] parts, Joint joint, bool joinCoplanarParts, double gap)
           : base(parts, joint, joinCoplanarParts, gap, 0.5)
        {
        }

        public override void Build(ref Messenger messenger)
        {
            //setting node values
            var paths = PathArray;
            //Rearrange paths by angular sorting

            Vector3d baseVector = (paths[0] as CrossSectionPath).Axis;
            double[] angles = paths
                .Select(p => Helpers.SignedAngle(baseVector, (p as CrossSectionPath).Axis, SortPlane))
                .ToArray();
            SortPaths(angles);
            // The paths are re-read after sorting, so the ring pass uses the sorted order.
            paths = PathArray;
            //traverse the paths and create node points and ednges
            for (int k = 0; k < NumPaths - 1; k++)
                SetEndPoints(paths[k], paths[k + 1]);
            SetEndPoints(paths[NumPaths - 1], paths[0]);

            if (CoPlanarParts != null)
                TreatCoplanarParts();
            // Creating center point and edges to that point.
            Polyline poly = new Polyline(NodeArray.Select(n => n.Value));
            poly.Add(poly.First);
            Point3d center = AreaMassProperties.Compute(poly.ToPolylineCurve()).Centroid;
            var centerNode = AddNodeIfUnique(center);
            // Every node in NodeArray gets an edge to the centroid node.
            foreach (var node in NodeArray)
                AddEdge(true, node, centerNode);

            foreach (var p in PathArray)
                this.BuildShortestPath(p);
                
        }

        /// <summary>
        /// Works like MiteredMap's end-point step, but places only the shared end node at ip + 0.5
        /// * bisector. It adds no second node and no edge, and Config is not consulted.
        /// </summary>
        private void SetEndPoints(GraphPath previousPath, GraphPath nextPath)
        {
            CrossSectionPath previousCrossSection = previousPath as CrossSectionPath;
            CrossSectionPath nextCrossSection = nextPath as CrossSectionPath;
            bool isCoplanar = previousCrossSection.IsCoplanarWith(nextCrossSection);
            if (isCoplanar && previousCrossSection.IsOriented)
            {
                CoPlanarParts = new Tuple<CrossSectionPath, CrossSectionPath>(previousCrossSection, nextCrossSection);
                return;
            }
            else if (isCoplanar && !previousCrossSection.IsOriented)
                throw new EndoskeletonExceptions_InvalidJoint("", string.Format("Two polygons {0} and {1} around the edge are co-planar but not oriented.",
                    previousPath.Key, nextPath.Key), edgeIndex);
            else
            {
                Vector3d v1, v2;
                //Find the intersection point between the 2 path-curves.
                Point3d ip = CrossSectionPath.Intersect(previousCrossSection, nextCrossSection, out v1, out v2);
                Vector3d sv = v1 + v2;
                // The bisector is reversed when the angle from the previous axis to the next,
                // measured in SortPlane, exceeds π.
                if (Vector3d.VectorAngle(previousCrossSection.Axis, nextCrossSection.Axis, SortPlane) > Math.PI)
                    sv = -sv;
                //offset the intersection point by distancetobranch amount in the bisector direction.
                Point3d nodePoint = ip + 0.5 * sv;
                var node = AddNode(nodePoint);
                previousPath.Add(node);
                nextPath.Add(node);

            }
        }
    }
}
