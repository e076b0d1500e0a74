/*
 * Repeats one joint profile a whole number of times along its profile axis, with an optional extra
 * segment before and after it. The two Create factories choose the count and placement. One rounds
 * the free edge length to whole copies and centres the leftover. The other scales the profile so a
 * given number of copies fills the edge. ToPoly_Curve and GetGeometry store the per-copy step in
 * _unitDirection and _translation, and GetTerminationPlane and GetBreps reuse those fields, so one
 * of the first two must run before either of the others.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor
{
    public class ArrayJointProfile : IProfile
    {
        public Point3d Origin
        {
            get
            {
                return _baseProfile.Origin;
            }
        }
        /// <summary>
        /// Returns the base profile's negative cutter unchanged, whatever the count.
        /// </summary>
        public Plane Cutter
        {
            get
            {
                return _baseProfile.NegativeCutter;
            }
        }

        /// <summary>
        /// A segment set with Append takes precedence; with none set, the base profile's own last
        /// segment is reported, and FirstSegment below works the same way with Push.
        /// </summary>
        public JointProfileSegment LastSegment
        {
            get
            {
                if (_lastSegment == null)
                {
                    return _baseProfile.LastSegment;
                }
                else
                {
                    return _lastSegment;
                }
            }
        }
        public JointProfileSegment FirstSegment
        {
            get
            {
                if (_firstSegment == null)
                {
                    return _baseProfile.FirstSegment;
                }
                else
                {
                    return _firstSegment;
                }
            }
        }
        /// <summary>
        /// Sums the extra segments with count whole copies: a base length of 10, count 3 and a
        /// 2-long first segment with no last segment give 2 + 30 + 0 = 32.
        /// </summary>
        public double Length
        {
            get
            {
                return (_firstSegment != null ? _firstSegment.Length : 0) 
                     + (_baseProfile.Length*_count) + (_lastSegment != null ? _lastSegment.Length : 0);
            }
        }

        public double AbsoluteTolerance { get; set; }

        /// <summary>
        /// A segment height of 0 counts as mitered, which is what NullSegment reports; FirstSegment
        /// and LastSegment fall back to the base profile's ends when no extra segment is set, and
        /// otherwise the base profile decides.
        /// </summary>
        public bool HasMiteredSegment
        {
            get
            {
                if(FirstSegment.Height == 0)
                {
                    return true;
                }
                if(LastSegment.Height == 0)
                {
                    return true;
                }
                return _baseProfile.HasMiteredSegment;
            }
        }

        public Poly_Curve ToPoly_Curve()
        {
            var output = _baseProfile.ToPoly_Curve();
            if (_firstSegment != null)
            {
                // The first segment ends where the base profile starts, so it goes in front.
                output.Add(_firstSegment.BaseCurve, out _);
            }

            // The copies repeat the base profile alone, without the first segment.
            var baseCurve = _baseProfile.ToPoly_Curve().ToCurve();
            // Normalising the axis makes the step exactly the base profile's original length,
            // whatever the axis vector's magnitude; GetTerminationPlane and GetBreps later read
            // these two fields.
            _unitDirection = _baseProfile.ProfileAxis.Direction/_baseProfile.ProfileAxis.Direction.Length;
            _translation = _originalLength * _unitDirection;
            // Copy 0 is the base curve already in output, so copies start at i = 1; with count 3
            // and a step of 10 along X, the copies land at 10 and 20.
            for (int i = 1; i < _count; i++)
            {
                output.Append(Helpers.CopyAndMove(baseCurve, i * _translation), out var _);
            }

            if (_lastSegment != null)
            {
                // The last segment sits past all count copies plus the start offset: with count 3,
                // a step of 10 and a base starting at X = 2, the copies span 2 to 32, and the
                // segment moves by 32.
                output.Append(Helpers.CopyAndMove(_lastSegment.BaseCurve, (_count * _translation) + (_startOffset * _unitDirection)), out var _);
            }

            return output;
        }

        public Plane GetTerminationPlane(JointEnd jointEnd)
        {
            // The start plane comes from FirstSegment, which is either the pushed segment or the
            // base profile's first one, and it already sits at the array's start, so it is not
            // moved.
            if(jointEnd == JointEnd.Start)
            {
               return FirstSegment.GetTerminationPlane();
            }
            else
            {
                if(_lastSegment != null)
                {
                    // This uses the same offset the last segment gets in ToPoly_Curve and
                    // GetGeometry, so the plane matches the placed geometry; it reads _translation
                    // from an earlier call to one of them.
                    var plane = LastSegment.GetTerminationPlane();
                    var translation = (_count * _translation) + (_startOffset * _unitDirection);
                    plane.Translate(translation);
                    return plane;
                }
                else
                {
                    // Without an appended segment, the array ends at the last copy, count - 1
                    // steps past the base profile's own end plane.
                    var plane = _baseProfile.GetTerminationPlane(jointEnd);
                    var translation = (_count - 1) * _translation;
                    plane.Translate(translation);
                    return plane;
                }
            }
        }

        public IProfile Flip()
        {
            // The count and tolerance are kept. Each extra segment is cloned before flipping, so
            // this profile's segments are left as they are, and each returns to the same end
            // through Push or Append.
            var output = new ArrayJointProfile((JointProfile)_baseProfile.Flip(), _count, AbsoluteTolerance);

            if (_firstSegment != null)
            { 
                var fSeg = _firstSegment.Clone();
                fSeg.Flip();
                output.Push(fSeg);
            }

            if (_lastSegment != null)
            {
                var lastSeg = _lastSegment.Clone();
                lastSeg.Flip();
                output.Append(lastSeg);
            }

            return output;
        }

        public void TransformTo(Transform positiveTR, Transform negativeTR, Transform zeroTR, Plane cutter, double profileOffset, Messenger messages)
        {
            // bprofile joins the base profile with the extra segments so they are transformed
            // together; it is dropped afterwards, so any lasting change reaches this object only
            // through the segment instances it holds.
            if (_lastSegment != null || _firstSegment != null)
            {
                var bprofile = new JointProfile(_baseProfile);
                if (_firstSegment != null)
                {
                    bprofile.Push(_firstSegment);
                }

                if (_lastSegment != null)
                {
                    bprofile.Add(_lastSegment);
                }

                bprofile.TransformTo(positiveTR, negativeTR, zeroTR, cutter, profileOffset, messages);
            }
            _baseProfile.TransformTo(positiveTR, negativeTR, zeroTR, cutter, profileOffset, messages);
        }

        public List<Brep> GetGeometry(out Poly_Curve top, out Poly_Curve bottom, out List<Curve> intersectionCurves)
        {
            List<Brep> output = new List<Brep>();
            top = new Poly_Curve(AbsoluteTolerance);
            bottom = new Poly_Curve(AbsoluteTolerance);
            intersectionCurves = new List<Curve>();

            // A Zero-type segment, such as a NullSegment, is skipped here, and so is a null result
            // together with its curve.
            if (_firstSegment != null && _firstSegment.SegmentType != SegmentType.Zero)
            {
                var g = _firstSegment.GetGeometry(ref top, ref bottom, out var crv);
                if (g != null)
                {
                    output.Add(g);
                    intersectionCurves.Add(crv);
                }
            }
            _unitDirection = _baseProfile.ProfileAxis.Direction / _baseProfile.ProfileAxis.Direction.Length;
            _translation = _originalLength * _unitDirection;
            // The base geometry is computed once and duplicated for the other copies rather than
            // rebuilt.
            var g2 = _baseProfile.GetGeometry(out var top2, out var bottom2, out var intcrv2);
            output.AddRange(g2);
            if (top2.Count > 0) { top.Add(top2, out var line); }
            if (bottom2.Count > 0) { bottom.Add(bottom2, out var line2); }
            intersectionCurves.AddRange(intcrv2);

            // Breps and curves are duplicated from the originals and moved by i steps. top2 and
            // bottom2 are instead replaced by a copy moved one step each pass, so they also reach
            // i steps: at i = 2 every piece sits two steps from the base.
            for (int i = 1; i < _count; i++)
            {
                foreach (var brep in g2)
                {
                    var dup = brep.DuplicateBrep();
                    dup.Translate(i * _translation);
                    output.Add(dup);
                }

                if (top2.Count > 0)
                {
                    top2 = top2.CopyAndMove(_translation);
                    top.Add(top2, out var line);
                }

                if (bottom2.Count > 0)
                {
                    bottom2 = bottom2.CopyAndMove(_translation);
                    bottom.Add(bottom2, out var line);
                }

                foreach (var crv in intcrv2)
                {
                    var dup = crv.DuplicateCurve();
                    dup.Translate(i * _translation);
                    intersectionCurves.Add(dup);
                }
            }

            if (_lastSegment != null && _lastSegment.SegmentType != SegmentType.Zero)
            {
                // Same placement as in ToPoly_Curve. The segment's outlines are built in separate
                // Poly_Curves so they can be moved before joining the running top and bottom.
                var translation = (_translation * _count) + (_startOffset * _unitDirection);
                Poly_Curve top3 = new Poly_Curve(AbsoluteTolerance);
                Poly_Curve bottom3 = new Poly_Curve(AbsoluteTolerance);

                var g3 = _lastSegment.GetGeometry(ref top3, ref bottom3, out var crv3);
                if (g3 != null)
                {
                    if (top3.Count > 0)
                    { 
                        top3.Translate(translation); 
                        top.Add(top3, out var line); 
                    }

                    if (bottom3.Count > 0)
                    { 
                        bottom3.Translate(translation); 
                        bottom.Add(bottom3, out var line); 
                    }
                   
                    g3.Translate(translation);
                    output.Add(g3);
                    crv3.Translate(translation);
                    intersectionCurves.Add(crv3);
                }
            }

            return output;
        }

        public ArrayJointProfile(JointProfile baseProfile, int count, double absoluteTolerance)
        {
            // The chained assignment also writes the base profile's tolerance, so both hold one
            // value.
            AbsoluteTolerance = baseProfile.AbsoluteTolerance = absoluteTolerance;
            _count = count;
            _baseProfile = baseProfile;
            // Step length and start offset are read from the profile as passed in; _startOffset is
            // the X coordinate of its start point.
            _originalLength = baseProfile.Length;
            _startOffset = baseProfile.PointAtStart.X;
            // In the array each copy's last segment meets the next copy's first, and this call
            // links the base profile's last segment to its first.
            _baseProfile.LastSegment.Connect(_baseProfile.FirstSegment);
        }

        public static ArrayJointProfile Create(JointProfile baseProfile, double length, double startOffset, 
                                                        double endOffset, double absoluteTolerance)
        {
            var originalLength = baseProfile.Length;
            var newLength = length - startOffset - endOffset;
            // Fits whole copies to the free length and splits the leftover evenly between both
            // ends. With length 100, offsets 5 and 5 and base length 25, the free length is 90; 90
            // / 25 = 3.6 rounds to 4, and the remainder (90 - 100) / 2 = -5 puts the start at 0. A
            // free length under half the base length gives count 0, and exact halves round to even
            // (4.5 gives 4).
            var count = (int)Math.Round(newLength / originalLength, 0);
            var remainder = (newLength - (count * originalLength)) / 2;
            var newStartOffset = startOffset + remainder;
            return new ArrayJointProfile(baseProfile.CopyAndMove(newStartOffset), count, absoluteTolerance);
        }

        public static ArrayJointProfile Create(JointProfile baseProfile, double edgeLength, int number, 
                                                        double startOffset, double endOffset, double absoluteTolerance)
        {
            var originalLength = baseProfile.Length;
            // Scales so that number copies fill the free length exactly: edge 100, offsets 10 and
            // 10, 4 copies and base length 25 give 80 / 4 = 20, a factor of 0.8. The passed-in
            // profile is scaled in place before it is copied.
            var factor = ((edgeLength - startOffset - endOffset)  / number) / originalLength;
            baseProfile.Scale(factor);
            return new ArrayJointProfile(baseProfile.CopyAndMove(startOffset), number, absoluteTolerance);
        }

        /// <summary>
        /// Replaces any earlier appended segment; Push does the same at the front, so each end
        /// holds at most one extra segment.
        /// </summary>
        public void Append(JointProfileSegment segment)
        {
            _lastSegment = segment;
        }
        public void Push(JointProfileSegment segment)
        {
            _firstSegment = segment;
        }

        public IEnumerable<Brep> GetBreps(bool positive)
        {
            var breps = _baseProfile.GetBreps(positive);
            // When the base profile has no breps, this returns null rather than an empty sequence.
            if (!breps.Any())
            {
                return null;
            }

            var input = breps.ToArray();

            // Breps are laid out copy by copy: 2 base breps and count 3 give 6, and copy 2's
            // second brep lands at index 2 * 2 + 1 = 5. Copy 0 is moved by zero, and the step
            // comes from _translation, set by ToPoly_Curve or GetGeometry.
            var output = new Brep[input.Length * _count];

            for(int i = 0; i < _count; i++)
            {
                for(int j = 0;j < input.Length; j++)
                {
                    var translated = input[j].DuplicateBrep();
                    translated.Translate(i * _translation);
                    output[i * input.Length + j] = translated;
                }
            }

            return output;
        }

        public override string ToString()
        {
            return _baseProfile.ToString();
        }
        JointProfile _baseProfile;
        int _count;
        double _originalLength;
        double _startOffset;
        /// <summary>
        /// Step direction and step vector along the profile axis, written by ToPoly_Curve and
        /// GetGeometry.
        /// </summary>
        Vector3d _unitDirection;
        Vector3d _translation;
        /// <summary>
        /// Null means the base profile's own end segment is used instead.
        /// </summary>
        JointProfileSegment _lastSegment = null;
        JointProfileSegment _firstSegment = null;
    }
}
