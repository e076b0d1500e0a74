using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BradeNor
{
    /// <summary>
    /// Represents a poly curve made of List of Rhino.Geometry.Curve.
    /// </summary>
    public class Poly_Curve : List<Curve>
    {
        //------------------------------------------------------------------------------------------
        //this is the last curve segment added to the Poly_Curve
        //access this variable through the LastCurve property
        private Curve _lastCurve; 
        //------------------------------------------------------------------------------------------
        //this is the first curve segment added to the Poly_Curve
        //access this variable through the FirstCurve property
        private Curve _firstCurve; 
        //------------------------------------------------------------------------------------------
        /// <summary>
        /// This defines how precise comparisons are.
        /// The points are considered coincide only if these points' distances are less than Tolerance  
        /// </summary>
        private readonly double AbsoluteTolerance;
        //------------------------------------------------------------------------------------------
        /// <summary>
        /// This holds the last curve in the poly_curve.
        /// Please do not use the private field directly.
        /// </summary>
        public Curve LastCurve
        {
            // Returns the tracked end segment, which can differ from this[Count - 1] after base
            // List calls such as Insert, RemoveAt or the indexer setter that skip the bookkeeping.
            get 
            { 
                return _lastCurve; 
            }
            set { _lastCurve = value; }
        }
        //------------------------------------------------------------------------------------------
        /// <summary>
        /// This holds the first curve in the poly_curve.
        /// Please do not use the private field directly.
        /// </summary>
        public Curve FirstCurve
        {
            get { return _firstCurve; }
        }
        //------------------------------------------------------------------------------------------
        /// <summary>
        /// This gives the start point of the first curve segment added to the poly curve.
        /// </summary>
        public Point3d PointAtStart
        {
            get { return _firstCurve.PointAtStart; }
        }
        //------------------------------------------------------------------------------------------
        /// <summary>
        /// This gives the end point of the last curve segment added to the poly curve.
        /// </summary>
        public Point3d PointAtEnd
        {
            get { return _lastCurve.PointAtEnd; }
        }
        //------------------------------------------------------------------------------------------
        /// <summary>
        /// This is a temporary point when the polycurve is empty. 
        /// Can be used PointAtStart and PointAtEnd)
        /// </summary>
        private Point3d _lastPoint = Point3d.Unset;
        //------------------------------------------------------------------------------------------
        private bool _isPointSet = false;
        /// <summary>
        /// Creates a new instance of a PolyCurve with specifying solved tolerance.
        /// </summary>
        /// <param name="tolerance">Tolerance that will be used to determine if two curve intersect.</param>
        public Poly_Curve(double tolerance)
        {
            // Only the tolerance is set; the list, the end segments and the pending point start
            // empty, so PointAtStart and PointAtEnd must not be read before something is added.
            AbsoluteTolerance = tolerance;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Creates a new instance of a Poly_Curve containing a single curve with a specified solved tolerance.
        /// </summary>
        /// <param name="c">Contained curve.</param>
        /// <param name="tolerance">Tolerance that will be used to determine if two curve intersect.</param>
        public Poly_Curve(Curve c, double tolerance)
        {
            AbsoluteTolerance = tolerance;
            Add(c);
            _lastCurve = c;
            _firstCurve = c;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Creates a new instance of a Poly_Curve with a specified solved tolerance.
        /// </summary>
        /// <param name="polyCurve">Poly-Curve to explode into segments.</param>
        /// <param name="tolerance">Tolerance that will be used to determine if two curve intersect.</param>
        public Poly_Curve(PolyCurve polyCurve, double tolerance) : base(polyCurve.SegmentCount)
        {
            AbsoluteTolerance = tolerance;
            // Segments go through Add, so _firstCurve is the first segment and _lastCurve ends up
            // as the last one.
            for (int i = 0; i < polyCurve.SegmentCount; i++) Add(polyCurve.SegmentCurve(i));
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Creates a new instance of a Poly_Curve from an existing one.
        /// </summary>
        /// <param name="poly_Curve">Poly_Curve to copy.</param>
        public Poly_Curve(Poly_Curve poly_Curve)
        {
            AbsoluteTolerance = poly_Curve.AbsoluteTolerance;
            foreach (Curve line in poly_Curve)
            {
                // Each segment is duplicated so that translating the copy leaves the source
                // untouched; the pending point is not carried over.
                Add(line.DuplicateCurve());
            }
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Adds a new range of curves to this Poly_Curve.
        /// </summary>
        /// <param name="curves">An IEnumerable set of Curves.</param>
        public new void AddRange(IEnumerable<Curve> curves)
        {
            // A point stored by Add(Point3d) or Push on an empty curve becomes the start: a line
            // is bridged from it to the first incoming curve unless they coincide within
            // tolerance.
            if (Count == 0 && _isPointSet)
            {
                // First() throws on an empty sequence, so this path needs at least one curve.
                var firstCurve = curves.First();
                if (!firstCurve.PointAtStart.EpsilonEquals(_lastPoint, AbsoluteTolerance))
                {
                    var line = new LineCurve(_lastPoint, firstCurve.PointAtStart);
                    base.Add(line);
                }
            }

            base.AddRange(curves);

            // Both ends are re-read from the list because base.AddRange skips the tracking in Add;
            // this throws when the list is still empty afterwards.
            _firstCurve = this[0];
            _lastCurve = this[Count - 1];
        }
        // ----------------------------------------------------------------------
        public void Reset()
        {
            // The pending point value is kept, but clearing the flag makes it ignored.
            Clear();
            _firstCurve = null;
            _lastCurve = null;
            _isPointSet = false;
        }

        /// <summary>
        /// Adds the specified Curve to this Poly_Curve.
        /// </summary>
        /// <param name="c">The Curve to be added.</param>
        public new void Add(Curve c)
        {
            // The first segment is only captured while no start is tracked, so later Adds leave
            // the start unchanged.
            if (_firstCurve == null) { _firstCurve = c; }
            base.Add(c);
            _lastCurve = c;
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Adds a curve to this poly curve. 
        /// </summary>
        /// <param name="c">The curve to be added.</param>
        /// <param name="l">If the added curves are not connected, this parameter conatins the connecting line.</param>
        /// <returns>Whether the poly curve is immediately contiguous (i.e. a connecting line wasn't needed).</returns>
        public bool Add(Curve c, out LineCurve l)
        {
            //if there are no lines yet, simply add this one
            if (_lastCurve == null)
            {
                Add(c);
                l = null;
                _lastCurve = c;
                _firstCurve = c;
                return true;
            }

            // The four end-to-end distances decide which open end of the chain c attaches to and
            // in which direction.
            double d_lastEnd_c_start = PointAtEnd.DistanceTo(c.PointAtStart);
            double d_lastEnd_c_end = PointAtEnd.DistanceTo(c.PointAtEnd);

            double d_lastStart_c_start = PointAtStart.DistanceTo(c.PointAtStart);
            double d_lastStart_c_end = PointAtStart.DistanceTo(c.PointAtEnd);

            double d_end = Math.Min(d_lastEnd_c_start, d_lastEnd_c_end);
            double d_start = Math.Min(d_lastStart_c_start, d_lastStart_c_end);

            // Ties go to the end of the chain.
            if (d_end <= d_start)
            {
                // c is duplicated before reversing so the caller's curve is not flipped.
                if (d_lastEnd_c_start > d_lastEnd_c_end)
                {
                    c = c.DuplicateCurve();
                    c.Reverse();
                }

                if (PointAtEnd.EpsilonEquals(c.PointAtStart, AbsoluteTolerance))
                {
                    Add(c);
                    l = null;
                    _lastCurve = c;
                    return true;
                }

                // The gap is bridged with a straight line, and the method returns false to report
                // it.
                l = new LineCurve(_lastCurve.PointAtEnd, c.PointAtStart);
                Add(l);
                Add(c);

                _lastCurve = c;
                return false;
            }
            else
            {
                // Prepending needs c to end at the chain start, so c is reversed when its start is
                // the nearer end.
                if (d_lastStart_c_start < d_lastStart_c_end)
                {
                    c = c.DuplicateCurve();
                    c.Reverse();
                }

                if (PointAtStart.EpsilonEquals(c.PointAtEnd, AbsoluteTolerance))
                {
                    // Insert bypasses Add, so _firstCurve is set by hand.
                    Insert(0, c);
                    l = null;
                    _firstCurve = c;
                    return true;
                }

                l = new LineCurve(c.PointAtEnd, PointAtStart);
                Insert(0, l);
                Insert(0, c);

                _firstCurve = c;
                return false;
            }
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Adds a point to the end of this Poly_Curve.
        /// </summary>
        public void Add(Point3d point)
        {
            //if there are no lines yet, set the current point 
            if (Count == 0)
            {
                // A second point on an empty curve makes the first segment, a line from the stored
                // point to this one.
                if (_isPointSet)
                {
                    _firstCurve = _lastCurve = new LineCurve(_lastPoint, point);
                    Add(_firstCurve);
                }
                else
                {
                    _lastPoint = point;
                    _isPointSet = true;
                }
                return;
            }

            //check if the points are the same
            if (point.EpsilonEquals(PointAtEnd, AbsoluteTolerance)) return;

            LineCurve l = new LineCurve(PointAtEnd, point);
            Add(l);
            _lastCurve = l;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Appends a curve to the this PolyCurve checking for adjacent vertixes' coincidence. 
        /// Adds a connecting line if appened curve is disconnected. 
        /// </summary>
        /// <param name="c">The curve to append.</param>
        /// <param name="l">If the curves were not connected, this is the connecting line.</param>
        /// <returns>Whether the curves were contiguous and no line was added.</returns>
        public bool Append(Curve c, out LineCurve l)
        {
            //if there are no lines yet, add this one 
            if (_lastCurve == null)
            {
                l = null;
                // On an empty curve with a stored point, a line bridges from that point, which
                // becomes the real start.
                if (_isPointSet)
                {
                    if (!c.PointAtStart.EpsilonEquals(_lastPoint, AbsoluteTolerance))
                    {
                        l = new LineCurve(_lastPoint, c.PointAtStart);
                        Add(l);
                    }
                }
                Add(c);
                _lastCurve = c;
                // A bridging line added first is the first curve, so PointAtStart is the stored
                // point.
                _firstCurve = l ?? c;
                return l == null;
            }

            //if close add without adding a line
            if (PointAtEnd.EpsilonEquals(c.PointAtStart, AbsoluteTolerance))
            {
                Add(c);
                l = null;
                _lastCurve = c;
                return true;
            }

            //otherwise add connecting line
            l = new LineCurve(_lastCurve.PointAtEnd, c.PointAtStart);
            Add(l);
            Add(c);

            //set the last curve
            _lastCurve = c;
            return false;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Inserts a point at the beginning of this Poly_Curve.
        /// </summary>
        /// <param name="point">Point to insert.</param>
        public void Push(Point3d point)
        {
            //if there are no lines yet, set the first point 
            if (Count == 0)
            {
                if (_isPointSet)
                {
                    // With a stored point the new point becomes the start of the first segment;
                    // Add sets both ends to this line.
                    LineCurve l = new LineCurve(point, _lastPoint);
                    Add(l);
                }
                else
                {
                    _lastPoint = point;
                    _isPointSet = true;
                }

                return;
            }

            // A point closer than the tolerance to the start is ignored, like the matching check
            // in Add(Point3d).
            if (point.DistanceTo(PointAtStart) < AbsoluteTolerance)
                return;

            LineCurve line = new LineCurve(point, PointAtStart);
            // Insert bypasses Add, so the start is tracked by hand on the next line.
            Insert(0, line);
            _firstCurve = line;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Flips the direction of the whole curve
        /// </summary>
        public Poly_Curve Flip()
        {
            var pc = new Poly_Curve(AbsoluteTolerance);
            // Segments are walked in reverse and each is reversed, so the copy runs end to start.
            for (int i = Count - 1; i >= 0; i--)
            {
                pc.Add(Helpers.CreateRevese(this[i]));
            }
            return pc;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Explodes a Canonical PolyLine into a Poly-Curve
        /// </summary>
        public static Poly_Curve ExplodeCurve(Curve c, double tolerance)
        {
            Poly_Curve poly_Curve = new Poly_Curve(tolerance);

            if (c is PolyCurve)
            {
                var polyCurve = c as PolyCurve;
                var crvs = polyCurve.Explode();
                foreach (var crv in crvs)
                {
                    // Polyline segments with more than one span are split into single-segment
                    // lines.
                    if (crv is PolylineCurve && crv.SpanCount > 1)
                    {
                        poly_Curve.AddRange(crv.DuplicateSegments());
                    }
                    else poly_Curve.Add(crv);
                }
            }
            else if (c is PolylineCurve)
            {
                var poly = c as PolylineCurve;
                // A polyline with only two points is one line already, so it is added whole.
                if (poly.PointCount > 2)
                    poly_Curve.AddRange(poly.DuplicateSegments());
                else poly_Curve.Add(c);
            }
            else { poly_Curve.Add(c); }

            return poly_Curve;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Returns a sub-PolyCurve of this PolyCurve
        /// </summary>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="length">The number of curves in the PolyCurve.</param>
        public Poly_Curve GetSubPolyCurve(int startIndex, int length, double tolerance)
        {
            Poly_Curve pc = new Poly_Curve(tolerance);
            // GetRange throws when startIndex and length fall outside the list; the tolerance
            // given here, not this curve's, is used.
            pc.AddRange(GetRange(startIndex, length));
            return pc;
        }
        // ----------------------------------------------------------------------
        public static IEnumerable<Brep> Loft(Poly_Curve poly_Curve, Point3d point)
        {
            // Each segment becomes a surface swept between its two ends and the point, one Brep
            // set per segment.
            return poly_Curve.SelectMany((c) => Brep.CreateFromSweep(
                    new LineCurve(c.PointAtStart, point), new LineCurve(c.PointAtEnd, point),
                    false, poly_Curve.AbsoluteTolerance));
        }
        // ----------------------------------------------------------------------
        public static IEnumerable<Brep> Extrude(Poly_Curve poly_Curve, Vector3d vector)
        {
            { return poly_Curve.SelectMany((c) => Brep.CreateFromLoft(new List<Curve>{ c, Helpers.CopyAndMove(c, vector) },
                Point3d.Unset, Point3d.Unset, LoftType.Straight ,false)); }
        }
        // ----------------------------------------------------------------------
        public void SetCurve(int index, Curve curve)
        {
            //if index+1 is not the end
            if (index < Count - 1)
            {
                //if point at end another segment's start
                var otherCurve = this[index + 1];
                // The neighbour after the index is moved to stay attached; all later segments
                // shift by the same vector so the chain stays joined.
                if (!curve.PointAtEnd.EpsilonEquals(otherCurve.PointAtStart, AbsoluteTolerance))
                {
                    Vector3d toMove = curve.PointAtEnd - otherCurve.PointAtStart;
                    // Translate acts on the stored segments in place, and this shifts every
                    // segment after the index.
                    for (int i = index + 1; i < Count; i++) this[i].Translate(toMove);
                }
            }
            else _lastCurve = curve;

            //if index-1 is not the beginning
            if (index > 0)
            {
                //if point at start another segment's end
                var otherCurve = this[index - 1];
                // The same is done backwards: all earlier segments move so the one before meets
                // the new start.
                if (!curve.PointAtStart.EpsilonEquals(otherCurve.PointAtEnd, AbsoluteTolerance))
                {
                    Vector3d toMove = curve.PointAtStart - otherCurve.PointAtEnd;
                    for (int i = index - 1; i >= 0; i--) this[i].Translate(toMove);
                }
            }
            else _firstCurve = curve;

            //set the new curve
            this[index] = curve;

        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Creates concatenation of Poly_Curve together.
        /// </summary>
        public static Poly_Curve Join(params Poly_Curve[] polyCurves)
        {
            // Throws on an empty argument list; the first chain's tolerance applies to the result.
            Poly_Curve pc = new Poly_Curve(polyCurves[0].AbsoluteTolerance);
            // Each chain is joined at the current end, flipped if its end is the nearer one, or
            // bridged by a line.
            foreach (var p in polyCurves) { pc.Add(p, out var l); }
            return pc;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Creates concatenation of Curve together.
        /// </summary>
        public static Poly_Curve Join(double tolerance, params Curve[] curves)
        {
            Poly_Curve pc = new Poly_Curve(tolerance);
            foreach (var c in curves) { pc.Append(c, out var l); }
            return pc;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Performs transform on all of the elements in this Poly-Curve.
        /// </summary>
        public void Transform(Transform tr)
        {
            foreach (var line in this) line.Transform(tr);
        }
        // ----------------------------------------------------------------------
        public void Translate(double x, double y, double z)
        {
            foreach (var line in this) line.Translate(x, y, z);
        }
        // ----------------------------------------------------------------------
        public void Translate(Vector3d vector)
        {
            foreach (var line in this) line.Translate(vector);
        }
        // ----------------------------------------------------------------------
        public bool TrimOrExtend(Plane plane, CurveEnd curveEnd)
        {
            if (curveEnd == CurveEnd.End)
            {
                //assert if length isn't maximum the curve will be trimmed from the other direction
                var stretched = _lastCurve.DuplicateCurve();
                // A working copy is stretched far past its end so the plane is found even when the
                // end must be extended rather than trimmed.
                stretched = stretched.Extend(new Interval(stretched.Domain.Min, stretched.Domain.Max + 1000));

                var intersections = Intersection.CurvePlane(stretched, plane, AbsoluteTolerance);
                if (intersections == null || intersections.Count == 0) { return false; }
                // The last intersection is the one nearest the end.
                double hitParameter = intersections[intersections.Count - 1].ParameterA;

                var trimDomain = new Interval(stretched.Domain.Min, hitParameter);

                // A hit beyond the original domain means extending, one inside it means trimming.
                if (hitParameter > _lastCurve.Domain.Max) { _lastCurve = _lastCurve.Extend(trimDomain); }
                else _lastCurve = _lastCurve.Trim(trimDomain);

                this[Count - 1] = _lastCurve;

                //if only one segment;
                if (Count == 1) { _firstCurve = _lastCurve; }
            }
            else
            {
                var stretched = _firstCurve.DuplicateCurve();
                // The start is stretched backwards so the plane can be found before the current
                // start.
                stretched = stretched.Extend(new Interval(stretched.Domain.Min - 1000, stretched.Domain.Max));


                var intersections = Intersection.CurvePlane(stretched, plane, AbsoluteTolerance);
                if (intersections == null || intersections.Count == 0) { return false; }
                double hitParameter = intersections[0].ParameterA;

                Interval trimDomain = new Interval(intersections[0].ParameterA, stretched.Domain.Max);

                // A hit before the original domain means extending, one inside it means trimming.
                if (hitParameter < _firstCurve.Domain.Min) { _firstCurve = _firstCurve.Extend(trimDomain); }
                else _firstCurve = _firstCurve.Trim(trimDomain);

                this[0] = _firstCurve;

                //if only one segment;
                if (Count == 1) { _lastCurve = _firstCurve; }
            }

            return true;
        }

        public bool Extend(Plane plane)
        {
            // The start line points outward from the first segment, so its To is the chain start.
            var startLine = new Line(_firstCurve.PointAtEnd, _firstCurve.PointAtStart);
            var endLine = new Line(_lastCurve.PointAtStart, _lastCurve.PointAtEnd);

            // The LinePlane result is ignored; a line parallel to the plane leaves the parameter
            // unusable.
            Intersection.LinePlane(startLine, plane, out var startT);
            Intersection.LinePlane(endLine, plane, out var endT);

            var startInterPoint = startLine.PointAt(startT);
            var endInterPoint = endLine.PointAt(endT);

            var startDistance = startInterPoint.DistanceTo(startLine.To);
            var endDistance = endInterPoint.DistanceTo(endLine.To);

            // Only the end nearer the plane is extended, and an end already on the plane returns
            // false.
            if (startDistance < endDistance)
            {
                if (startDistance < AbsoluteTolerance) { return false; }
                this[0] = _firstCurve = _firstCurve.Extend(CurveEnd.Start, CurveExtensionStyle.Smooth, startInterPoint);
            }
            else
            {
                if (endDistance < AbsoluteTolerance) { return false; }
                this[Count - 1] = _lastCurve = _lastCurve.Extend(CurveEnd.End, CurveExtensionStyle.Smooth, endInterPoint);
            }

            return true;
        }

        public void Extend(Point3d point)
        {
            var startDistance = point.DistanceTo(PointAtStart);
            var endDistance = point.DistanceTo(PointAtEnd);
            Curve c = null;
            CurveEnd ce = CurveEnd.None;
            double dist = double.NaN;

            // The nearer end is extended; ties go to the start.
            if (startDistance > endDistance)
            {
                c = LastCurve;
                ce = CurveEnd.End;
                dist = endDistance;
            }
            else { c = FirstCurve; ce = CurveEnd.Start; dist = startDistance; }

            if (dist < AbsoluteTolerance) { return; }

            // The lengthened line is written at the end it extends.
            if (c is LineCurve && Helpers.ExtendLineCurve(c as LineCurve, ce, point, AbsoluteTolerance, out var l))
            {
                if (l != null) SetCurve(ce == CurveEnd.End ? Count - 1 : 0, l);
                return;
            }
            else if (c is PolylineCurve)
            {
                var pl = c as PolylineCurve;
                // For a polyline only the end span decides whether the end vertex can be moved
                // onto the point.
                var line = (ce == CurveEnd.End) ? new LineCurve(pl.Point(pl.PointCount - 2), pl.Point(pl.PointCount - 1)):
                    new LineCurve(pl.Point(0), pl.Point(1));
                if (Helpers.ExtendLineCurve(line, ce, point, AbsoluteTolerance, out var l2))
                {
                    if (l2 != null)
                        pl.SetPoint((ce == CurveEnd.End) ? (pl.PointCount - 1) : 0, point);
                    return;
                }
            }

            // When the end segment cannot reach the point it is joined by a new straight line.
            if (ce == CurveEnd.End)
            {
                var ln = new LineCurve(c.PointAtEnd, point);
                Add(ln);
            }
            else
            {
                var ln = new LineCurve(point, c.PointAtStart);
                Insert(0, ln);
                _firstCurve = ln;
            }
        }

        /// <summary>
        /// Adds a curve to this poly curve. 
        /// </summary>
        /// <param name="pc">The curve to be added.</param>
        /// <param name="l">If the added curves are not connected, this parameter conatins the connecting line.</param>
        /// <returns>Whether the poly curve is immediately contiguous (i.e. a connecting line wasn't needed).</returns>
        public bool Add(Poly_Curve pc, out LineCurve l)
        {
            l = null;
            //if there are no lines yet, simply add this one
            if (_lastCurve == null)
            {
                // This goes through the list AddRange, so a stored pending point still gets its
                // bridging line.
                AddRange(pc);
                return true;
            }

            if (PointAtEnd.EpsilonEquals(pc.PointAtStart, AbsoluteTolerance))
            {
                AddRange(pc);
                return true;
            }

            // A chain ending at this end is flipped so it continues forward.
            if (PointAtEnd.EpsilonEquals(pc.PointAtEnd, AbsoluteTolerance))
            {
                AddRange(pc.Flip());
                return true;
            }

            l = new LineCurve(PointAtEnd, pc.PointAtStart);
            Add(l);
            AddRange(pc);

            return false;
        }
        // ---------------------------------------------------------------------- 
        /// <summary>
        /// Adds a curve to this poly curve. 
        /// </summary>
        /// <param name="pc">The curve to be added.</param>
        /// <param name="l">If the added curves are not connected, this parameter conatins the connecting line.</param>
        /// <returns>Whether the poly curve is immediately contiguous (i.e. a connecting line wasn't needed).</returns>
        public bool AddRange(Poly_Curve pc, out LineCurve l)
        {
            l = null;
            //if there are no lines yet, simply add this one
            if (_lastCurve == null)
            {
                AddRange(pc);
                return true;
            }

            // Unlike Add(Poly_Curve), a chain that touches only by its end is not flipped; a line
            // is bridged to its start.
            if (PointAtEnd.EpsilonEquals(pc.PointAtStart, AbsoluteTolerance))
            {
                AddRange(pc);
                return true;
            }

            l = new LineCurve(PointAtEnd, pc.PointAtStart);
            Add(l);
            AddRange(pc);

            return false;
        }
        // ----------------------------------------------------------------------
        public bool MakeClose(out LineCurve l)
        {
            //check if start and end coincide
            if (PointAtEnd.EpsilonEquals(PointAtStart, AbsoluteTolerance))
            {
                l = null;
                return false;
            }

            //make line
            l = new LineCurve(PointAtEnd, PointAtStart);

            Add(l);

            return true;
        }
        // ----------------------------------------------------------------------
        public Curve ToCurve()
        {
            // Only the first joined piece is kept, so a chain that splits into several pieces
            // loses the rest.
            Curve c = Curve.JoinCurves(this, AbsoluteTolerance)[0];
            // JoinCurves may flip the direction, so the result is turned back to start at this
            // chain's start.
            if (!c.PointAtStart.EpsilonEquals(this.PointAtStart, AbsoluteTolerance))
                c.Reverse();
            return c;
        }
        // ----------------------------------------------------------------------
        public Poly_Curve CopyAndMove(Vector3d translation)
        {
            Poly_Curve polyCurve = new Poly_Curve(AbsoluteTolerance);
            foreach (var curve in this)
            {
                var newCurve = curve.DuplicateCurve();
                newCurve.Translate(translation);
                polyCurve.Add(newCurve);
            }
            return polyCurve;
        }
        // ----------------------------------------------------------------------
        public void MoveTo(Point3d point)
        {
            // Moves every segment in place so the start lands on the point.
            var translation = point - PointAtStart;
            foreach (var curve in this) { curve.Translate(translation); }
        }
        // ----------------------------------------------------------------------
        public Poly_Curve CopyTo(Point3d point)
        {
            Poly_Curve polyCurve = new Poly_Curve(AbsoluteTolerance);
            Vector3d translation = point - PointAtStart;
            foreach (var curve in this)
            {
                var newCurve = curve.DuplicateCurve();
                newCurve.Translate(translation);
                polyCurve.Add(newCurve);
            }
            return polyCurve;
        }
        // ----------------------------------------------------------------------
        public static Brep CreateSurface(Poly_Curve rail, Poly_Curve shape, double joinTolerance, out Poly_Curve updatedShape)
        {
            Brep result = new Brep();
            updatedShape = new Poly_Curve(rail.AbsoluteTolerance);
            for (int i = 0; i < rail.Count; i++)
            {
                Curve railCurve = rail[i];
                // updatedShape holds the shape profile moved to the end of the current rail
                // segment; it seeds the next rail segment.
                updatedShape.Reset();

                for (int j = 0; j < shape.Count; j++)
                {
                    Curve shapeCurve = shape[j];

                    var c1 = railCurve.DuplicateCurve();
                    var c2 = shapeCurve.DuplicateCurve();

                    // Each rail piece moves along the profile segment and each profile segment
                    // moves along the rail, giving the four edges of one patch.
                    c1.Translate(shapeCurve.PointAtEnd - shapeCurve.PointAtStart);
                    c2.Translate(railCurve.PointAtEnd - railCurve.PointAtStart);

                    updatedShape.Add(c2);

                    var surface = Brep.CreateEdgeSurface(new[] { railCurve, c2, c1, shapeCurve });
                    result.Append(surface);

                    // The next profile segment starts from the moved rail piece so neighbouring
                    // patches share an edge.
                    railCurve = c1;
                }

                // A copy is taken because updatedShape is reset on the next rail step.
                shape = new Poly_Curve(updatedShape);
            }

            // The patches are only appended, so the shared edges are joined at the end.
            result.JoinNakedEdges(joinTolerance);

            return result;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Traces this Poly_Curve as a text that can be pasted later into code.
        /// </summary>
        /// <returns>String of this PolyCurve.</returns>
        public override string ToString()
        {
            // The output is C# source that rebuilds the chain as straight lines only; curved
            // segments lose their shape.
            string s = "List<Line> lines = new List<Line>();\r\n";
            s += "//Start Of Poly_Curve \r\n";
            foreach (var line in this)
            {
                if (line is PolylineCurve)
                    foreach (var l in line.DuplicateSegments())
                        s += string.Format("lines.Add(new Line(new Point3d({0}), new Point3d({1})));\r\n",
                            l.PointAtStart, l.PointAtEnd);
                else
                    s += string.Format("lines.Add(new Line(new Point3d({0}), new Point3d({1})));\r\n",
                        line.PointAtStart, line.PointAtEnd);
            }

            s += "//End Of Poly_Curve \r\n";
            s += "\r\nA= lines;";
            return s;
        }
        // ----------------------------------------------------------------------
        public Poly_Curve Fit(Point3d firstPoint, Point3d endPoint)
        {
            // The plane's normal is the chord from start to end, so scaling its z stretches the
            // chain only along that chord.
            Plane plane = new Plane(PointAtStart, PointAtEnd - PointAtStart);
            // Example: a chord of 10 fitted between points 25 apart gives scale 2.5. A closed
            // chain has a zero chord and divides by zero.
            double scale = endPoint.DistanceTo(firstPoint) / PointAtEnd.DistanceTo(PointAtStart);
            var sclT = Rhino.Geometry.Transform.Scale(plane, 1.0, 1.0, scale);
            var movT = Rhino.Geometry.Transform.Translation(firstPoint - PointAtStart);
            // Scaling is done before the move, about the current start.
            var fitT = Rhino.Geometry.Transform.Multiply(movT, sclT);
            var pc = new Poly_Curve(AbsoluteTolerance);
            foreach (var l in this)
            {
                var c = l.DuplicateCurve();
                c.Transform(fitT);
                pc.Add(c);
            }

            return pc;
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Trims this poly-curve by a plane.
        /// </summary>
        /// <param name="plane">Plane to trim this polycurve</param>
        /// <returns>Trimmed poly-curve by a plane</returns>
        public Poly_Curve TrimByPlane(Plane plane)
        {
            var curves = Helpers.Trim(ToCurve(), plane, AbsoluteTolerance);
            // When the trim gives nothing, this same instance is returned, not a copy.
            return curves != null ? Join(AbsoluteTolerance, curves) : this;
        }
        // ----------------------------------------------------------------------
        public Point3d RemoveFirst()
        {
            if(Count == 0) return Point3d.Unset;
            // Returns the removed segment's end, which is the new start of the chain.
            var pt = _firstCurve.PointAtEnd;
            RemoveAt(0);
            if (Count > 0) { _firstCurve = this[0]; return pt; }
            _firstCurve = null;
            return pt;
        }
        // ----------------------------------------------------------------------
        public Point3d RemoveLast()
        {
            if (Count == 0) return Point3d.Unset;
            // Returns the removed segment's start, the new end of the chain.
            var pt = _lastCurve.PointAtStart;
            RemoveAt(Count - 1);
            if (Count > 0) { _lastCurve = this[Count - 1]; return pt; }
            _lastCurve = null;
            return pt;
        }
    }
}
