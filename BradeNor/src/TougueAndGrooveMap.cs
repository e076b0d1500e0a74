/*
 * Turns a butt-joint map into a tongue-and-groove joint by giving the male part a six-point
 * profile, p1, p, w, j, q, p2. The tongue spans the fraction _width of the p1–p2 distance, centred
 * on its midpoint. It reaches _depth times the female thickness along a direction taken from the
 * female's axial plane.
 */
using System;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    class TougueAndGrooveMap : ModifiedButtMap
    {
        #region Fields
        double _width, _depth;
        #endregion

        #region Constructor

        public TougueAndGrooveMap(ButtJointMap map, double width, double depth) : base(map)
        {
            _width = width;
            _depth = depth;
        }
        #endregion

        #region Methods

        internal override void GetMaleSection(Point3d p1, Point3d p2, CrossSectionPath male,
            CrossSectionPath female)
        {
            // vd1 points from the side of the female's AxialPlane where p1 lies toward that plane.
            Vector3d vd1 = female.AxialPlane.DistanceTo(p1) > 0 ?
                -female.AxialPlane.Normal : female.AxialPlane.Normal;

            Vector3d vd2 = female.Axis;
            // For a coplanar pair the two directions swap, so the tongue depth runs along the
            // female's axis.
            if (male.IsCoplanarWith(female))
            {
                Vector3d t = vd1;
                vd1 = vd2;
                vd2 = t;
            }

            Point3d m = 0.5 * (p1 + p2);
            // For example, with p1 and p2 ten units apart and _width 0.4, hw is 2, which places p
            // and q at 3 and 7 units from p1.
            double hw = p1.DistanceTo(p2) * _width / 2.0;
            Vector3d v = p2 - p1;
            v.Unitize();
            Point3d p = m - hw * v;
            Point3d q = m + hw * v;
     
            Point3d w, j;
            // When the axes are more than 90° apart, w is offset from p and j is where w's line
            // along vd2 meets the line through q along the male axis. Otherwise j is offset from q
            // and w is found from p in the same way.
            if (Vector3d.VectorAngle(male.Axis, female.Axis) > Math.PI / 2.0)
            {                
                w = p + female.Thickness * _depth * vd1;
                Line lw = new Line(w, vd2);
                Line lm = new Line(q, male.Axis);
                Intersection.LineLine(lw, lm, out double mw, out double mlm);
                j = lw.PointAt(mw);
            }
            else
            {
                j = q + female.Thickness * _depth * vd1;
                Line lj = new Line(j, vd2);
                Line lm = new Line(p, male.Axis);
                Intersection.LineLine(lj, lm, out double mj, out double mlm);
                w = lj.PointAt(mj);
            }
            CreatePath(male,new Point3d[] { p1, p, w, j, q, p2 });
        }
        #endregion
    }
}
