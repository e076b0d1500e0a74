/*
 * Builds and edits a planar graph of joint cross-sections, where nodes hold points, edges hold a
 * bool and each path is one part's profile keyed by its part index. The constructor adds one
 * CrossSectionPath per part, orders the paths by angle around the joint plane and pairs paths
 * whose top-plane normals are parallel. AfterBuild orients each path so it starts near its top
 * plane, validates and rebuilds the profile, and marks edges shared by two joinable coplanar paths
 * as false. It then offsets each profile by Gap, leaving segments that touch false edges where
 * they are. Points within the model tolerance reuse one node and one edge, so paths meeting at a
 * point share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using GraphData;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    using static System.Math;
    
    public abstract class CrossSectionMap : MapGraph<Point3d, bool>
    {
        /// <summary>
        /// Tolerances, edge index and base plane come from the joint; Gap and AngleTolerance come
        /// from the arguments. SortRadial must run before the coplanarity pass, because the pairs
        /// are checked in the sorted PathArray order.
        /// </summary>
        protected CrossSectionMap(Part[] parts, Joint joint, bool joinCoplanarParts, double gap, double angleTolerance)
        {
            this.AbsoluteModelTolerance = joint.AbsoluteTolerance;
            this.PlanarityTolerance = joint.PlanarityTolerance;
            this.edgeIndex = joint.EdgeIndex;
            this.CrossSectionPlane = joint.BasePlane;
            this.JoinCoplanarParts = joinCoplanarParts;
            this.Gap = gap;
            this.AngleTolerance = angleTolerance;

            

            foreach (var p in parts)
            {
                // Paths are keyed by PartIndex, so GetPathByKey, GetCrossSectionSegments and
                // GetOffsetPofile all look paths up by part index.
                this.AddPath(p.PartIndex, new CrossSectionPath(joint, p));
            }

            this.SortRadial();

            // get all co planar paths
            var paths = this.PathArray;

            // Each unordered pair is checked once (j > i). Because IsCoplanar holds a single key,
            // a path parallel to several others keeps only the partner from the last matching
            // pair.
            for (int i = 0; i < paths.Length; i++)
            {
                var path = (CrossSectionPath)paths[i];

                for (int j = i + 1; j < paths.Length; j++)
                {
                    var other = (CrossSectionPath)paths[j];

                    CrossSectionMap.CheckCoPlanarity(path, other);
                }
            }
        }

        /// <summary>
        /// Copies the settings and Config and wraps each path in a new CrossSectionPath made from
        /// the other map's path, under the same key.
        /// </summary>
        protected CrossSectionMap(CrossSectionMap otherMap)
        {
            this.AbsoluteModelTolerance = otherMap.AbsoluteModelTolerance;
            this.PlanarityTolerance = otherMap.PlanarityTolerance;
            this.edgeIndex = otherMap.edgeIndex;
            this.CrossSectionPlane = otherMap.CrossSectionPlane;
            this.JoinCoplanarParts = otherMap.JoinCoplanarParts;
            this.Gap = otherMap.Gap;
            this.AngleTolerance = otherMap.AngleTolerance;
            this.Config = otherMap.Config;

            foreach (var p in otherMap.PathArray)
            {
                this.AddPath(p.Key, new CrossSectionPath((CrossSectionPath)p));
            }
        }

        /// <summary>
        /// The order of steps matters. Direction is fixed first so the first profile point lies
        /// near the top plane, which CreateOffset later snaps to. False edges must be set before
        /// the offsets, because Offset leaves segments touching false edges unmoved.
        /// </summary>
        internal void AfterBuild(ref Messenger messenger)
        {
            this.SetPathDirection();

            foreach (var path in this.PathArray)
            {
                var p = (CrossSectionPath)path;

                p.OriginalProfile = new PolylineCurve(this.GetNodesByPath(p).Select(n => n.Value));
                // The angle tolerance from the active document is passed here. GetPolyline passes
                // the model distance tolerance instead.
                p.ValidProfile = p.ValidateProfile(p.OriginalProfile, this.AbsoluteAngleTolerance, out var profileFixed);

                // When validation changed the profile, the path's edges are replaced by a chain
                // built from the validated polyline. This keeps the graph in step with
                // ValidProfile.
                if(profileFixed)
                {
                    var pl = p.ValidProfile.ToPolyline();
                    path.Clear();
                    for (int i = 0; i < pl.Count - 1; i++)
                    {
                        path.Add(this.AddEdgeIfUnique(pl[i], pl[i + 1]));
                    }
                }
            }

            this.SetEdgeValues();

            foreach (var path in this.PathArray)
            {
                this.CreateOffset(ref messenger, (CrossSectionPath)path, this.Gap);
            }

        }

        /// <summary>
        /// GetConfiguration and Build are left to derived joint types.
        /// </summary>
        public abstract int[] GetConfiguration(int config);
        public abstract void Build(ref Messenger messenger);

        /// <summary>
        /// For each path with a coplanar partner, an end point of a partner edge that lies on one
        /// of the path's edges (but is not already one of its ends) is spliced into the path with
        /// InsertNode. This gives both paths matching vertices along shared stretches.
        /// </summary>
        internal void DivideCoPlanarPaths()
        {
            // Returns true on the first successful insertion, because the path's edge list is then
            // stale and must be fetched again.
            bool innerLoop(CrossSectionPath path1, GraphEdge<bool> edge1, List<GraphEdge<bool>> edges2)
            {
                var edge1BondedNodes = this.GetNodesByEdge(edge1);

                var line1 = new Line(edge1BondedNodes[0].Value, edge1BondedNodes[1].Value);

                foreach (var edge2 in edges2)
                {
                    // not the same edge
                    if(edge2.Key != edge1.Key)
                    {
                        var nodes = this.GetNodesByEdge(edge2);
                        var node2From = nodes[0];
                        var node2To = nodes[1];

                        // do not create complety overlaping edges
                        if (!edge1.Connects(node2From) && line1.DistanceTo(node2From.Value, true) < AbsoluteModelTolerance)
                        {
                            this.AddEdgeIfUnique(true, node2From, edge1BondedNodes[0], out var h);
                            this.AddEdgeIfUnique(true, node2From, edge1BondedNodes[1], out var h2);

                            if (this.InsertNode(path1, node2From, edge1))
                            {
                                return true;
                            }
                        }

                        // check end
                        if (!edge1.Connects(node2To) && line1.DistanceTo(node2To.Value, true) < AbsoluteModelTolerance)
                        {
                            this.AddEdgeIfUnique(true, node2To, edge1BondedNodes[0], out var h);
                            this.AddEdgeIfUnique(true, node2To, edge1BondedNodes[1], out var h2);

                            if (this.InsertNode(path1, node2To, edge1))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }


            var enumerator = this.PathArray.GetEnumerator();

            var loop = false;

            // When loop is true, MoveNext is skipped by short-circuit evaluation, so the same path
            // is processed again with freshly read edges. The enumerator advances only after a
            // pass that inserted nothing.
            while (loop || enumerator.MoveNext())
            {

                var path = (CrossSectionPath)enumerator.Current;

                if (this.JoinCoplanarParts && path.IsCoplanar >= 0)
                {
                    var other = (CrossSectionPath)this.GetPathByKey(path.IsCoplanar);

                    // Both edge lists are copied with ToList before InsertNode can change the path
                    // during the scan.
                    var edges = this.GetEdgesByPath(path).ToList();
                    var others = this.GetEdgesByPath(other).ToList();

                    loop = false;

                    foreach (var edge in edges)
                    {
                        if (innerLoop(path, edge, others))
                        {
                            loop = true;
                            break;
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Offsets the whole profile in one Rhino curve offset instead of segment by segment. Paths
        /// with a false edge, or a gap below tolerance, keep the validated profile as their offset
        /// profile.
        /// </summary>
        internal void CreateOffsetOld(ref Messenger messenger, CrossSectionPath crossSectionPath, double amount)
        {

            var pl = crossSectionPath.ValidProfile;

            if (Abs(amount) < this.AbsoluteModelTolerance || !CanOffsetPath(crossSectionPath))
            {
                crossSectionPath.setOffsetProfile(ref messenger, pl);
                return;
            }


            var topPlane = crossSectionPath.TopPlane;
            var bottomPlane = crossSectionPath.BottomPlane;

            // Rhino's Offset takes a point to pick the side; a point 10 units along the path axis
            // from the start chooses the side toward the axis.
            var inPoint = pl.PointAtStart + 10 * crossSectionPath.Axis;

            var result = pl.Offset(inPoint, this.CrossSectionPlane.Normal, amount, this.AbsoluteModelTolerance, CurveOffsetCornerStyle.Sharp);

            // Anything other than exactly one resulting curve is treated as a failed gap.
            if (result == null || result.Length != 1)
            {
                throw new EndoskeletonExceptions_InvalidJoint("JointCrossSection.Offset()", "Could not create the gap at the joint. Reduce the gap amount and try again", -1);
            }

            var offsetCurve = result[0];

            Polyline npl;

            if (offsetCurve is LineCurve lineCurve)
            {
                npl = new Polyline(new List<Point3d>() { lineCurve.PointAtStart, lineCurve.PointAtEnd });
            }
            else if (offsetCurve is PolylineCurve polyCurve)
            {
                npl = polyCurve.ToPolyline();
            }
            else
            {
                throw new EndoskeletonExceptions_InvalidJoint("JointCrossSection.Offset()", "Invalid cross section after trying to make the gap between parts.", -1);
            }

            // The first and last segments are treated as infinite lines and cut by the top and
            // bottom planes, so the offset ends land back on the part's faces.
            var line = new Line(npl[0], npl[1]);
            var lineEnd = new Line(npl[npl.Count - 1], npl[npl.Count - 2]);

            if(Intersection.LinePlane(line, topPlane, out var p))
            {
                npl[0] = line.PointAt(p);
            }
            if (Intersection.LinePlane(lineEnd, bottomPlane, out var p2))
            {
                npl[npl.Count - 1] = lineEnd.PointAt(p2);
            }

            crossSectionPath.setOffsetProfile(ref messenger, npl.ToPolylineCurve());
        }

        /// <summary>
        /// Offsets each segment of the profile separately in the cross-section plane. Segments
        /// whose infinite line passes within tolerance of an end of a false edge stay in place, so
        /// shared coplanar boundaries do not move. Neighbouring segments are then re-joined by
        /// intersection.
        /// </summary>
        List<LineCurve> Offset(PolylineCurve pl, CrossSectionPath path, double offset)
        {
            List<LineCurve> segments;

            // A single-span curve is turned into one LineCurve directly; otherwise each segment is
            // cast to LineCurve.
            if (pl.SpanCount != 1)
            {
                segments = pl.DuplicateSegments().Cast<LineCurve>().ToList();
            }
            else
            {
                segments = new List<LineCurve>() { new LineCurve(pl.PointAtStart, pl.PointAtEnd) };
            }

            var falseSegments = this.GetEdgesByPath(path).Where(e => !e.Value).Select(e => new LineCurve(this.GetNodeByKey(e.Node1).Value, this.GetNodeByKey(e.Node2).Value)).ToList();

            var offsetCurves = segments.Select(s =>
            {
                if (falseSegments.Any(falseSegment => s.Line.DistanceTo(falseSegment.PointAtStart, true) < this.AbsoluteModelTolerance || s.Line.DistanceTo(falseSegment.PointAtEnd, true) < this.AbsoluteModelTolerance))
                {
                    return s;
                }

                return s.Offset(this.CrossSectionPlane, offset, this.AbsoluteModelTolerance, CurveOffsetCornerStyle.Sharp)[0];
            }).Cast<LineCurve>().ToList();

            var res = IntersectLinesWithCornerHandling(offsetCurves, this.AbsoluteModelTolerance).ToList();

            // After re-joining, a segment whose direction flipped compared with its offset input
            // is dropped and the chain is re-joined. The loop stops when a pass keeps every
            // segment.
            while (true)
            {
                var res1 = IntersectLinesSecondWithCornerHandling(offsetCurves, res).ToList();

                if (res1.Count == offsetCurves.Count)
                {
                    break;
                }

                offsetCurves = res1;

                res = IntersectLinesWithCornerHandling(res1, this.AbsoluteModelTolerance).ToList();
            }

            return res;
        }

        /// <summary>
        /// Builds the gap profile for one path. The profile is offset by the signed gap, rebuilt
        /// from the segment start points plus the last end point, and its two ends are snapped onto
        /// the top and bottom planes along the first and last segments.
        /// </summary>
        internal void CreateOffset(ref Messenger messenger, CrossSectionPath crossSectionPath, double amount)
        {
            var pl = crossSectionPath.ValidProfile;

            // A gap smaller than the model tolerance leaves the validated profile unchanged.
            if (Abs(amount) < AbsoluteModelTolerance)
            {
                crossSectionPath.setOffsetProfile(ref messenger, pl);
                return;
            }

            var topPlane = crossSectionPath.TopPlane;
            var bottomPlane = crossSectionPath.BottomPlane;

            List<LineCurve> res = null;

            try
            {
                // The offset side depends on the path's orientation. If Axis × TopPlane.Normal
                // points along the joint normal, the sign is flipped, so every path moves the same
                // way relative to its own part.
                if (Vector3d.CrossProduct(crossSectionPath.Axis, crossSectionPath.TopPlane.Normal) * this.CrossSectionPlane.Normal > 0)
                {
                    res = Offset(pl, crossSectionPath, -amount).ToList();
                }
                else
                {
                    res = Offset(pl, crossSectionPath, amount).ToList();
                }
            }
            catch
            {

            }

            if(res == null || res.Count == 0)
            {
                throw new EndoskeletonExceptions_InvalidJoint("JointCrossSection.Offset()", "Could not create the gap at the joint. Reduce the gap amount and try again", -1);
            }

            var line = res[0];
            var lineend = res.Last();

            // With one segment in res, line and lineend are the same segment and npl has two
            // points.
            var npl = new Polyline(res.Select(l => l.PointAtStart));
            npl.Add(lineend.PointAtEnd);

            if (Intersection.LinePlane(line.Line, topPlane, out var p))
            {
                npl[0] = line.Line.PointAt(p);
            }
            if (Intersection.LinePlane(lineend.Line, bottomPlane, out var p2))
            {
                npl[npl.Count - 1] = lineend.Line.PointAt(p2);
            }

            crossSectionPath.setOffsetProfile(ref messenger, npl.ToPolylineCurve());
        }

        /// <summary>
        /// Only edges used by exactly two paths are considered. Edges belonging to one path, or to
        /// three or more, keep Value true. A marked edge gets Value false and is recorded in both
        /// paths and in the map.
        /// </summary>
        internal void SetEdgeValues()
        {
            if (this.JoinCoplanarParts)
            {
                foreach (var edge in this.EdgeArray)
                {
                    var paths = this.GetPathByEdge(edge).ToArray();

                    if (paths.Length == 2)
                    {
                        var path1 = (CrossSectionPath)paths[0];
                        var path2 = (CrossSectionPath)paths[1];

                        if (path1.IsCoplanarWith(path2) && path1.CanJoin && path2.CanJoin)
                        {
                            path1.FalseEdges.Add(edge.Key);
                            path2.FalseEdges.Add(edge.Key);

                            edge.Value = false;
                            this.FalseEdges.Add(edge.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses a path when its start node is farther from its top plane than its end node. For
        /// example, a start at distance 5 and an end at 0.2 reverses it, so the profile runs from
        /// the top plane toward the bottom plane.
        /// </summary>
        internal void SetPathDirection()
        {
            foreach (CrossSectionPath path in this.PathArray)
            {
                var endNode = this.GetNodeByKey(path.Last);
                var startNode = this.GetNodeByKey(path[0]);

                if (Abs(path.TopPlane.DistanceTo(startNode.Value)) > Abs(path.TopPlane.DistanceTo(endNode.Value)))
                {
                    path.Reverse();
                }
            }
        }


        /// <summary>
        /// Returns a POlyline thict represents the cross section of the given path
        /// </summary>
        public PolylineCurve GetPolyline(CrossSectionPath path, bool checkForInvalidCrossSection)
        {

            // With the check on, the profile goes through ValidateProfile using the model distance
            // tolerance; the out flag is discarded.
            var polyline = new Polyline(this.GetNodesByPath(path).Select(n => n.Value));

            if (checkForInvalidCrossSection)
            {
                return path.ValidateProfile(polyline.ToPolylineCurve(), this.AbsoluteModelTolerance, out var pl);
            }

            return polyline.ToPolylineCurve();
        }

        public abstract JointBase JointBase { get; }


        /// <summary>
        /// Sorts the array in place along the line through its two farthest-apart points. Arrays
        /// with one or two entries are left as they are.
        /// </summary>
        public static void SortNodes(GraphNode<Point3d>[] points)
        {

            int n = points.Length;

            if (n > 2)
            {
                var index1 = 0;
                var index2 = 1;

                var p1o = points[index1].Value;
                var p2o = points[index2].Value;
                var dist = p1o.DistanceTo(p2o);

                // find longest edge
                for (int i = 2; i < n; i++)
                {
                    var pi = points[i].Value;
                    for (int j = 0; j < i; j++)
                    {
                        var d = points[j].Value.DistanceTo(pi);

                        if (d > dist)
                        {
                            index1 = i;
                            index2 = j;
                            dist = d;
                        }
                    }
                }

                var p1 = points[index1].Value;
                var p2 = points[index2].Value;
                var line = new Line(p1, p2);

                // Each point is keyed by the distance from p1 to its projection on the infinite
                // line, and Array.Sort reorders the nodes by those keys. For points at x = 5, 0,
                // 10 in that order, the farthest pair is indices 2 and 1, so p1 is x = 10 and the
                // result is 10, 5, 0.
                Array.Sort(points.Select(p => line.ClosestPoint(p.Value, false).DistanceTo(p1)).ToArray(), points);
            }
        }

        /// <summary>
        /// Walks both segment lists together with indices s and w, adding one point per step from
        /// LinePlaneSegment.Intersect. A flagged p1 advances s, and a flagged p2 advances w. p2 is
        /// added only if p1 was not.
        /// </summary>
        internal static Polyline Intersect2(LinePlaneSegment[] segments1, LinePlaneSegment[] segments2, double tolerance)
        {
            var n = segments1.Length;
            var m = segments2.Length;

            var s = 0;
            var w = 0;
            var result = new Polyline();

            var wait = false;

            while (s < n || w < m)
            {
                LinePlaneSegment.Intersect(segments1[s], segments2[w], tolerance, out var p1, out var p2, out var isPoint1, out var isPoint2);

                if (isPoint1)
                {
                    s++;
                    result.Add(p1);
                }

                if (isPoint2)
                {
                    w++;
                    if (!isPoint1)
                    {
                        result.Add(p2);
                    }
                }

                // When neither point is flagged, the side chosen depends on wait, which holds
                // whether the previous step flagged p1.
                if (!isPoint1 && !isPoint2)
                {
                    if (wait)
                    {
                        result.Add(p1);
                        s++;
                    }
                    else
                    {
                        result.Add(p2);
                        w++;
                    }
                }

                wait = isPoint1;
            }

            return result;
        }


        /// <summary>
        /// Steps through the longer list (segments2 on a tie) with i and the shorter list with j,
        /// adding one point per intersection: p1 if flagged, otherwise p2. A flagged p2 moves to
        /// the next short segment. Otherwise i advances within the inner loop, and the method
        /// returns once i is on the last long segment.
        /// </summary>
        internal static Polyline Intersect(LinePlaneSegment[] segments1, LinePlaneSegment[] segments2, double tolerance)
        {
            LinePlaneSegment[] bigArray;
            LinePlaneSegment[] smallArray;

            var result = new Polyline();

            if (segments1.Length > segments2.Length)
            {
                bigArray = segments1;
                smallArray = segments2;
            }
            else
            {
                bigArray = segments2;
                smallArray = segments1;
            }

            // a bit more complicated since all pairs of segments must be checked
            var j = 0;
            for (int i = 0; i < bigArray.Length; i++)
            {
                var go = true;
                do
                {
                    // calculate instersection
                    LinePlaneSegment.Intersect(bigArray[i], smallArray[j], tolerance, out var p1, out var p2, out var isPoint1, out var isPoint2);

                    if (isPoint1)
                    {
                        result.Add(p1);
                    }
                    else
                    {
                        result.Add(p2);
                    }
                    
                    if (isPoint2)
                    {
                        // finished with the 2dn segments
                        j++;
                        go = false;
                    }
                    else
                    {
                        // we are in the first segment so we do not want to modify it.
                        if(i == bigArray.Length -1)
                        {
                            // we are in the end!
                            return result;
                        }
                        i++;
                    }

                } while (go);

                // j is held on the last short segment so later long segments are still intersected
                // with it.
                if(j == smallArray.Length)
                {
                    j--;
                }
            }

            

            return result;
        }

        /// <summary>
        /// From input seclet all needed segments needed for the ouput profile.
        /// </summary>
        public LinePlaneSegment[] GetCrossSectionSegments(int partIndex) => (this.GetPathByKey(partIndex) as CrossSectionPath).Segments;


        public PolylineCurve GetOffsetPofile(int partIndex) => (this.GetPathByKey(partIndex) as CrossSectionPath).OffsetProfile;
        
        /// <summary>
        /// This is a linear scan comparing each coordinate within the model tolerance. The first
        /// matching node is reused; otherwise a new node is added.
        /// </summary>
        internal GraphNode<Point3d> AddNodeIfUnique(Point3d p)
        {
            return this.NodeArray.FirstOrDefault(n => n.Value.EpsilonEquals(p, this.AbsoluteModelTolerance)) ?? this.AddNode(p);
        }

        /// <summary>
        /// Reuses coinciding nodes and any existing edge between them. A new edge starts with Value
        /// true, meaning it is not yet a false edge.
        /// </summary>
        internal GraphEdge<bool> AddEdgeIfUnique(Point3d p1, Point3d p2)
        {
            var node1 = this.AddNodeIfUnique(p1);
            var node2 = this.AddNodeIfUnique(p2);

            var edge = this.GetEdgesByNodes(node1, node2).FirstOrDefault();

            if(edge != null)
            {
                return edge;
            }

            return this.AddEdge(true, node1, node2);
        }

        /// <summary>
        /// Collects, once each, the ascending pair of path keys that share each false edge. Pairs
        /// are compared on their first two keys only.
        /// </summary>
        internal List<int[]> GetPartsToRemove()
        {
            var keys = new List<int[]>();

            foreach (var edge in this.EdgeArray)
            {
                // a false edge means male female
                if (!edge.Value)
                {
                    var pathKeys = this.GetPathByEdge(edge).Select(p => p.Key).OrderBy(i => i).ToArray();

                    // we don;t want the same couple more then once
                    if (keys.All(couple => couple[0] != pathKeys[0] || couple[1] != pathKeys[1]))
                    {
                        keys.Add(pathKeys);
                    }
                }
            }

            return keys;
        }

        /// <summary>
        /// Returns every other path that passes through this path's last node.
        /// </summary>
        internal IEnumerable<GraphPath> GetOtherPathWithSameEnd(GraphPath path)
        {
            var node = this.GetNodeByKey(path.Last);
            return this.GetPathByNode(node).Where(p => p.Key != path.Key);
        }

        /// <summary>
        /// This is read from the active document on each use, unlike AngleTolerance, which defaults
        /// to 5 degrees in radians.
        /// </summary>
        internal double AbsoluteAngleTolerance => RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;

        #region Line Processing

        /// <summary>
        /// Welds the points within tolerance, then drops the first or last segment if it is
        /// parallel or antiparallel to the path axis. For points A, B, C, D with A→B along the
        /// axis, the path starts at B. The remaining segments are appended as shared edges; at
        /// least two points must remain after welding.
        /// </summary>
        internal void CreatePath(CrossSectionPath path, params Point3d[] points)
        {
            var pl = new Polyline(points);
            pl = pl.Weld(this.AbsoluteModelTolerance);

            var startIndex = (pl[1] - pl[0]).IsParallelTo(path.Axis, this.AbsoluteAngleTolerance) == 0 ? 0 : 1;
            var lastRelevant = (pl.Last - pl[pl.Count - 2]).IsParallelTo(path.Axis, this.AbsoluteAngleTolerance) == 0 ? pl.Count - 1 : pl.Count - 2;

            var node1 = this.AddNodeIfUnique(pl[startIndex]);

            for (int i = startIndex; i < lastRelevant; i++)
            {
                var node2 = this.AddNodeIfUnique(pl[i + 1]);

                var edge = this.GetEdgesByNodes(node1, node2).FirstOrDefault();

                if (edge == null)
                {
                    edge = this.AddEdge(true, node1, node2);
                }

                path.Add(edge);
                node1 = node2;
            }
        }

        /// <summary>
        /// Cuts the path's profile with a closed cutter. The profile is closed by a cap shifted
        /// along the axis by twice the Y extent of the combined bounding box, the cutter is
        /// subtracted, and the result is reopened by removing the cap points. The path's edges are
        /// then rebuilt from what remains.
        /// </summary>
        internal void SubtractWithPolyline(CrossSectionPath path, Polyline cutter, int k)
        {
            var cutterPoint = cutter.ToArray();
            var toCut = this.GetNodesByPath(path).Select(n => n.Value).ToArray();

            var bb = new BoundingBox(cutterPoint.Concat(toCut), path.CoordSys);

            var el = bb.Diagonal.Y;

            var plc = this.GetPolyline(path, this.CheckForInvalidCrossSection);

            var closedCurve = this.GetClosedPolyLineCurve(plc, path.Axis, el*2,out var line);

            var curves = Curve.CreateBooleanDifference(
                   closedCurve,
                   cutter.ToPolylineCurve(),
                    AbsoluteModelTolerance);

            Curve useCurve = null;
            // No boolean result leaves the path unchanged.
            if (curves == null || curves.Length == 0)
            {
                return;
            }
            else if (curves.Length > 1)
            {
                // With several pieces, the first one that lies within tolerance of the cap start
                // is kept. That piece still holds the closing side of the original profile.
                useCurve = curves.FirstOrDefault(c => c.ClosestPoint(line.From, out double d, this.AbsoluteModelTolerance));
            }
            else
            {
                useCurve = curves[0];
            }

            if (useCurve == null)
            {
                throw new EndoskeletonExceptions_InvalidJoint("Unable to resovle joint, try to alter the parameters.", this.edgeIndex, path.Key);
            }

            
            if(useCurve.TryGetPolyline(out var pl))
            {
                // The closed polyline repeats its first point at the end. before is the run of
                // points from the seam up to the first point on the cap line (infinite line).
                // after is the run backward from the end, minus that repeated seam point, put back
                // in forward order.
                var before = pl.TakeWhile(p => line.DistanceTo(p, false) > this.AbsoluteModelTolerance).ToList();
                pl.Reverse();
                var after = pl.TakeWhile(p => line.DistanceTo(p, false) > this.AbsoluteModelTolerance).ToList();
                after.RemoveAt(0);
                after.Reverse(); // set it right.

                // Putting after ahead of before gives one open chain that crosses the seam and
                // contains no cap points.
                var npl = after.Concat(before).ToArray();

                path.Clear();

                for (int i = 0; i < npl.Length-1; i++)
                {
                    path.Add(this.AddEdgeIfUnique(npl[i], npl[i + 1]));
                }
            }
        }

        /// <summary>
        /// Chooses a sort plane whose normal has a non-negative component along the first world
        /// axis (Z, then X, then Y) that it is not nearly perpendicular to. Paths are then ordered
        /// by the signed angle of their axes from a world-axis reference in that plane. This makes
        /// the order independent of the sign of the joint plane's normal.
        /// </summary>
        internal void SortRadial()
        {
            // The cutoff is 1 − cos(tolerance), a small value. A dot product below it in magnitude
            // means the normal is treated as perpendicular to that axis.
            var cutoff = 1 - Cos(this.AbsoluteAngleTolerance);
            var paths = this.PathArray;

            var dotProduct = this.CrossSectionPlane.Normal * Vector3d.ZAxis;

            if (Abs(dotProduct) < cutoff)
            {
                dotProduct = this.CrossSectionPlane.Normal * Vector3d.XAxis;

                if (Abs(dotProduct) < cutoff)
                {
                    dotProduct = this.CrossSectionPlane.Normal * Vector3d.YAxis;
                    this.SortPlane = dotProduct < 0.0 ? this.CrossSectionPlane.GetFliped() : this.CrossSectionPlane;
                }
                else
                {
                    this.SortPlane = dotProduct < 0.0 ? this.CrossSectionPlane.GetFliped() : this.CrossSectionPlane;
                }
            }
            else
            {
                this.SortPlane = dotProduct < 0.0 ? this.CrossSectionPlane.GetFliped() : this.CrossSectionPlane;
            }

            var baseVector = Vector3d.Unset;
            // World X projected into the sort plane is the angle reference, unless the normal is
            // parallel to X; then projected Y is used.
            if (this.SortPlane.Normal.IsParallelTo(Vector3d.XAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
            {
                baseVector = Vector3d.XAxis - (this.SortPlane.Normal * (this.SortPlane.Normal * Vector3d.XAxis));
            }
            else
            {
                baseVector = Vector3d.YAxis - (this.SortPlane.Normal * (this.SortPlane.Normal * Vector3d.YAxis));
            }

            var angles = paths.Select(p => Helpers.SignedAngle(baseVector, ((CrossSectionPath)p).Axis, this.SortPlane)).ToArray();

            this.SortPaths(angles);
        }

        /// <summary>
        /// Treats paths as coplanar when their top-plane normals are parallel or antiparallel; the
        /// distance between the planes is not checked. Antiparallel normals also mark both paths as
        /// not oriented.
        /// </summary>
        private static void CheckCoPlanarity(CrossSectionPath path1, CrossSectionPath path2)
        {
            var plane = path1.TopPlane;
            var normal1 = plane.Normal;
            var isCoplanar = normal1.IsParallelTo(path2.TopPlane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);

            if (isCoplanar != 0) // for some strange reason the IsParallo returns -1 for antiparallell
            {
                path1.IsCoplanar = path2.Key;
                path2.IsCoplanar = path1.Key;

                if (isCoplanar == -1)
                {
                    path1.IsOriented = path2.IsOriented = false;
                }
            }
        }

        /// <summary>
        /// Closes the male profile by its own thickness along its axis and subtracts that region
        /// from the female path.
        /// </summary>
        internal void Subtract2(CrossSectionPath female, CrossSectionPath male)
        {
            var plc = new PolylineCurve(this.GetNodesByPath(male).Select(n => n.Value));

            var closedCurve = this.GetClosedPolyLineCurve(plc, male.Axis, male.Thickness, out var cap);
            
            this.SubtractWithPolyline(female, closedCurve.ToPolyline(), male.Key);
        }

        /// <summary>
        /// Joins the profile with a three-segment return: out along the axis by size, across, and
        /// back. For the profile (0,0)→(0,5), axis (1,0,0) and size 2, the return is
        /// (0,0),(2,0),(2,5),(0,5) and the cap is (2,0)→(2,5).
        /// </summary>
        internal PolylineCurve GetClosedPolyLineCurve(PolylineCurve plc, Vector3d axis, double size, out Line cap)
        {
            var pl = plc.ToPolyline();
            var closing = new Polyline(new List<Point3d>() { pl[0], pl[0] + size * axis, pl.Last + size * axis, pl.Last });

            var joined = Curve.JoinCurves(new List<Curve>() { plc, closing.ToPolylineCurve() }, this.AbsoluteModelTolerance);

            cap = new Line(pl[0] + size * axis, pl.Last + size * axis);

            return (PolylineCurve)joined[0];
        }

        /// <summary>
        /// The cosine of an angle ten tolerances past 90 degrees, so a small negative number (about
        /// −0.174 for a 1 degree tolerance). It is computed once from the active document when the
        /// type is first used.
        /// </summary>
        internal static double CosHalfPi = Cos((Math.PI / 2) + 10 * RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);

        /// <summary>
        /// Re-joins a chain of possibly disconnected lines. Touching neighbours share their end
        /// point; otherwise the infinite lines are intersected and the chain is cut at that point.
        /// For (0,1)→(9,1) followed by (9,0)→(9,10), the result is (0,1)→(9,1)→(9,10). A pair of
        /// parallel lines yields no segment.
        /// </summary>
        internal static IEnumerable<LineCurve> IntersectLinesWithCornerHandling(List<LineCurve> lines, double tolerance)
        {
            var pStart = lines[0].PointAtStart;
            var pEnd = lines[lines.Count - 1].PointAtEnd;

            var localStart = pStart;

            for (var i = 0; i < lines.Count - 1; i++)
            {
                var line1 = lines[i].Line;
                var line2 = lines[i + 1].Line;

                if (line2.From.EpsilonEquals(line1.To, tolerance))
                {
                    yield return new LineCurve(localStart, line1.To);
                    localStart = line1.To;
                }
                else
                {
                    if (Intersection.LineLine(line1, line2, out double a, out double b, tolerance, false))
                    {
                        var p = line1.PointAt(a);
                        yield return new LineCurve(localStart, p);
                        localStart = p;
                    }
                }
            }

            yield return new LineCurve(localStart, pEnd);
        }

        /// <summary>
        /// Keeps each re-joined line that still runs the same way as its input line (positive dot
        /// product of start tangents); reversed lines are dropped.
        /// </summary>
        internal static IEnumerable<LineCurve> IntersectLinesSecondWithCornerHandling(List<LineCurve> lines1, List<LineCurve> lines2)
        {
            for (var i = 0; i < lines2.Count; i++)
            {
                if ((lines1[i].TangentAtStart * lines2[i].TangentAtStart) > 0)
                {
                    yield return lines2[i];
                }
            }
        }

        #endregion

        public Plane CrossSectionPlane;

        internal Plane SortPlane;
        internal bool JoinCoplanarParts;
        internal int[] Config;

        /// <summary>
        /// The joint axis is the normal of the cross-section plane.
        /// </summary>
        internal Vector3d JointAxis => this.CrossSectionPlane.Normal;

        /// <summary>
        /// This is consulted only by CreateOffsetOld. A path with any false edge is not offset
        /// there.
        /// </summary>
        internal virtual bool CanOffsetPath(CrossSectionPath path) => !path.HasFalseEdge;

        internal double Gap;
        public int edgeIndex = -1;
        /// <summary>
        /// 5 × ToRadians(1) is 5 degrees in radians.
        /// </summary>
        internal double AngleTolerance { get; set; } = 5 * RhinoMath.ToRadians(1);
        /// <summary>
        /// Keys of the edges marked false by SetEdgeValues.
        /// </summary>
        internal List<int> FalseEdges = new List<int>();
        internal bool CanJoinShells = true;

        internal Tuple<CrossSectionPath, CrossSectionPath> CoPlanarParts;
        internal bool CheckForInvalidCrossSection;

        internal readonly double PlanarityTolerance;
        /// <summary>
        /// Both tolerances are set only in the constructors, from the joint or from the copied map.
        /// </summary>
        internal readonly double AbsoluteModelTolerance;


    }
}
