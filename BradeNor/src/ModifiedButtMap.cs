/*
 * Turns a finished butt joint into a modified one. Build walks the source butt map's paths: the
 * path first in Config keeps its butt edge, and every other path has its end points ordered by its
 * intersecting neighbour and is reshaped by the subclass's GetMaleSection. Pairs of paths are then
 * subtracted with Subtract2, chosen from the intersection record and, for three or more paths,
 * from cyclic neighbours; coplanar paths are divided last.
 */
using GraphData;
using Rhino.Geometry;
using System;
using System.Linq;
namespace BradeNor
{
    /// <summary>
    /// A base class for joinery types that are modifications on the <see cref="ButtJointMap"/>.
    /// </summary>
    internal abstract class ModifiedButtMap : ButtJointMap
    {
#pragma warning disable CS1591
        /// <summary>
        /// Source map: nodes, edges and the intersection record are read from it, while output
        /// edges go to this map's paths with the same keys.
        /// </summary>
        internal ButtJointMap buttJointMap;


        /// <summary>
        /// Implementations receive this map's path to extend as male and its neighbour as female,
        /// with p1 and p2 in the neighbour's order, and add the new edges to male.
        /// </summary>
        internal abstract void GetMaleSection(Point3d p1, Point3d p2, CrossSectionPath male, CrossSectionPath female);
        #pragma warning restore CS1591

        /// <summary>
        /// Constructor for <see cref="ModifiedButtMap"/>
        /// </summary>
        /// <param name="map">The output <see cref="ButtJointMap"/></param>
        public ModifiedButtMap(ButtJointMap map) : base(map)
        {
            buttJointMap = map;
        }

        public override void Build(ref Messenger messenger)
        {
            buttJointMap.DeleteIsolatedNodes();
            foreach (CrossSectionPath gpath1 in buttJointMap.PathArray)
            {
                CrossSectionPath otherPath;
                CrossSectionPath gpath2 = (CrossSectionPath)GetPathByKey(gpath1.Key);

                // The path first in Config is left unmodified; its two butt nodes are copied as a
                // single edge.
                if (gpath1.Key == Config[0])
                {

                    var n1 = AddNodeIfUnique(buttJointMap.GetNodeByKey(gpath1[0]).Value);
                    var n2 = AddNodeIfUnique(buttJointMap.GetNodeByKey(gpath1[1]).Value);
                    gpath2.Add(AddEdgeIfUnique(true, n1, n2, out _));
                    continue;
                }
                else
                {

                    otherPath = (CrossSectionPath)buttJointMap.GetPathByKey(buttJointMap.IntersectingPaths[gpath1.Key]);
                    // Sorting by the neighbour's comparison fixes which end is p1, and so the side
                    // from which each GetMaleSection offset is measured.
                    buttJointMap.SortNodesInPath(gpath1, (x, y) => otherPath.ComparePoints(x, y));
                }
                var gpath3 = (CrossSectionPath)GetPathByKey(otherPath.Key);

                var p1 = buttJointMap.GetNodeByKey(gpath1[0]).Value;
                var p2 = buttJointMap.GetNodeByKey(gpath1[1]).Value;

                var l1 = buttJointMap.GetEdgesByPath(gpath1).ToArray();
                var l2 = buttJointMap.GetEdgesByPath(otherPath).ToArray();

                // Overlapping parts joined as coplanar keep a straight edge and are also skipped
                // by the subtraction below.
                if ((JoinCoplanarParts && gpath1.DoesOverlap(otherPath)))
                {
                    var edge1 = AddEdgeIfUnique(p1, p2);
                    gpath2.Add(edge1);
                }
                else
                {
                    GetMaleSection(p1, p2, gpath2, gpath3);
                }

            }



            if (NumPaths == 2)
            {
                CrossSectionPath gpath1 = (CrossSectionPath)GetPathByKey(Config[0]);
                CrossSectionPath gpath2 = (CrossSectionPath)GetPathByKey(Config[1]);
                if (!(JoinCoplanarParts && gpath1.DoesOverlap(gpath2)))

                    Subtract2(gpath1, gpath2);
            }
            else
            {
                foreach (var pair in buttJointMap.IntersectingPaths)
                {
                    GraphPath path1 = buttJointMap.GetPathByKey(pair.Value);
                    GraphPath path2 = buttJointMap.GetPathByKey(pair.Key);
                    CrossSectionPath gpath1 = (CrossSectionPath)GetPathByKey(pair.Value);
                    CrossSectionPath gpath2 = (CrossSectionPath)GetPathByKey(pair.Key);
                    if (!(JoinCoplanarParts && path1.DoesOverlap(path2)))
                    {
                        Subtract2(gpath1, gpath2);
                    }
                }

                var paths = PathArray;
                for (int i = 0; i < NumPaths; i++)
                {
                    // Paths are paired cyclically, the last with the first; with three paths the
                    // pairs are 0-1, 1-2 and 2-0.
                    int n = (i == NumPaths - 1) ? 0 : i + 1;
                    CrossSectionPath gpath1 = (CrossSectionPath)paths[i];
                    CrossSectionPath gpath2 = (CrossSectionPath)paths[n];

                    if (!(buttJointMap.IntersectingPaths[gpath1.Key] == gpath2.Key || buttJointMap.IntersectingPaths[gpath2.Key] == gpath1.Key))
                    {
                        int index1 = Array.IndexOf(Config, gpath1.Key);
                        int index2 = Array.IndexOf(Config, gpath2.Key);
                        // Pairs that the butt map did not record as intersecting are subtracted by
                        // Config order, with the path earlier in Config passed second.
                        if (index1 < index2)
                        {
                            Subtract2(gpath2, gpath1);
                        }
                        else
                        {
                            Subtract2(gpath1, gpath2);
                        }
                    }
                }
            }

            DivideCoPlanarPaths();
        }

    }
}
