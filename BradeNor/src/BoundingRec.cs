/*
 * Builds a rectangle of least area around a set of planar curves, together with the convex hull it
 * was fitted to. Each constructor first samples points from the curves into one shared list
 * (GeneratePoints), then hands that list to ProcessPoints. ProcessPoints fits a plane to the
 * points, maps them into world XY, takes their 2D convex hull, and lets MinBoudingRectangle try
 * one candidate rectangle per hull edge. The winning rectangle and the hull are then mapped back
 * into the fitted plane, and the public fields hold the results.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor
{
    public class BoundingRec
    {
        public Rectangle3d Rectangle;

        public Polyline ConvexHull2D;

        public Plane Plane
        {
            get
            {
                // Origin is the rectangle's first corner, from which its sides run along the axes.
                return new Plane(Rectangle.Corner(0), Rectangle.Plane.XAxis, Rectangle.Plane.YAxis);
            }
        }
        /// <summary>
        /// The longer side of the rectangle, whichever axis it lies on; a 3 by 5 rectangle gives 5.
        /// </summary>
        public double Length
        {
            get
            {
                return Math.Max(Rectangle.Width, Rectangle.Height);
            }
        }

        /// <summary>
        /// The shorter side of the rectangle; a 3 by 5 rectangle gives 3.
        /// </summary>
        public double Width
        {
            get
            {
                return Math.Min(Rectangle.Width, Rectangle.Height);
            }
        }

        /// <summary>
        /// Appends samples of one curve to the caller's list, so several curves can feed a single
        /// hull. A curve that is not planar within planarityTolerance throws.
        /// </summary>
        private void GeneratePoints(Curve curve,List<Point3d> points, int div, double planarityTolerance)
        {
            Plane plane;
            if (!curve.TryGetPlane(out plane, planarityTolerance))
                throw new Exception("Curve is not planar!");

            //we use the segments method to sepearte all polylines into their naked vertices which do not have 
            //any offset curves
            foreach (var crv in curve.DuplicateSegments())
            {
                // A straight segment adds only its start point, since its end is the start of the
                // next segment or is added separately below.
                if(crv is LineCurve) points.Add(crv.PointAtStart);
                else
                {
                    // Non-linear segments are sampled at div equal parameter steps with the domain
                    // end left out. A domain of 0 to 1 with div 4 gives samples at 0, 0.25, 0.5
                    // and 0.75.
                    var step = (crv.Domain.Max - crv.Domain.Min) / div;
                    for (double r = crv.Domain.Min; r < crv.Domain.Max; r += step)
                    {
                        points.Add(crv.PointAt(r));
                    }
                }
            }
            // On a closed curve the last end equals the first start, so the end point is added
            // only for open curves.
            if(!(curve.IsClosed))
                points.Add(curve.PointAtEnd);
        }

        /// <summary>
        /// Expects hull points lying in world XY, in order around the hull. For each edge i to i+1,
        /// with the last edge wrapping back to point 0, it rotates world XY about point i until its
        /// X axis runs along the edge. It then fits a box in that frame and keeps the rectangle
        /// with the smallest area. An empty list returns Rectangle3d.Unset.
        /// </summary>
        public static Rectangle3d MinBoudingRectangle(List<Point3d> convexHull)
        {
            int sides = convexHull.Count;
            Rectangle3d rect = Rectangle3d.Unset;
            for (int i = 0; i < sides; i++)
            {
                int next = i==sides-1? 0 : i+1;
                var dir = convexHull[next] - convexHull[i];
                var xForm = Transform.Rotation(Vector3d.VectorAngle(Vector3d.XAxis, dir, Plane.WorldXY), convexHull[i]);
                var plane = Plane.WorldXY;
                plane.Transform(xForm);
                var box = new Box(plane, convexHull);
                var corners = box.GetCorners();
                var chRect = new Rectangle3d(box.Plane, corners[0], corners[2]);

                // The first candidate is taken as is, because an Unset rectangle has no area to
                // compare against.
                if (!rect.IsValid)
                {
                    rect = chRect;
                    continue;
                }
                    
           
                if(rect.Area > chRect.Area)
                {
                    rect = chRect;
                }
                    
            }
            return rect;
        }

        /// <summary>
        /// Maps the points into world XY so the hull and rectangle can be computed in 2D, then maps
        /// both results back. It throws on fewer than three points or when no plane can be fitted.
        /// </summary>
        private Rectangle3d ProcessPoints(List<Point3d> points,out List<Point3d> hull, double planarityTolerance)
        {
            if (points.Count < 3)
            {
                throw new Exception("Not enough points!");
            }

            Plane plane;
            if (Plane.FitPlaneToPoints(points, out plane) != PlaneFitResult.Success)
            {
                throw new Exception("Points are not colinear, cannot generate a plane.");
            }

            // ChangeBasis from WorldXY to the fitted plane turns coordinates in the fitted plane
            // into world XY coordinates. yForm below is its inverse.
            var xForm = Transform.ChangeBasis(Plane.WorldXY, plane);
            var pointList = xForm.TransformList(points);
            hull = Helpers.ConvexHull2D(pointList);
            Rectangle3d rect = MinBoudingRectangle(hull);
            var yForm = Transform.ChangeBasis(plane, Plane.WorldXY);
            rect.Transform(yForm);
            // The out hull is replaced by the copy mapped back into the fitted plane, so it
            // matches the returned rectangle.
            hull = yForm.TransformList(hull).ToList();

            return rect;
        }

        public BoundingRec(Curve[] curves, int division, double planarityTolerance)
        {

            List<Point3d> points = new List<Point3d>();
            foreach (var crv in curves)
            {
                GeneratePoints(crv,points, division, planarityTolerance);
            }
            List<Point3d> hull;
            Rectangle = ProcessPoints(points,out hull, planarityTolerance);
            ConvexHull2D = new Polyline(hull);

        }

        public BoundingRec(Curve curve, int division, double planarityTolerance)
        {
            List<Point3d> points = new List<Point3d>();

            GeneratePoints(curve, points, division, planarityTolerance);
            
            List<Point3d> hull;
            Rectangle = ProcessPoints(points,out hull, planarityTolerance);
            ConvexHull2D = new Polyline(hull);
        }
    
    }
}
