/*
 * Picks the cutting plane for an open joint whose axis may point either way. It uses the stored
 * plane when the joint axis lies in it within the stored angle, and otherwise falls back to a
 * plane across the part with a warning.
 */
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace BradeNor
{
    /// <summary>
    /// This class is used for when the joint axis can go in either direction (Surface to surface connection).
    /// </summary>
    internal class AlignedJointMap : OpenJointMap
    {
        private double _angle;
        private Plane _plane;
        public AlignedJointMap(Part[] parts, Joint joint, double gap, double angle, Plane plane) : base(parts, joint, gap)
        {
            _angle = angle;
            _plane = plane;
        }

        /// <summary>
        /// Only the first path is consulted. When the chosen normal has a positive dot product with
        /// that path's axis, the plane goes through Helpers.GetFliped before it is offset by minus
        /// Gap.
        /// </summary>
        internal override Plane GetPlane(Messenger messages)
        {
            CrossSectionPath path = PathArray.First() as CrossSectionPath;
            Vector3d crossDir = Vector3d.CrossProduct(path.JointAxis, path.TopPlane.Normal);
            Plane plane = Plane.Unset;
            
            if (path.JointAxis.IsPerpendicularTo(_plane.Normal, _angle))
            {
                plane = new Plane(CrossSectionPlane.Origin, _plane.Normal);
            }
            else if (path.TopPlane.Normal.IsParallelTo(_plane.Normal, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
            {
                messages.Add($"Could not resolve the open joint." +
                        $"The given plane at joint {edgeIndex} is parallel to the part {path.Key}"
                    , WarningLevel.Warning);
                plane = new Plane(CrossSectionPlane.Origin, crossDir);
            }
            else
            {
                plane = new Plane(CrossSectionPlane.Origin, crossDir);
                messages.Add($"Could not resolve the open joint." +
                    $"The given plane does not contain the edge {edgeIndex} at part {path.Key}"
                    , WarningLevel.Warning);
            }

            if (plane.Normal* path.Axis > 0) return Helpers.OffsetPlane(Helpers.GetFliped(plane), -Gap);
            return Helpers.OffsetPlane(plane, -Gap);
        }
    }
}
