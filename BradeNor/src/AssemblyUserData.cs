/*
 * Rhino user data that stores a part's index and its top and bottom planes on an object, and
 * carries both planes along when the object is transformed.
 */
using Rhino.Geometry;
using Rhino.DocObjects.Custom;

namespace BradeNor
{
    public class AssemblyUserData : UserData
    {
        public Plane TopPlane { get; set; }
        public Plane BottomPlane { get; set; }
        public int PartIndex { get; set; }

        public override string Description => "Contains information about the assembly";

        protected override void OnTransform(Transform transform)
        {
            // Plane is a struct, so each plane is copied, transformed and written back;
            // transforming the property's value in place would only change a temporary copy.
            var top = TopPlane;
            top.Transform(transform);
            TopPlane = top;
            var bottom = BottomPlane;
            bottom.Transform(transform);
            BottomPlane = bottom;
        }

        public override bool ShouldWrite => true;

        public AssemblyUserData()
        {

        }

        public AssemblyUserData(Part part)
        {
            PartIndex = part.PartIndex;
            TopPlane = Helpers.OffsetPlane(part.TopPlane, 0);
            BottomPlane = Helpers.OffsetPlane(part.BottomPlane, 0);
        }





    }
}
