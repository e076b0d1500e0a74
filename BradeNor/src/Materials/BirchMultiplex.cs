/*
 * Registers Birch Multiplex as a wood material and supplies its stock sizes, which
 * GenerateSizeTable builds as a new table on every call.
 */
namespace BradeNor.Materials
{
    public class BirchMultiplex : Material
    {
        public BirchMultiplex() : base("Birch Multiplex", MaterialCategory.Wood)
        {
        }

        public override SizeTable GenerateSizeTable()
        {
            var sizeTable = new SizeTable();
            // One sheet size, 3000 by 1500, shared by every thickness listed after it in pairs.
            sizeTable.AddRows(3000, 1500, 
                4, 0, 
                9, 0,
                12, 0,
                15, 0,
                18, 0,
                21, 0,
                24, 0,
                27, 0,
                30, 0,
                35, 0,
                40, 0,
                50, 0);
            // The table holds twelve thicknesses, from 4 up to 50, all on that one sheet size.
            return sizeTable;
        }
    }
}
