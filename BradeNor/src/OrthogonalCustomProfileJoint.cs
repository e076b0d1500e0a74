/*
 * Builds a custom-profile joint between two plate parts. GenerateCrossSection places each part's
 * profile around a shared origin and fills JointProfiles. GetGeometry later reads JointProfiles by
 * part index, so the cross section must be generated first. GetGeometry turns a part's placed
 * profile into a solid through the part's thickness, plus the boundary Breps. Open joints and
 * joined flat coplanar parts are handed to the other geometry builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradeNor.Simulation;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    public class OrthogonalCustomProfileJoint : CustomProfileJoint
    {
        public OrthogonalCustomProfileJoint (int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, IEnumerable<JointProfileSegment> segments, bool fixedLength, int count, JointProfileSegment last) : 
            base(edgeIndex, config, gap, extension, joinCoplanarParts, segments,fixedLength, count,last)
        {
        }

        public override Joint Create(int edgeIndex)
        {
            // Copies every setting, including the profile segments and last segment, onto a joint
            // for another edge.
            return new OrthogonalCustomProfileJoint(edgeIndex, Config, Gap, Extension, JoinCoplanarParts, _segments,FixedLength, ProfileCount, _lastSeg);
        }

        internal override IEnumerable<Brep> GetGeometry(VertexSolver startSolver, VertexSolver endSolver, out Curve top, out Curve bottom, ref Messenger messenger)
        {
            if (IsOpen())
                return GetOpenJointBreps(startSolver, endSolver, PlanarityTolerance, out top, out bottom);
            // Coplanar parts that are joined into one get the flat geometry, as in the base joint.
            if (IsFlat && JoinCoplanarParts)
                return base.GetGeometry(startSolver, endSolver, out top, out bottom, ref messenger);

            var index = startSolver.PartIndex;
            var rawProfile = JointProfiles[index];

            // ToPoly_Curve yields a sequence of curves, which the extrusion step below walks
            // through.
            var singleCurve = rawProfile.ToPoly_Curve();

            var part = Parts[startSolver.PartIndex];

            // The profile is moved half a thickness along the top normal and then extruded a full
            // thickness along the bottom normal.
            singleCurve.Translate(part.TopPlane.Normal * part.Thickness / 2);

            var extrusions = singleCurve.SelectMany(c => 
            {
                if(c is PolylineCurve)
                {
                    // Polylines are split into single segments, so each flat side becomes its own
                    // extrusion; other curves are extruded whole.
                    return c.DuplicateSegments().Select(cc => Surface.CreateExtrusion(cc, part.BottomPlane.Normal * part.Thickness).ToBrep());
                }

                return new Brep[] { Surface.CreateExtrusion(c, part.BottomPlane.Normal * part.Thickness).ToBrep() };
            });

            var breps = Brep.JoinBreps(extrusions.ToArray(), PlanarityTolerance);

            // The pieces must join into exactly one Brep within PlanarityTolerance; a null result
            // or several pieces raise an invalid-joint exception with EdgeIndex.
            if (breps == null || breps.Length != 1)
                throw new EndoskeletonExceptions_InvalidJoint("Unable to generate geometry.",EdgeIndex);

            var brep = breps[0];

            // finalizeGeom gets the top curve and a copy moved to the bottom face. It may replace
            // brep, which is passed by ref, and returns the boundary Breps along with the top and
            // bottom outlines.
            var boundaries = finalizeGeom(ref brep, rawProfile, singleCurve, singleCurve.CopyAndMove(part.BottomPlane.Normal * part.Thickness), startSolver, endSolver, out var tc, out var bc);

            top = tc.ToCurve();
            bottom = bc.ToCurve();

            // For a part that meets the joint at its End, the solid and every boundary are
            // flipped.
            if (jointEnds[index] == JointEnd.End)
            {
                brep.Flip();
                foreach (var b in boundaries)
                {
                    b.Flip();
                }
                
            }

            // The main solid is appended after the boundaries.
            boundaries.Add(brep);

            return boundaries;
        }


        internal override void GenerateCrossSection(ref Messenger messenger)
        {
            this.BuildJointProfiles(out IProfile profileA, out IProfile profileB);

            // An odd Config swaps which part is A and which is B.
            var reverseParts = this.Config % 2 == 1;
            Part[] parts = this.Parts.Values.ToArray();
            if (reverseParts)
                Array.Reverse(parts);
            var partA = parts[0];
            var partB = parts[1];

            var jointProfiles = new Dictionary<int, IProfile>();

            jointProfiles.Add(partA.PartIndex, profileA);
            jointProfiles.Add(partB.PartIndex, profileB);

            this.JointProfiles = jointProfiles;
            // Shifting each top plane half a thickness against its normal gives the mid-plane: a
            // top face at z = 18 with thickness 18 gives z = 9.
            Plane topA_Plane = Helpers.OffsetPlane(partA.TopPlane, -0.5 * partA.Thickness);
            Plane topB_Plane = Helpers.OffsetPlane(partB.TopPlane, -0.5 * partB.Thickness);
            Point3d originPoint = Point3d.Unset;

            // IsParallelTo returns 0 when the normals are neither parallel nor antiparallel. The
            // origin is then the point where both mid-planes cross BasePlane. Parallel mid-planes
            // have no such point, so the origin becomes the point on A's mid-plane nearest
            // StartPoint.
            if (topA_Plane.Normal.IsParallelTo(topB_Plane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                Intersection.PlanePlanePlane(topA_Plane, topB_Plane, BasePlane, out originPoint);
            else
                originPoint = topA_Plane.ClosestPoint(StartPoint);

            // The mitered map is used here only to read each part's axis.
            var miteredMap = CrossSectionFactory.CreateMiteredManifoldMap(ref messenger, parts, this, this.JoinCoplanarParts,0,Math.PI);

            var axisA = ((CrossSectionPath)miteredMap.GetPathByKey(partA.PartIndex)).Axis;
            var axisB = ((CrossSectionPath)miteredMap.GetPathByKey(partB.PartIndex)).Axis;

            // Each plane has JointDirection as X and a part axis or its negative as Y, so a
            // profile scaled in Y before the basis change is stretched along that axis.
            Plane a1 = new Plane(originPoint, JointDirection, axisA);
            Plane b1 = new Plane(originPoint, JointDirection, axisB);
            Plane a2 = new Plane(originPoint, JointDirection, -axisA);
            Plane b2 = new Plane(originPoint, JointDirection, -axisB);

            var angle = Vector3d.VectorAngle(axisA, axisB);

            ButtJointManifoldMap.FindExtends(partB.Thickness, partA.Thickness, angle, out double minA, out double minB);

            // With equal thicknesses the first extents are reused; different thicknesses get the
            // extents computed a second time, with the thicknesses in the other order.
            double miminA = minA;
            double miminB = minB;
            if (partA.Thickness != partB.Thickness)
            {
                ButtJointManifoldMap.FindExtends(partA.Thickness, partB.Thickness, angle, out miminA, out miminB);

            }

            double deviation = 0;
            // Deviation is half the thinner thickness times the cotangent of half the angle
            // between the axes. At 90 degrees the bisector is 45 degrees from axisA and the
            // cotangent is 1, so thicknesses 12 and 18 give 6. Parallel or antiparallel axes skip
            // this step; for antiparallel axes axisA + axisB would be zero.
            if (profileA.HasMiteredSegment && axisA.IsParallelTo(axisB, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
            {
                var normal = axisA + axisB;
                normal.Unitize();
                deviation = 0.5 * Math.Min(partA.Thickness, partB.Thickness) * (normal * axisA) / Vector3d.CrossProduct(axisA, normal).Length;
            }

            // The start and end map uses the full gap at both ends.
            this.CreateStartAndEndMap(profileA, parts, miteredMap, Gap, Gap, Math.PI, messenger);

            double miminAa = miminB - deviation;
            double miminBb = minB - deviation;

            // The extents are clamped at 0, so a deviation larger than an extent cannot produce a
            // negative scale.
            if (miminAa < 0)
                miminAa = 0;
            if (miminBb < 0)
                miminBb = 0;


            // Products apply right to left: scale in Y, then ChangeBasis with the plane, then a
            // move by deviation along the axis. B uses the -axis plane with minA + deviation, the
            // +axis plane with the clamped miminAa, and the -axis plane unscaled. The plane passed
            // last sits at the shifted origin with -axisB as its normal.
            profileB.TransformTo(Transform.Translation(axisB * deviation) *Transform.ChangeBasis(b2, Plane.WorldXY) * Transform.Scale(Plane.WorldXY, 1, minA + deviation, 1),
                                   Transform.Translation(axisB * deviation) * Transform.ChangeBasis(b1, Plane.WorldXY) * Transform.Scale(Plane.WorldXY, 1, miminAa , 1),
                                   Transform.Translation(axisB * deviation) * Transform.ChangeBasis(b2, Plane.WorldXY),
                                   new Plane(originPoint + axisB * deviation, b2.YAxis), Gap / 2, messenger);
            // Profile A follows the same pattern with its own axis, taking miminA + deviation and
            // the clamped miminBb.
            profileA.TransformTo(Transform.Translation(axisA * deviation) * Transform.ChangeBasis(a2, Plane.WorldXY) * Transform.Scale(Plane.WorldXY, 1, miminA + deviation, 1),
                                   Transform.Translation(axisA * deviation) *Transform.ChangeBasis(a1, Plane.WorldXY) * Transform.Scale(Plane.WorldXY, 1, miminBb, 1),
                                   Transform.Translation(axisA * deviation) * Transform.ChangeBasis(a2, Plane.WorldXY),
                                   new Plane (originPoint + axisA * deviation, a2.YAxis), Gap / 2, messenger);
        }

        public override IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
        {

            // Fitting spaces come unchanged from the base joint.
            return base.GetFittingSpace(movingpart, fixedPart);
        }



    }
}
