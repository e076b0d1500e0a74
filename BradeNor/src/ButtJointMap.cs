/*
 * Builds the cross-section graph of a butt joint where several parts meet at an edge, and provides
 * factory methods that construct, configure and build each kind of joint map. ButtJointMap.Build
 * first works on a copy, ButtJointDiagram, to find where each part's axial plane meets the others
 * in the cross-section plane. It cuts each path at the first point it shares with a path earlier
 * in Config order, and records that pairing in IntersectingPaths. It then trims this map's own
 * paths against their partners through Trim, optionally centers coplanar pairs, and pushes the
 * first path back by Extension. When clean-up is on, it reconciles non-partner paths with
 * Intersect. The factories set Config before Build and call AfterBuild last, and derived joints
 * are built on a base map that has already run Build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GraphData;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    /// <summary>
    /// The path whose key is Config[0] gets special handling: it is trimmed with its offset
    /// reversed, is the only one Extension moves, and is never offset.
    /// </summary>
    internal class ButtJointMap:CrossSectionMap, IButtJointMap
    {
        /// <summary>
        /// Scratch copy made at the start of Build; the copy's paths collect the axial-plane
        /// meeting nodes used to choose cut points, while this map's own paths receive the final
        /// edges.
        /// </summary>
        internal CrossSectionMap ButtJointDiagram;
        #region Overriden Properties
        public override JointBase JointBase => JointBase.Butt;
        #endregion
        #region Implemented Properties
        /// <summary>
        /// When true, Build ends by reconciling overlapping non-partner paths; the butt-joint
        /// factory sets it, and the tongue-and-groove, lap, half-lap and housing factories clear
        /// it.
        /// </summary>
        public bool _cleanUp { get; set; }
        /// <summary>
        /// When true and coplanar parts are joined, each coplanar pair is replaced by one shared
        /// edge through the centroid of all nodes instead of being trimmed.
        /// </summary>
        public bool _centralized { get; set; }
        /// <summary>
        /// Distance by which the Config[0] path is pushed back against its axis when its IsCoplanar
        /// is -1; zero or less leaves it alone.
        /// </summary>
        public double Extension { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// Maps a path key to the key of the path it was cut against in Build; read by
        /// GetIntersectingPath, and by clean-up to skip partner pairs.
        /// </summary>
        internal Dictionary<int,int> IntersectingPaths=new Dictionary<int, int>();
        #endregion

        #region Constructors
        /// <summary>
        /// Config is not set here, so callers assign it before calling Build.
        /// </summary>
        public ButtJointMap(Part[] parts,Joint joint,bool joinCoPlanar,double gap,double extension,bool cleanUp,bool centralized,double angleTolerance):base(parts, joint, joinCoPlanar, gap, angleTolerance)
        {
            _cleanUp = cleanUp;
            _centralized = centralized;
            AngleTolerance = angleTolerance;
            Extension = extension;
        }

        /// <summary>
        /// The butt-specific settings are copied only when the source implements IButtJointMap;
        /// otherwise they keep their defaults of false, false and 0.
        /// </summary>
        public ButtJointMap(CrossSectionMap map):base(map)
        {
            if (map is IButtJointMap)
            {
                var buttMap = (IButtJointMap)map;
                this._cleanUp = buttMap._cleanUp;
                this._centralized = buttMap._centralized;
                this.Extension = buttMap.Extension;
            }
        }
        #endregion

        #region Overriden Methods
        public override void Build(ref Messenger messenger)
        {
            // Working copy; intersection nodes go into it, so this map's nodes stay untouched
            // until trimming.
            this.ButtJointDiagram = new ButtJointMap(this);
            // Paths of the copy in Config order, so index 0 is the part the others are cut
            // against.
            CrossSectionPath[] sortedPaths = (from i in this.Config select (CrossSectionPath)this.ButtJointDiagram.GetPathByKey(i)).ToArray();
            List<CrossSectionPath> refPaths = new List<CrossSectionPath>();
            // Pairwise pass: each path gains nodes from every other path, taken as the point where
            // both axial planes meet the section plane, or for coplanar paths the section origin
            // projected onto each plane.
            for (int j = 0; j < this.Config.Length; j++)
            {
                CrossSectionPath path1 = sortedPaths[j];
                for (int k = j + 1; k < base.Config.Length; k++)
                {
                    CrossSectionPath path2 = sortedPaths[k];
                    if (path1.IsCoplanarWith(path2))
                    {
                        if (!path1.IsOriented)
                        {
                            messenger.Add($"The shells around the edge {this.edgeIndex} are co-planar but not oriented. Joint may produce unwaned results.", WarningLevel.Warning);
                        }
                        
                        Point3d closest1 = path1.AxialPlane.ClosestPoint(CrossSectionPlane.Origin);
                        Point3d closest2 = path2.AxialPlane.ClosestPoint(CrossSectionPlane.Origin);
                        GraphNode<Point3d> node1 = ButtJointDiagram.AddNodeIfUnique(closest1);
                        GraphNode<Point3d> node2 = ButtJointDiagram.AddNodeIfUnique(closest2);
                        // Each coplanar path receives the other's projected point; when the two
                        // projections are distinct nodes, each also receives its own, so both end
                        // up with two nodes.
                        path1.Add(node2);
                        path2.Add(node1);
                        if (node1.Key != node2.Key)
                        {
                            path1.Add(node1);
                            path2.Add(node2);
                        }
                    }
                    else if(Intersection.PlanePlanePlane(path1.AxialPlane,path2.AxialPlane,CrossSectionPlane,out Point3d point))
                    {
                        // The single point shared by the three planes becomes one node held by
                        // both paths.
                        GraphNode<Point3d> node = ButtJointDiagram.AddNodeIfUnique(point);
                        path1.Add(node);
                        path2.Add(node);
                    }
                    else throw new EndoskeletonExceptions_InvalidJoint("ButtJointMap.Build()", "Could not find intersection", -1);
                }
                // By now path1 holds nodes from every other path, since earlier iterations added
                // to it as path2; sorting puts them in path order for the scan below.
                ButtJointDiagram.SortNodesInPath(path1, delegate (Point3d p1, Point3d p2)
                    { return path1.ComparePoints(p1, p2); });
                int numNodes = path1.Count;
                if (j > 0)
                {
                    // Stops at the first node already held by an earlier path, drops every node
                    // after it, and records that earlier path as the partner. Example: sorted
                    // nodes a, b, c with b shared by the Config[0] path leaves a, b with partner
                    // Config[0].
                    for (int end = 0; end < numNodes; end++)
                    {
                        CrossSectionPath earlierPath = refPaths.FirstOrDefault(p=>p.Contains(path1[end]));
                        if (earlierPath is null) continue;
                        else
                        {
                            if (end < path1.Count - 1) path1.RemoveRange(end + 1, path1.Count - end - 1);
                            this.IntersectingPaths.Add(path1.Key,earlierPath.Key);
                            break;
                        }
                    }
                }
                refPaths.Add(path1);
            }
            // The first path has no earlier path to stop it, so trailing nodes held by no other
            // path are removed until its last node is shared.
            CrossSectionPath firstPath = sortedPaths[0];
            while (this.ButtJointDiagram.GetPathByNode(this.ButtJointDiagram.GetNodeByKey(firstPath.Last)).Count() == 1)
                firstPath.RemoveLast();

            // The other path ending on that shared node becomes the first path's partner.
            CrossSectionPath firstPathReference = sortedPaths.Where(p => p.Last == firstPath.Last && p.Key != firstPath.Key)
                .FirstOrDefault();

            this.IntersectingPaths[firstPath.Key]= firstPathReference.Key;

            // Coplanar pairs waiting to be centered, each pair stored once whichever order it was
            // met in.
            List<CrossSectionPath[]> PairsToCenterize=new List<CrossSectionPath[]>();
            // Indexed by path key, so it is sized to the largest key plus one; flagged paths are
            // left untouched by clean-up.
            BitArray coplanarGroups=new BitArray(this.PathArray.Max(p=>p.Key) + 1);
            foreach (CrossSectionPath path in sortedPaths)
            {
                // path1 and path2 come from this map, not the copy, so the edges added below land
                // in the final graph; bp is the cut node the copy holds at the end of path.
                CrossSectionPath path1 = (CrossSectionPath)this.GetPathByKey(path.Key);
                CrossSectionPath path2 = (CrossSectionPath)this.GetPathByKey(this.IntersectingPaths[path.Key]); 
                Point3d bp = this.ButtJointDiagram.GetNodeByKey(path.Last).Value; 
                // RhinoCommon's IsParallelTo returns nonzero for both parallel and antiparallel
                // axes.
                if (path1.Axis.IsParallelTo(path2.Axis,AngleTolerance)!=0)
                {
                    if (path1.IsCoplanarWith(path2))
                    {
                        // Centered pairs skip Trim; their shared edge is made after the loop, once
                        // the centroid of all nodes is known.
                        if (JoinCoplanarParts && this._centralized)
                        {
                            if (!PairsToCenterize.Any(item1 => ((item1[0].Key == path1.Key && item1[1].Key == path2.Key)
                                                           || (item1[1].Key == path1.Key && item1[0].Key == path2.Key))))
                                PairsToCenterize.Add(new CrossSectionPath[] { path1, path2 });
                            coplanarGroups[path1.Key] = true;
                            coplanarGroups[path2.Key] = true;
                            continue;
                        }
                        // An uncentered coplanar pair is cut against the first path that is not
                        // coplanar with it, at the point where both axial planes meet the section
                        // plane; if there is none, Trim takes its coplanar branch at bp.
                        CrossSectionPath path3 = sortedPaths.FirstOrDefault(p => p.Key != path.Key && !path.IsCoplanarWith(p));
                        if (!(path3 is null))
                        {
                            path2 = (CrossSectionPath)this.GetPathByKey(path3.Key);
                            Intersection.PlanePlanePlane(this.CrossSectionPlane,path1.AxialPlane,path2.AxialPlane,out bp);
                            if (JoinCoplanarParts)
                            {
                                coplanarGroups[path1.Key] = true;
                                coplanarGroups[path2.Key] = true;
                            }
                        } 
                    }
                    else
                    {
                        // Parallel but not coplanar: each path gets an edge across its own
                        // thickness, with path2's edge shifted along its axis by scale.
                        if (path1.Any()) continue;
                        Point3d bp1;
                        Intersection.PlanePlanePlane(this.CrossSectionPlane,path1.AxialPlane,path2.AxialPlane,out bp1);
                        Point3d p11 = path1.BottomPlane.ClosestPoint(bp1)  - path1.Axis * path1.Thickness;
                        Point3d p12 = path1.TopPlane.ClosestPoint(bp1)  - path1.Axis * path1.Thickness;
                        // Parallel axes make the angle 0 or π, so scale is -Thickness or
                        // +Thickness. Example: Thickness 18 and angle 0 give 18·(0 − 1) = −18.
                        double angle = Vector3d.VectorAngle(path1.Axis, path2.Axis);
                        double scale = path1.Thickness *
                                       (0.5 * Math.Sin(angle) - Math.Cos(angle));
                        Point3d p22 = path2.TopPlane.ClosestPoint(bp1) + scale * path2.Axis;
                        Point3d p21 = path2.BottomPlane.ClosestPoint(bp1)  + scale * path2.Axis;
                        GraphNode<Point3d> g11=this.AddNodeIfUnique(p11);
                        GraphNode<Point3d> g12=this.AddNodeIfUnique(p21);
                        GraphNode<Point3d> g21=this.AddNodeIfUnique(p12);
                        GraphNode<Point3d> g22=this.AddNodeIfUnique(p22);
                        

                        // e1 joins path1's two points (p12, p11) and e2 joins path2's two points
                        // (p22, p21), whatever the node names suggest.
                        GraphEdge<bool> e1=this.AddEdgeIfUnique(true,g21,g11,out bool c);
                        path1.Add(e1);
                        GraphEdge<bool> e2=this.AddEdgeIfUnique(true,g22,g12,out c);
                        path2.Add(e2);
                        continue;
                    }
                }
                // Non-parallel pairs and uncentered coplanar pairs get a cut edge at bp; only the
                // Config[0] path passes trim=false.
                this.Trim(bp, path1, path2,path1.Key!=this.Config[0]);
            }
            if (PairsToCenterize.Any())
            {
                // Centroid of all nodes in this map; if it is not a valid point, for instance
                // because the node count is zero, the section origin is used instead.
                Point3d bp1 = Point3d.Origin;
                foreach (GraphNode<Point3d> node in this.Nodes)
                {
                    bp1 += node.Value;
                }

                bp1 /= this.NodeArray.Length;
                if (!bp1.IsValid)
                    bp1 = CrossSectionPlane.Origin;
                // Both paths of a pair drop their edges and share one edge across path1's
                // thickness at the centroid.
                foreach (var pair in PairsToCenterize)
                {
                    CrossSectionPath path1 = pair[0];
                    CrossSectionPath path2 = pair[1];
                    Point3d c11 = path1.TopPlane.ClosestPoint(bp1) ;
                    Point3d c12 = path1.BottomPlane.ClosestPoint(bp1) ;
                    GraphEdge<bool> g = this.AddEdgeIfUnique(c11, c12);
                    path1.Clear();
                    path2.Clear();
                    path1.Add(g);
                    path2.Add(g);
                }
            }
            if (this.Extension > 0.0)
            {
                // Replaces the first path with an edge between its first two nodes, both moved
                // back by Extension against the axis; for example, Extension 5 moves each end 5
                // units. This needs at least two nodes on the path.
                var path = (CrossSectionPath)GetPathByKey(this.Config[0]);
                if (path.IsCoplanar==-1)
                {
                    var nodes = GetNodesByPath(path).ToArray();
                    var edge = AddEdgeIfUnique(nodes[0].Value - path.Axis * this.Extension,
                        nodes[1].Value - path.Axis * this.Extension);

                    path.Clear();
                    path.Add(edge);
                }
            }
            if (this._cleanUp)
            {
                GraphPath[] paths = base.PathArray;
                // Compares each path with the one offset positions after it, wrapping around, for
                // offsets 1 up to NumPaths/2 − 1 in integer division. With 4 paths only offset 1
                // runs; with 3 or fewer, none does.
                for (int offset = 1; offset < NumPaths / 2; offset++)
                {
                    for (int j = 0; j < NumPaths; j++)
                    {
                        // Wraps the index: j = 3, offset = 2 and NumPaths = 4 give 3 − 4 + 2 = 1.
                        int next = j + offset >NumPaths-1? j - NumPaths + offset : j + offset;
                        CrossSectionPath refPath =(CrossSectionPath)paths[j];
                        CrossSectionPath testPath = (CrossSectionPath)paths[next];
                        bool swap = false;
                        // The pair is swapped outright when refPath is coplanar with the first
                        // sorted path, or is that path and has a positive IsCoplanar; otherwise
                        // refPath becomes the one earlier in Config.
                        if (refPath.IsCoplanar == sortedPaths[0].Key
                            || (refPath.IsCoplanar > 0 && refPath.Key == sortedPaths[0].Key))
                        {
                            swap = true;
                        }
                        else
                        {
                            int refIndex = Array.IndexOf(Config, refPath.Key);
                            int testIndex = Array.IndexOf(Config,testPath.Key);
                            swap = refIndex > testIndex;
                        }

                        if (swap)
                        {
                            (refPath, testPath) = (testPath, refPath);
                        }
                        
                        // Partner pairs were cut against each other in the trimming pass, so only
                        // the other pairs are checked here.
                        if(IntersectingPaths[refPath.Key]!=testPath.Key
                            && IntersectingPaths[testPath.Key] != refPath.Key)
                        {
                            // If testPath's ends, extended along its axis, cross refPath's
                            // thickness, testPath becomes a single edge between the crossing
                            // points. An end that Intersect left Unset keeps its original node.
                            if (!coplanarGroups[testPath.Key] &&
                                this.Intersect(testPath, refPath, out Point3d p1, out Point3d p2))
                            {
                                GraphNode<Point3d> node1 = p1.Equals(Point3d.Unset) ?
                                    this.GetNodeByKey(testPath.First) : this.AddNodeIfUnique(p1);
                                GraphNode<Point3d> node2 = p2.Equals(Point3d.Unset) ?
                                    this.GetNodeByKey(testPath.Last) : this.AddNodeIfUnique(p2);
                                GraphEdge<bool> edge = this.AddEdgeIfUnique(true, node1, node2,out bool added);
                                
                                testPath.Clear();
                                testPath.Add(edge);
                            }

                            // The same test runs the other way round, so both paths of a pair may
                            // be shortened.
                            if (!coplanarGroups[refPath.Key] &&
                               this.Intersect(refPath, testPath, out Point3d p3, out Point3d p4))
                            {
                                GraphNode<Point3d> node1 = p3.Equals(Point3d.Unset) ?
                                    this.GetNodeByKey(refPath.First) : this.AddNodeIfUnique(p3);
                                GraphNode<Point3d> node2 = p4.Equals(Point3d.Unset) ?
                                    this.GetNodeByKey(refPath.Last) : this.AddNodeIfUnique(p4);

                                GraphEdge<bool> edge = this.AddEdgeIfUnique(true, node1, node2,out bool added);
                                refPath.Clear();
                                refPath.Add(edge);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line along path1.Axis from each end node of path1. For each end lying on or
        /// behind the plane through path2's end nodes and the joint axis, it looks for a crossing
        /// of path2's two face planes and returns it in point1 or point2. Ends with no crossing
        /// stay Unset, and the result is true if either was found.
        /// </summary>
        public bool Intersect(CrossSectionPath path1,CrossSectionPath path2,out Point3d point1,out Point3d point2)
        {
            Point3d p1 = this.GetNodeByKey(path1.First).Value;
            Point3d p2 = this.GetNodeByKey(path1.Last).Value;
            Line line = new Line(p1, path1.Axis);
            Line line2 = new Line(p2, path1.Axis);
            Point3d p3 = this.GetNodeByKey(path2.First).Value;
            Point3d p4 = this.GetNodeByKey(path2.Last).Value;
            Plane plane = new Plane(p3, p4, p3 + this.JointAxis);
            bool found = false;
            point2 = Point3d.Unset;
            point1 = Point3d.Unset;
            // DistanceTo is signed, so pointing the normal against path2.Axis makes the tests
            // below accept ends on the plane or on the side toward which path2.Axis points.
            if (plane.Normal * path2.Axis > 0.0)
            {
                plane.Flip();
            }

            if (plane.DistanceTo(p1) < this.AbsoluteModelTolerance)
            {
                Intersection.LinePlane(line, path2.TopPlane, out double paramA);
                Intersection.LinePlane(line, path2.BottomPlane, out double paramB);
                // A product below minus the squared tolerance means the two parameters have
                // opposite signs, so the end lies between path2's faces. Example: paramA = 3 and
                // paramB = −2 give −6, and the point is taken at paramA.
                if (paramA * paramB < -(this.AbsoluteModelTolerance * this.AbsoluteModelTolerance))
                {
                    point1 = ((paramA > 0.0) ? line.PointAt(paramA) : line.PointAt(paramB));
                    found = true;
                }
            }

            if (plane.DistanceTo(p2) < this.AbsoluteModelTolerance)
            {
                Intersection.LinePlane(line2, path2.TopPlane, out double paramC);
                Intersection.LinePlane(line2, path2.BottomPlane, out double paramD);
                if (paramC * paramD < -(this.AbsoluteModelTolerance * this.AbsoluteModelTolerance))
                {
                    point2 = ((paramC > 0.0) ? line2.PointAt(paramC) : line2.PointAt(paramD));
                    found = true;
                }
            }

            return found;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds to path1 one edge centered on p. For coplanar paths it spans path1's top and bottom
        /// planes; otherwise A and B are p offset by half of v1+v2 and half of v1−v2.
        /// </summary>
        internal void Trim(Point3d p, CrossSectionPath path1, CrossSectionPath path2, bool trim)
        {
            if (path1.IsCoplanarWith(path2))
            {
                var p1 = path1.TopPlane.ClosestPoint(p);
                var p2 = path1.BottomPlane.ClosestPoint(p);
                var e = this.AddEdgeIfUnique(p1, p2);
                path1.Add(e);
                return;
                
            }
            double angle1 = Math.Abs(Vector3d.VectorAngle(path1.Axis,path2.Axis));
            // Moving t/sin(angle) along one part's YAxis crosses the other part's thickness t; at
            // a right angle sin is 1, so the vectors' lengths equal the thicknesses.
            Vector3d localVector1 = path1.AxialPlane.YAxis * path2.Thickness / Math.Sin(angle1);
            // trim=false flips the offset along path1, putting the Config[0] path's edge on the
            // opposite side of p.
            if (!trim)
                localVector1 = -localVector1;
            Vector3d localVector2 = path2.AxialPlane.YAxis * path1.Thickness / Math.Sin(angle1);
            Point3d A = p + (localVector1 + localVector2)/2.0;
            Point3d B= p + (localVector1 - localVector2)/2.0;
            GraphEdge<bool> edge = this.AddEdgeIfUnique(A, B);
            path1.Add(edge);
        }

        internal override bool CanOffsetPath(CrossSectionPath path)
        {
            // The Config[0] path is never offset; every other path defers to the base rule.
            return path.Key != this.Config[0] && base.CanOffsetPath(path);
        }

        public override int[] GetConfiguration(int config)
        {
            // Selects, by index, one ordering of all path keys through Helpers.Permute and
            // Helpers.ElemenetAtWrap; that ordering decides in Build which parts are cut against
            // which.
            return Helpers.ElemenetAtWrap(Helpers.Permute(this.PathArray.Select(p=>p.Key)), config).ToArray<int>();
        }

        public CrossSectionPath GetIntersectingPath(CrossSectionPath path)
        {
            // Returns the partner recorded in Build, or null when the path has none.
            if (IntersectingPaths.ContainsKey(path.Key))
                return (CrossSectionPath)this.GetPathByKey(IntersectingPaths[path.Key]);
            else return null;
        }
        #endregion  
    }

    /// <summary>
    /// Each factory constructs a map, sets Config where the map type uses it, and calls Build
    /// before AfterBuild, so Build always sees the final Config.
    /// </summary>
    public static class CrossSectionFactory
    {
        internal static NullJointMap CreateNullJointMap(ref Messenger messenger,Part[] parts, Joint joint)
        {
            NullJointMap map = new NullJointMap(parts,joint);
            map.Config = map.GetConfiguration(0);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static AlignedJointMap CreateOpenJointMap(ref Messenger messenger, Part[] parts, Joint joint,double gap,Plane plane, double angle)
        {
            AlignedJointMap map = new AlignedJointMap(parts, joint,gap,angle,plane);
            map.Config = map.GetConfiguration(0);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static MiteredMap CreateMiteredJointMap(ref Messenger messenger,Part[] parts, Joint joint,int config, bool jointCoplanars, double gap, double factor)
        {
            MiteredMap map = new MiteredMap(parts, joint,jointCoplanars,gap,factor);
            map.Config = map.GetConfiguration(config);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static SimplifiedMiteredMap CreateSimplifiedMiteredMap(ref Messenger messenger, Part[] parts, Joint joint, bool jointCoplanars, double gap)
        {
            SimplifiedMiteredMap map = new SimplifiedMiteredMap(parts, joint,jointCoplanars,gap);
            // The simplified, manifold and orthogonal mitered maps get no Config before Build.
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static MiteredManifoldMap CreateMiteredManifoldMap(ref Messenger messenger, Part[] parts, Joint joint,
            bool jointCoplanars, double gap, double angleThreshold)
        {
            MiteredManifoldMap map = new MiteredManifoldMap(parts, joint, jointCoplanars, gap,angleThreshold);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static OrthogonalMiteredMap CreateOrthogonalMiteredMap(ref Messenger messenger, Part[] parts, 
            Joint joint, bool jointCoplanars, double gap, double angleThreshold)
        {
            OrthogonalMiteredMap map = new OrthogonalMiteredMap(parts, joint, jointCoplanars, gap);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static ButtJointMap CreateButtJointMap(ref Messenger messenger, Part[] parts,
            Joint joint,int config, bool jointCoplanars, double gap,double extension,
            double angleTolerance)
        {
            // Butt joints made here always run clean-up and never centralize.
            ButtJointMap map = new ButtJointMap(parts, joint, jointCoplanars,gap,extension,true,false,angleTolerance);
            map.Config = map.GetConfiguration(config);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static ButtJointManifoldMap CreateButtJointManifoldMap(ref Messenger messenger, Part[] parts,
            Joint joint, int config, bool jointCoplanars, double gap, double extension,
            double angleTolerance)
        {
            ButtJointManifoldMap map = new ButtJointManifoldMap(parts, joint, jointCoplanars,gap,extension,angleTolerance);
            // The manifold butt map takes Config straight from the first two parts' indices,
            // reversed for any nonzero config.
            map.Config = config==0? new int[2] { parts[0].PartIndex, parts[1].PartIndex } : new int[2] { parts[1].PartIndex, parts[0].PartIndex };
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static OrthogonalButtMap CreateOrthoButtJointManifoldMap(ref Messenger messenger, Part[] parts,
            Joint joint, int config, bool jointCoplanars, double gap, double extension,
            double angleTolerance)
        {
            OrthogonalButtMap map = new OrthogonalButtMap(parts, joint, jointCoplanars, gap, extension, angleTolerance);
            map.Config = map.GetConfiguration(config);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static TougueAndGrooveMap CreateTougueAndGrooveMap(ref Messenger messenger,Part[] parts,Joint joint,int config,bool jointCoplanars,double gap
        ,double extension, double width,double length, double angleTolerance)
        {
            // Derived joints start from a ButtJointMap built without clean-up or centering. Only
            // the derived map is given AfterBuild, and it takes no Config of its own.
            ButtJointMap baseMap = new ButtJointMap(parts, joint, jointCoplanars,gap,extension,false,false,angleTolerance);
            baseMap.Config = baseMap.GetConfiguration(config);
            baseMap.Build(ref messenger);
            TougueAndGrooveMap map = new TougueAndGrooveMap(baseMap,width,length);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static LapJointMap CreateLapJointMap(ref Messenger messenger,Part[] parts,Joint joint,int config,bool jointCoplanars,double gap
        ,double extension, double depth, double angleTolerance)
        {
            // Same base build as the tongue-and-groove factory, with clean-up and centering off.
            ButtJointMap baseMap = new ButtJointMap(parts, joint, jointCoplanars,gap,extension,false,false,angleTolerance);
            baseMap.Config = baseMap.GetConfiguration(config);
            baseMap.Build(ref messenger);
            LapJointMap map = new LapJointMap(baseMap,depth);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static HalfLapJointMap CreateHalfLapJointMap(ref Messenger messenger, Part[] parts, Joint joint, int config, bool jointCoplanars, double gap
            , double extension, double angleTolerance, double depth, double width)
        {
            // Same base build, so the half-lap map starts from a butt cut without clean-up.
            ButtJointMap baseMap = new ButtJointMap(parts, joint, jointCoplanars, gap, extension, false, false, angleTolerance);
            baseMap.Config = baseMap.GetConfiguration(config);
            baseMap.Build(ref messenger);
            HalfLapJointMap map = new HalfLapJointMap(baseMap, depth, width);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static BarefacedHousingMap CreateBarefacedHousingMap(ref Messenger messenger, Part[] parts, Joint joint, int config, bool jointCoplanars, double gap, double extension,
            double width, double depth, double angleTolerance)
        {
            // Same base build, with the housing map built on top of it.
            ButtJointMap baseMap = new ButtJointMap(parts, joint, jointCoplanars, gap,extension, false, false, angleTolerance);
            baseMap.Config = baseMap.GetConfiguration(config);
            baseMap.Build(ref messenger);
            BarefacedHousingMap map = new BarefacedHousingMap(baseMap, width, depth);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static LockMiteredMap CreateLockMiteredMap(ref Messenger messenger,Part[] parts,Joint joint,
            int config,bool jointCoplanars, double gap,double depth,double width)
        {
            // The mitered base uses factor 0.5, and Config is set on both the base map and the
            // derived map from the same index.
            MiteredMap baseMap = new MiteredMap(parts, joint,jointCoplanars,gap,0.5);
            baseMap.Config = baseMap.GetConfiguration(config);
            baseMap.Build(ref messenger);
            LockMiteredMap map = new LockMiteredMap(baseMap,depth,width);
            map.Config = map.GetConfiguration(config);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static MiteredLapMap CreateMiteredLapMap(ref Messenger messenger,Part[] parts,Joint joint,int config,bool jointCoplanars,double gap,double depth)
        {
            // Same base as the lock miter: factor 0.5, with Config set on both maps.
            MiteredMap baseMap = new MiteredMap(parts, joint,jointCoplanars,gap,0.5);
            baseMap.Config = baseMap.GetConfiguration(config);
            baseMap.Build(ref messenger);
            MiteredLapMap map = new MiteredLapMap(baseMap,depth);
            map.Config = map.GetConfiguration(config);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
        internal static SplinedMiterMap CreateSplinedMiterMap(ref Messenger messenger,Part[] parts,Joint joint,int config,bool jointCoplanars,
            double gap,double depth,double width)
        {
            SplinedMiterMap map = new SplinedMiterMap(parts,joint,jointCoplanars,gap,depth,width);
            map.Config = map.GetConfiguration(config);
            map.Build(ref messenger);
            map.AfterBuild(ref messenger);
            return map;
        }
    }
}
