/*
 * Cuts a joint edge into alternating fingers, one per layer of cross-section maps along the joint.
 * GenerateCrossSection must run first: it fixes the finger count and length and fills
 * CrossSectionMaps with keys from 0 up to a closing 1, each built layer rotating which part leads
 * the map. GetGeometry then walks those layers for one part, keeps the fingers lying between the
 * end planes, trims them near the end by part count, applies the gap, and builds breps plus top
 * and bottom outline curves. GetFittingSpace gives the directions in which one part may move
 * against another.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeNor.Simulation;

namespace BradeNor
{
    public class FingerJoint : Joint
    {
        // Fields
        // Spacing between fingers
        internal readonly double _spacing;
        // Number of fingers
        internal readonly int _fingerCount;
        // Length of each finger
        internal double _actualLength;
        /// <summary>
        /// When set with a coplanar leading path, GenerateCrossSection skips a layer whose leading
        /// path's IsCoplanar equals the key of the last coplanar path that led a layer, provided
        /// JoinCoplanarParts is also set.
        /// </summary>
        internal bool _keepConsistency;
        private List<Line> CornerLines;
        // Constructor

        public FingerJoint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, double angleTolerance, int fingerCount, double spacing, bool keepConsistency)
        : base(edgeIndex, config, gap, extension, joinCoplanarParts, angleTolerance)
        {
            // _spacing is only read when the finger count is 0, to derive the count from the joint
            // length.
            _spacing = spacing;
            _fingerCount = fingerCount;
            _keepConsistency = keepConsistency;

        }

        // Methods
        #region Methods
        public override Joint Create(int edgeIndex)
        {
            return new FingerJoint(edgeIndex, Config, Gap, Extension, JoinCoplanarParts, AngleTolerance, _fingerCount, _spacing, _keepConsistency);
        }

        public override GeometryBase[] GetGeoms() => null;

        /// <summary>
        /// GetGeometry requires the first kept finger's index to be a multiple of this value and
        /// uses it to trim fingers near the end.
        /// </summary>
        internal virtual int Frequency
        {
            get { return Parts.Count; }
        }

        /// <summary>
        /// These virtual factories let a derived joint supply its own maps and finger shapes; the
        /// manifold map is used for two parts and the non-manifold one otherwise, both only when
        /// there is at most one finger.
        /// </summary>
        internal virtual CrossSectionMap CreateManifoldBaseMap(ref Messenger messenger)
        {
            return CrossSectionFactory.CreateButtJointManifoldMap(ref messenger, Parts.Values.ToArray(), this, Config, JoinCoplanarParts, Gap, Extension, AngleTolerance);
        }

        internal virtual CrossSectionMap CreateNonManifoldBaseMap(ref Messenger messenger)
        {
            return CrossSectionFactory.CreateButtJointMap(ref messenger, Parts.Values.ToArray(), this, Config, JoinCoplanarParts, Gap, Extension, AngleTolerance);
        }

        internal virtual CrossSectionMap CreateBaseMap(Part[] parts)
        {
            return new ButtJointMap(parts, this, JoinCoplanarParts, Gap, Extension, true, false, AngleTolerance);
        }

        internal virtual CrossSectionMap CreateBaseMap(CrossSectionMap map)
        {
            return new ButtJointMap(map);
        }

        /// <summary>
        /// The finger length passed is _actualLength, which GenerateCrossSection sets only when
        /// there are two or more fingers.
        /// </summary>
        internal virtual FingerBase CreateFinger(CrossSectionPath path, Vector3d move, Vector3d otherFittingDirection, bool edgeValue)
        {
            return new BoxFinger(path, move, otherFittingDirection, _actualLength, edgeValue, PlanarityTolerance, AbsoluteTolerance);
        }

        internal override void GenerateCrossSection(ref Messenger messenger)
        {
            // With no fixed count, the count is the joint length over the spacing, truncated:
            // length 100 and spacing 30 give 3 fingers.
            int fingerCount = _fingerCount == 0 ? (int)(Length / _spacing) : _fingerCount;

            // With at most one finger, a single plain butt map at key 0 replaces the layers, and
            // GetGeometry then builds the part without fingers.
            if (fingerCount <= 1)
            {
                if (Parts.Count == 2)
                {
                    CrossSectionMaps.Add(0f, CreateManifoldBaseMap(ref messenger));
                }
                else
                {
                    CrossSectionMaps.Add(0f, CreateNonManifoldBaseMap(ref messenger));
                }
                return;
            }
            _actualLength = Length / fingerCount;
            double layIndex = 0;
            var parts = Parts.Values.ToArray();
            var map = CreateBaseMap(parts);
            // Part keys in the map's path order; the rotation below indexes into them.
            var partIndices = map.PathArray.Select(p => p.Key).ToArray();
            bool firstConfig = true;
            int coplanarIndex = -2;

            // One layer per part at most, and no more layers than fingers, so with more parts than
            // fingers the keys stay below the closing 1.
            for (int k = 0; k < parts.Length && CrossSectionMaps.Count < fingerCount; k++)
            {
                // Rotates the part order by k from the configured start: with three parts, Config
                // 0 and k 1, the order is the second, third, then first key, so each layer is led
                // by a different part.
                map.Config = Enumerable.Range(0, parts.Length).Select(c => partIndices[(c + Config + k) % parts.Length]).ToArray();
                CrossSectionPath path = (CrossSectionPath)map.GetPathByKey(map.Config[0]);
                if (_keepConsistency && path.IsCoplanar > -1)
                {
                    if (JoinCoplanarParts && path.IsCoplanar == coplanarIndex)
                        continue;
                    coplanarIndex = path.Key;
                }
                map.Build(ref messenger);
                map.AfterBuild(ref messenger);

                // On the first built layer that has a false edge, only the two paths on that edge
                // keep CanJoin in this layer's map; every other path there is barred from joining.
                if (firstConfig && JoinCoplanarParts && map.Edges.Any(e => !e.Value))
                {
                    var otherEdgePaths = map.GetPathByEdge(map.Edges.First(e => !e.Value)).ToArray();
                    firstConfig = false;
                    foreach (CrossSectionPath otherPath in map.PathArray)
                    {
                        if (otherPath.Key != otherEdgePaths[0].Key && otherPath.Key != otherEdgePaths[1].Key)
                            otherPath.CanJoin = false;
                    }
                }

                // Layer keys step by 1/fingerCount, so the k-th added layer sits at k/fingerCount
                // along the joint.
                CrossSectionMaps.Add((float)layIndex, map);
                layIndex += 1d / fingerCount;
                map = CreateBaseMap(map);
            }

            int index = 0;
            var tempMaps = CrossSectionMaps.Values.ToArray();

            // Layers still missing repeat the built ones in cycle: with two parts and four
            // fingers, keys 0 and 0.25 are built, then 0.5 and 0.75 reuse the first and second
            // maps.
            for (int i = tempMaps.Count(); i < fingerCount; i++)
            {
                CrossSectionMaps.Add((float)layIndex, tempMaps[index]);
                layIndex += 1d / fingerCount;
                index++;
                if (index == tempMaps.Count())
                    index = 0;
                map = CreateBaseMap(map);
            }

            // The closing key 1 reuses the last map, adding one map beyond the fingerCount layers.
            CrossSectionMaps.Add(1f, CrossSectionMaps.Values.Last());
        }

        internal override IEnumerable<Brep> GetGeometry(VertexSolver startSolver, VertexSolver endSolver, out Curve top, out Curve bottom, ref Messenger messenger)
        {
            if (this.IsOpen())
            {
                return GetOpenJointBreps(startSolver, endSolver, PlanarityTolerance, out top, out bottom);
            }
            int partIndex = startSolver.PartIndex;
            int max = CrossSectionMaps.Count - 1;
            var breps = new List<Brep>();
            var path = (CrossSectionPath)GetCrossSectionMap(JointEnd.Start).GetPathByKey(partIndex);
            // Two maps or fewer means the single-map case from GenerateCrossSection, so the part
            // is built straight from its path between the solvers' planes.
            if (max <= 1)
            {
                breps.AddRange(path.GetBreps(startSolver.OutgoingPlane, endSolver.IncomingPlane, out LineCurve startCurve, out LineCurve endCurve));
                top = startCurve;
                bottom = endCurve;
                return breps;
            }
            var fingers = new List<FingerBase>();
            // Each finger spans _actualLength along JointDirection; finger i is centred (2i+1)/2
            // of that vector from StartPoint, so with length 10 the centres sit at 5, 15, 25.
            var vector = _actualLength * JointDirection;
            int fingerIndex = 0;
            Vector3d move = Vector3d.Zero;
            FingerBase prevBoxFinger = null;
            int lastIndex = -1;
            int firstIndex = -1;
            foreach (var item in this.CrossSectionMaps)
            {
                var xSecMap = item.Value;
                path = (CrossSectionPath)(xSecMap.GetPathByKey(partIndex));
                var edgeValue = xSecMap.GetEdgesByPath(path).First().Value;
                move = (2 * fingerIndex + 1) * vector / 2;
                Vector3d otherBoxFingerDirection = Vector3d.Zero;
                var otherPath = (CrossSectionPath)(xSecMap.GetPathByKey(xSecMap.Config[0]));
                // The direction the finger fits against comes from the previous kept finger when
                // this part, or a part coplanar with it, leads the layer; otherwise it comes from
                // the leading path.
                if (xSecMap.Config[0] == path.Key && prevBoxFinger != null)
                {
                    otherBoxFingerDirection = prevBoxFinger.FittingDirection;
                }
                else if (otherPath.IsCoplanarWith(path) && prevBoxFinger != null)
                {
                    otherBoxFingerDirection = prevBoxFinger.FittingDirection;
                }
                else
                {
                    otherBoxFingerDirection = otherPath.FittingDirection;
                }

                var boxFinger = CreateFinger(path, move, otherBoxFingerDirection, edgeValue);
                var fingerCenter = StartPoint + move;
                // Fingers are only kept when they lie between the start and end planes, so fingers
                // cut off at the ends are dropped; a finger starting on the end plane stays as the
                // last (of no length), so the step to the end's layer is built.
                if (StartPlane.DistanceTo(fingerCenter + vector / 2) > 0
                    && EndPlane.DistanceTo(fingerCenter - 3 * vector / 2) > -AbsoluteTolerance)
                {
                    if (!fingers.Any())
                    {
                        // The first kept finger must fall on an index that is a multiple of
                        // Frequency; earlier candidates inside the planes are dropped until one
                        // does.
                        if (fingerIndex % Frequency == 0)
                        {
                            fingers.Add(boxFinger);
                            prevBoxFinger = boxFinger;
                            lastIndex = firstIndex = fingerIndex;
                        }
                    }
                    else
                    {
                        fingers.Add(boxFinger);
                        prevBoxFinger = boxFinger;
                        lastIndex = fingerIndex;
                    }
                }
                fingerIndex++;
            }
            if (fingers.Count <= 1)
            {
                messenger.Add(string.Format("The spacing of finger joint is too large at joint {0}", EdgeIndex), WarningLevel.Warning);
                breps.AddRange(path.GetBreps(startSolver.OutgoingPlane, endSolver.IncomingPlane, out LineCurve startCurve, out LineCurve endCurve));
                top = startCurve;
                bottom = endCurve;
                return breps;
            }
            // fingerIndex now equals the number of layers, so this counts layers after the last
            // kept finger modulo Frequency: with two parts, six layers and last index 4 it is 1,
            // and since 4 − 1 = 3 exceeds firstIndex 0 + 1, the one finger just before the last is
            // removed.
            int remainNumber = (fingerIndex - 1 - lastIndex) % Frequency;

            if (remainNumber != 0)
            {
                // Fingers are trimmed from the end only while a last finger stays after the first
                // one (the two are built apart); otherwise the joint falls back to a plain butt
                // joint with a warning.
                if (lastIndex + (remainNumber - Frequency) > firstIndex + 1)
                {
                    int addNumber = Frequency - remainNumber;
                    fingers.RemoveRange(fingers.Count - 1 - addNumber, addNumber);
                }
                else
                {
                    messenger.Add(string.Format("The spacing of finger joint is too large at joint {0}", EdgeIndex), WarningLevel.Warning);
                    breps.AddRange(path.GetBreps(startSolver.OutgoingPlane, endSolver.IncomingPlane, out LineCurve startCurve, out LineCurve endCurve));
                    top = startCurve;
                    bottom = endCurve;
                    return breps;
                }
            }

            var polyTop = new Poly_Curve(AbsoluteTolerance);
            var polyBottom = new Poly_Curve(AbsoluteTolerance);
            #region -joint gap
            // Each finger is offset by Gap relative to its predecessor, the first against none, so
            // the list order matters.
            if (Gap > 0)
            {
                fingers[0].Offset(null, Gap);
                for (int i = 1; i < fingers.Count; i++)
                {
                    fingers[i].Offset(fingers[i - 1], Gap);
                }
            }
            #endregion

            // The first finger closes against the plane at this part's joint end and the
            // second-to-last against the other end's plane; those between are each built against
            // their successor, all adding to the shared top and bottom polycurves.
            var firstPlane = (jointEnds[partIndex] == JointEnd.Start) ? startSolver.OutgoingPlane : endSolver.IncomingPlane;
            breps.AddRange(fingers[0].BuildGeometry(firstPlane, fingers[1], ref polyTop, ref polyBottom));
            for (int i = 1; i < fingers.Count - 2; i++)
            {
                breps.AddRange(fingers[i].BuildGeometry(fingers[i + 1], ref polyTop, ref polyBottom));
            }
            var lastPlane = jointEnds[partIndex] == JointEnd.End ? startSolver.OutgoingPlane : endSolver.IncomingPlane;
            breps.AddRange(fingers[fingers.Count - 2].BuildGeometry(lastPlane, ref polyTop, ref polyBottom));

            top = polyTop.ToCurve();
            bottom = polyBottom.ToCurve();

            // Breps are flipped when the joint's first vertex is the end solver's vertex.
            if(VertexIndices[0] == endSolver.VertexIndex)
            {
                foreach (var item in breps)
                {
                    item.Flip();
                }
            }


            return breps;
        }

        public override IFittingSpace GetFittingSpace(int movingIndex, int fixedIndex)
        {
            IFittingSpace fittingSpace = new FittingSpace();
            var crossSectionMap = GetCrossSectionMap(JointEnd.Start);
            var path1 = (CrossSectionPath)crossSectionMap.GetPathByKey(movingIndex);
            var path2 = (CrossSectionPath)crossSectionMap.GetPathByKey(fixedIndex);
            var axis1 = path1.Axis;
            var axis2 = path2.Axis;
            var part1 = Parts[movingIndex];
            var part2 = Parts[fixedIndex];
            // For the fixed part, its top normal is added if it points along the moving part's
            // axis, else its bottom normal; for the moving part, its top normal if it points
            // against the fixed part's axis, else its bottom normal.
            if (part2.TopPlane.Normal * axis1 > 0)
            {
                fittingSpace = fittingSpace.Add(part2.TopPlane.Normal);
            }
            else
            {
                fittingSpace = fittingSpace.Add(part2.BottomPlane.Normal);
            }

            if (part1.TopPlane.Normal * axis2 < 0)
            {
                fittingSpace = fittingSpace.Add(part1.TopPlane.Normal);
            }
            else
            {
                fittingSpace = fittingSpace.Add(part1.BottomPlane.Normal);
            }

            // A unit-length finger on the fixed path with no move is built only to read its base
            // plane, whose normal is added in both directions; it uses the fixed part's fitting
            // direction unless that is zero.
            var otherDirection = !part2.FittingDirection.IsZero ? part2.FittingDirection : part1.FittingDirection;
            var finger = new BoxFinger(path2, Vector3d.Zero, otherDirection, 1, true,
                PlanarityTolerance, AbsoluteTolerance);
            var fingerNormal = finger.basePlane.Normal;
            fittingSpace = fittingSpace.Add(fingerNormal);
            fittingSpace = fittingSpace.Add(-1.0 * fingerNormal);

            return fittingSpace;
        }
        #endregion
    }

}
