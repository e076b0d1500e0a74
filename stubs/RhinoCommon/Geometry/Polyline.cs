// Stand-in for the Rhino host's SDK (RhinoCommon): polyline, a list of points. Real value maths.
// CenterPoint is this stand-in's rule: the mean of the vertices, the repeated closing point counted once.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
    public partial class Polyline : Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
        // At least two points and no zero-length segment.
        public bool IsValid => Count >= 2 && this.All(p => p.IsValid) && Enumerable.Range(0, Count - 1).All(i => this[i].DistanceTo(this[i + 1]) > 0);
        public bool IsClosed => Count > 2 && First.DistanceTo(Last) <= 1e-12;
        public int SegmentCount => Math.Max(Count - 1, 0);
        public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);
        public Line[] GetSegments() => Enumerable.Range(0, SegmentCount).Select(SegmentAt).ToArray();
        public Point3d CenterPoint()
        {
            int n = IsClosed ? Count - 1 : Count;
            if (n == 0) return Point3d.Unset;
            return this.Take(n).Aggregate(Point3d.Origin, (s, p) => s + p) / n;
        }
        public Polyline Duplicate() => new Polyline(this);
        // Drops inner vertices where the path goes on in the same direction within the tolerance; with includeSeam the
        // start of a closed polyline too. Answers the number of vertices removed.
        public int MergeColinearSegments(double angleTolerance, bool includeSeam)
        {
            int removed = 0;
            for (int i = 1; i < Count - 1; i++)
                if ((this[i] - this[i - 1]).IsParallelTo(this[i + 1] - this[i], angleTolerance) == 1) { RemoveAt(i--); removed++; }
            if (includeSeam && IsClosed && Count > 4 && (this[0] - this[Count - 2]).IsParallelTo(this[1] - this[0], angleTolerance) == 1)
            {
                RemoveAt(Count - 1); RemoveAt(0); Add(First); removed++;
            }
            return removed;
        }
    }
}
