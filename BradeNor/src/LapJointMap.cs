/*
 * Builds the male outline of a plain lap on a butt joint. For skewed parts GetMaleSection inserts
 * two corner points between the butt end points, so the male part is cut back by the lap depth;
 * coplanar parts keep the straight butt edge.
 */
using System;
using Rhino.Geometry;
using GraphData;
namespace BradeNor
{
    /// <summary>
    /// A <see cref="ModifiedButtMap"/> class for creating a lap joint along any CrossSectionPath.
    /// </summary>
    internal class LapJointMap : ModifiedButtMap
    {
        double _depth;

        /// <summary>
        /// Construct a new <see cref="LapJointMap"/>
        /// </summary>
        /// <param name="buttJointMap">The output <see cref="ButtJointMap"/></param>
        /// <param name="depth">The depth of the lap joint</param>
        public LapJointMap(ButtJointMap buttJointMap, double depth) : base(buttJointMap)
        {
            _depth = depth;
            CheckForInvalidCrossSection = true;
        }

        internal override void GetMaleSection(Point3d p1, Point3d p2, CrossSectionPath male, CrossSectionPath female)
        {



            double d1 = ((_depth) * female.Thickness);
            if (!(male.IsCoplanarWith(female)))
            {

                double angle = Vector3d.VectorAngle(male.Axis, female.Axis);
                // The offset along the male axis is stretched by the sine so the perpendicular
                // depth stays d1; at 60 degrees, a d1 of 3 gives about 3.46.
                double d2 = (d1) / Math.Sin(angle);
                var pl = female.AxialPlane;
                var n1 = (pl.DistanceTo(p1) > 0) ? (-pl.Normal) : (pl.Normal);

                Point3d pA;
                Point3d pB;
                if (angle < Math.PI / 2)
                {

                    pA = p1 - d2 * male.Axis;
                    // When more than two paths meet, the second corner steps toward the
                    // neighbour's axial plane instead of back along the male axis.
                    if (NumPaths > 2)
                    {
                        pB = p2 + d1 * n1;
                    }
                    else
                    {
                        pB = p2 - d2 * male.Axis;
                    }

                }
                else
                {
                    pA = p1 + d1 * n1;
                    pB = p2 - d2 * male.Axis;
                }

                CreatePath(male, p1, pA, pB, p2);


            }
            else
            {
                CreatePath(male, p1, p2);
            }
        }
    }
}
