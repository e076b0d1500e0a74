/*
 * Wood material offering 5200 × 2070 sheets at thickness 19 and 2600 × 2070 sheets at 13, 16, 19
 * and 22, all with mass 0.
 */
namespace BradeNor.Materials
{
    public class TischlerplattePappel:Material
    {
        public TischlerplattePappel():base("Tischlerplatte Pappel", MaterialCategory.Wood)
        {
        }

        public override SizeTable GenerateSizeTable()
        {
            var st = new SizeTable();
            st.AddRows(2070, 5200, 19, 0);
            st.AddRows(2070, 2600, 13, 0,16,0,19,0,22,0);
            return st;
        }
    }
}
