/*
 * Builds a waffle joint as a series of butt-joint cross-sections along the edge, one per chunk of
 * length. The part order rotates between chunks so that parts take turns. Parts with parallel axes
 * are grouped into pairs that sit next to each other in every order. With too few parts the joint
 * falls back to a single manifold or non-manifold base map and adds a warning. The fitting space
 * compares the positions of the moving and fixed parts in the start map to pick a direction along
 * the joint axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GraphData;
using Rhino;

using BradeNor.Simulation;

namespace BradeNor
{
    public class WaffleJoint : FingerJoint
    {
        /// <summary>
        /// Maps the first path key of each parallel pair to its later partner, so both parts take
        /// consecutive places in a configuration. It stays empty when the joint falls back to a
        /// single plain map.
        /// </summary>
        private Dictionary<int, int> parallelParts = new Dictionary<int, int>();
        public WaffleJoint(int edgeIndex, int config, double gap) :
            base(edgeIndex, config, gap, 0, true, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, 0, 0, false)
        {
        }

        public override Joint Create(int edgeIndex)
        {
            return new WaffleJoint(edgeIndex, Config, Gap);
        }

        internal override CrossSectionMap CreateBaseMap(Part[] parts)
        {
            return new ButtJointMap(parts, this, true, Gap, 0, true, true, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
        }

        internal override void GenerateCrossSection(ref Messenger messenger)
        {
            Part[] parts = Parts.Values.ToArray();
            // count is half the part count, rounded up; for example, 5 parts give 3 chunks. A
            // count below 2 means at most 2 parts.
            int count = (int)Math.Ceiling(parts.Length / 2.0);
            if (count < 2)
            {
                messenger.Add($"Unable to create waffle joint at edge number {EdgeIndex}.\r\n " +
                    $"You need more than 3 faces at one edge to create a waffle joint.", WarningLevel.Warning);
                if (Parts.Count == 2)
                {
                    CrossSectionMaps.Add(0, CreateManifoldBaseMap(ref messenger));
                    return;
                }
                CrossSectionMaps.Add(0, CreateNonManifoldBaseMap(ref messenger));
                return;
            }
            _actualLength = Length/count;
            double chunk = 0;
            CrossSectionMap map = CreateBaseMap(parts);

            int[] pathKeys = map.PathArray.Select((p) => p.Key).ToArray();
            var uniqueParts = new List<int>();
            parallelParts = new Dictionary<int, int>();
            // The first path with each axis direction becomes a unique part. Only the first later
            // path parallel to it is recorded as its partner, so any further parallel paths are
            // left out of the order.
            for (int i = 0; i < parts.Length; i++)
            {
                var part1 = map.GetPathByKey(pathKeys[i]) as CrossSectionPath;
                int matchIndex = uniqueParts.FindIndex((int partIndex) =>
                {
                    return (map.GetPathByKey(partIndex) as CrossSectionPath).Axis
                    .IsParallelTo(part1.Axis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0;
                });
                if (matchIndex == -1)
                {
                    uniqueParts.Add(pathKeys[i]);
                    continue;
                }
                if (!parallelParts.ContainsKey(uniqueParts[matchIndex])) parallelParts.Add(uniqueParts[matchIndex], pathKeys[i]);
            }
            int uniqueCount = uniqueParts.Count();
            bool first = true;
            // Rotates the unique parts by the joint's Config. For example, three unique parts with
            // Config 4 start at index 1, giving [u1, u2, u0].
            List<int> config = Enumerable.Range(0, uniqueCount).Select((int c) => { return uniqueParts[(c + Config) % uniqueCount]; }).ToList();

            // True when the first part in the order has another open joint touching this edge's
            // first vertex. last_check asks the same of the last part at the second vertex.
            bool first_check = Parts[config[0]].Joints.Any((KeyValuePair<int, Joint> j) => 
            {
                if (j.Key == EdgeIndex) return false;
                if (j.Value.VertexIndices[0] != VertexIndices[0] && j.Value.VertexIndices[1] != VertexIndices[0]) return false;
                else if (j.Value.IsOpen()) return true;
                return false;
            });

            bool last_check = Parts[config[config.Count() - 1]].Joints.Any((KeyValuePair<int, Joint> j) =>
            {
                if (j.Key == EdgeIndex) return false;
                if (j.Value.VertexIndices[0] != VertexIndices[1] && j.Value.VertexIndices[1] != VertexIndices[1]) return false;
                else if (j.Value.IsOpen()) return true;
                return false;
            });


            // The any_ checks ask the same question of every part, not just the two ends of the
            // order.
            bool any_first_check = Parts.Any((KeyValuePair<int, Part> p) =>
            {
                return p.Value.Joints.Any((KeyValuePair<int, Joint> j) =>
                {
                    if (j.Key == EdgeIndex) return false;
                    if (j.Value.VertexIndices[0] != VertexIndices[0] && j.Value.VertexIndices[1] != VertexIndices[0]) return false;
                    else if (j.Value.IsOpen()) return true;
                    return false;
                });
            });

            bool any_last_check = Parts.Any((KeyValuePair<int, Part> p) =>
            {
                return p.Value.Joints.Any((KeyValuePair<int, Joint> j) =>
                {
                    if (j.Key == EdgeIndex) return false;
                    if (j.Value.VertexIndices[0] != VertexIndices[1] && j.Value.VertexIndices[1] != VertexIndices[1]) return false;
                    else if (j.Value.IsOpen()) return true;
                    return false;
                });
            });

            // Because == binds tighter than ||, the order shifts by one when first_check holds. It
            // also shifts when last_check equals whether an odd number of unique parts meets an
            // even chunk count.
            if (first_check || last_check == (uniqueCount % 2 == 1 && count % 2 == 0))
            {
                config = Helpers.Shift(config, 1).ToList();
            }



            for (int i = 0; i < count; i++)
            {
                List<int> localconfig;
                // Each chunk rotates the order by its index. The exception is when some part has
                // an open joint at the first vertex and none has one at the last; then every chunk
                // uses the same order.
                if (any_last_check || !any_first_check) localconfig = Helpers.Shift(config, i % uniqueCount).ToList();
                else localconfig = config;
                map.Config = new int[parts.Length];
                int counter = 0;

                foreach (int c in localconfig)
                {
                    map.Config[counter] = c;
                    counter++;
                    if (parallelParts.ContainsKey(c))
                    {
                        map.Config[counter] = parallelParts[c];
                        counter++;
                    }
                }
                map.Build(ref messenger);
                map.AfterBuild(ref messenger);
                if (first) 
                {
                    if (map.Edges.Any((GraphEdge<bool> e) => { return !e.Value; }))
                    {
                        var edge = map.Edges.First((GraphEdge<bool> e) => { return !e.Value; });
                        var path1 = map.GetPathByEdge(edge).ToArray();
                        first = false;
                    }
                }
                // Maps are keyed by their start fraction along the edge (0, 1/count, ...), and
                // each following map is built from the previous one.
                CrossSectionMaps.Add(((float)chunk), map);
                chunk = chunk + 1.0 / count;
                map = CreateBaseMap(map);
            }
            // Key 1.0 repeats the last map, so the far end of the edge also has a section.
            CrossSectionMaps.Add(1.0f, CrossSectionMaps.Values.Last());
        }
        public override IFittingSpace GetFittingSpace(int movingIndex, int fixedIndex)
        {
            // Reads the start map's order with each paired part replaced by its partner, then
            // applies Distinct, so both members of a pair occupy one position.
            CrossSectionMap map = GetCrossSectionMap(JointEnd.Start);
            var parts = map.Config.Select((i) =>
            {
                if (!parallelParts.ContainsKey(i)) return i;
                return parallelParts[i];
            }).Distinct().ToArray();
            if (parallelParts.ContainsKey(movingIndex)) movingIndex = parallelParts[movingIndex];
            if (parallelParts.ContainsKey(fixedIndex)) fixedIndex = parallelParts[fixedIndex];
            int m = Array.IndexOf(parts, movingIndex);
            int f = Array.IndexOf(parts, fixedIndex);
            // A moving part later in the order than the fixed part gets a space along the joint
            // axis, and an earlier one gets a space against it. Both parts in the same position
            // give a plain FittingSpace.
            double dif = m-f;
            if (dif > 0) return new Fitting1DSpace(map.JointAxis);
            if (dif < 0) return new Fitting1DSpace(-map.JointAxis);
            if (dif == 0) return new FittingSpace();
            return new FittingNullSpace();
        }
    }
}
