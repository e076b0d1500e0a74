/*
 * Adds a box-shaped groove along one joint edge of a part. ConstructGeometry takes the two joint
 * vertices' top corners when topOrBottom is 0 and their bottom corners otherwise. It moves the
 * first corner forward by the lead-in and the second back by the lead-out along the unit joint
 * direction, then shifts each along the part's cross-section axis by its start or end offset. It
 * yields one box of the set width and negated depth on the matching top or bottom plane. Create
 * copies all seven settings into a new instance.
 */
using System.Collections.Generic;

using Rhino.Geometry;
namespace BradeNor
{
    public class AddGroove : JointModifier
    {
        double _startOffset;
        double _endOffset;
        double _leadIn;
        double _leadOut;
        double _width;
        double _depth;
        int _topOrBottom;
        public AddGroove(double width, double depth, double startOffset, double endOffset, double leadIn,double leadOut ,int topOrBottom)
        {
            _width = width;
            _depth = depth;
            _endOffset = endOffset;
            _startOffset = startOffset;
            _leadIn = leadIn;
            _leadOut = leadOut;
            _topOrBottom = topOrBottom;
        }

        public override JointModifier Create()
        {
            return new AddGroove(_width, _depth, _startOffset, _endOffset, _leadIn ,_leadOut, _topOrBottom);
        }

        public override IEnumerable<Brep> ConstructGeometry(Part part, Joint joint)
        {
            var vertSolver1 = part.VertexSolvers[joint.VertexIndices[0]];
            var vertSolver2 = part.VertexSolvers[joint.VertexIndices[1]];
            var p1 = _topOrBottom == 0 ? vertSolver1.TopCorner : vertSolver1.BottomCorner;
            var p2 = _topOrBottom == 0 ? vertSolver2.TopCorner : vertSolver2.BottomCorner;
            var jointDirection = joint.JointDirection;
            // Unitizing makes the lead-in and lead-out plain distances, whatever the length of the
            // stored direction.
            jointDirection.Unitize();
            p1 += jointDirection * _leadIn;
            p2 -= jointDirection * _leadOut;

            var csp = (CrossSectionPath)joint.GetCrossSectionMap(JointEnd.Start).GetPathByKey(part.PartIndex);
            p1 += _startOffset * csp.Axis;
            p2 += _endOffset * csp.Axis;

            var workingPlane = _topOrBottom == 0 ? part.TopPlane : part.BottomPlane;
            yield return GeometryUtility.Create_Box(p1, p2, _width, -_depth, workingPlane, BaseLineLocation.Center);

        }
    }
}
