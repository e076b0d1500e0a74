/*
 * Joins two part indices through one joint and stores the joint's fitting space for each ordering
 * of the two parts, both computed by the joint at construction.
 */
namespace BradeNor.Simulation
{
    public struct SingleJoint
    {
        public readonly int JointIndex;
        public readonly int Part1;
        public readonly int Part2;

        public IFittingSpace Part1ToPart2;
        public IFittingSpace Part2ToPart1;

        public SingleJoint(Joint joint, int part1, int part2)
        {
            JointIndex = joint.EdgeIndex;
            Part1 = part1;
            Part2 = part2;
            Part1ToPart2 = joint.GetFittingSpace(part1, part2);
            Part2ToPart1 = joint.GetFittingSpace(part2, part1);
        }


    }


}
