/*
 * Splits a joint edge into fingers that alternate between a butt-joint cross-section and a
 * lap-joint cross-section cut to a given depth, keyed by their position along the edge from 0 to
 * 1. GenerateCrossSection fixes the finger count and stores the butt map's configuration.
 * CreateFinger then reads that configuration to give each finger a positive or negative gap.
 * GetFittingSpace uses the start cross-section map to collect the directions for fitting one part
 * against another.
 */
using BradeNor.Simulation;
using Rhino.Geometry;
using System.Linq;

namespace BradeNor
{
    public class BlindFingerJoint : FingerJoint
    {
        internal override int Frequency => 2;

        public BlindFingerJoint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, double angleTolerance, 
                                    double spacing, double depth, bool reverse) : 
            base(edgeIndex, config, gap, extension, joinCoplanarParts, angleTolerance, 0, spacing, true)
        {
            _depth = depth;
            _reverse = reverse;
        }

        public override Joint Create(int edgeIndex)
        {
            return new BlindFingerJoint(edgeIndex, Config, Gap, Extension, JoinCoplanarParts, AngleTolerance, _spacing, _depth, _reverse);
        }

        internal override FingerBase CreateFinger(CrossSectionPath path, Vector3d move, 
                                            Vector3d otherFittingDirection, bool edgeValue)
        {
            var output = new GenericFinger(path, move, otherFittingDirection,_actualLength, edgeValue, 
                                    PlanarityTolerance, AbsoluteTolerance);

            // The configuration's first part gets a positive gap, and so does a non-edge path
            // whose IsCoplanar value equals that part; every other path gets the negated gap.
            if(path.Key == _config[0])
            {
                output._gap = Gap;
            }
            else if (!edgeValue && path.IsCoplanar == _config[0])
            {
                output._gap = Gap;
            }
            else
            {
                output._gap = -Gap;
            }

            return output;
        }

        internal override void GenerateCrossSection(ref Messenger messenger)
        {
            // Truncating division: Length 100 with spacing 30 gives 3 fingers, and an edge shorter
            // than two spacings gives at most 1.
            var fingerCount = (int)(Length / _spacing);


            // With one finger or none, a single base map at key 0 covers the edge, manifold when
            // exactly two parts meet; _config stays unassigned on this path.
            if (fingerCount <= 1)
            {
                if(Parts.Count == 2)
                {
                    CrossSectionMaps.Add(0f, CreateManifoldBaseMap(ref messenger));
                }
                else
                {
                   CrossSectionMaps.Add(0f, CreateNonManifoldBaseMap(ref messenger));
                }
                return;
            }
            else
            {
                // Fingers share the edge evenly, so 100 / 3 gives about 33.33 each rather than the
                // spacing of 30.
                _actualLength = Length / fingerCount;

                var t = 0.0;

                var parts = Parts.Values.ToArray();

                var buttMap = CrossSectionFactory.CreateButtJointMap(ref messenger, parts, this, Config, JoinCoplanarParts, 0,
                                          Extension, AngleTolerance);

                // CreateFinger indexes this array, so it must be assigned before fingers are
                // created.
                _config = buttMap.Config;

                if (JoinCoplanarParts)
                {
                    // When a false edge exists, only the paths at index 0 and 1 of the first false
                    // edge keep CanJoin, which needs that edge to have at least two paths.
                    if (buttMap.FalseEdges.Any())
                    {
                        var falseEdge = buttMap.Edges.First(e => e.Value == false);
                        var paths = buttMap.GetPathByEdge(falseEdge).ToArray();
                        foreach (CrossSectionPath pa in buttMap.PathArray)
                        {
                            if (pa.Key != paths[0].Key && pa.Key != paths[1].Key)
                            {
                                pa.CanJoin = false;
                            }
                        }
                    }
                }

                var lapMap = CrossSectionFactory.CreateLapJointMap(ref messenger, parts, this, Config, JoinCoplanarParts, Gap,
                                          Extension, _depth, AngleTolerance);

                for (int i = 0; i < fingerCount; i++)
                {

                    // != binds tighter than ^, so odd positions get the butt map and even ones the
                    // lap map, and _reverse swaps them: with 3 fingers, key 0 is lap, 1/3 is butt
                    // and 2/3 is lap.
                    if (i % 2 != 0 ^ _reverse)
                    {
                        CrossSectionMaps.Add((float)t, buttMap);
                    }
                    else
                    {

                        CrossSectionMaps.Add((float)t, lapMap);
                    }
                    t = t + (1.0 / fingerCount);
                }
                // A closing key at 1 repeats the last map, so the keys span 0 to 1; with 3 fingers
                // that entry is the lap map again.
                CrossSectionMaps.Add(1, CrossSectionMaps.Values.Last());
            }
        }

        public override IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
        {
            IFittingSpace output = new FittingSpace();

            var map = GetCrossSectionMap(JointEnd.Start);

            var ax1 = ((CrossSectionPath)(map.GetPathByKey(movingpart))).Axis;

            var ax2 = ((CrossSectionPath)(map.GetPathByKey(fixedPart))).Axis;

            // If the fixed part is the configuration's first part, the code adds the fixed part's
            // face normal that points along the moving axis, plus the fixed axis reversed.
            // Otherwise it adds the moving axis and the moving part's face normal that points
            // against the fixed axis.
            if (map.Config[0] == fixedPart)
            {
                if (Parts[fixedPart].TopPlane.Normal * ax1 > 0)
                {
                    output = output.Add(Parts[fixedPart].TopPlane.Normal);
                }
                else
                {
                    output = output.Add(Parts[fixedPart].BottomPlane.Normal);
                }
                output = output.Add(-ax2);
            }
            else
            {
                output = output.Add(ax1);
                if(Parts[movingpart].TopPlane.Normal * ax2 < 0)
                {
                    output = output.Add(Parts[movingpart].TopPlane.Normal);
                }
                else
                {
                    output = output.Add(Parts[movingpart].BottomPlane.Normal);
                }
            }

            // Sideways directions are added as opposite pairs. The pair is the cross product of
            // both fitting directions, or of the fixed direction and the moving axis when the
            // moving part has none, or else the cross-section plane's normal.
            if (!Parts[fixedPart].FittingDirection.IsZero)
            {
                if (!Parts[movingpart].FittingDirection.IsZero)
                {
                    var fit = Vector3d.CrossProduct(Parts[fixedPart].FittingDirection, Parts[movingpart].FittingDirection);
                    output = output.Add(fit);
                    output = output.Add(-1 * fit);
                }
                else
                {
                    var fit = Vector3d.CrossProduct(Parts[fixedPart].FittingDirection, ax1);
                    output = output.Add(fit);
                    output = output.Add(-1 * fit);
                }
            }
            else
            {
                output = output.Add(map.CrossSectionPlane.Normal);
                output = output.Add(-1 * map.CrossSectionPlane.Normal);
            }
            return output;
        }
        
        /// <summary>
        /// Lap depth passed to CreateLapJointMap.
        /// </summary>
        double _depth;
        bool _reverse;
        int[] _config;
    }
}
