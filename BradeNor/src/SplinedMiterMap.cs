/*
 * Runs the MiteredMap build and then cuts a rectangular spline slot across each miter. For each
 * path and its angular predecessor, a rectangle centred on the segment between the current path's
 * first two nodes is subtracted from both paths. Each rectangle is also kept in polylines. _width
 * sets the slot's size along that segment, and _depth sets its size across it.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using GraphData;

namespace BradeNor
{
    class SplinedMiterMap : MiteredMap
    {
        #region Fields

        /// <summary>
        /// _depth is the slot's extent along the cut axis, and _width is its extent along the node
        /// segment.
        /// </summary>
        double _depth, _width;
        #endregion

        #region Internal Constructor
        internal List<Polyline> polylines = new List<Polyline>();

        public SplinedMiterMap(Part[] parts, Joint joint, bool joinCoplanarParts, double gap,
            double depth, double width)
            : base(parts, joint, joinCoplanarParts, gap, 0.5)
        {
            _depth = depth;
            _width = width;
        }
        #endregion

        #region Methods
        public override void Build(ref Messenger messenger)
        {
            base.Build(ref messenger);
            // Edge values must be set before the loop, because the loop reads them to skip pairs.
            DeleteIsolatedNodes();
            var paths = PathArray;
            SetPathDirection();
            SetEdgeValues();
            for (int k = 0; k < NumPaths; ++k)
            {
                // The predecessor index wraps, so path 0 is paired with the last path.
                int previousIndex = k == 0 ? NumPaths - 1 : k - 1;
                CrossSectionPath cPath = paths[k] as CrossSectionPath;
                CrossSectionPath pPath = paths[previousIndex] as CrossSectionPath;
                if (JoinCoplanarParts)
                {
                    // When coplanar parts are joined, a pair is skipped if any edge shared by both
                    // paths has the value false.
                    if ((GetEdgesByPath(cPath).Intersect(GetEdgesByPath(pPath)))
                        .Any(e => e.Value == false))
                        continue;
                }
                // The cutter is centred on the current path's first segment, so the path needs at
                // least two nodes.
                var p1 = GetNodeByKey(cPath[0]).Value;
                var p2 = GetNodeByKey(cPath[1]).Value;
                Polyline cutter = GetCutter(p1, p2);
                polylines.Add(cutter);
                SubtractWithPolyline(cPath, cutter, 0);
                SubtractWithPolyline(pPath, cutter, 1);
                // With two paths a single cut serves both, so the loop stops after it.
                if (NumPaths == 2)
                    return;
            }
            return;
        }

        /// <summary>
        /// Builds a closed rectangle centred on the midpoint of p1 and p2. For example, with
        /// p1=(0,0,0), p2=(4,0,0), a JointAxis of (0,0,1), a width of 2 and a depth of 1, the cut
        /// axis is (0,-1,0). The corners are then (1,-0.5), (3,-0.5), (3,0.5) and (1,0.5), with p
        /// repeated to close it.
        /// </summary>
        private Polyline GetCutter(Point3d p1, Point3d p2)
        {
            Vector3d axis = p2 - p1;
            axis.Unitize();
            Point3d center = 0.5 * (p1 + p2);
            Point3d startCenter = center - _width / 2.0 * axis;
            Point3d endCenter = center + _width / 2.0 * axis;
            Vector3d cutAxis = Vector3d.CrossProduct(axis, JointAxis);
            cutAxis.Unitize();
            Point3d p = startCenter + _depth / 2.0 * cutAxis;
            Point3d q = endCenter + _depth / 2.0 * cutAxis;
            Point3d r = endCenter - _depth / 2.0 * cutAxis;
            Point3d s = startCenter - _depth / 2.0 * cutAxis;
            Polyline polyline = new Polyline();
            polyline.Add(p);
            polyline.Add(q);
            polyline.Add(r);
            polyline.Add(s);
            polyline.Add(p);
            return polyline;
        }

        #endregion
    }
}
