/*
 * A list of integer indices without duplicates, mirrored in a BitArray so that Add skips repeats
 * and Contains checks membership in constant time.
 */
using System.Collections;
using System.Collections.Generic;

namespace BradeNor.Simulation
{
    /// <summary>
    /// A Bit Indexed Array
    /// </summary>
    public class IndexedBitArray : List<int>
    {
        BitArray bits;

        public IndexedBitArray(int count) : base(count)
        {
            bits = new BitArray(count);
        }

        /// <summary>
        /// index must be below the count passed to the constructor, or the BitArray throws.
        /// </summary>
        public new void Add(int index)
        {
            if (!bits[index])
            {
                base.Add(index);

                bits[index] = true;
            }

        }

        public bool Contains(int index)
        {
            return bits[index];
        }
    }
}
