/// <summary>
/// Used for identifying possible warning messages presented to the end user
/// </summary>
public enum WarningLevel
{
    Warning,
    Error
}

namespace BradeNor
{
    public enum SegmentType
    {
        /// <summary>
        /// The values are the signs +1, -1 and 0, so a SegmentType cast to int can be used directly
        /// as a sign factor.
        /// </summary>
        Positive = 1,
        Negative = -1,
        Zero = 0,
        /// <summary>
        /// Null is an alias of Zero: both hold 0, so no comparison can tell them apart.
        /// </summary>
        Null = Zero,
    }

    public enum AngleType
    {
        NonReflex = 1,
        Reflex = -1,
        Straight = 0,
        /// <summary>
        /// Straight already takes 0, so Zero uses 2, and these numbers are not all signs the way
        /// SegmentType's are.
        /// </summary>
        Zero = 2,
    }

    public enum ParameterType
    {
        Mesh,
        Double,
        Int,
        Bool,
        Point,
        Vector,
        Curve,
        Plane,
        Surface,
        Brep,
        Object,
        Path,
        Angle,
        Text,
        Rectangle,
        Geometry,
        GUID
    }

    public enum JointType
    {
        /// <summary>
        /// Invalid is 0, so an unassigned JointType field or default(JointType) reads as Invalid.
        /// </summary>
        Invalid = 0,
        Open = 1,
        Dual = 2,
        Multi = 3,
    }

    public enum JointBase
    {
        /// <summary>
        /// Open is 0, so a default JointBase reads as Open.
        /// </summary>
        Open = 0,
        Mitered = 1,
        Butt = 2,
        Ortho = 4
    }

    public enum JointEnd
    {
        Start,
        End
    }

    public enum BaseLineLocation
    {
        In,
        Out,
        Center,
    }

    public enum BasePlaneLocation
    {
        Top,
        Mid,
        Bottom,
    }

    public enum VertexLocation
    {
        OnVertex,
        OnEdge,
        OnFace
    }

    public enum VertexType
    {
        Convex,
        Concave,
        Flat,
        NonManifold
    }

    internal enum ComparisonResult
    {
        SMALLER,
        LARGER,
        EQUAL
    }

    /// <summary>
    /// Inside BradeNor.Nesting, the name Orientation resolves to the Nesting enum, not this one.
    /// </summary>
    internal enum Orientation
    {
        POSITIVE,
        NEGATIVE,
        ZERO
    }
}
