/*
 * Waffle joint whose base maps are ButtJointMaps wrapped in OrthogonalButtMap. One overload wraps
 * an existing map, the other builds a map from parts using the gap, a zero argument and the
 * document angle tolerance. GetFittingSpace always throws.
 */
namespace BradeNor
{
    public class OrthogonalWaffleJoint : WaffleJoint
    {
        public OrthogonalWaffleJoint(int edgeIndex, int config, double gap) : base(edgeIndex, config, gap)
        {
        }
        public override Joint Create(int edgeIndex)
        {
            return new OrthogonalWaffleJoint(edgeIndex, Config, Gap);
        }

        internal override CrossSectionMap CreateBaseMap(CrossSectionMap map)
        {
            return new OrthogonalButtMap(new ButtJointMap(map));
        }

        internal override CrossSectionMap CreateBaseMap(Part[] parts)
        {
            // Reads the active document's angle tolerance, so an open document is required.
            var map = new ButtJointMap(parts, this, JoinCoplanarParts, Gap, 0, 
                true, true, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
            return (new OrthogonalButtMap(map));
        }

        public override Simulation.IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
        {
            throw new EndoskeletonExceptions("Simulation of Orthogonal Waffle Joint is not implemented!");
        }
    }
}
