/*
 * Names the two material categories, wood and MDF.
 */
namespace BradeNor.Materials
{
    public enum MaterialCategory
    {
        Wood,
        MDF
    }
}
