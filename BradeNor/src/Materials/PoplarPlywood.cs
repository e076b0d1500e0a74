/*
 * Describes a wood material whose stock sheets come from a fixed size table, with 3 as the
 * thickness selected at the start.
 */
namespace BradeNor.Materials
{
    public class PoplarPlywood : Material
    {
        public PoplarPlywood():base("Poplar Plywood", MaterialCategory.Wood)
        {
            SelectedThickness = 3;
        }

        public override SizeTable GenerateSizeTable()
        {
            // Each group of four values is one row; thicknesses 3.0 to 18.0 share 2520 × 1850
            // sheets, while 19.0 and 40.0 come as 3100 × 2100.
            return new SizeTable(
                3.0, 5.1, 2520.0, 1850.0, // Thickness, Mass, Length, Width
                4.0, 5.3, 2520.0, 1850.0,
                5.0, 5.4, 2520.0, 1850.0,
                6.0, 5.9, 2520.0, 1850.0,
                8.0, 6.0, 2520.0, 1850.0,
                10.0, 6.5, 2520.0, 1850.0,
                12.0, 6.8, 2520.0, 1850.0,
                15.0, 7.0, 2520.0, 1850.0,
                18.0, 7.3, 2520.0, 1850.0,
                19.0, 9.0, 3100.0, 2100.0,
                40.0, 9.0, 3100.0, 2100.0);
        }
    }
}
