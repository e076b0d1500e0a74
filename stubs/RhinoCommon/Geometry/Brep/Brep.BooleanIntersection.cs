// Stand-in for the Rhino host's SDK (RhinoCommon): boolean intersection of planar-faced breps.
// Real for convex operands (open ones are first capped): the first is cut by the plane of each face of the second,
// turned so the second's vertices lie behind it, and capped after each cut. Non-convex operands are not handled.
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        public static Brep[] CreateBooleanIntersection(Brep firstBrep, Brep secondBrep, double tolerance)
        {
            var r = firstBrep.IsSolid ? firstBrep.DuplicateBrep() : firstBrep.CapPlanarHoles(tolerance) ?? firstBrep.DuplicateBrep();
            var c = secondBrep.Pts.ToList();
            foreach (var f in secondBrep.F)
            {
                var pl = f.Pl;
                if (c.Sum(pl.DistanceTo) > 0) pl.Flip();
                var d = r.Pts.Select(pl.DistanceTo).ToList();
                if (d.All(x => x >= -tolerance)) return new Brep[0];
                if (d.All(x => x <= tolerance)) continue;
                var t = r.Trim(pl, tolerance);
                if (t.Length != 1) return t;
                r = t[0].CapPlanarHoles(tolerance) ?? t[0];
            }
            return new[] { r };
        }
    }
}
