/*
 * Defines a wood material whose fixed size table the base constructor loads to pick its starting
 * thickness and panel.
 */
namespace BradeNor.Materials
{
    public class Blockboard_lightcore : Material
    {
        public Blockboard_lightcore() : base("Blockboard light-core", MaterialCategory.Wood)
        {
        }

        public override SizeTable GenerateSizeTable()
        {
            return new SizeTable(38, 0, 5600, 2070,
                                19, 0, 5200, 2070);
        }
    }
}
