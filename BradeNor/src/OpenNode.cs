using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    /// <summary>
    /// Opens the vertex by cutting the corner of each non-reflex panel with a plane at _radius from
    /// the vertex; GetBreps draws the funnel-shaped guide that fills that opening.
    /// </summary>
    public class OpenNode : BasicNode
    {
        private double _opening;

        private double _radius = 0;

        private double _length = 0;

        private List<Plane> _planes = new List<Plane>();

        public OpenNode(int vertIndex, double radius,double length,double vertexOffset )
        : base(vertIndex, 0, gap: 0,cleanup: true, vertexOffset) // these are not used in open nodes
        {
            //if radius of the opeing is zero then it will be calculated 
            //otherwise it has that specific dimension.
            _radius = radius;

            //Length of the incline section
            _length = length;
        }

        public override Node Create(int vertIndex)
        {
            return new OpenNode(vertIndex, _radius, _length,VertexOffset);
        }

        public override Brep[] GetBreps()
        {
            //if the normal is zero then this node has been used but is not involved in 
            //the net, it should not be drawn.
            if (Normal.Equals(Vector3d.Zero))
                return new Brep[0];
            // No cut plane means no opening was made: none was required or none could be found.
            if (_planes.Count == 0)
                return new Brep[0];
            if (_length < AbsoluteTolerance)
                return new Brep[0];


            List<Brep> res = new List<Brep>();
            Point3d vert = Solvers.Values.First().Vertex;
            // The apex lies _length behind the vertex along the node normal, on the side opposite
            // the normal direction.
            Point3d apex = vert - _length* Normal;
            Plane capPl = new Plane(apex,Normal);
            Polyline caps = new Polyline();
            foreach (var solver in Solvers.Values)
            {
                // Each solver adds a triangle from the vertex and a quadrilateral band down to the
                // cap plane; one point from each band forms the closed cap polygon.
                var pt1 = vert + _radius * solver.Vector1;
                var pt2 = vert + _radius * solver.Vector2;
                
                var cPt1 = capPl.ClosestPoint(pt1);
                var cPt2 = capPl.ClosestPoint(pt2);
                
                //line connecting to the last plane and creating the planes.
                res.Add(Brep.CreateFromCornerPoints(vert, pt1, pt2, AbsoluteTolerance));
                res.Add(Brep.CreateFromCornerPoints(pt2, pt1, cPt1, cPt2, AbsoluteTolerance));
                caps.Add(cPt1);
            }

            // Repeats the first point so the cap polyline is closed before the planar brep is
            // made.
            caps.Add(caps[0]);
                res.AddRange(Brep.CreatePlanarBreps(caps.ToPolylineCurve(),AbsoluteTolerance));

            return Brep.JoinBreps(res, AbsoluteTolerance);

        }

        internal override void  Resolve(Messenger messages)
        {
            // One panel, or two convex panels meeting at the vertex, cannot collide, so no opening
            // is made.
            if (Solvers.Count == 1) return;
            if (Solvers.Count == 2 && Solvers.Values.First().AngleType == AngleType.NonReflex && Solvers.Values.Last().AngleType == AngleType.NonReflex)
                return;

            if (_radius == 0)
            {
                // Runs only when no radius was given; a user-set radius is used as it is.
                _radius = FindOpeningSize(messages); //this is not error prone
            }

             // With no interference, the found radius stays 0 and no trim is applied.
             if(_radius == 0)
                return;

            //cut all the non-reflex angles
            foreach (var solver in Solvers.Values)
            {
                
                if(solver.AngleType == AngleType.NonReflex)
                {
                    // Only convex corners are trimmed; reflex corners keep their full shape.
                    Plane pl = GetPlane4(solver.Vector1, solver.Vector2, _radius);
                    _planes.Add(pl);
                    solver.Trim(pl);
                }
            }
        }

        /// <summary>
        /// gets a plane trimming two vertices at distance of radius from the node.
        /// </summary>
        private Plane GetPlane2(Point3d vertex, Vector3d normal, Vector3d v1, Vector3d v2, double radius)
        {
            Point3d midPt = vertex + radius * v1 / v1.Length;
            Vector3d diff = vertex + radius * v2 / v2.Length - midPt;
            Plane pl = new Plane(midPt, diff, normal);
            if (pl.DistanceTo(vertex) < 0) pl.Flip();
            return pl;
        }

        /// <summary>
        /// this uses the bisecting direction of the two vectors to make a plane 
        /// through the middle of the two vectors.
        /// </summary>
        private Plane GetPlane3(Point3d vertex, Vector3d v1, Vector3d v2, double radius)
        {
            Vector3d normal = v1 / v1.Length + v2 / v2.Length;
            return new Plane(vertex + (v1 + v2) / 2, normal);
        }

        /// <summary>
        /// This function will find the right opening size, making sure that the guides
        /// do not collide with the ehanced frustums.
        /// </summary>
        /// <returns></returns>
        private double FindOpeningSize(Messenger messages)
        {
            //first we need to lump the direct interference ones then find the 
            //smallest safe.
            var cuts = CleanUp(messages);
            if (cuts == null)
                return 0;

            double safe = 0;
            foreach (var cut in cuts)
            {
                var s1 = cut.Item1;
                var s2 = cut.Item2;


                //this is a quadrilateral, double check all
                var inters = Brep.CreateBooleanIntersection(s1.Form, s2.Form, AbsoluteTolerance);

                // Pairs whose forms do not intersect in exactly one solid are skipped.
                if (inters == null || inters.Length != 1)  continue;

                //otherwise this is a disk, so get the edges
                var edgeCurves = inters[0].DuplicateEdgeCurves();
                if(edgeCurves.Length == 0) continue;
                
                List<Line> edgeLines = new List<Line>();
                foreach (var s in edgeCurves)
                {
                    if(s.SpanCount == 1)
                        edgeLines.Add(new Line(s.PointAtStart, s.PointAtEnd));
                    else
                        edgeLines.AddRange(s.DuplicateSegments().Select(cc => new Line(cc.PointAtStart, cc.PointAtEnd)));
                }

                // A reflex corner is divided along its bisector into two convex halves, and each
                // half is checked against the other panel on its own.
                if (s1.AngleType == AngleType.NonReflex)
                {
                    if (s2.AngleType == AngleType.NonReflex)
                    {
                        maxDistance(s1.Vector1, s1.Vector2, s2.Vector1, s2.Vector2, edgeLines, ref safe);
                    }
                    else
                    {
                        maxDistance(s1.Vector1, s1.Vector2, s2.Vector1, s2.Bisector / s2.Bisector.Length, edgeLines, ref safe);
                        maxDistance(s1.Vector1, s1.Vector2, s2.Bisector / s2.Bisector.Length, s2.Vector2, edgeLines, ref safe);
                    }
                }
                else
                {
                    if (s2.AngleType == AngleType.NonReflex)
                    {
                        maxDistance(s1.Vector1, s1.Bisector / s1.Bisector.Length, s2.Vector1, s2.Vector2, edgeLines, ref safe);
                        maxDistance(s1.Bisector / s1.Bisector.Length, s1.Vector2, s2.Vector1, s2.Vector2, edgeLines, ref safe);
                    }
                    else
                    {
                        maxDistance(s1.Vector1, s1.Bisector / s1.Bisector.Length, s2.Vector1, s2.Bisector / s2.Bisector.Length, edgeLines, ref safe);
                        maxDistance(s1.Vector1, s1.Bisector / s1.Bisector.Length, s2.Bisector / s2.Bisector.Length, s2.Vector2, edgeLines, ref safe);
                        maxDistance(s1.Bisector / s1.Bisector.Length, s1.Vector2, s2.Vector1, s2.Bisector / s2.Bisector.Length, edgeLines, ref safe);
                        maxDistance(s1.Bisector / s1.Bisector.Length, s1.Vector2, s2.Bisector / s2.Bisector.Length, s2.Vector2, edgeLines, ref safe);
                    }
                }
            }

            //this prevents the guides to be intersecting, but does not gurantee 
            //that they do not collide with each other

            return safe;
        }

        /// <summary>
        /// Grows dist by ref. A point of an edge that lies behind both planes (d3 &lt; 0) is pushed
        /// clear by its depth divided by cos(half angle between v21 and v22), plus tolerance.
        /// Example: depth 1 with a 90° corner adds 1/cos45° ≈ 1.414.
        /// </summary>
        private void maxDistance(Vector3d v11,Vector3d v12,Vector3d v21,Vector3d v22,List<Line> curves, ref double dist)
        {
            var plane1 = GetPlane4(v11, v12, dist);
            var plane2 = GetPlane4(v21, v22, dist);

           foreach (var cv in curves)
            {
                double d1 = 0, d2 = 0, d3 = 0;

                // Counts only crossings strictly inside the segment, away from both endpoints by
                // more than the tolerance.
                double t1; var crossesPlane1 =
                    Intersection.LinePlane(cv, plane1, out t1) && t1 > AbsoluteTolerance && t1 < 1 - AbsoluteTolerance;

                double t2; var crossesPlane2 =
                    Intersection.LinePlane(cv, plane2, out t2) && t2 > AbsoluteTolerance && t2 < 1 - AbsoluteTolerance;

                if (crossesPlane1 && crossesPlane2) //if the edge intersects both
                {

                    Line intersPl;
                    if (!Intersection.PlanePlane(Helpers.OffsetPlane(plane1, 1), Helpers.OffsetPlane(plane2, 1),
                        out intersPl))
                        continue;

                    // When the edge crosses both planes, it is sampled where it meets the plane
                    // through the vertex and the line where the two planes meet.
                    Plane samplePlane = new Plane(Vertex, intersPl.From, intersPl.To);

                    double t; Intersection.LinePlane(cv, samplePlane, out t);
                    var p = cv.PointAt(t);

                    d1 = plane1.DistanceTo(p);
                    d2 = plane2.DistanceTo(p);

                    if (d1 < 0 && d2 < 0)
                        d3 = Math.Min(d1, d2);

                }
                else //no plane intersects the edge or one touches it.
                {
                    // Otherwise each endpoint is checked; it counts only when it is behind both
                    // planes, and the shallower of the two depths is used.
                    d1 = plane1.DistanceTo(cv.From);
                    d2 = plane2.DistanceTo(cv.From);
                    if (d1 < 0 && d2 < 0)
                    {
                        d3 = Math.Max(d1, d2);
                    }

                    d1 = plane1.DistanceTo(cv.To);
                    d2 = plane2.DistanceTo(cv.To);
                    if (d1 < 0 && d2 < 0)
                    {
                        d3 = Math.Min(d3, Math.Max(d1, d2));
                    }
                }

                if (d3 < 0)
                {
                    dist = dist + (-d3) / Math.Cos(Vector3d.VectorAngle(v21, v22) / 2) + AbsoluteTolerance;
                    plane1 = GetPlane4(v11, v12, dist);
                    plane2 = GetPlane4(v21, v22, dist);
                }

            }
        }

        /// <summary>
        /// The plane passes through the point at dist along v1, contains v1 - v2 and the node
        /// normal, and is flipped so the vertex lies on its positive side.
        /// </summary>
        private Plane GetPlane4(Vector3d v1, Vector3d v2, double dist)
        {
            Plane p = new Plane(Vertex + dist * v1, v1 - v2, Normal);
           
            if (p.DistanceTo(Vertex) < 0)
                p.Flip();
            return p;
        }
        
    }
}
