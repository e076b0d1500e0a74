/*
 * Gives the three turn directions, with values matching the sign of the 2D cross product.
 */
namespace BradeNor.Nesting
{
    public enum Orientation
    {
        CounterClockWise=1,
        ClockWise=-1,
        Colinear =0
    }
}
