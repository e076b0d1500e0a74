/*
 * Computes the miter between two parts meeting at an edge. For non-parallel axes, Build uses the
 * sign of each axis against the other part's top normal to choose which top and bottom planes meet
 * at the inner and outer corners, intersects them with the cross-section plane, and adds the edge
 * between the two points. Parallel parts instead get a separate edge per path. OuterPoint is set
 * only in the non-parallel branch, yet the plane and length accessors read it.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;


namespace BradeNor
{
    internal class MiteredManifoldMap : MiteredMap
    {
        internal Point3d InnerPoint;
        internal Point3d OuterPoint;

        public Plane GetMiteredPlane(int partIndex)
        {
            // Keeps the orientation of segment index 1 of the part's cross-section and moves only
            // its origin to OuterPoint.
            Plane plane1 = GetCrossSectionSegments(partIndex)[1].Plane;
            return plane1.CopyAndMove(OuterPoint);
        }

        public Plane GetSidePlane(int partIndex)
        {
            return new Plane(OuterPoint, CrossSectionPlane.ZAxis, ((CrossSectionPath)this.GetPathByKey(partIndex)).Axis);
        }

        public double EdgeLength
        {
            get { return InnerPoint.DistanceTo(OuterPoint); }
        }

        /// <summary>
        /// The dot product of path1's top normal with path2's axis decides the case. Beyond plus or
        /// minus CosHalfPi, its sign tells reflex from non-reflex; inside that band, the axes' own
        /// dot product separates a zero angle from a straight one.
        /// </summary>
        public AngleType GetAngleType()
        {
            CrossSectionPath gpath1 = (CrossSectionPath)this.PathArray[0];
            CrossSectionPath gpath2 = (CrossSectionPath)this.PathArray[1];
            var n1n2 = gpath1.TopPlane.Normal * gpath2.Axis;
            if (n1n2 < (-CosHalfPi))
                return AngleType.Reflex;
            if (n1n2 > CosHalfPi)
                return AngleType.NonReflex;
            if (gpath1.Axis * gpath2.Axis > 0)
            {
                return AngleType.Zero;
            }
            return AngleType.Straight;
        }
        internal double Gap2 = double.NaN;
        /// <summary>
        /// The base receives a fixed 0.5 where this constructor takes angleThreshold;
        /// AngleTolerance is assigned from angleThreshold afterwards.
        /// </summary>
        public MiteredManifoldMap(Part[] parts, Joint joint, bool joinCoplanarParts, double gap, double angleThreshold)
            : base(parts, joint, joinCoplanarParts, gap, 0.5)
        {
            AngleTolerance = angleThreshold;
        }

        /// <summary>
        /// Gap takes gap1 and offsets the first path; the second path is offset by gap2, which is
        /// not stored.
        /// </summary>
        public void Update(double gap1, double gap2, ref Messenger messenger)
        {
            Gap = gap1;
            CrossSectionPath path1 = (CrossSectionPath)this.PathArray[0];
            CrossSectionPath path2 = (CrossSectionPath)this.PathArray[1];
            CreateOffset(ref messenger, path1, Gap);
            CreateOffset(ref messenger, path2, gap2);
        }

        public override int[] GetConfiguration(int config)
        {
            return Array.Empty<int>();
        }

        public override void Build(ref Messenger messenger)
        {
            var c = this.PathArray;
            CrossSectionPath path1 = (CrossSectionPath)c[0];
            CrossSectionPath path2 = (CrossSectionPath)c[1];
            if (path1.Axis.IsParallelTo(path2.Axis, AngleTolerance) == 0)
            {
                var d1 = path1.Axis * path2.TopPlane.Normal;
                var d2 = path2.Axis * path1.TopPlane.Normal;
                Plane plane1, plane2, plane3, plane4;
                // Equal signs pair both top planes (positive) or both bottom planes (negative) at
                // the inner corner; mixed signs pair a top plane with a bottom plane.
                if (d1 * d2 > 0)
                {
                    if (d1 > 0)
                    {
                        plane1 = path1.TopPlane;
                        plane2 = path2.TopPlane;
                        plane3 = path1.BottomPlane;
                        plane4 = path2.BottomPlane;
                    }
                    else
                    {
                        plane3 = path1.TopPlane;
                        plane4 = path2.TopPlane;
                        plane1 = path1.BottomPlane;
                        plane2 = path2.BottomPlane;
                    }
                }
                else if (d1 > 0)
                {
                    plane1 = path1.BottomPlane;
                    plane2 = path2.TopPlane;
                    plane3 = path1.TopPlane;
                    plane4 = path2.BottomPlane;
                }
                else
                {
                    plane1 = path1.TopPlane;
                    plane2 = path2.BottomPlane;
                    plane3 = path1.BottomPlane;
                    plane4 = path2.TopPlane;
                }

                Intersection.PlanePlanePlane(CrossSectionPlane, plane1, plane2, out InnerPoint);
                Intersection.PlanePlanePlane(CrossSectionPlane, plane3, plane4, out OuterPoint);


                var node1 = AddNode(InnerPoint);
                var node2 = AddNode(OuterPoint);
                var Edge = AddEdge(true, node1, node2);
                // The shared edge is added to a path only when it does not run along that path's
                // axis, tested with the document's model angle tolerance.
                if (path1.Axis.IsParallelTo((InnerPoint - OuterPoint), Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                    path1.Add(Edge);
                if (path2.Axis.IsParallelTo((InnerPoint - OuterPoint), Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                    path2.Add(Edge);
            }
            else
            {

                if (path1.IsCoplanarWith(path2))
                {
                    // Coplanar parts each get an edge through the origin's projections onto their
                    // own top and bottom planes.
                    InnerPoint = CrossSectionPlane.Origin;
                    var pt1 = path1.TopPlane.ClosestPoint(CrossSectionPlane.Origin);
                    var pt2 = path1.BottomPlane.ClosestPoint(CrossSectionPlane.Origin);
                    var pt3 = path2.TopPlane.ClosestPoint(CrossSectionPlane.Origin);
                    var pt4 = path2.BottomPlane.ClosestPoint(CrossSectionPlane.Origin);
                    var edge1 = AddEdgeIfUnique(pt1, pt2);
                    path1.Add(edge1);
                    var edge2 = AddEdgeIfUnique(pt3, pt4);
                    path2.Add(edge2);
                }
                else
                {

                    var m = path1.Axis + path2.Axis;
                    m.Unitize();
                    // For unit axes, k is half the thinner thickness times the cotangent of the
                    // angle between path1's axis and the bisector m; at 45 degrees with
                    // thicknesses 10 and 20, k is 5.
                    var k = (0.5) * Math.Min(path1.Thickness, path2.Thickness) * (m * path1.Axis) / Vector3d.CrossProduct(path1.Axis, m).Length;
                    Point3d innerPoint;
                    Intersection.PlanePlanePlane(path1.AxialPlane, path2.AxialPlane, CrossSectionPlane, out innerPoint);

                    var p1n = innerPoint + path1.Axis * k;
                    var p2n = innerPoint + path2.Axis * k;
                    var n1 = AddNode(path1.TopPlane.ClosestPoint(p1n));
                    var n2 = AddNode(path1.BottomPlane.ClosestPoint(p1n));
                    var e1 = AddEdge(true, n1, n2);
                    path1.Add(e1);
                    // Path2's nodes go through AddNodeIfUnique, so a point already in the graph is
                    // reused.
                    var n3 = AddNodeIfUnique(path2.TopPlane.ClosestPoint(p2n));
                    var n4 = AddNodeIfUnique(path2.BottomPlane.ClosestPoint(p2n));
                    var e2 = AddEdge(true, n3, n4);
                    path2.Add(e2);
                }
            }

        }
    }
}
