// Stand-in for the Rhino host's SDK (RhinoCommon): the volume of a planar-faced brep (data as in Brep.cs), for the start's example.
// Real: divergence theorem over the faces' loops (one point of each loop · its vector area, summed, / 3); positive when
// the faces point outward; only meaningful on a closed brep.
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        public double GetVolume() => F.Sum(f => f.L.Sum(l => new Vector3d(l[0]) * BG.Area(l))) / 3;
    }
}
