/*
 * Base for mitered joint variants on edges shared by two parts. Build takes the first two nodes of
 * the source mitered map as p1 and p2 and passes them, with the two paths in Config order, to the
 * subclass's Union; it then divides coplanar paths.
 */
using Rhino.Geometry;
using System.Linq;
namespace BradeNor
{
    /// <summary>
    /// A base class for mitered joint types on non-manifold edges.
    /// </summary>
    internal abstract class ModifiedManifoldMiteredMap : CrossSectionMap
    {
        private MiteredMap miteredMap;


        internal abstract void Union(Point3d p1, Point3d p2, CrossSectionPath positive, CrossSectionPath negative);

        public override JointBase JointBase => JointBase.Mitered;

        /// <summary>
        /// Constructor for <see cref="ModifiedManifoldMiteredMap"/>
        /// </summary>
        /// <param name="map"></param>
        /// <exception cref="EndoskeletonExceptions_InvalidJoint"></exception>
        public ModifiedManifoldMiteredMap(MiteredMap map) : base(map)
        {
            // More than two paths means a non-manifold edge, which these outlines cannot handle.
            if (map.PathArray.Length > 2)
            {
                throw new EndoskeletonExceptions_InvalidJoint("This type of joint cannot be used for non-manifold edges", edgeIndex);
            }
            miteredMap = map;
        }

        public override void Build(ref Messenger messenger)
        {
            var c = Config.Select(i => GetPathByKey(i)).ToArray();
            // The second path in Config becomes the positive side, and the first the negative
            // side.
            CrossSectionPath gpath1 = (CrossSectionPath)c[1];
            CrossSectionPath gpath2 = (CrossSectionPath)c[0];

            miteredMap.DeleteIsolatedNodes();

            var p1 = miteredMap.NodeArray[0].Value;
            var p2 = miteredMap.NodeArray[1].Value;

            Union(p1, p2, gpath1, gpath2);


            DivideCoPlanarPaths();
        }

        public override int[] GetConfiguration(int config)
        {
            // Each config index selects one ordering of the path keys from Helpers.Permute via
            // ElemenetAtWrap.
            return Helpers.Permute((from p in PathArray select p.Key)).ElemenetAtWrap(config).ToArray();
        }

    }
}
