/*
 * Declares a lookup of the CrossSectionPath that intersects a given one, along with an extension
 * value and two flags.
 */
namespace BradeNor
{
    public interface IButtJointMap
    {
        CrossSectionPath GetIntersectingPath(CrossSectionPath path);
        bool _cleanUp { get; set; }
        bool _centralized { get; set; }
        double Extension { get; set; }
    }
}
