using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor;

public class PlanarRegion
{
    public readonly NameValueCollection UserData;
    private readonly double AbsoluteTolerance;
    private readonly double PlanarityTolerance;
    private readonly string _prefix;
    private readonly List<Curve> _slits = [];

    public readonly Plane Plane;
    public Curve[] Loops;
    public Brep Surface;
    public readonly int Id;

    public string Idstring => $"{_prefix} {Id}";

    /// <summary>
    /// Creates a Brep from a planar curve.
    /// </summary>
    private Brep GenerateSurface(Curve boundary)
    {
        var breps = Brep.CreatePlanarBreps(boundary, this.PlanarityTolerance);

        // A single closed planar curve should yield one Brep. More than one is taken as
        // self-intersection. A null result or an empty array is not checked here.
        if (breps.Length > 1)
            throw new Exception("Curve is self intersecting");

        return breps[0];
    }

        /// <summary>
        /// Creates a PlanarRegion from its properties without any boundary checking.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <param name="boundary">The boundaries.</param>
        /// <param name="plane">The plane.</param>
        /// <param name="userData">The userdata to map attributes.</param>
        /// <param name="prefix">The region prefix.</param>
        /// <param name="id">The region Id.</param>
        /// <param name="absoluteTolerance">The distance propagation tolerance large than 2 times the localtolerance of grasshopper.</param>
        /// <param name="planarityTolerance"></param>
    public PlanarRegion(Brep surface, Curve[] boundary, Plane plane, NameValueCollection userData, string prefix, int id, double planarityTolerance, double absoluteTolerance)
    {
        this.Surface = surface;
        this.Loops = boundary;
        this.Plane = plane;
        this.Id = id;
        _prefix = prefix;
        UserData = userData;
        AbsoluteTolerance = absoluteTolerance;
        PlanarityTolerance = planarityTolerance;
    }

    /// <summary>
    /// Creates a transfored PlanarRegion without any boundary checking.
    /// </summary>
    /// <param name="region"></param>
    /// <param name="transform"></param>
    public PlanarRegion(PlanarRegion region, Transform transform)
    {
        this.Surface = region.Surface.DuplicateBrep();
        this.Surface.Transform(transform);
        // The loops are duplicated before the transform so the source region's curves are left
        // unchanged. UserData is shared, not copied. Id is left at 0, and the prefix is left null.
        this.Loops = region.Loops.Select(c =>
        {
            var copy = c.DuplicateCurve();
            copy.Transform(transform);
            return copy;
        }).ToArray();
        this.Plane = new Plane(region.Plane);
        this.Plane.Transform(transform);
        this.UserData = region.UserData;
        this.AbsoluteTolerance = region.AbsoluteTolerance;
        this.PlanarityTolerance = region.PlanarityTolerance;
    }

    /// <summary>
    /// Creates a PlanarRegion from closed curves.
    /// </summary>
    /// <param name="loops">The boundaries.</param>
    /// <param name="userData">The userdata to map attributes.</param>
    /// <param name="absoluteTolerance">The distance propagation tolerance large than 2 times the localtolerance of grasshopper.</param>
    public PlanarRegion(Curve[] loops, NameValueCollection userData, double planarityTolerance, double absoluteTolerance)
    {
        this.PlanarityTolerance = planarityTolerance;
        this.AbsoluteTolerance = absoluteTolerance;

        var breps = Brep.CreatePlanarBreps(loops, planarityTolerance);

        // On failure, Surface stays null, which IsValid reports.
        if (breps is null) return;

        // Only the first Brep is kept. The plane normal is sampled at parameter (0,0) of the first
        // face.
        this.Surface = breps[0];
        this.Loops = loops;
        this.Plane = new Plane(AreaMassProperties.Compute(this.Surface).Centroid, this.Surface.Faces[0].NormalAt(0, 0));
        this.Id = 0;
        this.UserData = userData;
    }

    /// <summary>
    /// Creates a PlanarRegion from closed curves
    /// </summary>
    /// <param name="loops"></param>
    /// <param name="plane"></param>
    /// <param name="userData"></param>
    /// <param name="proximityTolerance">The distance propagation tolerance large than 2 times the localtolerance of grasshopper </param> 
    /// <param name="angleTolerance">Angle propagation tolerance smaller than 1 degree or its equavalent(in radians)</param>
    public PlanarRegion(Curve[] loops, Plane plane, NameValueCollection userData, double planarityTolerance, double proximityTolerance, double angleTolerance)
    {
        this.PlanarityTolerance = planarityTolerance;
        this.AbsoluteTolerance = proximityTolerance;

        for (var i = 0; i < loops.Length; i++)
        {
            // Simplify returns null when nothing can be simplified, so the original loop is kept
            // in that case. The loops array passed in is changed in place.
            var res = loops[i].Simplify(CurveSimplifyOptions.All, proximityTolerance, angleTolerance);
            if (!(res is null))
                loops[i] = res;
        }

        var breps = Brep.CreatePlanarBreps(loops, planarityTolerance);

        // On failure, Surface stays null. IsValid reports this, and callers drop such regions.
        if (breps is null || breps.Length != 1) return;

        this.Surface = breps[0];
        this.Loops = loops;
        this.Plane = new Plane(AreaMassProperties.Compute(this.Surface).Centroid, plane.Normal);
        this.UserData = userData;
        this.Id = 0;
    }

    /// <summary>
    /// Creates a PlanarRegions from a planar breps. This function will generate planar regions based on each individual faces within the Brep.
    /// </summary>
    /// <param name="brep"></param>
    /// <param name="userData"></param>
    /// <param name="planarityTolerance"></param>
    /// <param name="absoluteTolerance">Distance Propagation Tolerance</param>
    /// <param name="prefix"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public static IEnumerable<PlanarRegion> GetRegions(Brep brep, NameValueCollection userData, double planarityTolerance, double absoluteTolerance, string prefix, int id)
    {
        // Non-planar faces are skipped. Each region gets its own duplicated face, and all regions
        // share the same id and userData.
        return brep.Faces.Where(face => face.IsPlanar(planarityTolerance)).Select(face => (face, br: face.DuplicateFace(false)))
                    .Select(a => (a, p: new Plane(AreaMassProperties.Compute(a.br).Centroid, a.face.NormalAt(0, 0))))

                    .Select(a => new PlanarRegion(a.a.br, a.a.face.Loops.Select(l => l.To3dCurve()).ToArray(),
                    a.p, userData, prefix, id, planarityTolerance, absoluteTolerance));
    }

        /// <summary>
        /// Check for the validity of the planar surface
        /// </summary>
        /// <param name="tolerance"></param>
        /// <returns></returns>
    public bool IsValid(double tolerance)
    {
        // The tolerance argument does not affect the result.
        return Surface is not null;
    }

    /// <summary>
    /// Helper function to determine vector closeby intersections projected to the direction axis.  
    /// </summary>
    /// <param name="region1"></param>
    /// <param name="region2"></param>
    /// <param name="dir"></param>
    /// <param name="intersectionTolerance"></param>
    /// <returns></returns>
    static List<Line> GetIntersections(PlanarRegion region1, PlanarRegion region2, Vector3d dir, double intersectionTolerance)
    {
        Intersection.BrepPlane(region1.Surface, region2.Plane,
            intersectionTolerance, out var crvs, out var _);

        Intersection.BrepPlane(region2.Surface, region1.Plane,
            intersectionTolerance, out var crvs2, out var _);

        // Each intersection curve is flipped where needed so it points along dir. Only then do
        // From and To mean start and end along the common axis.
        var segments = crvs.Select(c =>
            Vector3d.VectorAngle(dir, c.PointAtEnd - c.PointAtStart) > Math.PI / 2 ? new Line(c.PointAtEnd, c.PointAtStart) : new Line(c.PointAtStart, c.PointAtEnd)).Concat(
            crvs2.Select(c => Vector3d.VectorAngle(dir, c.PointAtEnd - c.PointAtStart) > Math.PI / 2 ?
                new Line(c.PointAtEnd, c.PointAtStart) : new Line(c.PointAtStart, c.PointAtEnd))).ToArray();

        var baseLine = segments[0];

        // Sorts the segments in place by where their start projects onto the first segment.
        // Array.Sort reorders segments to follow the projected keys.
        Array.Sort(segments.Select(l => baseLine.ClosestParameter(l.From)).ToArray(), segments);

        var mergedSegments = new List<Line>();
        var line = segments[0];

        for (var i = 1; i < segments.Length; i++)
        {
            var v = segments[i];
            var runEnd = baseLine.ClosestParameter(line.To);
            // This segment starts before the current merged run ends, so they overlap. The run is
            // extended only if this one reaches further.
            if (runEnd > baseLine.ClosestParameter(v.From))
            {
                if (baseLine.ClosestParameter(v.To) > runEnd)
                    line = new Line(line.From, v.To);
            }
            else
            {
                mergedSegments.Add(line);
                line = v;
            }

        }
        mergedSegments.Add(line);

        return mergedSegments;
    }

    /// <summary>
    /// Verifies if there are actually regions between two faces. 
    /// </summary>
    /// <param name="mergedSegments"> The combined intersection curves projected onto the direction axis.</param>
    /// <returns></returns>
    static bool AreRegionsFeasible(List<Line> mergedSegments)
    {
        var gapsExceedPrevious = true;
        var gapsExceedNext = true;
        var len = mergedSegments.Count;

        for (var i = 1; i < len; i++)
        {
            var gap = mergedSegments[i - 1].To.DistanceTo(mergedSegments[i].From);
            var previousLength = mergedSegments[i - 1].Length;
            var nextLength = mergedSegments[i].Length;
            // Each flag stays true only while every gap so far exceeds half of the preceding
            // segment (gapsExceedPrevious) or half of the following one (gapsExceedNext). The method returns false once
            // both have failed.
            gapsExceedPrevious = gapsExceedPrevious && gap > previousLength / 2;
            gapsExceedNext = gapsExceedNext && gap > nextLength / 2;

            if (!gapsExceedPrevious && !gapsExceedNext)
                return false;

        }
        return true;
    }

    public bool Intersect(PlanarRegion region, ref Vector3d direction, out Line[] lines)
    {
        if (Intersection.BrepBrep(Surface, region.Surface, AbsoluteTolerance,
             out var crvs, out var _))
        {
            if (crvs is null || crvs.Length == 0)
            {
                lines = null;
                return false;
            }

            lines = new Line[crvs.Length];
            for (var i = 0; i < crvs.Length; i++)
            {
                var line = new Line(crvs[i].PointAtStart, crvs[i].PointAtEnd);
                // Orients each segment along direction. direction is passed by ref and is
                // overwritten with the last segment's direction, which CreateSlits then uses for
                // GetIntersections.
                if (Vector3d.VectorAngle(direction, line.Direction) > Math.PI / 2)
                {
                    line = new Line(line.To, line.From);
                    direction = line.Direction;
                }
                else
                    direction = line.Direction;

                lines[i] = line;
            }
            return true;
        }
        else
        {
            lines = null;
            return false;
        }
    }

    /// <summary>
    /// Determines if the curve can split this region into two.
    /// </summary>
    /// <param name="c">Internal curve</param>
    /// <returns></returns>
    private bool canSplit(Curve c)
    {
        var count = 0;
        foreach (var curve in this.Loops)
        {
            var c1 = curve.Contains(c.PointAtStart, Plane, this.AbsoluteTolerance);

            var c2 = curve.Contains(c.PointAtEnd, this.Plane, this.AbsoluteTolerance);

            // Both ends lie on this loop. If the midpoint does too, the curve runs along the
            // boundary and cannot cut the region.
            if (c1.Equals(PointContainment.Coincident) && c2.Equals(PointContainment.Coincident))
            {
                if (curve.Contains(c.PointAt(c.Domain.Mid), this.Plane, this.AbsoluteTolerance)
                    .Equals(PointContainment.Coincident))
                    return false;
            }

            var p1 = c1.Equals(PointContainment.Inside) || c1.Equals(PointContainment.Coincident);

            var p2 = c2.Equals(PointContainment.Inside) || c2.Equals(PointContainment.Coincident);

            // The first loop is taken as the outer boundary, so a curve with neither end inside or
            // on it is rejected. A later loop that holds both ends (a hole) makes the curve
            // splittable.
            if (count == 0 && !(p1 || p2))
                return false;
            if (count > 0 && p1 && p2)
                return true;

            count++;
        }

        return true;
    }

    /// <summary>
    /// Split the current region into 
    /// subRegions.
    /// </summary>
    /// <param name="region"></param>
    /// <param name="subRegions"></param>
    /// <param name="planarityTolerance"></param>
    /// <param name="proximityTolerance"></param>
    /// <param name="messages"></param>
    /// <returns></returns>
    public void Split(PlanarRegion region, out List<PlanarRegion> subRegions,
        double planarityTolerance,
        double proximityTolerance,
        Messenger messages)
    {
        subRegions = [];
        var tempPlane = this.Plane;

        // Parallel regions have no crossing line to split along, so no sub-regions are produced.
        if (tempPlane.Normal.IsParallelTo(region.Plane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
            return;
        
        if (Intersection.BrepBrep(Surface, region.Surface, proximityTolerance, out var crv, out var _))
        {
            if (crv.Length == 0)
                return;

            var joinedCs = Curve.JoinCurves(crv, proximityTolerance);

            if (joinedCs.Any(c => canSplit(c)))
            {
                // Trims with the plane and then with its flipped copy, keeping the pieces on each
                // side. If the first trim gives nothing, the whole surface is rebuilt as a single
                // region.
                var trims = Surface.Trim(region.Plane, proximityTolerance);

                if (trims is null || trims.Length == 0)
                {
                    var rg = new PlanarRegion(Surface.Loops.Select(l=> l.To3dCurve()).ToArray(),
                        tempPlane, UserData, planarityTolerance, proximityTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
                    if (rg.IsValid(proximityTolerance))
                        subRegions.Add(rg);
                    return;
                }
                
                for (var i = 0; i < trims.Length; i++)
                {

                    var rg = new PlanarRegion(trims[i].Loops.Select(l => l.To3dCurve()).ToArray(),
                        tempPlane, UserData, planarityTolerance, proximityTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
                    if (rg.IsValid(proximityTolerance))
                        subRegions.Add(rg);
                }

                var trims2 = Surface.Trim(Helpers.GetFliped(region.Plane), proximityTolerance);

                if (trims2 is null) return;

                foreach (var t in trims2)
                {
                    var rg2 = new PlanarRegion(t.Loops.Select(l => l.To3dCurve()).ToArray(),
                        tempPlane, UserData, planarityTolerance, proximityTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);

                    if (rg2.IsValid(proximityTolerance))
                        subRegions.Add(rg2);
                }
            }
        }
    }

    /// <summary>
    /// Determine points closest to point 'origin', which are the intersections of the intersection segments and the boundaries of this region.
    /// </summary>
    /// <param name="origin">The point.</param>
    /// <param name="intersectionLine">The intersection segment.</param>
    /// <param name="width">The width of the opening.</param>
    /// <param name="topLeft">The point on the left side.</param>
    /// <param name="topRight">The point on the right side.</param>
    /// <param name="pl">The plane that is normal to both the region and the intersection segment, with its origin at 'origin'.</param>
    public void FindPoints(Point3d origin, Line intersectionLine, double width, out Point3d topLeft,
        out Point3d topRight, out Plane pl)
    {
        pl = new Plane(origin, Vector3d.CrossProduct(this.Plane.Normal, intersectionLine.Direction), intersectionLine.Direction);

        // The left and right lines run along the intersection direction, offset by half the width
        // either side of origin in the plane pl.
        var left = new Line(origin - pl.XAxis * width / 2, intersectionLine.Direction);

        var right = new Line(origin + pl.XAxis * width / 2, intersectionLine.Direction);

        var events = Loops.SelectMany(loop =>
            Intersection.CurveLine(loop, left, AbsoluteTolerance, AbsoluteTolerance))
            .Where(i => left.ClosestParameter(i.PointB2) > AbsoluteTolerance);

        if (events.Any())
        {
            // Takes the nearest boundary hit that lies more than the tolerance along the line from
            // its start. With no such hit, it falls back to the intersection segment's end.
            topLeft = events.OrderBy(i => i.ParameterB)
                .First()
                .PointB2;
        }
        else
            topLeft = intersectionLine.To;

        events = Loops.SelectMany(loop =>
            Intersection.CurveLine(loop, right, AbsoluteTolerance, AbsoluteTolerance))
            .Where(i => right.ClosestParameter(i.PointB2) > AbsoluteTolerance);

        if (events.Any())
        {
            topRight = events.OrderBy(i => i.ParameterB)
                .First()
                .PointB2;
        }
        else
            topRight = intersectionLine.To;
    }

    /// <summary>
    /// Create a thin rectangular region that could be a way to cut the current region.
    /// </summary>
    /// <param name="midPlane">The plane of both the region being cut and the region that will be cut.</param>
    /// <param name="pl">The plane that is perpendicular to both the mid planeand the intersection segment.</param>
    /// <param name="p1">The point which is on the same plane as p2, and the projection of this point and mid point falls on the same side of the this middle point. The projection of p1 point and 
    /// p2 point on the intersection segment should be aligned. This method calculates the manhandle distance of this line to the boundary of the region.</param>
    /// <param name="p2">similar to p1</param>
    /// <param name="width">The width of the rectangle.</param>
    private void CreateSlit(Plane midPlane, Plane pl, Point3d p1, Point3d p2, double width)
    {
        // Adds 10 × AbsoluteTolerance to the longer of the two distances so the rectangle reaches
        // past the boundary. Without the overshoot, the boolean difference could leave a sliver or
        // fail to open the loop.
        var length = Math.Max(midPlane.DistanceTo(p1), midPlane.DistanceTo(p2)) + 10 * this.AbsoluteTolerance;
        var rectangle = new Rectangle3d(Helpers.CopyAndMove(pl, midPlane.Origin), width, length);
        // Rectangle3d starts at the plane origin, so shifting by half the width along XAxis
        // centres the slit on the intersection line.
        rectangle.Transform(Transform.Translation(-width / 2 * pl.XAxis));
        this._slits.Add(rectangle.ToPolyline().ToPolylineCurve());
    }

    /// <summary>
    /// Find regions, , create curves that act as "knife" to cut each of them.
    /// </summary>
    /// <param name="region1"></param>
    /// <param name="region2"></param>
    /// <param name="width"></param>
    /// <param name="direction"></param>
    /// <param name="shift"></param>
    /// <param name="intersectionTolerance"></param>
    /// <param name="message"></param>
    public static void CreateSlits(PlanarRegion region1, PlanarRegion region2, double width, Vector3d direction, 
                                    double shift, double intersectionTolerance, ref string message)
    {
        // Widens the slot for a skew crossing: width × (1 + |cos θ|) / sin θ, where θ is the angle
        // between the two normals. At 90° the factor is 1, so 10 stays 10. At 60° it is (1 + 0.5)
        // / 0.866 ≈ 1.73, so 10 becomes about 17.3. Parallel normals make the cross product zero
        // and the width infinite.
        var slitWidth = width * (1 + Math.Abs(region1.Plane.Normal * region2.Plane.Normal)) / Vector3d.CrossProduct(region1.Plane.Normal, region2.Plane.Normal).Length;

        if (region1.Intersect(region2, ref direction, out var lines))
        {
            // GetIntersections indexes segments[0], so it throws if neither plane cuts the other
            // surface.
            if (!AreRegionsFeasible(GetIntersections(region1, region2, direction, intersectionTolerance)))
                message += string.Format("Note : you may not be able to put together the Region {0} and {1}.\r\n", region1.Id, region2.Id);
            
            foreach (var line in lines)
            {
                var dir = line.Direction;
                dir.Unitize();

                // shift is a fraction of the segment length. 0 puts the slit at the midpoint of
                // the segment, and 0.25 moves it a quarter length along the direction.
                var midPoint = (line.From + line.To) / 2 + shift * line.Length * dir;
                region1.FindPoints(midPoint, line, slitWidth, out var P1, out var P2, out var pl1);
                // The second region gets the reversed segment and, below, the mirrored mid plane
                // -dir. This makes its slit open from the opposite end, so the two slots
                // interlock.
                region2.FindPoints(midPoint, new Line(line.To, line.From), slitWidth, out var P3, out var P4, out var pl2);
                region1.CreateSlit(new Plane(midPoint, dir), pl1, P1, P2, slitWidth);
                region2.CreateSlit(new Plane(midPoint, -dir), pl2, P3, P4, slitWidth);
            }
        }
    }

    /// <summary>
    /// Create boolean difference using the slits and boundary curves.
    /// </summary>
    /// <param name="message"></param>
    public void CutWithSlits(ref string message)
    {
        if (this._slits.Count == 0)
            return;
        
        foreach (var crv in this._slits)
        {
            var slitApplied = false;
            for (var i = 0; i < this.Loops.Length; i++)
            {
                // A slit counts as applied to a loop only when the difference gives exactly one
                // curve. Any other result leaves that loop as it was.
                var diff = Curve.CreateBooleanDifference(this.Loops[i], crv, AbsoluteTolerance);
                
                if (diff != null && diff.Length == 1)
                {
                    slitApplied = true;
                    this.Loops[i] = diff[0];
                }
            }

            // The warning is raised per slit when no loop accepted it.
            if (!slitApplied) message += string.Format("Unable to generate slits in the region {0}. \r\n", this.Id);
        }
        
        // The surface is rebuilt from all loops after every slit is applied. Surface is replaced
        // only if exactly one Brep results.
        var brep = Brep.CreatePlanarBreps(this.Loops, this.PlanarityTolerance);
        
        if (brep != null && brep.Length == 1)
            this.Surface = brep[0];
        else
            message += string.Format("Unable to create the geometry for the region {0}. \r\n", this.Id);
    }
}
