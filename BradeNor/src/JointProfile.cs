/*
 * Builds a joint profile as an ordered chain of segments, each linked to its neighbours, and turns
 * it into cutting geometry. Segments enter through Add, Push, Append or the indexer, and each of
 * these keeps the neighbour links and the shared tolerance in step. TransformTo places every
 * segment in the joint's frame in several passes, and each pass covers all segments before the
 * next one starts. GetGeometry and GetBreps then read the placed segments back as Breps and
 * curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace BradeNor
{
    // this is the joint main class for following notches
    // the profile are built with segments in a Linked list manner
    public class JointProfile : List<JointProfileSegment>, IProfile
    {
        /// <summary>
        /// Set only by the constructors. Flip passes the current Length here instead of this value.
        /// </summary>
        private double Height;
        /// <summary>
        /// Both are Rhino Line structs, so each holds its own copy of the start line and can be
        /// transformed on its own.
        /// </summary>
        private Line NegativeLine, BottomLineOfMitered;
        internal Line ProfileAxis;
        internal Plane NegativeCutter;

        /// <summary>
        /// The tail segment that the next Add links onto. Push leaves it unchanged, because
        /// inserting at the front does not move the tail.
        /// </summary>
        private JointProfileSegment previous;

        #region constructors
        /// <summary>
        /// The tolerance is set while the list is still empty, so only the backing field changes.
        /// Both guide lines start one unit up Y and run one unit along X.
        /// </summary>
        public JointProfile(double height, double tolerance)
        {
            this.AbsoluteTolerance = tolerance;
            this.Height = height;
            this.BottomLineOfMitered = this.NegativeLine = new Line(new Point3d(0, 1, 0), new Vector3d(1, 0, 0));
            ProfileAxis = new Line(new Point3d(0, 0, 0), new Vector3d(1, 0, 0));
        }
        /// <summary>
        /// Each cloned segment goes through the linking Add, so the copy builds its own chain
        /// instead of pointing into the other profile's segments.
        /// </summary>
        public JointProfile(JointProfile other) {
            this.AbsoluteTolerance = other.AbsoluteTolerance;
            this.Height = other.Height;
            this.BottomLineOfMitered = other.BottomLineOfMitered;
            this.NegativeLine = other.NegativeLine;
            this.ProfileAxis = other.ProfileAxis;
            foreach (var item in other) {
                this.Add(item.Clone());
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Like the other end accessors, this throws on an empty profile.
        /// </summary>
        public Point3d PointAtStart => this[0].StartPointOnAxis;
        public Point3d PointAtEnd => this[Count - 1].EndPointOnAxis;

        public JointProfileSegment FirstSegment => this[0];
        public JointProfileSegment LastSegment => this[Count - 1];

        public Point3d Origin => ProfileAxis.From;
        public Plane Cutter => NegativeCutter;

        /// <summary>
        /// Straight-line distance between the outer end points, not the sum of segment lengths.
        /// Append uses it as the shift for a new segment.
        /// </summary>
        public double Length => FirstSegment.StartPoint.DistanceTo(LastSegment.EndPoint);
        #endregion

        public Poly_Curve ToPoly_Curve() {
            var polyCurve = new Poly_Curve(AbsoluteTolerance);
            foreach (var item in this) {
                polyCurve.Add(item.BaseCurve);
            }
            return polyCurve;
        }
        public Plane GetTerminationPlane(JointEnd jointEnd) {
            switch (jointEnd) {
                case JointEnd.Start: return this[0].GetTerminationPlane();
                default: return this[Count - 1].GetTerminationPlane();
            }
        }
        /// <summary>
        /// The order of the segments is kept; only each cloned segment is flipped.
        /// </summary>
        public IProfile Flip() {
            var copy = new JointProfile(Length, AbsoluteTolerance);
            foreach (var item in this) {
                var seg = item.Clone();
                seg.Flip();
                copy.Add(seg);
            }
            return copy;
        }
        /// <summary>
        /// The Y axis of negativeTR sets the offset direction. A zero-length axis is left as it is,
        /// and that case later turns negative segments into null segments.
        /// </summary>
        public void TransformTo(Transform positiveTR, Transform negativeTR,Transform zeroTR, Plane cutter, double profileOffset, Messenger messages) {
            NegativeCutter = cutter;
            var yAxis = Helpers.Y_Axis(negativeTR);
            if (yAxis.Length > AbsoluteTolerance) yAxis.Unitize();
            // move extra guide line for thickness
            NegativeLine.Transform(Transform.Translation(profileOffset * yAxis) * negativeTR);
            // move befor miter guide line
            BottomLineOfMitered.Transform(zeroTR);
            //move profile Axis
            ProfileAxis.Transform(negativeTR);
            // this is the main part of the operation on profile
            // wich applay rotation and movmenet in the local coordinates
            // to bondary lines of every single segment of profile
            // this is the reason we need a temp global plane to transform in
            // else all tranfomation is local, this will work vice versa

            var flippedCutter = Helpers.GetFliped(cutter);
            // A for loop is used instead of foreach because a segment may be replaced in the list
            // during the loop.
            for (int i = 0; i < Count; i++) {
                var item = this[i];
                // Line is a struct, so each segment gets its own copy of the transformed guide
                // line.
                item.BottomLineOfMitered = BottomLineOfMitered;
                if (item.SegmentType == SegmentType.Positive) {
                    item.Cutter = flippedCutter;
                    // Positive segments take positiveTR first and use the flipped cutter. Negative
                    // segments below use the same two transforms in reverse order.
                    item.Transfrom(positiveTR, negativeTR);
                }
                else if (item.SegmentType == SegmentType.Negative) {
                    if (yAxis.Length <= AbsoluteTolerance) {
                        // The replacement keeps the old neighbour references and is moved to the
                        // old start X, so it takes up the same stretch of axis.
                        var nullSegment = new NullSegment(item.Length) { PreviousSegment = item.PreviousSegment, NextSegment = item.NextSegment };
                        nullSegment.Move(item.StartPointOnAxis.X);
                        // Assigning through the indexer relinks the neighbours to the replacement,
                        // so the chain no longer reaches the removed segment.
                        item = this[i] = nullSegment;
                        item.Transfrom(zeroTR, zeroTR);
                    }
                    else {
                        item.Cutter = cutter;
                        item.Transfrom(negativeTR, positiveTR);
                    }
                }
                else 
                    item.Transfrom(zeroTR, zeroTR);
            }
            // Every base curve is rebuilt before any offsetting, so the offset pass works on
            // curves that are already placed.
            foreach (var item in this)
                item.ReBuildBaseCurve();
 
            // applay thickness
            if (Math.Abs(profileOffset) > AbsoluteTolerance)
            {
                foreach (var item in this)
                {
                    // Every segment's rail limit moves by the offset along its opposite plane's Y
                    // axis, but only negative segments are offset and trimmed against the axis.
                    item.RailLimit.Transform(Transform.Translation(profileOffset * item._oppositePlane.YAxis));
                    if (item.SegmentType == SegmentType.Negative)
                        item.OffsetAndTrim(profileOffset, ProfileAxis);
                }
            }

            // Positive segments are fitted right after their rebuild. Rails are generated in a
            // separate pass once every segment has been rebuilt.
            foreach (var item in this) {
                item.ReBuildSegment(messages);
                if (item.SegmentType == SegmentType.Positive) item.Fit();
            }

            foreach (var item in this)  item.GenerateRails();
            
        }
        /// <summary>
        /// top and bottom are passed by ref so that each segment adds its edges to the same two
        /// poly-curves.
        /// </summary>
        public List<Brep> GetGeometry(out Poly_Curve top,out Poly_Curve bottom, out List<Curve> curves) {
            var result = new List<Brep>();
            top = new Poly_Curve(AbsoluteTolerance);
            bottom = new Poly_Curve(AbsoluteTolerance);
            curves = new List<Curve>();
            foreach (var segment in this) {
                if (segment.SegmentType==SegmentType.Zero) {
                    continue;
                }
                var geometry = segment.GetGeometry(ref top,ref bottom, out Curve c);
                // A curve is added only when its Brep is kept, so curves[i] matches result[i].
                if (geometry != null)
                {
                    result.Add(geometry);
                    curves.Add(c);
                }
                    
            }
            return result;
        }

        #region List<T> implementation adding proper connections
        /// <summary>
        /// This hides List.Add, so a call made through a List&lt;JointProfileSegment&gt; reference
        /// skips the linking and the tolerance assignment.
        /// </summary>
        public new void Add(JointProfileSegment segment) {
            segment.AbsoluteTolerance = AbsoluteTolerance;
            if (previous != null) previous.Connect(segment);
            previous = segment;
            base.Add(segment);
        }
        /// <summary>
        /// The new segment is linked to the old first segment and inserted at index 0.
        /// </summary>
        public void Push(JointProfileSegment segment) {
            segment.AbsoluteTolerance = AbsoluteTolerance;
            // its the first
            if (Count == 0) {
                Add(segment);
                return;
            }
            segment.Connect(this[0]);
            this.Insert(0, segment);
        }
        //Add and auto connect and shifting
        public void Append(JointProfileSegment segment) {
            segment.AbsoluteTolerance = AbsoluteTolerance;
            // add it and set counter
            if (previous == null) {
                // The first segment goes straight into the list with no shift, since there is
                // nothing to link it to yet.
                base.Add(segment);
                previous = segment;
                return;
            }
            // shift it and set counter
            segment.Move(Length);
            Add(segment);
        }
        #endregion

        #region proprtys
        /// <summary>
        /// Projects the first segment's start onto the unbounded axis line (false turns off
        /// clamping), so the point can lie outside the axis segment.
        /// </summary>
        internal Point3d FirstPoint => ProfileAxis.ClosestPoint(this[0].StartPoint, false);
        internal Point3d EndPoint => ProfileAxis.ClosestPoint(this[Count-1].EndPoint, false);
        public double AbsoluteTolerance {
            get => _absoluteTolerance;
            // The new tolerance is pushed to every current segment, and Add, Push and Append set
            // it on each segment added later.
            set {
                _absoluteTolerance = value;
                foreach (var item in this) {
                    item.AbsoluteTolerance = value;
                }
            }
        }
        private double _absoluteTolerance;

        /// <summary>
        /// Uses exact comparison, so only a height of exactly zero counts as mitered.
        /// </summary>
        public bool HasMiteredSegment => this.Any(seg => seg.Height == 0);

        #endregion
        public new JointProfileSegment this[int index] {
            // set plays important role 
            // becouse it reset pre and next section of every segment
            get => base[index];
            set {
                // Links the left neighbour to the new value and the new value to the right
                // neighbour before storing it. The ends skip the missing side.
                if (index > 0) base[index - 1].Connect(value);
                if (index < Count - 1) value.Connect(base[index + 1]);
                base[index] = value;
            }
        }

        // create another profle with all transform inside by using this as entity
        public JointProfile CopyAndMove(double shift) {
            // The copy gets fresh guide lines and axis from the constructor; only the segments are
            // shifted along X.
            var tran = Transform.Translation(shift, 0, 0);
            var copy = new JointProfile(Height, AbsoluteTolerance);
            foreach (var item in this) {
                var seg = item.Clone();
                seg.Transfrom(tran, tran);
                copy.Add(seg);
            }
            return copy;
        }
        // move entait by using move method of sections
        public void Move(double shift) {
            foreach (var item in this) {
                item.Move(shift);
            }
        }
        internal void Scale(double amount) {
            // main transformagin is inside the segment
            var tran = Transform.Scale(Plane.WorldXY, amount, 1, 1);
            foreach (var item in this) {
                // segment doesnt know anythign about other segments
                // so the same transform is applied to each of them
                item.Transfrom(tran, tran);
            }
        }
        public override string ToString() {
            // Produces script text that declares a line list, adds each segment's line statements,
            // and assigns the list to A.
            return "List<Line> lines = new List<Line>();\r\n"
                + string.Join("\r\n", this.Select(s => s.AsString()))
                + "\r\nA= lines;";
        }

        public IEnumerable<Brep> GetBreps(bool positive) {
            // The query runs lazily, so the change of segment type happens only while the result
            // is being enumerated.
            return this.Where(s => s.SegmentType == SegmentType.Negative).Select(s => {
                // Each negative segment is switched to Zero for the geometry call and then set
                // back to Negative.
                s.SegmentType = SegmentType.Zero;
                var brep = s.GetGeometry(out Curve c, positive);
                s.SegmentType = SegmentType.Negative;
                return brep;
            });
        }
    }
}
