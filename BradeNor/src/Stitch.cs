using Rhino.Geometry;
using System;

namespace BradeNor
{
    /// <summary>
    /// Stitch Locaion with respect to the Edge:
    /// -------------------OnEdge--------------------
    /// L.------R.  L.------R.  L.------R.  L.------R.
    /// L.------R.  L.------R.  L.------R.  L.------R.
    /// L.------R.  L.------R.  L.------R.  L.------R.
    /// -------------------OnEdge--------------------
    /// -------------------OnEdge--------------------
    /// L.----  L.----  L.----  L.----  L.------R.  L.
    /// L.------R.  L.---- L.---- L.---- L.---- L.---- L.
    /// L.------R.  L.------R.  L.------R.  L.------R.
    /// -------------------OnEdge--------------------
    /// -------------------OnEdge--------------------
    /// L.------R.  L.------R.  L.------R.  L.------R.
    /// L.------R.  L.------R.  L.------R.  L.----   L.
    /// L.------R.  L.----  L.----  L.----  L.----  L.
    /// -------------------OnEdge--------------------
    /// </summary>
    public enum StitchLocation : int { OnEdge = 0, OnLeftFace = 1, OnRightFace = 2 };

    /// <summary>
    /// The stitch has a location.
    /// Location of a stitch is where it is located along the y axis:
    /// OnEdge : the base point lies on the edge.
    /// OnLeftFace : the base point has a positive y value.
    /// OnRightFace : the base point has a negative y value.
    /// </summary>
    public class Stitch : IComparable<Stitch>
    {
        private GeometryBase _geometry;

        private Vector3d _direction;

        internal Point3d BasePoint;

        internal StitchLocation Location;

        public Stitch(GeometryBase geometry, Vector3d direction, Point3d basePoint)
        {
            _geometry = geometry;

            BasePoint = basePoint;
            // Location is taken from the sign of Y in the edge frame, with the active document
            // tolerance counting as on the edge; this needs an open Rhino document.
            if (Math.Abs(BasePoint.Y) < Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                Location = StitchLocation.OnEdge;
            else if (BasePoint.Y > 0)
                Location = StitchLocation.OnLeftFace;
            else
                Location = StitchLocation.OnRightFace;


            // A zero-length direction gives an invalid vector after this division.
            _direction = direction / direction.Length;
        }

        /// <summary>
        /// Returns a moved copy, so the stored geometry is never changed.
        /// </summary>
        internal GeometryBase Push(double distance)
        {
            GeometryBase geo = _geometry.Duplicate();
            geo.Translate(distance * _direction);
            return geo;
        }

        public int CompareTo(Stitch other)
        {
            // this can never be null inside an instance method, so only the other argument's null
            // case has effect. Stitches are ordered by base point X alone.
            if (this == null)
                if (other == null)
                    return 0;
                else
                    return -1;
            else
                if (other == null)
                return 1;
            if (this.BasePoint.X > other.BasePoint.X)
                return 1;
            if (this.BasePoint.X < other.BasePoint.X)
                return -1;
            return 0;
        }
    }
}
