/*
 * Registers maritime pine plywood as a wood material and builds a new size table on each call.
 */
namespace BradeNor.Materials
{
    public class MaritimePinePlywood : Material
    {
        public MaritimePinePlywood() : base("Maritime pine plywood", MaterialCategory.Wood)
        {
        }

        public override SizeTable GenerateSizeTable()
        {
            var sizeTable = new SizeTable();
            // Sheets here are listed as 1250 by 2500, width before height.
            sizeTable.AddRows(1250, 2500,
                12, 0,
                15, 0,
                18, 0,
                21, 0);
            // Four thicknesses, 12 to 21 in steps of 3, share the one sheet size.
            return sizeTable;
        }
    }
}
