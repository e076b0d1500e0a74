/*
 * Stores a material's stock sheets as rows of thickness, mass, length and width in millimetres and
 * answers which thicknesses and sizes are available. Size and thickness queries convert their
 * inputs with ConvertToLocal and their outputs with ConvertToGlobal. Results therefore follow the
 * model units of whichever Rhino document is active when they run.
 */
using Rhino;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BradeNor.Materials
{
    public class SizeTable:DataTable
    {
        DataColumn Thickness;
        DataColumn Mass;
        DataColumn Length;
        DataColumn Width;

        private void init()
        {
            Thickness = Columns.Add("Thickness", typeof(double));
            Mass = Columns.Add("Mass", typeof(double));
            Length = Columns.Add("Length", typeof(double));
            Width = Columns.Add("Width", typeof(double));
        }

        public static double ConvertToGlobal(double length)
        {
            var val = LengthValue.Create(length, UnitSystem.Millimeters, LengthValue.StringFormat.ExactDecimal);
            return val.Length((RhinoDoc.ActiveDoc).ModelUnitSystem);
        }

        public static double ConvertToLocal(double length)
        {
            var val = LengthValue.Create(length, RhinoDoc.ActiveDoc.ModelUnitSystem, LengthValue.StringFormat.ExactDecimal);
            return val.Length(UnitSystem.Millimeters);
        }

        /// <summary>
        /// Reads four values per row (thickness, mass, length, width); a count that is not a
        /// multiple of four runs past the array end.
        /// </summary>
        public SizeTable(params double[] size)
        {
            init();
            for (int i = 0; i < size.Length; i = i + 4)
            {
                Rows.Add(size[i], size[i + 1], size[i + 2], size[i + 3]);
            }
        }
        public SizeTable()
        {
            init();
        }
        /// <summary>
        /// Width is passed before length but is still stored after it, and every thickness/mass
        /// pair shares this one sheet size.
        /// </summary>
        public void AddRows(double width, double length, params double[] thicknessAndMass)
        {
            for (int i = 0; i < thicknessAndMass.Length; i = i + 2)
            {
                Rows.Add(thicknessAndMass[i], thicknessAndMass[i + 1], length, width);
            }
        }

        public IEnumerable<double> GetAllThicknesses()
        {
            var values = this.AsEnumerable().Select(r => r.Field<double>(Thickness));
            return values.Distinct();
        }
        public double GetFirstThickness()
        {
            return this.AsEnumerable().FirstOrDefault().Field<double>(Thickness);
        }
        /// <summary>
        /// Keeps rows whose length and width both reach the request, without swapping sides, and
        /// does not remove duplicates; with Poplar Plywood a 2600 × 1900 mm request leaves
        /// thicknesses 19 and 40.
        /// </summary>
        public IEnumerable<double> GetThicknessForSize(double length, double width)
        {
            double l = ConvertToLocal(length);
            double w = ConvertToLocal(width);
            return this.AsEnumerable().
                Where(r => r.Field<double>(Length) >= l && r.Field<double>(Width) >= w).
                Select(r => ConvertToGlobal(r.Field<double>(Thickness)));
        }

        /// <summary>
        /// Needs an exact thickness match and takes the row with the largest length × width; Last
        /// throws when nothing matches.
        /// </summary>
        public void GetMAxSizeForThickness(double thickness, out double length, out double width)
        {
            var th = ConvertToLocal(thickness);
            var row = this.AsEnumerable().Where(r => r.Field<double>(Thickness) == th).
                OrderBy(r => r.Field<double>(Length) * r.Field<double>(Width)).
                Last();

            length = ConvertToGlobal(row.Field<double>(Length));
            width = ConvertToGlobal(row.Field<double>(Width));
        }

        /// <summary>
        /// Compares the thickness against the stored millimetre values as given and yields [length,
        /// width] pairs ordered by ascending area.
        /// </summary>
        public IEnumerable<double[]> GetSizeForThickness(double thickness)
        {
            return this.AsEnumerable().
                Where(r => r.Field<double>(Thickness) == thickness).
                OrderBy(r => r.Field<double>(Length) * r.Field<double>(Width)).
                Select(r => new double[] { ConvertToGlobal(r.Field<double>(Length)), ConvertToGlobal(r.Field<double>(Width)) });
        }

        public double GetMassPerSquareMeter(double thickness)
        {
            return this.AsEnumerable().
                First(r => r.Field<double>(Thickness) == thickness).
                Field<double>(Mass);
        }
    }
}
