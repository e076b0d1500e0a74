// Stand-in for the Rhino host's SDK (RhinoCommon): meshing of planar-faced breps (data as in Brep.cs).
// Real: each face (with its holes) is triangulated in its plane (Clipper2's triangulation), triangles turned to the
// face normal, corner points shared across faces. The meshing parameters are not read (no grid, no refinement).
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace Rhino.Geometry
{
    public partial class Mesh
    {
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            var m = new Mesh(); var pts = new List<Point3d>(); var fs = new List<MeshFace>();
            foreach (var f in brep.F)
            {
                var pl = f.Pl; var all = f.L.SelectMany(l => l).ToList();
                if (Clipper.Triangulate(new PathsD(f.L.Select(l => BG.Path(pl, l))), 6, out var tris, true) != TriangulateResult.success) continue;
                foreach (var t in tris.Where(t => t.Count == 3))
                {
                    var ix = t.Select(q =>
                    {
                        var p = BG.To3(pl, q, all, brep.T); int i = pts.IndexOf(p);
                        if (i < 0) { i = pts.Count; pts.Add(p); }
                        return i;
                    }).ToArray();
                    fs.Add(BG.Area2(t) > 0 ? new MeshFace(ix[0], ix[1], ix[2]) : new MeshFace(ix[0], ix[2], ix[1]));
                }
            }
            if (fs.Count == 0) return null;
            m.Vertices.AddVertices(pts);
            foreach (var x in fs) m.Faces.AddFace(x);
            return new[] { m };
        }
    }
}
