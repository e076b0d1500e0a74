/*
 * Builds a square-cut version of a butt joint. It wraps a ButtJointMap, builds that with the same
 * Config, and then gives each panel one edge straight across its thickness, from one end of its
 * original butt profile. Panels with a false edge get a straight edge across their offset profile
 * instead. GetIntersectingPath maps the butt map's neighbour lookups back to this map's own paths
 * by key.
 */
using Rhino.Geometry;
using System;
using System.Linq;
namespace BradeNor
{
    internal class OrthogonalButtMap : CrossSectionMap, IButtJointMap
    {
        internal ButtJointMap buttMap;

        public override JointBase JointBase
        {
            get { return JointBase.Ortho; }
        }

        public bool _cleanUp { get; set; }
        public bool _centralized { get; set; }

        public double Extension { get; set; }

        /// <summary>
        /// The default is 10 degrees, about 0.1745 radians.
        /// </summary>
        public double AngleTolerance { get; set; } = Rhino.RhinoMath.ToRadians(10);

        /// <summary>
        /// Clean-up, centralising and extension are copied from the wrapped map; with a null map
        /// they keep their defaults.
        /// </summary>
        public OrthogonalButtMap(ButtJointMap map) : base(map)
        {
            buttMap = map;
            if (map != null)
            {
                _cleanUp = map._cleanUp;
                _centralized = map._centralized;
                Extension = map.Extension;

            }
        }

        /// <summary>
        /// A fresh butt map is made from the same parts, gap, extension and tolerance, with both
        /// trailing flags set to false.
        /// </summary>
        public OrthogonalButtMap(Part[] parts, Joint joint, bool joinCoPlanar, double gap, double extension, double angleTolerance) : base(parts, joint, joinCoPlanar, gap, angleTolerance)
        {
            buttMap = new ButtJointMap(parts, joint, joinCoPlanar, gap, extension, false, false, angleTolerance);
        }

        public override void Build(ref Messenger messenger)
        {
            // The butt map is built with the same Config first, and its profiles are then squared
            // off.
            buttMap.Config = Config;
            buttMap.Build(ref messenger);
            buttMap.AfterBuild(ref messenger);
            var path1 = (CrossSectionPath)buttMap.GetPathByKey(Config[0]);
            var path2 = buttMap.GetIntersectingPath(path1);

            path1.Axis.IsParallelTo(path2.Axis, AbsoluteAngleTolerance);




            foreach (CrossSectionPath path in buttMap.PathArray)
            {
                var profile = path.OriginalProfile;
                // The plane's x axis is the panel axis, so x coordinates in this plane are
                // positions along the panel.
                var center = 0.5 * (profile.PointAtEnd + profile.PointAtStart);

                var plane = new Plane(center, path.Axis, path.JointAxis);
                var newPath = (CrossSectionPath)GetPathByKey(path.Key);
                // Paths with a false edge keep a straight edge across their offset profile.
                if (path.HasFalseEdge)
                {
                    var e = AddEdgeIfUnique(path.OffsetProfile.PointAtStart, path.OffsetProfile.PointAtEnd);
                    newPath.Add(e);
                    continue;
                }


                // x1 and x2 place the profile ends along the axis, choosing the end the square cut
                // starts from.
                plane.ClosestParameter(profile.PointAtStart, out double x1, out double y1);
                plane.ClosestParameter(profile.PointAtEnd, out double x2, out double y2);

                // The end is flipped for the first panel when the axes meet beyond a right angle,
                // and for other panels parallel to the first when more than two meet.
                var condition1 = ((Vector3d.VectorAngle(path1.Axis, path2.Axis)) > 0.5 * Math.PI) && ((path1.Key == path.Key));
                var condition2 = (NumPaths > 2) && (path1.Key != path.Key) && (path2.Key != path.Key) && (path.Axis.IsParallelTo(path1.Axis, AbsoluteAngleTolerance) != 0);
                // Normally the cut starts at PointAtStart when x1 > x2, for example x1 = 5 and x2
                // = -3. For a flipped panel it starts there when x1 <= x2.
                var condition = condition1 || condition2 ? x1 <= x2 : x1 > x2;


                if (condition)
                {

                    // Starting from PointAtStart, the edge drops straight onto the bottom face.
                    var p1 = path.BottomPlane.ClosestPoint(profile.PointAtStart);
                    var edge1 = AddEdgeIfUnique(profile.PointAtStart, p1);
                    newPath.Add(edge1);
                }
                else
                {
                    // Otherwise the edge comes from the top face straight down to PointAtEnd.
                    var p1 = path.TopPlane.ClosestPoint(profile.PointAtEnd);
                    var edge1 = AddEdgeIfUnique(p1, profile.PointAtEnd);
                    newPath.Add(edge1);
                }
            }
        }

        public override int[] GetConfiguration(int config)
        {
            // Each config number picks one permutation of the path keys, wrapping past the last.
            return Helpers.Permute((from p in PathArray select p.Key)).ElemenetAtWrap(config).ToArray();
        }

        /// <summary>
        /// Returns null when the butt map has no neighbour for this path; otherwise returns this
        /// map's path with the neighbour's key.
        /// </summary>
        public CrossSectionPath GetIntersectingPath(CrossSectionPath path)
        {
            if (buttMap.GetIntersectingPath(path) != null)
                return (CrossSectionPath)GetPathByKey(buttMap.GetIntersectingPath(path).Key);
            else
                return null;
        }

    }
}
