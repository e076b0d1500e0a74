using BradeNor.Materials;
using Rhino.Geometry;

namespace BradeNor
{
    /// <summary>
    /// A shell is a ngon, paper or another face with a material thickness.
    /// Shells are enriched Polygons or Meshes with a specific thickness and position
    /// according to the base plane.
    /// </summary>
    public class Shell
    {
        public readonly int NgonIndex = -1;
        public readonly BasePlaneLocation PlaneLocation;

        /// <summary>
        /// Thickness of the shell,
        /// if there is force factor, it has been multiplied by it while 
        /// the Paper thickenss remains the same.
        /// </summary>
        public readonly double Thickness;
        public readonly Material ShellMaterial;

        public Plane BasePlane, TopPlane, BottomPlane,AxialPlane;

        public readonly Vector3d FittingDirection;


        /// <summary>
        /// COnstructor to be called from the net, everytime a new $n2vmm
        /// is formed.
        /// </summary>
        /// <param name="ngonIndex">Index of the parent polygon.</param>
        /// <param name="thickness">Offset of the shell. In case the material is specified
        /// the thickness will be updated.</param>
        /// <param name="planeLocation">Location of the currently drawn shell.</param>
        /// <param name="material">Material type specifeid for this neighbor faces.</param>
        public Shell(int ngonIndex, double thickness, BasePlaneLocation planeLocation,Material material, Vector3d fittingDirection)
        {
            NgonIndex = ngonIndex;
            PlaneLocation = planeLocation;
            // When a material is given, its thickness overrides the thickness argument.
            Thickness = material== null? thickness:SizeTable.ConvertToGlobal(material.SelectedThickness);
            ShellMaterial = material;
            // The readonly field can still be assigned inside the constructor, so the unitize here
            // changes the stored vector.
            FittingDirection = fittingDirection; FittingDirection.Unitize();
        }

        /// <summary>
        /// The planes are not copied, so SetNgon must be called on the clone before its planes are
        /// used.
        /// </summary>
        public Shell(Shell toClone)
        {
            NgonIndex = toClone.NgonIndex;
            PlaneLocation = toClone.PlaneLocation;
            Thickness = toClone.Thickness;
            ShellMaterial = toClone.ShellMaterial;
            FittingDirection = toClone.FittingDirection;
        }

        public Shell Create(int ngonIndex)
        {
            return new Shell(ngonIndex, Thickness, PlaneLocation, ShellMaterial, FittingDirection);
        }

        /// <summary>
        /// Set an ngon, basically the base plane of the polygon is going to be the same as the topplane
        /// if the shell is on top of the face.
        /// </summary>
        /// <param name="ngon">The neighbor polygon.</param>
        public void SetNgon(Polygon ngon)
        {
            BasePlane = ngon.BasePlane;
            // The base plane is the polygon plane. A Top shell lies below it, a Bottom shell above
            // it, and a Mid shell is centered on it.
            switch (PlaneLocation)
            {
                case BasePlaneLocation.Top:
                    TopPlane = BasePlane;
                    break;
                case BasePlaneLocation.Bottom:
                    TopPlane = Helpers.OffsetPlane(BasePlane, Thickness);
                    break;
                case BasePlaneLocation.Mid:
                    TopPlane = Helpers.OffsetPlane(BasePlane, 0.5*Thickness);
                    break;
            }
            //Bottom plane is easy, offset top plane by thickness and flip the normal
            BottomPlane = new Plane(TopPlane);
            BottomPlane.Translate(-Thickness * TopPlane.Normal);
            BottomPlane.Flip();

            AxialPlane = Helpers.OffsetPlane(TopPlane, -0.5 * Thickness);
        }

        public override string ToString()
        {
            switch (PlaneLocation)
            {
                case BasePlaneLocation.Top:
                    return string.Format("{0} Thick shell on the top of the face.", Thickness);
                case BasePlaneLocation.Mid:
                    return string.Format("{0} Thick shell centered alround the face.", Thickness);
                case BasePlaneLocation.Bottom:
                    return string.Format("{0} Thick shell on the bottom of the face.", Thickness);
                default:
                    return string.Format("{0} Thick shell.", Thickness);
            }
        }


    }
}
