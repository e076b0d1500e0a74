/*
 * Base class for sheet materials that ties a thickness to a panel size. The constructor asks the
 * subclass for its size table, then selects that table's first thickness. Assigning a thickness
 * that differs from the current one resets SelectedPanel to the first size offered at that
 * thickness. GetUniqueName then combines the name, thickness and panel into one label.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor.Materials
{
    public abstract class Material
    {
        public string Name;  //spruce plywood - Maritime pine plywood - Blockboard light-core - Birch Multiplex
        public MaterialCategory Category;
        private double _selectedThickness;
        public double[] SelectedPanel;

        // ----------------------------------------------------------------------

        /// <summary>
        /// Stores the table of sizes available for this material.
        /// </summary>
        public readonly SizeTable Table;

        /// <summary>
        /// The current selected thickness.
        /// </summary>
        public double SelectedThickness
        {
            get => _selectedThickness;
            set
            {
                var Prev = _selectedThickness;
                _selectedThickness = value;
                // Reassigning the same thickness keeps whatever panel was chosen.
                if(Prev != _selectedThickness)
                {
                    // First() throws if the table lists no sizes for this thickness.
                    var r = GetAvailableSizes().First();
                    SelectedPanel = new double[] { r.Width, r.Height };
                }
            }
        }

        /// <summary>
        /// Generates a new size table.
        /// </summary>
        /// <returns></returns>
        public abstract SizeTable GenerateSizeTable();

        // ----------------------------------------------------------------------
        protected Material(string name, MaterialCategory category)
        {
            Name = name;
            Category = category;
            // This virtual call runs before the derived constructor body, so overrides must not
            // depend on fields that constructor sets.
            Table = GenerateSizeTable();
            SelectedThickness = Table.GetFirstThickness();  
        }

        // ----------------------------------------------------------------------
        public IEnumerable<Rectangle3d> GetAvailableSizes()
        {
            return Table.GetSizeForThickness(SelectedThickness).Select(d => new Rectangle3d(Plane.WorldXY, d[0], d[1]));
        }
        // ----------------------------------------------------------------------
        public string GetUniqueName()
        {
            // This needs SelectedPanel to hold at least two values.
            return $"{Name}-{SelectedThickness} mm Thk - {SelectedPanel[0]} x {SelectedPanel[1]}";
        }
    }
}
