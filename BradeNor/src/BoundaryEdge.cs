/*
 * Gathers one or more joint edges along a part's boundary and derives a flat profile curve and a
 * plane from them. The constructor reads, for this part, the joint's cross-section path, its breps
 * and the vertex solvers at each end. Merge folds another boundary into this one. ComputeRawCurve
 * then projects every brep vertex into the cross-section plane and turns the points into
 * RawProfile. ComputeRawPlane must run after it, because it measures RawProfile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace BradeNor
{
    public class BoundaryEdge
    {

        /// <summary>
        /// Keys of the joint edges held by this boundary; Merge appends the other boundary's keys.
        /// </summary>
        List<int> edges;

        public readonly Vector3d Direction;

        public readonly Plane CrossSectionPlane;
        public readonly Vector3d PartDirection;
        Plane TopPlane;
        Plane BottomPlane;

        public List<Brep> Breps;

        public VertexSolver StartSolver;
        public VertexSolver EndSolver;

        public Curve RawProfile;
        public Plane RawPlane;

        public BoundaryEdge(Part part, int partIndex, Joint joint)
        {
            var csp = (CrossSectionPath)joint.GetCrossSectionMap(JointEnd.Start).GetPathByKey(partIndex);
            Direction = csp.JointAxis;
            CrossSectionPlane = csp.CrossSectionPlane;
            PartDirection = csp.Axis;

            // ToList makes a new list, so Merge's AddRange grows this list and not the joint's own
            // brep collection.
            Breps = joint.Breps[partIndex].ToList();

            // If the part sits at the joint's Start, vertex 0 becomes the start and vertex 1 the
            // end; if it sits at End, the two are swapped, so the solvers follow the part's own
            // direction along the edge.
            StartSolver = part.VertexSolvers[joint.jointEnds[partIndex] == JointEnd.Start ? joint.VertexIndices[0] : joint.VertexIndices[1]];
            EndSolver = part.VertexSolvers[joint.jointEnds[partIndex] == JointEnd.End ? joint.VertexIndices[0] : joint.VertexIndices[1]];

            TopPlane = part.TopPlane;
            BottomPlane = part.BottomPlane;

            edges = new List<int>() { joint.EdgeIndex };
        }

        /// <summary>
        /// Appends the other boundary's breps and edges, then moves each end solver to the far end
        /// of the merged boundary. An end that shares no vertex with mergedEdge keeps its solver.
        /// The early return after the EndSolver swap only skips the else branch.
        /// </summary>
        public void Merge(BoundaryEdge mergedEdge)
        {
            Breps.AddRange(mergedEdge.Breps);
            edges.AddRange(mergedEdge.edges);

            if (StartSolver.VertexIndex == mergedEdge.EndSolver.VertexIndex)
            {
                StartSolver = mergedEdge.StartSolver;
            }
            else if (StartSolver.VertexIndex == mergedEdge.StartSolver.VertexIndex)
            {
                StartSolver = mergedEdge.EndSolver;
            }

            if (EndSolver.VertexIndex == mergedEdge.StartSolver.VertexIndex)
            {
                EndSolver = mergedEdge.EndSolver;
                return;
            }
            else if (EndSolver.VertexIndex == mergedEdge.EndSolver.VertexIndex)
            {
                EndSolver = mergedEdge.StartSolver;
            }
        }

        public void ComputeRawCurve(double tolerance)
        {


            var pts = new List<Point3d>();

            foreach (var brep in Breps)
            {
                foreach (var face in brep.Faces)
                {
                    // Each face is duplicated to read its vertices, and each vertex is projected
                    // onto the cross-section plane; a projected point is kept only if no kept
                    // point lies within tolerance, so shared corners count once.
                    var verts = face.DuplicateFace(false).Vertices;
                    foreach (var vert in verts)
                    {
                        var pt1 = CrossSectionPlane.ClosestPoint(vert.Location);
                        if (!pts.Any(q => q.EpsilonEquals(pt1, tolerance))) pts.Add(pt1);
                    }
                }
            }

            // Exactly two distinct projected points means the section reduces to a straight
            // segment.
            if (pts.Count == 2)
            {
                RawProfile = new LineCurve(pts[0], pts[1]);
            }
            else
            {

                // A point 1000 units along the part direction is projected onto the top and bottom
                // planes, adding two far corners so the hull reaches out along the part.
                var far = CrossSectionPlane.Origin + 1000 * PartDirection;

                var topFar = TopPlane.ClosestPoint(far);
                var bottomFar = BottomPlane.ClosestPoint(far);

                pts.Add(topFar);
                pts.Add(bottomFar);

                // Points are moved into the cross-section plane's coordinates for the 2D hull and
                // then mapped back to world space.
                var xform = Transform.ChangeBasis(Plane.WorldXY, CrossSectionPlane);

                pts = Helpers.ConvexHull2D(xform.TransformList(pts));

                xform = Transform.ChangeBasis(CrossSectionPlane, Plane.WorldXY);

                var poly = new Polyline(xform.TransformList(pts));

                var lines = new List<LineCurve>();

                for (var i = 0; i < poly.Count - 1; i++)
                {

                    var p1 = poly[i];
                    var p2 = poly[i + 1];

                    var p1OnTop = Math.Abs(TopPlane.DistanceTo(p1)) < tolerance;
                    var p2OnTop = Math.Abs(TopPlane.DistanceTo(p2)) < tolerance;

                    var p1OnBottom = Math.Abs(BottomPlane.DistanceTo(p1)) < tolerance;
                    var p2OnBottom = Math.Abs(BottomPlane.DistanceTo(p2)) < tolerance;


                    var p1AtTopFar = p1.EpsilonEquals(topFar, tolerance);
                    var p1AtBottomFar = p1.EpsilonEquals(bottomFar, tolerance);

                    var p2AtTopFar = p2.EpsilonEquals(topFar, tolerance);
                    var p2AtBottomFar = p2.EpsilonEquals(bottomFar, tolerance);


                    // Hull edges lying in the top plane, lying in the bottom plane, or joining the
                    // two far points are dropped; the remaining edges form the profile.
                    if (p1OnTop && p2OnTop || p1OnBottom && p2OnBottom || p1AtTopFar && p2AtBottomFar || p2AtTopFar && p1AtBottomFar) continue;
                    lines.Add(new LineCurve(p1, p2));
                }

                var merged = Curve.JoinCurves(lines, tolerance);

                // Only the first joined curve is kept; if the remaining edges join into several
                // pieces, the others are not used.
                RawProfile = merged[0];
            }
        }
        public void ComputeRawPlane()
        {
            // The plane passes through the cross-section origin with its normal along the part
            // direction, and is offset by the profile's minimum Z measured in that plane's frame.
            var plane = new Plane(CrossSectionPlane.Origin, PartDirection);
            RawProfile.GetBoundingBox(plane, out var box);
            RawPlane = Helpers.OffsetPlane(plane, box.Z.Min);
        }
    }
}
