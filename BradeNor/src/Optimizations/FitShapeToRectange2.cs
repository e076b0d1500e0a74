/*
 * Searches for a rotation about the origin at which a polyline's axis-aligned bounding box fits a
 * rectangle's width and height; the angle is the only variable. The constructor runs the solver
 * from each edge's angle until one run converges. GetRectangle then places a w by h rectangle on
 * the rotated box and turns it back into the polyline's frame.
 */
using System;
using Rhino.Geometry;

namespace BradeNor.Optimizations
{
    public class FitShapeToRectange2 : InequalitySolver
    {
        
        private double w;
        private double h;
        private Polyline Poly;
        private Transform TR;
        private Vector3d vec = Vector3d.Unset;

        public double Rotation => CurrentVariables[0];

        public double globalMinimum;

        public override Func<double[], double>[] Inequalities
        {
            get
            {
                return new Func<double[], double>[]
                {
                    cv => Evaluate(cv[0]).X - w,
                    cv => Evaluate(cv[0]).Y - h
                };

            }
        }

        private Vector3d Evaluate(double x)
        {
            var transform = Transform.Rotation(x, Point3d.Origin);
            var bb = new BoundingBox(Poly, transform);
            return bb.Max - bb.Min;
        }


        public FitShapeToRectange2(Polyline poly, Rectangle3d rectangle) : base(10)
        {
            Poly = poly;
            Poly.CenterPoint();

            w = rectangle.Width;
            h = rectangle.Height;

            var v = new double[1] {0};
            globalMinimum = 0;
            
            for (int c = Poly.Count, i = 0; i < c; i++)
            {
                var j = i == c - 1 ? 0 : i + 1;
                v[0] = Vector3d.VectorAngle(Poly[i] - Poly[j], Vector3d.XAxis, Vector3d.ZAxis);

                Solve(v);

                // If no start converges, globalMinimum stays 0 and the last run's variables remain
                // in place.
                if (Converged())
                {
                    globalMinimum = CurrentVariables[0];
                    return;
                }
            }
        }


        public bool GetRectangle(out Rectangle3d rec)
        {
            var x = CurrentVariables[0];
            rec = new Rectangle3d(Plane.WorldXY, w, h);

            var transform = Transform.Rotation(x, Point3d.Origin);
            var bb = new BoundingBox(Poly, transform);

            transform.TryGetInverse(out var inv);

            var d = bb.Max - bb.Min;

            // The transforms apply right to left. Shifting by -d/2 and then by the box center
            // moves the rectangle's corner from the origin to the rotated box's minimum corner,
            // and the inverse rotation maps it back.
            rec.Transform(inv * Transform.Translation(bb.Center - Point3d.Origin) * Transform.Translation(-0.5 * d));

            return Converged();
        }


    }
}
